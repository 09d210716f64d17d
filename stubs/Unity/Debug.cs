// Stand-in for UnityEngine.Debug, LogType and UnityException: messages go to the player log (standard error
// here, or the writer a host or test sets) and to Application.logMessageReceived, as in Unity.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        /// <summary>Where the player log goes.</summary>
        public static TextWriter logWriter = Console.Error;

        public static void Log(object message) => Send(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Send(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Send(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Send(LogType.Warning, message);
        public static void LogError(object message) => Send(LogType.Error, message);
        public static void LogError(object message, Object context) => Send(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context) =>
            Send(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        static void Send(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            logWriter?.WriteLine(type == LogType.Log ? text : type + ": " + text);
            if (type == LogType.Exception) logWriter?.WriteLine(stackTrace);
            Application.Report(text, stackTrace ?? "", type);
        }
    }
}
