/*
 * Modal shop screen for lives. It shows the current lives, the coins and the configured refill
 * price. If the player has enough coins, refill deducts the price, saves, tops lives up to
 * livesMax and dismisses with Result.Refill. Otherwise it opens the coin shop on top and stays
 * open. The close button and the back button both dismiss with Result.Close.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class LivesShopRoot 
        : AnimatedModalSceneRoot<LivesShopRoot.Result>
    {
        #region Result

        /// <summary>
        /// Outcome handed to whoever awaits the modal. TrySpendingLifeCommand reads it to learn
        /// whether lives were bought.
        /// </summary>
        public enum Result
        {
            Close,
            Refill
        }

        #endregion Result

        public LivesPanel livesPanel;
        public CoinsPanel coinsPanel;
        public Button closeButton;
        public Button refillLivesButton;
        public TextMeshProUGUI refillPriceLabel;
        #region Injected Properties

        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected CommandFactory _commandFactory;
        [Inject] protected IConfigService _configService;
        [Inject] protected ITrackingService _trackingService;

        #endregion 

        #region AnimatedModalSceneRoot Overrides

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            // Configure
            livesPanel.Configure(_userDataModel.progress.lives, _configService.GetConfig<GeneralConfig>().livesMax);
            coinsPanel.Configure(_userDataModel.progress, true);

            // Set up prices
            int refillPrice = _configService.GetConfig<GeneralConfig>().livesRefillPrice;
            refillPriceLabel.text = string.Format("{0}", refillPrice);

            // Add Listeners
            closeButton.AddClickListener(() => Dismiss(Result.Close));
            refillLivesButton.AddClickListener(HandleRefillLives);
        }

        protected override bool HandleBackButton()
        {
            Dismiss(Result.Close);
            return true;
        }

        #endregion // AnimatedModalSceneRoot Overrides

        #region Event Handlers

        private void HandleRefillLives()
        {
            int refillPrice = _configService.GetConfig<GeneralConfig>().livesRefillPrice;

            // The price is read from config again on each click. Equal coins and price is enough:
            // 100 coins buys a 100-coin refill and leaves 0.
            bool hasEnoughCoins = _userDataModel.progress.coins >= refillPrice;
            if (hasEnoughCoins)
            {
                SpendCoins(refillPrice);
                RefillLives();
            }
            else
            {
                StartCoroutine(CoinShopRoutine());
            }
        }

        #endregion

        private void SpendCoins(int price)
        {
            _userDataModel.progress.coins -= price;
            _commandFactory.Get<SaveUserDataCommand>().Execute();
        }

        private void RefillLives()
        {
            int max = _configService.GetConfig<GeneralConfig>().livesMax;
            // Each AddLifeCappedCommand call adds one life and saves, so refilling from 0 to a cap
            // of 5 runs five times with five saves. The loop ends because the command adds lives
            // only while the amount is below max.
            while(_userDataModel.progress.lives.amount < max)
            {
                _commandFactory.Get<AddLifeCappedCommand>().Execute();
            }

            Dismiss(Result.Refill);
        }

        #region Coin Shop 

        private IEnumerator CoinShopRoutine()
        {
            Dictionary<string, object> data = new Dictionary<string, object> { { "param", "lives" } };
            _trackingService.TrackGenericEvent("open_coin_shop", data);

            var showShop = _commandFactory.Get<ShowModalDialogCommand<CoinShopRoot>>();
            // Waits until the coin shop modal finishes. This routine does not dismiss the lives
            // shop, so the player can press refill again afterwards.
            yield return showShop.ExecuteAsync(root => { root.Configure(true); return null; });
        }

        #endregion
    }
}
