/// <summary>
/// Audio contract covering music started with or without a name, sounds played by name, on/off
/// toggles, music volume and muting named sounds.
/// </summary>
public interface IAudioService
    {
        void StartMusic(string music);
        void StartMusic();

        void Play(string sound);

        bool IsMusicOn { get; }
        void ToggleMusic(bool isOn);

        float MusicVolume { get; set; }

        bool IsSoundOn { get; }
        void ToggleSound(bool isOn);

        void MuteSound(string soundName, int playCount = 0);
        void UnMuteAllSounds();
    }
