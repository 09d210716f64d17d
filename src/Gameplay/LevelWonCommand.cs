/*
 * Async flow run when a level is won. It computes the coin reward, pays it with one story
 * currency, and tracks the round end and any level funnel steps. It then awaits LastHurrahCommand
 * to measure the coins gained there, awaits the victory dialog and finally leaves to the hub. Each
 * step runs only after the one before it finishes.
 */
using System.Collections;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class LevelWonCommand : AsyncCommand
    {
        [Inject]
        protected application.IConfigService _configService;

        [Inject]
        protected RoundModel _roundModel;

        [Inject]
        protected application.UserDataModel _userDataModel;

        protected override IEnumerator Run()
        {
            var config = this._configService.GetConfig<application.GeneralConfig>();
            // Example: normal 10 and hard extra 5 give 15 on a hard level and 10 otherwise.
            int coinsReward = config.levelCoinRewardNormal;
            // Captured before the awaits, so the flag passed to the dialog is the one used for the
            // reward.
            var wasLevelHard = this._roundModel.isLevelHard;
            if (wasLevelHard)
            {
                coinsReward += config.levelCoinRewardHardExtra;
            }

            this._commandFactory.Get<RewardUserForLevelWonCommand>().Execute(storyCurrencyReward: 1, coinsReward: coinsReward);
            this._commandFactory.Get<TrackEndOfRoundCommand>().Execute(EndOfRoundReason.Won);

            if (application.FunnelConstants.LEVEL_WIN.ContainsKey(this._roundModel.level)) {
                this._commandFactory.Get<application.TrackFunnelCommand>().Execute(application.FunnelConstants.LEVEL_WIN[this._roundModel.level]);
            }

            // The difference around the awaited command isolates its coins. Example: 200 before
            // and 230 after gives 30.
            var coinsBeforeLastHurrah = this._userDataModel.progress.coins;
            yield return this._commandFactory.Get<LastHurrahCommand>().ExecuteAsync();
            var coinsByLastHurrah = this._userDataModel.progress.coins - coinsBeforeLastHurrah;

            if (application.FunnelConstants.LEVEL_FINISH.ContainsKey(this._roundModel.level)) {
                this._commandFactory.Get<application.TrackFunnelCommand>().Execute(application.FunnelConstants.LEVEL_FINISH[this._roundModel.level]);
            }

            // The dialog gets the reward parts separately, not the summed coinsReward. Leaving to
            // the hub waits until this dialog completes.
            yield return this._commandFactory.Get<spiritbubbles.application.ShowModalDialogCommand<GameplayVictoryDialogRoot>>().ExecuteAsync((root) => {
                root.Configure(this._roundModel.level, 1, config.levelCoinRewardNormal, config.levelCoinRewardHardExtra, coinsByLastHurrah, wasLevelHard);
                return null;
            }, null);

            this._commandFactory.Get<GameplayLeaveToHubCommand>().Execute();
        }
    }
}
