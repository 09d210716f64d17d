/*
 * Returns the next time the clock reaches refreshTimeHour:refreshTimeMinute after currentTime:
 * today if that moment is still ahead, otherwise tomorrow. For example, at 01:30 with hour 2 it
 * gives 02:00 today, and at exactly 02:00 it gives 02:00 tomorrow.
 */
using System;

namespace alsanor.switchcraft {
	public static class RefreshTimeHelper {
		public static DateTime NextRefreshTime(DateTime currentTime, int refreshTimeHour, int refreshTimeMinute = 0) {
			var targetRefreshTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, refreshTimeHour, refreshTimeMinute, 0);
			if (targetRefreshTime <= currentTime) {
				// target time expired, return next day
				targetRefreshTime = targetRefreshTime.AddDays(1);
			}
			return targetRefreshTime;
		}
	}
}
