using System;
using UnityEngine;

namespace alsanor.spiritbubbles
{
    /// <summary>The game's log: messages with optional details, errors with their exception, and breadcrumbs
    /// (the steps that led to an error), all through UnityEngine.Debug and handed on to the error service.</summary>
    public static class SBDebug
    {
        public static void AddBreadcrumb(string breadcrumb)
        {
            Debug.Log("Breadcrumb: " + breadcrumb);
            switchcraft.ErrorService.Instance.AddBreadcrumb(breadcrumb);
        }

        public static void LogWarning(string message, string details = null)
        {
            Debug.LogWarning(WithDetails(message, details));
            switchcraft.ErrorService.Instance.LogWarning(message, details);
        }

        public static void LogError(string message, string details = null)
        {
            Debug.LogError(WithDetails(message, details));
            switchcraft.ErrorService.Instance.LogError(message, details);
        }

        public static void LogError(Exception exception, string message)
        {
            Debug.LogError(WithDetails(message, exception.ToString()));
            switchcraft.ErrorService.Instance.LogError(exception, message);
        }

        /// <summary>Whether the game runs inside the savegame creator's test harness, which this program is not.</summary>
        public static bool IsInsideTestHarness()
        {
            return false;
        }

        static string WithDetails(string message, string details)
        {
            return string.IsNullOrEmpty(details) ? message : message + "\n" + details;
        }
    }
}
