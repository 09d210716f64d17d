// Stand-in for UnityEngine.Application, RuntimePlatform, Screen, ScreenOrientation, SleepTimeout and SystemInfo:
// the player's platform, folders, frame rate and device, as the host sets them; OpenURL and Quit are recorded, not done.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The platform the player runs as; the host sets it.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor => platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor;
        public static bool isPlaying => true;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "switchcraft");
        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The addresses the game asked to open, in order.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        public static void OpenURL(string url) => openedUrls.Add(url);

        /// <summary>Set when the game asks to quit; the host ends its loop.</summary>
        public static bool quitRequested { get; set; }

        public static void Quit() => quitRequested = true;

        /// <summary>Hands a log message to the listeners; one that throws does not stop the player, as in Unity.</summary>
        internal static void Report(string condition, string stackTrace, LogType type)
        {
            foreach (LogCallback listener in logMessageReceived?.GetInvocationList() ?? new Delegate[0])
            {
                try { listener(condition, stackTrace, type); }
                catch (Exception e) { Debug.logWriter?.WriteLine("Exception in a log listener: " + e); }
            }
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in device";
    }
}
