/*
 * Schedules the app's local notifications: a lives-refilled reminder and up to three retention
 * reminders, each sent to the local notification engine as a body text plus a delay from now.
 * Execute first checks that config and user progress exist, then picks emoji or plain texts once
 * and passes that choice down to every scheduling step. Retention times are local dates pushed
 * into the configured evening window, while the lives time comes from a UTC refill time. Lives
 * notifications go through a throttle that reads and writes LocalHistory; retention ones skip that
 * throttle. Both paths drop delays below the configured minimum unless CI speed-up is active.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using UnityEngine;

using Conditional = System.Diagnostics.ConditionalAttribute;

namespace alsanor.switchcraft.application
{
	/// <summary>
	/// Filled by injection; Execute needs every injected field set before it runs.
	/// </summary>
	public class ScheduleAllLocalNotificationsCommand : BaseCommand
	{
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected IUserSettingsService _userSettingsService;

        [Inject]
        protected ILocalNotificationServiceEngine _localNotificationServiceEngine;

		public ScheduleAllLocalNotificationsCommand() {}

        /// <summary>
        /// Local rather than UTC time is used so the evening window hours match the player's clock.
        /// </summary>
        private DateTime LocalNow
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// The emoji-capable text set, chosen over the plain set when the device reports emoji
        /// support.
        /// </summary>
        private static readonly string[] LIVES_FILLED_TEXT_WITH_EMOJI = new string[]
        {
            "Lives refilled! Time for class.",
        };

        private static readonly string[] LIVES_FILLED_TEXT_NO_EMOJI = new string[]
        {
            "Lives refilled! Time for class.",
        };

		/// <summary>
		/// Returns quietly, with only a warning, when config or progress is missing, so nothing is
		/// scheduled in that state.
		/// </summary>
		public void Execute()
        {
            if (!_configService.IsSetup())
            {
                SBDebug.LogWarning("config service is not ready");
                return;
            }

            UserProgress userProgress = _userDataModel.progress;

            if (userProgress == null)
            {
                SBDebug.LogWarning("userDataModel is null");
                return;
            }

            SBDebug.AddBreadcrumb("Scheduling notifications");
            // Errors from any scheduling step are logged rather than thrown, so a fault stops the
            // remaining steps but not the caller.
            try
            {
                bool areEmojiSupported = AndroidNotificationHelper.AreEmojiSupported();

                // Only the lives reminder honours the opt-out setting; retention reminders are
                // scheduled either way.
                if (!_userSettingsService.GetNotificationOptOutFor(NotificationReason.LivesRefilled))
                {
                    ScheduleLivesRefilledNotification(areEmojiSupported);
                }

                ScheduleRetentionNotifications(areEmojiSupported);
            }
            catch (Exception e)
            {
                SBDebug.LogError(e, "Error in ScheduleAllLocalNotificationsCommand");
            }
        }

        private void ScheduleLivesRefilledNotification(bool areEmojiSupported)
        {
            DateTime utcNow = DateTime.UtcNow;
            // The refill time is computed for the same utcNow used below, so the difference is the
            // exact wait until full lives.
            DateTime utcTimeOfRefill = _commandFactory.Get<CalculateLivesRefilledTimeCommand>().Execute(utcNow);

            TimeSpan timeToRefill = utcTimeOfRefill.Subtract(utcNow);

            // A negative span means the refill moment is already past, so no reminder is needed.
            if (timeToRefill.TotalSeconds < 0)
            {
                return;
            }

            ScheduleThrottledNotification(NotificationReason.LivesRefilled,
                RandomNotificationBody(areEmojiSupported ? LIVES_FILLED_TEXT_WITH_EMOJI : LIVES_FILLED_TEXT_NO_EMOJI),
                timeToRefill
            );
        }

        /// <summary>
        /// One entry is drawn at random for each retention notification, so the three reminders may
        /// repeat a text.
        /// </summary>
        private static readonly string[] RETENTION_TEXT_WITH_EMOJI = new string[]
        {
            "What happened to Rosemary Meridian?",
            "We forgive you for cutting class.",
            "Even Crystal's been asking about you.",
            "Can Crystal keep your cat?",
        };

        private static readonly string[] RETENTION_TEXT_NO_EMOJI = new string[]
        {
            "What happened to Rosemary Meridian?",
            "We forgive you for cutting class.",
            "Even Crystal's been asking about you.",
            "Can Crystal keep your cat?",
        };

        /// <summary>
        /// The three reminders are independent, each measured from now by its own configured day
        /// count.
        /// </summary>
        private void ScheduleRetentionNotifications(bool areEmojiSupported)
        {
            ScheduleFirstRetentionNotification(areEmojiSupported);
            ScheduleSecondRetentionNotification(areEmojiSupported);
            ScheduleThirdRetentionNotification(areEmojiSupported);
        }

        private void ScheduleFirstRetentionNotification(bool areEmojiSupported)
        {
            NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
            TimeSpan awayTimeSpan = TimeSpan.FromDays(config.retentionAfterDays);
            DateTime someTimeInTheFuture = LocalNow.Add(awayTimeSpan);
            DateTime eveningTimeInTheFuture = MoveToTheEvening(someTimeInTheFuture);

            // Unlike the second and third reminders, this one logs a warning when skipped; a time
            // equal to now is still passed on here.
            if (eveningTimeInTheFuture < LocalNow)
            {
                SBDebug.LogWarning("Retention notification would be in the past");
                return;
            }

            ScheduleRandomRetentionNotification(eveningTimeInTheFuture, areEmojiSupported);
        }

        private void ScheduleSecondRetentionNotification(bool areEmojiSupported)
        {
            NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
            TimeSpan awayTimeSpan = TimeSpan.FromDays(config.secondRetentionAfterDays);
            DateTime someTimeInTheFuture = LocalNow.Add(awayTimeSpan);
            DateTime eveningTimeInTheFuture = MoveToTheEvening(someTimeInTheFuture);

            if (eveningTimeInTheFuture > LocalNow)
            {
                ScheduleRandomRetentionNotification(eveningTimeInTheFuture, areEmojiSupported);
            }
        }

        private void ScheduleThirdRetentionNotification(bool areEmojiSupported)
        {
            NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
            TimeSpan awayTimeSpan = TimeSpan.FromDays(config.thirdRetentionAfterDays);
            DateTime someTimeInTheFuture = LocalNow.Add(awayTimeSpan);
            DateTime eveningTimeInTheFuture = MoveToTheEvening(someTimeInTheFuture);

            if (eveningTimeInTheFuture > LocalNow)
            {
                ScheduleRandomRetentionNotification(eveningTimeInTheFuture, areEmojiSupported);
            }
        }

        private void ScheduleRandomRetentionNotification(DateTime notificationDate, bool areEmojiSupported)
        {
            DateTime localNow = LocalNow;
            // LocalNow is read again here, so the delay is measured from this moment rather than
            // from when the date was built.
            TimeSpan deadline = notificationDate.Subtract(localNow);
            ScheduleNotification(RandomNotificationBody(areEmojiSupported ? RETENTION_TEXT_WITH_EMOJI : RETENTION_TEXT_NO_EMOJI), deadline);
        }

        private string RandomNotificationBody(string[] bodies)
        {
            // The int overload of Random.Range excludes the upper bound, so the index stays within
            // 0 to Length - 1.
            int randomIndex = UnityEngine.Random.Range(0, bodies.Length);
            return bodies[randomIndex];
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are removed unless the CI symbol is
        /// defined, leaving isInstant false.
        /// </summary>
        [Conditional("CI")]
        private void CI_InstantNotificationTime(ref TimeSpan timeSpan, ref bool isInstant)
        {
            isInstant = DebugOptions.Instance.isSpeedingUpNotifications;
            if (isInstant)
            {
                // The constructor takes days, hours, minutes and seconds, so days become minutes
                // and hours and minutes become seconds: 2 days 3 hours 15 minutes gives 2 minutes
                // and 1 + 30 + 15 = 46 seconds.
                timeSpan = new TimeSpan(0,0,timeSpan.Days,1 + (10*timeSpan.Hours) + timeSpan.Minutes);
            }
        }

		private void ScheduleNotification(string body, TimeSpan delay)
		{
            if (delay.TotalSeconds < 0)
            {
                SBDebug.LogError("Trying to schedule notification in the past",
                    "Delay (sec): " + delay.TotalSeconds + ", Body: " + body + "");
                return;
            }

            bool isInstant = false;
            //Linked in CI_InstantNotificationTime
            CI_InstantNotificationTime(ref delay, ref isInstant);

            // The minimum-delay check is skipped in instant mode so the shortened CI delays are
            // not dropped.
            if (!isInstant)
            {
                NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
                TimeSpan minimumDelay = TimeSpan.FromSeconds(config.minimumDelayInSeconds);
                // Delays shorter than the configured minimum are dropped silently instead of
                // firing almost at once.
                if (delay < minimumDelay)
                {
                    return;
                }
            }

			_localNotificationServiceEngine.ScheduleNotification(body, delay);
		}

        private void ScheduleThrottledNotification(NotificationReason reason, string body, TimeSpan delay)
        {
            if (delay.TotalSeconds < 0)
            {
                SBDebug.LogError("Trying to schedule notification in the past",
                    "Reason: " + reason + " delay (sec): " + delay.TotalSeconds + "");
                return;
            }

            bool isInstant = false;
            //Linked in CI_InstantNotificationTime
            CI_InstantNotificationTime(ref delay, ref isInstant);

            if (!isInstant)
            {
                NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
                TimeSpan minimumThrottling = TimeSpan.FromMinutes(config.defaultThrottlingInMinutes);
                DateTime lastTime = LocalHistory.Instance.GetNotificationFiredTimeStamp(reason);
                if (lastTime != LocalHistorySerialized.Constants.INVALID_TIMESTAMP)
                {
                    // Skips when the fire time falls inside the throttle window after the last
                    // fired time: with 60 minutes of throttling, last fired at 10:00, now 10:20
                    // and a 30-minute delay, 11:00 is later than 10:50, so nothing is scheduled.
                    if (lastTime.Add(minimumThrottling) > LocalNow.Add(delay))
                    {
                        return;
                    }
                }

                TimeSpan minimumDelay = TimeSpan.FromSeconds(config.minimumDelayInSeconds);
                if (delay < minimumDelay)
                {
                    return;
                }
            }

            // The history is updated and saved only after a successful schedule, so skipped
            // reminders leave no record.
            _localNotificationServiceEngine.ScheduleNotification(body, delay);
            LocalHistory.Instance.OnScheduleNotification(reason, delay);
            LocalHistory.Save();
        }

		private DateTime MoveToTheEvening(DateTime dateTime)
		{
            NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
			return MoveToWindow(dateTime, config.eveningStartHour, config.eveningEndHour);
		}

		private DateTime MoveToTheMorning(DateTime dateTime)
		{
            NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
            return MoveToWindow(dateTime, config.morningStartHour, config.morningEndHour);
		}

		/// <summary>
		/// Times already inside the window are returned unchanged; others get whole-day date and
		/// minutes kept but the hour replaced by a random fractional hour between startHour and
		/// endHour - 1. For a 19–23 window, 14:30 with random 20.5 becomes 14:30 + 6.5 hours =
		/// 21:00.
		/// </summary>
		private DateTime MoveToWindow(DateTime dateTime, int startHour, int endHour)
		{
			DateTime eveningTimeInTheFuture = dateTime;
			int hour = eveningTimeInTheFuture.Hour;

            float randomHour = UnityEngine.Random.Range(startHour, (float) endHour - 1.0f);
			if (hour < startHour)
			{
				eveningTimeInTheFuture = eveningTimeInTheFuture.AddHours(randomHour - hour);
			}
			else if (hour >= endHour)
			{
				// For an hour at or past endHour the offset is negative, so the time moves back to
				// earlier in the same day.
				eveningTimeInTheFuture = eveningTimeInTheFuture.AddHours(randomHour - hour);
			}

			return eveningTimeInTheFuture;
		}
	}
}
