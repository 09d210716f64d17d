using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace alsanor.switchcraft
{
    /// <summary>Sounds and music by name. There is no sound device: a sound that plays is added to playedSounds,
    /// and CurrentMusic names the music started. The on/off switches and the music volume are kept in PlayerPrefs.</summary>
    public class AudioService : IAudioService
    {
        private const string MUSIC_ON_KEY = "AUDIO_MUSIC_ON";
        private const string SOUND_ON_KEY = "AUDIO_SOUND_ON";
        private const string MUSIC_VOLUME_KEY = "AUDIO_MUSIC_VOLUME";
        private const string NONE = "None";
        private const string DEFAULT_MUSIC = "mainTheme";
        private const string BUTTON_SOUND = "button_default";

        private static AudioService _instance;

        private readonly Dictionary<string, int> _playsBeforeMute = new Dictionary<string, int>();

        public readonly List<string> playedSounds = new List<string>();

        public string CurrentMusic { get; private set; }

        public AudioService()
        {
            _instance = this;
        }

        public static void PlaySound(string sound) => _instance?.Play(sound);

        public static void PlayButtonSound(GameObject button) => PlaySound(BUTTON_SOUND);

        public void StartMusic(string music)
        {
            if (!string.IsNullOrEmpty(music) && music != NONE) CurrentMusic = music;
        }

        public void StartMusic() => StartMusic(DEFAULT_MUSIC);

        public void Play(string sound)
        {
            if (!IsSoundOn || string.IsNullOrEmpty(sound) || sound == NONE) return;
            if (_playsBeforeMute.TryGetValue(sound, out int playsLeft))
            {
                if (playsLeft <= 0) return;
                _playsBeforeMute[sound] = playsLeft - 1;
            }
            playedSounds.Add(sound);
        }

        public bool IsMusicOn => PlayerPrefs.GetInt(MUSIC_ON_KEY, 1) == 1;

        public void ToggleMusic(bool isOn) => SetInt(MUSIC_ON_KEY, isOn ? 1 : 0);

        public float MusicVolume
        {
            get { return float.Parse(PlayerPrefs.GetString(MUSIC_VOLUME_KEY, "1"), CultureInfo.InvariantCulture); }
            set
            {
                PlayerPrefs.SetString(MUSIC_VOLUME_KEY, value.ToString(CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
        }

        public bool IsSoundOn => PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1;

        public void ToggleSound(bool isOn) => SetInt(SOUND_ON_KEY, isOn ? 1 : 0);

        public void MuteSound(string soundName, int playCount = 0) => _playsBeforeMute[soundName] = playCount;

        public void UnMuteAllSounds() => _playsBeforeMute.Clear();

        private static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }
    }
}
