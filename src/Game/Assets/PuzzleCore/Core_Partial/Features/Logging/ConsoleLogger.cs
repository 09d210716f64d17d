/*
 * Sends log messages to the Unity console, choosing Debug.Log, LogError or LogWarning by severity.
 */
using UnityEngine;


namespace PuzzleCore
{
    public class ConsoleLogger : Feature
    {
        /// <summary>
        /// Each handler passes its message on unchanged, making one Unity call per message.
        /// </summary>
        public void OnLogInfo(string message)
        {
            Debug.Log(message);
        }

        public void OnLogError(string message)
        {
            Debug.LogError(message);
        }

        public void OnLogWarning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
