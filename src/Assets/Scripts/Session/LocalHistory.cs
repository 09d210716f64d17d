/*
 * Lazily loads one static LocalHistorySerialized from a PlayerPrefs JSON string on first access
 * and writes it back on Save. When deserializing gives null, a new default instance is used.
 * Changes made through Instance persist only after Save is called.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class LocalHistory
    {
        private const string PLAYER_PREFS_LOCAL_HISTORY = "PLAYER_PREFS_LOCAL_HISTORY";

        private static LocalHistorySerialized _instance;

        public static LocalHistorySerialized Instance
        {
            get
            {
                if (_instance == null)
                {
                    string serializedHistory = PlayerPrefs.GetString(PLAYER_PREFS_LOCAL_HISTORY);
                    _instance = JsonUtility.FromJson<LocalHistorySerialized>(serializedHistory);
                    if (_instance == null)
                    {
                        _instance = new LocalHistorySerialized();
                    }
                }

                return _instance;
            }
        }

        public static void Save()
        {
            if (_instance != null)
            {
                string serializedHistory = JsonUtility.ToJson(_instance);
                PlayerPrefs.SetString(PLAYER_PREFS_LOCAL_HISTORY, serializedHistory);
                PlayerPrefs.Save();
            }
            else
            {
                SBDebug.LogError("Trying to write null LocalHistory");
            }
        }

        /// <summary>
        /// Calls to this method are kept only where the CI symbol is defined. It replaces the
        /// history with defaults and saves.
        /// </summary>
        [System.Diagnostics.Conditional("CI")]
        public static void CI_Reset()
        {
            _instance = new LocalHistorySerialized();
            Save();
        }

		/// <summary>
		/// Goes through Instance, so it loads the history first if needed, and writes everything
		/// back with Save at the end.
		/// </summary>
		public static void ResetLocalHistoryProgress()
		{
			Instance.hasShownNewSanFranciscoArt = true;
			Instance.hasSeenIntroComic = false;
			Instance.lastPlayedLevelId = -1;
			Instance.previousRoundId = null;
            Instance.ClearAllNewHatMarks();
			Save();
		}
    }
}
