/*
 * Holds the journal's daily video-ad count and the time its caps next reset, exposing both
 * read-only through getters; ResetDailyCounters clears the count but does not move the reset time.
 */
namespace alsanor.switchcraft.application
{
	using System;
	using alsanor.spiritbubbles;

	public class VideoAdsInventory : IVideoAdsInventoryReadonly
	{
		public DateTime nextVideoAdCapsResetTime;

		//Journal
		public int journalVideoAdsToday = 0;

		public void ResetDailyCounters()
		{			
			journalVideoAdsToday = 0;
		}

		public DateTime GetNextVideoAdCapsResetTime()
		{
			return nextVideoAdCapsResetTime;
		}

		public int GetJournalVideoAdsToday()
		{
			return journalVideoAdsToday;
		}
	}
}
