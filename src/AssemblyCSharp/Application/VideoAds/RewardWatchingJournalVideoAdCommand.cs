/*
 * Runs the reward flow after a journal video ad. It grants the reward, shows the reward dialog and
 * waits for it to close. If the player chose WatchMore, it plays another ad with input locked, and
 * when that ad ends fully it runs this same command again. The automatic coin display updates are
 * paused while the dialog is open, so the dialog can count the coins up itself.
 */
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class RewardWatchingJournalVideoAdCommand : AsyncCommand {
		[Inject] protected IBlockInputEngine _blockInputEngine;
		[Inject] protected IConfigService _configService;
		[Inject] protected alsanor.switchcraft.hub.HubSignals _hubSignals;

		protected override IEnumerator Run() {
			_hubSignals.autoUpdateCoins.Dispatch(false);
			
			var rewardCommand = _commandFactory.Get<RewardVideoAdCommand>();
			rewardCommand.Execute(RewardVideoAdCommand.Origin.Journal);	
			
			var showRewardCommand = _commandFactory.Get<alsanor.spiritbubbles.application.ShowModalDialogCommand<VideoAdsRewardRoot, VideoAdsRewardRoot.Result>>();
			yield return showRewardCommand.ExecuteAsync();
			
			_hubSignals.autoUpdateCoins.Dispatch(true);
			
			if (showRewardCommand.UserAction == VideoAdsRewardRoot.Result.WatchMore) {
				var blockInputToken = _blockInputEngine.LockInput("Watch more video ad");
				
				var showVideoCommand = _commandFactory.Get<ShowVideoAdCommand>();
				yield return showVideoCommand.ExecuteAsync("journal_more", _configService.GetConfig<VideoAdsConfig>().journal.rewardAmount);
				
				_blockInputEngine.UnlockInput(blockInputToken);
				
				// A Fail or Cancel result ends the chain with no further reward.
				if (showVideoCommand.Result == ShowVideoAdCommand.ShowResult.End) {
					yield return _commandFactory.Get<RewardWatchingJournalVideoAdCommand>().ExecuteAsync();
				}
			}
		}
	}
}
