/*
 * Resets the daily video ad counters once the stored reset time has passed. It then schedules the
 * next reset through RefreshTimeHelper at the configured hour and saves user data. It compares
 * against DateTime.Now, the local time, so the hour in the config is a local hour.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class CheckForDailyVideoAdCapsResetCommand : BaseCommand {
		[Inject] protected UserDataModel _userDataModel;
		[Inject] protected IConfigService _configService;

		public void Execute() {
			var currentTime = DateTime.Now;
			var videoAdsInventory = _userDataModel.progress.videoAdsInventory;
			
			if (videoAdsInventory.GetNextVideoAdCapsResetTime() <= currentTime) {
				var videoAdsMasterConfig = _configService.GetConfig<VideoAdsConfig>();
				var nextTimeToResetDailyCounters = RefreshTimeHelper.NextRefreshTime(currentTime, videoAdsMasterConfig.dailyRefreshTimeHour);
				
				videoAdsInventory.ResetDailyCounters();
				// The next reset is stored before the save, so one save persists both the counters
				// and the new time.
				videoAdsInventory.nextVideoAdCapsResetTime = nextTimeToResetDailyCounters;
				
				_commandFactory.Get<SaveUserDataCommand>().Execute();
			}
		}
	}
}
