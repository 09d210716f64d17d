// Stand-in for UnityEngine.PlayerPrefs: keys and values kept in a file under Application.persistentDataPath,
// written on Save, so that they survive a restart of the program.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
                return values;
            }
        }

        /// <summary>Forgets what is in memory, so the next read comes from the file (a restart of the player).</summary>
        internal static void Reload() => values = null;

        public static void SetString(string key, string value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = (long)value;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
