/*
 * Saves and loads the user's state as JSON through Unity's JsonUtility, in a single file under
 * Application.persistentDataPath.
 */
using System;
using System.IO;
using UnityEngine;

namespace PuzzleCore
{
    public static class UserStateHelper
    {
        public const string FILENAME = "/user.json";

        /// <summary>
        /// A cached delegate, so callers can pass the save routine around without creating a new
        /// delegate each time.
        /// </summary>
        public static readonly Action<User.State> saveToDisk = SaveToDisk;

        public static string Serialize(User.State state)
        {
            return JsonUtility.ToJson(state);
        }

        public static User.State Deserialize(string json)
        {
            return JsonUtility.FromJson<User.State>(json);
        }

        private static void SaveToDisk(User.State state)
        {
            // A failed write is only logged as a warning. The exception does not reach the caller,
            // and the in-memory state is not changed.
            try
            {
                var json = Serialize(state);
                File.WriteAllText(Application.persistentDataPath + FILENAME, json);
            }
            catch (Exception exception)
            {
                Log.Warning("Saving user state failed " + exception);
            }
        }

        public static User.State LoadFromDisk()
        {
            var path = Application.persistentDataPath + FILENAME;
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                // A missing file or an empty one yields a new default State.
                if (string.IsNullOrEmpty(json))
                {
                    Log.Info("File read returned empty content for path " + path);
                    return new User.State();
                }
            
                return Deserialize(json);
            }
        
            Log.Info("Couldn't find user state, creating new one.");
            return new User.State();
        }
    }
}
