// Stand-in for the maker's local notifications plugin (Alsanor.Notifications): the device's notification centre.
// Scheduled notifications are kept in NotificationService.notifications, for the host or a test to read.
using System;
using System.Collections.Generic;

namespace Alsanor.Notifications
{
    public enum LogLevel { Debug, Warning, Error }

    public static class NotificationLogger
    {
        public static LogLevel LogLevel = LogLevel.Warning;
        public static Action<LogLevel, string> LogHandler;

        internal static void Log(LogLevel level, string message)
        {
            if (level >= LogLevel) LogHandler?.Invoke(level, message);
        }
    }

    public class AndroidNotificationSettings
    {
        public string Title;
        public string TickerText;
    }

    public class IOSNotificationSettings
    {
        public int BadgeCount;
    }

    public class NotificationSettings
    {
        public int Id;
        public DateTime FireDate;
        public string Body;
        public AndroidNotificationSettings AndroidSettings = new AndroidNotificationSettings();
        public IOSNotificationSettings IOSSettings = new IOSNotificationSettings();
    }

    public static class NotificationService
    {
        public static readonly List<NotificationSettings> notifications = new List<NotificationSettings>();

        /// <summary>Schedules the notification; one with the same id is replaced.</summary>
        public static void Schedule(NotificationSettings settings)
        {
            notifications.RemoveAll(n => n.Id == settings.Id);
            notifications.Add(settings);
            NotificationLogger.Log(LogLevel.Debug, "Scheduled notification " + settings.Id + " for " + settings.FireDate + ": " + settings.Body);
        }

        public static void CancelAll()
        {
            int cancelled = notifications.RemoveAll(n => n.FireDate > DateTime.Now);
            NotificationLogger.Log(LogLevel.Debug, "Cancelled " + cancelled + " scheduled notifications");
        }

        public static void ClearAll()
        {
            int cleared = notifications.RemoveAll(n => n.FireDate <= DateTime.Now);
            NotificationLogger.Log(LogLevel.Debug, "Cleared " + cleared + " delivered notifications");
        }
    }
}
