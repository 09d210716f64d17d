/*
 * Read-only queries for the next video ad cap reset time and today's journal video ad count.
 */
namespace alsanor.switchcraft.application
{
	using System;

	public interface IVideoAdsInventoryReadonly
	{
		DateTime GetNextVideoAdCapsResetTime();
		int GetJournalVideoAdsToday();
	}
}
