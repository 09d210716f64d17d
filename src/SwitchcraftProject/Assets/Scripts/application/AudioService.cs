/*
 * Plays named clips, loaded from Resources under "Audio/", through two AudioSources on one
 * GameObject that is kept across scene loads. One source loops music and the other plays sounds as
 * one-shots. The music switch, sound switch and music volume are read from PlayerPrefs on every
 * access and saved on every change, so they persist between runs. The static PlaySound reaches
 * whichever instance was constructed last. A per-sound counter set by MuteSound lets a sound play
 * a set number of further times before it goes silent, until UnMuteAllSounds clears all counters.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace alsanor.switchcraft
{
    /// <summary>Sounds and music by name, clips loaded from Resources "Audio/name" and played through the engine's
    /// AudioSources, as SimpleSoundFeature plays its sounds: music on a looping source, sounds as one-shots. The
    /// on/off switches and the music volume are kept in PlayerPrefs.</summary>
    public class AudioService : IAudioService
    {
        private const string MUSIC_ON_KEY = "AUDIO_MUSIC_ON";
        private const string SOUND_ON_KEY = "AUDIO_SOUND_ON";
        private const string MUSIC_VOLUME_KEY = "AUDIO_MUSIC_VOLUME";
        /// <summary>
        /// "None" is treated like an empty name: StartMusic and Play return without loading
        /// anything.
        /// </summary>
        private const string NONE = "None";
        private const string DEFAULT_MUSIC = "mainTheme";
        private const string BUTTON_SOUND = "button_default";
        private const string CLIPS_PATH = "Audio/";

        /// <summary>
        /// Each constructor overwrites this, so static calls go to the last service built; before
        /// any is built they do nothing.
        /// </summary>
        private static AudioService _instance;

        /// <summary>
        /// A sound with no entry plays without limit; an entry holds the number of plays still
        /// allowed.
        /// </summary>
        private readonly Dictionary<string, int> _playsBeforeMute = new Dictionary<string, int>();

        private readonly AudioSource _music;
        private readonly AudioSource _sounds;

        public AudioService()
        {
            _instance = this;
            var audio = new GameObject("AudioService");
            Object.DontDestroyOnLoad(audio);
            _music = audio.AddComponent<AudioSource>();
            _music.loop = true;
            // The saved volume is applied as soon as the source exists, so music starts at the
            // player's level.
            _music.volume = MusicVolume;
            _sounds = audio.AddComponent<AudioSource>();
        }

        public static void PlaySound(string sound)
        {
            _instance?.Play(sound);
        }

        public static void PlayButtonSound(GameObject button)
        {
            PlaySound(BUTTON_SOUND);
        }

        public void StartMusic(string music)
        {
            if (string.IsNullOrEmpty(music) || music == NONE) return;
            _music.clip = Resources.Load<AudioClip>(CLIPS_PATH + music);
            // The clip is assigned even while music is off, so a later ToggleMusic(true) plays it.
            if (IsMusicOn) _music.Play();
        }

        public void StartMusic()
        {
            StartMusic(DEFAULT_MUSIC);
        }

        public void Play(string sound)
        {
            if (!IsSoundOn || string.IsNullOrEmpty(sound) || sound == NONE) return;
            // Example: after MuteSound("x", 2), "x" plays twice (counter 2 to 1 to 0) and is then
            // skipped.
            if (_playsBeforeMute.TryGetValue(sound, out int playsLeft))
            {
                if (playsLeft <= 0) return;
                _playsBeforeMute[sound] = playsLeft - 1;
            }
            _sounds.PlayOneShot(Resources.Load<AudioClip>(CLIPS_PATH + sound));
        }

        /// <summary>
        /// An unsaved key reads as 1, so music is on by default; IsSoundOn works the same way.
        /// </summary>
        public bool IsMusicOn { get { return PlayerPrefs.GetInt(MUSIC_ON_KEY, 1) == 1; } }

        public void ToggleMusic(bool isOn)
        {
            SetInt(MUSIC_ON_KEY, isOn ? 1 : 0);
            if (isOn) _music.Play();
            else _music.Stop();
        }

        public float MusicVolume
        {
            // The volume is stored as invariant-culture text, so "0.5" reads back the same on any
            // device locale.
            get { return float.Parse(PlayerPrefs.GetString(MUSIC_VOLUME_KEY, "1"), CultureInfo.InvariantCulture); }
            set
            {
                PlayerPrefs.SetString(MUSIC_VOLUME_KEY, value.ToString(CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
                _music.volume = value;
            }
        }

        public bool IsSoundOn { get { return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1; } }

        public void ToggleSound(bool isOn)
        {
            // Only the saved switch changes; Play checks it on each call, and a one-shot already
            // playing is not stopped.
            SetInt(SOUND_ON_KEY, isOn ? 1 : 0);
        }

        public void MuteSound(string soundName, int playCount = 0)
        {
            // The default count of 0 mutes the sound at once.
            _playsBeforeMute[soundName] = playCount;
        }

        public void UnMuteAllSounds()
        {
            _playsBeforeMute.Clear();
        }

        private static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }
    }
}
