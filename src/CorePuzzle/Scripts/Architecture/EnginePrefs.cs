/*
 * Keeps engine settings as one JSON string in PlayerPrefs; SwitchToPlayback loads or creates the
 * shared instance, sets the playback path, then saves.
 */
using UnityEngine;

namespace PuzzleCore
{
	[System.Serializable]
	public class EnginePrefs
	{
		public const string EnginePrefsKey = "EnginePrefs";

		static EnginePrefs _instance;

		public string playbackPath;
		public string playbackURL;
		public float fastforwardTo;
		public float timeScale = 1f;
		public bool recordMode = true;

		public static void Save()
		{
			PlayerPrefs.SetString(EnginePrefsKey, JsonUtility.ToJson(_instance));
			PlayerPrefs.Save();
		}

		public static void SwitchToPlayback(string path)
		{
			string prefs = PlayerPrefs.GetString(EnginePrefsKey);
			// Reuses the cached instance first; stored JSON is read only when none is cached yet.
			_instance = _instance ?? (string.IsNullOrEmpty(prefs) ? new EnginePrefs() : JsonUtility.FromJson<EnginePrefs>(prefs));
			_instance.playbackPath = path;
			_instance.recordMode = false;
			Save();
		}
	}
}
