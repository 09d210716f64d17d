/*
 * Manages device local notifications around the app's foreground and background cycle. Each start
 * or resume launches a routine that, after five real-time seconds, cancels and clears all
 * notifications and sets a flag. On pause the routine is stopped and, if the flag was set, the
 * signal is dispatched so listeners can schedule new notifications. ScheduleNotification posts one
 * notification with a fresh id.
 */
using System;
using System.Collections;
using UnityEngine;
using Alsanor.Notifications;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using Alsanor.Signals;

namespace alsanor.switchcraft.application
{
    public class LocalNotificationServiceEngine : MonoBehaviour, ILocalNotificationServiceEngine
    {
        private Coroutine _resumeRoutine;
        
        /// <summary>
        /// Cleared on every resume, so the signal fires on pause only if the app stayed in the
        /// foreground for the full five seconds. A pause after three seconds leaves both the
        /// existing notifications and this flag untouched.
        /// </summary>
        private bool _didCancelNotifications = false;

        private const string GAME_NAME = "Switchcraft";

        private readonly Signal _onShouldScheduleLocalNotifications = new Signal();

        private int _notificationId = 1;

        public Signal OnShouldScheduleLocalNotifications
        {
            get
            {
                return _onShouldScheduleLocalNotifications;
            }
        }

        private void Start()
        {
            SetupLogging();
            StartResumeRoutine();
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                _didCancelNotifications = false;
                StartResumeRoutine();
            }
            else
            {
                StopResumeRoutine();
                if (_didCancelNotifications)
                {
                    SBDebug.AddBreadcrumb("Should schedule local notifications");
                    _onShouldScheduleLocalNotifications.Dispatch();
                }
            }
        }

        private void SetupLogging()
        {
            NotificationLogger.LogLevel = LogLevel.Debug;
            // Debug messages are dropped and any level not listed is ignored, so only warnings and
            // errors reach the log.
            NotificationLogger.LogHandler += (LogLevel level, string s) =>
            {
                switch (level)
                {
                    case LogLevel.Debug:
                        return;
                    case LogLevel.Warning:
                        SBDebug.LogWarning(s);
                        break;
                    case LogLevel.Error:
                        SBDebug.LogError(s);
                        break;
                }
            };
        }

        private void StartResumeRoutine()
        {
            StopResumeRoutine();
            _resumeRoutine = StartCoroutine(ResumeRoutine());
        }

        private void StopResumeRoutine()
        {
            if (_resumeRoutine != null)
            {
                StopCoroutine(_resumeRoutine);
                _resumeRoutine = null;
            }
        }

        private IEnumerator ResumeRoutine()
        {
            // Realtime seconds keep counting when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(5f);
            ClearAllNotifications();
            _didCancelNotifications = true;
        }

        private void ClearAllNotifications()
        {
            NotificationService.CancelAll();
            NotificationService.ClearAll();
        }

        public void ScheduleNotification(string body, TimeSpan delay)
        {
            // Negative delays are dropped before an id is taken; a zero delay still schedules.
            if (delay.TotalSeconds < 0)
            {
                return;
            }

            // Ids start at 1 and grow by one per scheduled notification; clearing notifications
            // does not reset them.
            int id = _notificationId;
            ++_notificationId;

            NotificationSettings notificationSettings = new NotificationSettings
            {
                Id = id,
                FireDate = DateTime.Now.Add(delay),
                Body = body
            };
            notificationSettings.AndroidSettings.Title = GAME_NAME;
            notificationSettings.AndroidSettings.TickerText = "Switchcraft. " + body;
            notificationSettings.IOSSettings.BadgeCount = 1;

            NotificationService.Schedule(notificationSettings);
        }

        public void RequestPermissions()
        {
        }
    }
}
