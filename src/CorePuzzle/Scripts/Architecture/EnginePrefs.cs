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
		}

		public static void SwitchToPlayback(string path)
		{
		}
	}
}
