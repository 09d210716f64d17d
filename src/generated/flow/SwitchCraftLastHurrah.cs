/*
 * Adapts the base last hurrah for this game. When it starts, the objective list is hidden and the
 * refreshed coins panel is shown. When its coroutine completes, the panels switch back. Each super
 * gem hit dispatches onHitSuperGem and starts a coin flight from the gem's position.
 * WaitForSupergemHitsResolved hands back the most recently started flight.
 */
using PuzzleCore;
using PuzzleCore.switchcraft;
using Alsanor.Coroutines;
using Alsanor.Signals;

namespace alsanor.switchcraft.gameplay
{
    public class SwitchCraftLastHurrah : PuzzleCore.LastHurrah
    {
        [Inject]
        private SwitchCraftLastHurrahView switchCraftLastHurrahView;

        [Inject]
        private ObjectiveListView objectiveListView;

        [Inject]
        private alsanor.switchcraft.application.CoinsPanel coinsPanel;

        [Inject]
        private alsanor.switchcraft.gameplay.GameplayPuzzleCoreFlow gameplayPuzzleCoreFlow;

        /// <summary>
        /// Holds only the last started flight, because each hit replaces it. It stays null until
        /// the first hit.
        /// </summary>
        private System.Collections.IEnumerator flyCoin;

        public Signal onHitSuperGem = new Signal();

        /// <summary>
        /// The coin effect prefab is loaded later and cast to GameObject when a hit needs it.
        /// </summary>
        private AssetProxy<UnityEngine.GameObject> coinTemplate = AssetLoader.LoadLater<UnityEngine.GameObject>("FX/fx_coin", ".prefab");

        public override System.Collections.IEnumerator OnLastHurrah()
        {
            return base.OnLastHurrah().OnComplete(() =>
            {
                SwitchPanels(false);
            });
        }

        protected override void StartedLastHurrah()
        {
            SwitchPanels(true);
        }

        private void SwitchPanels(bool enableCoins)
        {
            objectiveListView.gameObject.SetActive(!enableCoins);
            if (enableCoins)
            {
                // Refreshed before the panel is shown, so it opens with the current coin count.
                coinsPanel.Refresh();
            }
            coinsPanel.gameObject.SetActive(enableCoins);
        }

        protected override void HitSuperGem(Entity superGem)
        {
            onHitSuperGem.Dispatch();
            flyCoin = switchCraftLastHurrahView.SpawnCoinAndFlyToCoinsPanel(superGem.position, (UnityEngine.GameObject)coinTemplate, config.spawnFxTimePerUnit).Start();
        }

        protected override System.Collections.IEnumerator WaitForSupergemHitsResolved()
        {
            return flyCoin;
        }

        public void OnLastHurrahRound(Entity[] superGems)
        {
            gameplayPuzzleCoreFlow.unmuteAllSounds.Dispatch();
            // Unmutes everything first, then mutes the bomb activation sound with a count of 3.
            gameplayPuzzleCoreFlow.muteSound.Dispatch("activateBombGem", 3);
        }
    }
}
