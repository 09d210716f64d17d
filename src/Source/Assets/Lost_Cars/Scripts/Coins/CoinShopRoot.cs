/*
 * Drives a modal coin screen: on construction it fills the coins panel from the shared user
 * progress, wires the close button to Dismiss and hides the debug buy button, while Configure only
 * picks the title.
 */
namespace alsanor.switchcraft.application
{
	using TMPro;
	using UnityEngine.UI;
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;

	public class CoinShopRoot : AnimatedModalSceneRoot
	{
		const int COINS_AMOUNT = 1000;

		public TextMeshProUGUI titleLabel;
		public CoinsPanel coinsPanel;
		public Button closeButton;

		public Button ci_buyButton;
		public TextMeshProUGUI ci_buyButtonLabel;

		[Inject]
		protected UserDataModel _userDataModel;
		[Inject]
		protected CommandFactory _commandFactory;

		public override void OnPostConstruct ()
		{
			base.OnPostConstruct();

			coinsPanel.Configure(_userDataModel.progress, true);

			closeButton.AddClickListener(Dismiss);

			ci_buyButton.gameObject.SetActive(false);
		}

		public void Configure(bool isOutOfCoins)
		{
			titleLabel.text = (isOutOfCoins) ? "Out of coins!" : "Coins";
		}

		/// <summary>
		/// Calls to this method are kept only in builds defining CI; the button then adds 1000
		/// coins, saves the progress and closes the screen.
		/// </summary>
		[System.Diagnostics.Conditional("CI")]
		void CI_EnableButton()
		{
			ci_buyButton.gameObject.SetActive(true);
			ci_buyButtonLabel.text = string.Format("Add {0} coins", COINS_AMOUNT);
			ci_buyButton.AddClickListener(() =>
			{
				_userDataModel.progress.coins += COINS_AMOUNT;
				_commandFactory.Get<SaveUserDataCommand>().Execute();
				Dismiss();
			});
		}
	}
}
