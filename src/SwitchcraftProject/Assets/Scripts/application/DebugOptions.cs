/*
 * Debug settings persisted as JSON in PlayerPrefs. Instance loads them lazily on first access and
 * caches them, falling back to defaults when nothing is stored or parsing returns null. Callers
 * change fields on the cached object and then call Save to write it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class DebugOptionsSerialized
    {
        public bool isConversationEditingDisabled;
        public bool isPresentationMode;
        public bool isForcingBundledConfigs;
        public bool isSpeedingUpNotifications;
        public List<string> chapterIdsForcingUnmodifiedChapter = new List<string>();
    }

    public class DebugOptions
    {
        private const string PLAYER_PREFS_KEY = "SWITCHCRAFT_DEBUG_OPTIONS";

        private static DebugOptionsSerialized _instance;
        public static DebugOptionsSerialized Instance
        {
            get
            {
                if (_instance == null)
                {
                    string data = PlayerPrefs.GetString(PLAYER_PREFS_KEY);
                    if (!string.IsNullOrEmpty(data))
                    {
                        _instance = JsonUtility.FromJson<DebugOptionsSerialized>(data);
                    }
                    if (_instance == null)
                    {   // If there wasn't a previous save, or there was a previous save and couldn't be parsed.
                        _instance = new DebugOptionsSerialized();
                    }
                }
                return _instance;
            }
        }

        public static void Save()
        {
            // Save serializes the object cached by Instance, so only changes made to that cached
            // object are persisted.
            string json = JsonUtility.ToJson(_instance);
            PlayerPrefs.SetString(PLAYER_PREFS_KEY, json);
            // PlayerPrefs.Save writes the prefs to disk immediately instead of waiting for the
            // application to quit.
            PlayerPrefs.Save();
        }
    }
}
