using System;
using System.Collections.Generic;
using Versioning;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class LocalHistorySerialized 
    {
		public string firstInstalledVersion = Constants.INVALID_VERSION;

		public bool isInSafeModeAfterError = false;

		public bool wasFirstLoginRejected = false;

		/// <summary>
		/// Increased each time a session is started.
		/// </summary>
		public int sessionCount;

		/// <summary>
		/// Reset to 0 each time a session is started.
		/// </summary>
		public int roundsInCurrentSession;

		/// <summary>
		/// For uniquely identifying rounds.
		/// </summary>
		public string previousRoundId = null;

		/// <summary>
		/// Set to zero when the game crashes and used with sessionCount for normal session tracking.
		/// If -1 then there are no recorded crashes.
		/// </summary>
		public int sessionsSinceLastCrash = -1;

		/// <summary>
		/// Last level the user has played
		/// </summary>
		public int lastPlayedLevelId = -1;

		/// <summary>
		/// Set when the user has spent money this session. very seldom reset.
		/// </summary>
		public float amountOfSpentDollars = 0;

		/// <summary>
		/// Banner art shows on login but it uses assets that might not have been downloaded yet. So by default the old art shows, and only once all the assets are downloaded
		/// do we show the new art.
		/// Once we've shown the new art, it will become the new default.
		/// </summary>
		public bool hasShownNewSanFranciscoArt = false;

		public bool hasSeenIntroComic = true;

		public float averageCityLoadingScreenTime;
		public bool hasEnoughTimeToReadLoadingScreenHints = false;

		public bool hasSeenRateMeDialog = false;

		public bool hasSeenAgeGenderSurvey = false;

        public List<string> newlyUnlockedHats = new List<string>();

        #region Member Classes

        public class Constants
        {
			public const string INVALID_VERSION = "0.0.0";

            public static readonly DateTime INVALID_TIMESTAMP = DateTime.MinValue;
        }

        public class RateMeHistory
        {
            public DateTime lastShowedAt = Constants.INVALID_TIMESTAMP;
            public string versionWhereLastShowed = Constants.INVALID_VERSION;
            public bool didNotLikeCurrentVersion = false;

            public bool neverShowAgain = false;
            public bool forceTrigger = false;
        }

        public class NotificationHistory
        {
            public Dictionary<string, DateTime> lastFiredAt = new Dictionary<string, DateTime>(StringComparer.Ordinal);
            public Dictionary<string, DateTime> nextScheduledAt = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        }

        #endregion Member Classes

        #region Public Methods - Mutators

        public RateMeHistory rateMe = new RateMeHistory();

        public NotificationHistory notifications = new NotificationHistory(); 

        private DateTime GetNow()
        {
            return DateTime.Now;
        }

        public void OnStartSession()
        {
            // The app version may be changed due to app updates.
			if (firstInstalledVersion == Constants.INVALID_VERSION)
			{
				firstInstalledVersion = Versioning.Version.Load().ToString();
			}

            // Count session.
            sessionCount++;

            // Track sessions since last crash.
            if (sessionsSinceLastCrash >= 0)
            {
                sessionsSinceLastCrash++;
            }

            // Reset per session values.
            roundsInCurrentSession = 0;

            // Check if notification was being triggered while game was closed.
            // If it was, delete the schedule time stamp.
            CheckIfNotificationsWereFired();
        }

        public void OnStartRound(int levelId)
        {
            // Track rounds per session.
            roundsInCurrentSession++;

            // Track last played level so it can be highlighted on map.
            lastPlayedLevelId = levelId;
        }

        public void OnCrash()
        {
            sessionsSinceLastCrash = 0;
        }

        public bool ShouldRateMeBeConsideredUpdate()
        {
            bool updatedSinceLast = false;

            Versioning.Version currentVersion = Versioning.Version.Load();
            string versionWhenLastShowed = this.rateMe.versionWhereLastShowed;

            if (versionWhenLastShowed != Constants.INVALID_VERSION)
            {
                // Check if current version is higher than the one where we stored a rate me trigger.
                Versioning.Version lastShownVersion = Versioning.Version.GetVersionFromString(versionWhenLastShowed);
                if (lastShownVersion.IsLowerThan(currentVersion))
                {
                    updatedSinceLast = true;
                }
            }

            return updatedSinceLast;
        }

        public void OnShowRateMe()
        {
            rateMe.forceTrigger = false;

            Versioning.Version currentVersion = Versioning.Version.Load();

            bool constitutesUpdate = ShouldRateMeBeConsideredUpdate();
            if (constitutesUpdate)
            {
                rateMe.didNotLikeCurrentVersion = false;
            }

            rateMe.lastShowedAt = GetNow();
            rateMe.versionWhereLastShowed = currentVersion.ToString();
        }

        public void OnForceTriggerRateScreen()
        {
            rateMe.forceTrigger = true;
        }

        public void AddAmountOfDollarsSpent(float amount)
        {
            amountOfSpentDollars += amount;
        }

        private void CheckIfNotificationsWereFired()
        {
            List<string> schedulesToRemove = new List<string>();
            DateTime now = GetNow();

            foreach (var schedule in notifications.nextScheduledAt)
            {
                if (schedule.Value < now)
                {
                    notifications.lastFiredAt[schedule.Key] = schedule.Value;
                    schedulesToRemove.Add(schedule.Key);
                }
            }

            foreach (string reason in schedulesToRemove)
            {
                notifications.nextScheduledAt.Remove(reason);
            }
        }

        public void OnScheduleNotification(NotificationReason reason, TimeSpan delay)
        {
            DateTime now = GetNow();

            notifications.nextScheduledAt[reason.ToString()] = now.Add(delay);
        }

        public DateTime GetNotificationFiredTimeStamp(NotificationReason reason)
        {
            string reasonName = reason.ToString();
            if (notifications.lastFiredAt.ContainsKey(reasonName))
            {
                return notifications.lastFiredAt[reasonName];
            }
            return Constants.INVALID_TIMESTAMP;
        }

        public void MarkHatNew(string id)
        {
            if (!string.IsNullOrEmpty(id) && !newlyUnlockedHats.Contains(id))
            {
                newlyUnlockedHats.Add(id);
            }
        }

        public bool IsHatNewlyUnlocked(string id)
        {
            return !string.IsNullOrEmpty(id) && newlyUnlockedHats.Contains(id);
        }

        public void MarkHatSeen(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                newlyUnlockedHats.RemoveAll(x => x == id);
            }
        }

        public bool IsAnyHatNewlyUnlocked()
        {
            return newlyUnlockedHats.Count > 0;
        }

        public void ClearAllNewHatMarks()
        {
            newlyUnlockedHats.Clear();
        }

        #endregion Public Methods - Mutators
    }
}
