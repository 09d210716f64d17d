// Stand-in for the maker's error reporting service (Alsanor.Services.ErrorAnalytics, .Internal): breadcrumbs,
// logged warnings and errors, and the exceptions Unity logs, each turned into a report that the game's updater
// may fill in. Nothing is sent: the reports are kept in ErrorAnalytics.reports.
using System;
using System.Collections.Generic;
using Alsanor.Services.ErrorAnalytics.Internal;
using UnityEngine;

namespace Alsanor.Services.ErrorAnalytics.Internal
{
    public class ParsedException
    {
        public string errorClass;
        public string errorMessage;
        public string stackTrace;
        public List<string> breadcrumbs;
        public Dictionary<string, object> meta;
    }

    public interface IParsedExceptionUpdater
    {
        void UpdateParsedException(ParsedException parsedException);
    }
}

namespace Alsanor.Services.ErrorAnalytics
{
    public static class ErrorAnalytics
    {
        public static readonly List<ParsedException> reports = new List<ParsedException>();
        public static readonly List<string> breadcrumbs = new List<string>();
        public static string environmentId, deviceId, sbsUserId;
        public static int sessions;

        static int maxBreadcrumbs = 50;
        static Action<ParsedException> exceptionCallback;
        static IParsedExceptionUpdater updater;
        static bool handling;

        /// <summary>Starts reporting for the environment; with catchUnityExceptions, the exceptions Unity logs are
        /// reported and handed to the exception callback.</summary>
        public static void Init(string environmentId, int maxBreadcrumbs, bool catchUnityExceptions)
        {
            ErrorAnalytics.environmentId = environmentId;
            ErrorAnalytics.maxBreadcrumbs = maxBreadcrumbs;
            Application.logMessageReceived -= OnLog;
            if (catchUnityExceptions) Application.logMessageReceived += OnLog;
        }

        public static void SetExceptionCallback(Action<ParsedException> callback) => exceptionCallback = callback;

        public static void SetParsedExceptionUpdater(IParsedExceptionUpdater parsedExceptionUpdater) => updater = parsedExceptionUpdater;

        public static void NotifyStart() => sessions++;

        public static void UpdateSbsInfo(string deviceId, string sbsUserId)
        {
            ErrorAnalytics.deviceId = deviceId;
            ErrorAnalytics.sbsUserId = sbsUserId;
        }

        public static void AddBreadcrumb(string breadcrumb)
        {
            breadcrumbs.Add(breadcrumb);
            if (breadcrumbs.Count > maxBreadcrumbs) breadcrumbs.RemoveAt(0);
        }

        static void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception || handling) return;
            handling = true;
            try
            {
                int colon = condition.IndexOf(": ", StringComparison.Ordinal);
                var report = Report(colon < 0 ? condition : condition.Substring(0, colon),
                    colon < 0 ? string.Empty : condition.Substring(colon + 2), stackTrace);
                exceptionCallback?.Invoke(report);
            }
            finally
            {
                handling = false;
            }
        }

        internal static ParsedException Report(string errorClass, string errorMessage, string stackTrace)
        {
            var report = new ParsedException
            {
                errorClass = errorClass, errorMessage = errorMessage ?? string.Empty,
                stackTrace = stackTrace ?? string.Empty, breadcrumbs = new List<string>(breadcrumbs),
                meta = new Dictionary<string, object> { { "environment", environmentId }, { "device_id", deviceId }, { "sbs_user_id", sbsUserId } },
            };
            try
            {
                updater?.UpdateParsedException(report);
            }
            catch (Exception)
            {
                // A failing updater leaves the report as it was: the report is still sent.
            }
            reports.Add(report);
            return report;
        }
    }

    public static class Log
    {
        public static void Warning(string errorType, string message) => ErrorAnalytics.Report(errorType, message, Environment.StackTrace);

        public static void Error(string errorType, string message) => ErrorAnalytics.Report(errorType, message, Environment.StackTrace);

        public static void Error(Exception exception, string message) =>
            ErrorAnalytics.Report(exception.GetType().Name, message + ": " + exception.Message, exception.StackTrace);
    }
}
