/*
 * Decides whether a journal video ad can be watched now, returning true only when the capped level
 * meets the unlock level, today's journal count is under the daily cap, and offers are available.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class CanWatchJournalVideoAdsCommand : BaseCommand {
		[Inject] protected IConfigService _configService;
		[Inject] protected UserDataModel _userDataModel;
		[Inject] protected IVideoAdsService _videoAdsService;

		public bool Execute() {
			// Runs before the count is read, so any daily reset it performs affects the cap check
			// below.
			_commandFactory.Get<CheckForDailyVideoAdCapsResetCommand>().Execute();
			var videoAdConfig = _configService.GetConfig<VideoAdsConfig>().journal;

			var currentCappedLevel = _commandFactory.Get<GetCurrentLevelCappedCommand>().Execute();
			bool isLevelRequirementSatisfied = currentCappedLevel >= videoAdConfig.unlockLevel;
			// Strict comparison: with dailyCap 3, counts 0 to 2 pass and 3 fails; a cap of 0
			// blocks every journal ad.
			bool isBelowDailyCap = _userDataModel.progress.videoAdsInventory.journalVideoAdsToday < videoAdConfig.dailyCap;
			bool isVideoAdAvailable = _videoAdsService.GetState() == VideoAdsService.State.OffersAvailable;

			return isLevelRequirementSatisfied && isBelowDailyCap && isVideoAdAvailable;
		}
	}
}
