/*
 * Credits a watched ad according to its origin. For Journal it adds the configured reward to the
 * player's coins, counts one more journal view toward today's cap and saves user data. Any origin
 * without a case throws ArgumentOutOfRangeException.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class RewardVideoAdCommand : BaseCommand {
		public enum Origin {
			Journal
		}

		[Inject] protected UserDataModel _userDataModel;
		[Inject] protected IConfigService _configService;

		public void Execute(Origin origin) {
			switch (origin) {
				case Origin.Journal:
				{
					int rewardAmount = _configService.GetConfig<VideoAdsConfig>().journal.rewardAmount;
					_userDataModel.progress.coins += rewardAmount;
					_userDataModel.progress.videoAdsInventory.journalVideoAdsToday++;

					_commandFactory.Get<SaveUserDataCommand>().Execute();
					break;
				}
				default:
					throw new ArgumentOutOfRangeException("origin", origin, null);
			}
		}
	}
}
