/*
 * Applies a level-win reward. It first resolves the life at risk, then adds the story currency and
 * coins to user progress and saves once.
 */
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class RewardUserForLevelWonCommand : BaseCommand
    {
        [Inject]
        protected application.UserDataModel _userDataModel;

        public void Execute(int storyCurrencyReward, int coinsReward)
        {
            this._commandFactory.Get<application.ResolveLifeAtRiskCommand>().Execute(true, false);

            this._userDataModel.progress.storyProgress.currency += storyCurrencyReward;
            this._userDataModel.progress.coins += coinsReward;
            this._commandFactory.Get<application.SaveUserDataCommand>().Execute();
        }
    }
}
