/*
 * Out-of-moves dialog that resolves as GiveUp or BuyExtraMoves. Give-up and back dismiss with
 * GiveUp. The buy button spends Price coins, saves user data and dismisses with BuyExtraMoves. If
 * coins fall short, the dialog stays open: it tracks an "open_coin_shop" event and shows the coin
 * shop modal.
 */
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using alsanor.switchcraft.application;
using System.Collections.Generic;

namespace alsanor.switchcraft.gameplay
{
	public class GameplayOutOfMovesDialogRoot : AnimatedModalSceneRoot<GameplayOutOfMovesDialogRoot.Result>
	{
        public enum Result
        {
            GiveUp,
            BuyExtraMoves
        }

		public Button giveUpButton;
        public Button buyExtraMovesButton;
		public TextMeshProUGUI extraMovesPriceLabel;

		[Inject]
		protected application.UserDataModel _userDataModel;

        [Inject]
        protected CommandFactory _commandFactory;

        [Inject]
        protected application.ITrackingService _trackingService;

		[Inject]
		protected application.IConfigService _configService;

		/// <summary>
		/// Read from GeneralConfig on every access, not cached.
		/// </summary>
		protected int Price { get { return this._configService.GetConfig<application.GeneralConfig>().extraMovesPrice; } }

        protected override bool HandleBackButton()
        {
            this.Dismiss(Result.GiveUp);
            return true;
        }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            giveUpButton.AddClickListener(() => { this.Dismiss(Result.GiveUp); });
            this.buyExtraMovesButton.AddClickListener(this.HandleBuyExtraMovesButton);

            // The label is set once after construction. It does not follow later config changes.
            this.extraMovesPriceLabel.text = string.Format("{0}", this.Price);
        }

        private void HandleBuyExtraMovesButton()
        {
            // Example: coins 120 and Price 100 leave 20 coins, saved before dismissing. With coins
            // 90 the shop opens, coins are unchanged and the dialog stays up.
            if (this._userDataModel.progress.coins >= this.Price) {
                this._userDataModel.progress.coins -= this.Price;
                this._commandFactory.Get<application.SaveUserDataCommand>().Execute();
                this.Dismiss(Result.BuyExtraMoves);
            }
            else {
                this.StartCoroutine(this.BuyMoreCoinsRoutine());
            }
        }

        private IEnumerator BuyMoreCoinsRoutine()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["param"] = "moves";
            this._trackingService.TrackGenericEvent("open_coin_shop", data);
            // The coin shop is configured with true. The routine waits for that modal to finish
            // but does not retry the purchase afterward.
            yield return this._commandFactory.Get<spiritbubbles.application.ShowModalDialogCommand<CoinShopRoot>>().ExecuteAsync((root) => {
                root.Configure(true);
                return null;
            }, null);
        }
	}
}
