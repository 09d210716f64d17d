/*
 * Plays the last hurrah sequence as a coroutine with player input locked, and credits coins for
 * each supergem hit it reports. When the sequence completes, the command unsubscribes, saves user
 * data and unlocks input, in that order.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class LastHurrahCommand : BaseAsyncCommand
    {
        [Inject]
        protected application.UserDataModel _userDataModel;

        [Inject]
        protected IBlockInputEngine _blockInputEngine;

        public const int COINS_REWARD_PER_LAST_HURRAH_HIT = 1;

        public UnityEngine.Coroutine ExecuteAsync()
        {
            var lastHurrah = PuzzleCore.Injector.Get<SwitchCraftLastHurrah>();
            lastHurrah.onHitSuperGem.AddListener(this.HandleHitSupergem);

            // The returned token is what later releases this lock.
            var blockInputToken = this._blockInputEngine.LockInput("Last Hurrah");

            PuzzleCore.Events e = PuzzleCore.Injector.Get<PuzzleCore.Events>();
            return this.StartCoroutine(Alsanor.Coroutines.Coroutines.OnComplete(e.LastHurrah(), () => {
                lastHurrah.onHitSuperGem.RemoveListener(this.HandleHitSupergem);

                // Saving here persists the coins added during the sequence.
                this._commandFactory.Get<application.SaveUserDataCommand>().Execute();
                this._blockInputEngine.UnlockInput(blockInputToken);
            }));
        }

        void HandleHitSupergem()
        {
            // For example, three hits add 3 coins.
            this._userDataModel.progress.coins += COINS_REWARD_PER_LAST_HURRAH_HIT;
        }
    }
}
