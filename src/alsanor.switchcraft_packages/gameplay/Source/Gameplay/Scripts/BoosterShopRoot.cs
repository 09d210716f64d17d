/*
 * Modal shop screen for a single booster. Configure fills the coins panel, price, title,
 * description and icon from that booster's config entry. The buy button then either buys the
 * booster and closes the modal, or opens the coin shop. Configure must run before a buy click,
 * because HandleBuyButton reads the config entry it stores.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using TMPro;
using System.Collections;

namespace alsanor.switchcraft.gameplay
{
	public class BoosterShopRoot : AnimatedModalSceneRoot
	{
		public Button closeButton;
		public CoinsPanel coins;
		public TextMeshProUGUI priceLabel;
		public TextMeshProUGUI titleLabel;
		public TextMeshProUGUI descriptionLabel;
		public Image boosterIcon;
		public Button buyButton;

		[Inject]
		protected CommandFactory _commandFactory;

		[Inject]
		protected UserDataModel _userDataModel;

		[Inject]
		protected IConfigService _configService;

		[Inject]
		protected ITrackingService _trackingService;

		/// <summary>
		/// Set by Configure and read by HandleBuyButton.
		/// </summary>
		private BoostersConfig.BoostersConfigItem _currentBoosterConfig;

		public override void OnPostConstruct ()
		{
			base.OnPostConstruct ();
			closeButton.AddClickListener (Dismiss);
			buyButton.AddClickListener (HandleBuyButton);
		}

		public void Configure(PuzzleCore.Booster currentBooster)
		{
			coins.Configure (_userDataModel.progress, true);
			_currentBoosterConfig = _configService.GetConfig<BoostersConfig> ().GetBooster (currentBooster.type);
			priceLabel.text = _currentBoosterConfig.price.ToString();

			titleLabel.text = string.Format ("{0}", _currentBoosterConfig.name);
			descriptionLabel.text = string.Format ("{0}", _currentBoosterConfig.description);

			boosterIcon.sprite = currentBooster.GetSprite ();
		}

		void HandleBuyButton ()
		{
			// Buys only when the coins cover the price: 100 coins buys a booster priced at 100,
			// while 99 opens the coin shop instead.
			if (_userDataModel.progress.coins >= _currentBoosterConfig.price) {
				// Pre-game and in-game boosters go through different purchase commands, and the
				// modal is dismissed after either one.
				if (_currentBoosterConfig.isPreGame) {
					_commandFactory.Get<BuyPreGameBoosterCommand> ().Execute (_currentBoosterConfig);
				} else {
					_commandFactory.Get<BuyInGameBoosterCommand> ().Execute (_currentBoosterConfig);
				}
				Dismiss ();
			} else {
				StartCoroutine (BuyMoreCoinsRoutine ());
			}
		}

		IEnumerator BuyMoreCoinsRoutine()
		{
			// Records the coin-shop opening with "booster" as its parameter, then waits while the
			// coin shop modal is shown with Configure(true).
			_trackingService.TrackGenericEvent ("open_coin_shop", new System.Collections.Generic.Dictionary<string, object>() { { "param", "booster"} });
				yield return _commandFactory
				.Get<spiritbubbles.application.ShowModalDialogCommand<CoinShopRoot>>()
				.ExecuteAsync (root => 
					{
						root.Configure(true);
						return null;
					});
		}
	}
}
