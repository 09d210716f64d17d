/*
 * Notification timing settings with defaults, such as 1440-minute (one day) throttling, retention
 * delays of 3, 13 and 30 days, and a five-level threshold for the iOS permission request.
 */
using System;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class NotificationsConfig
    {
        public int minimumDelayInSeconds = 60;

        public int defaultThrottlingInMinutes = 1440;

        public int retentionAfterDays = 3;

        public int secondRetentionAfterDays = 13;

        public int thirdRetentionAfterDays = 30;

        public int morningStartHour = 10;

        public int morningEndHour = 13;

        public int eveningStartHour = 18;

        public int eveningEndHour = 22;

        public int levelsBeatenForIOSPermissionsRequest = 5;
    }
}
