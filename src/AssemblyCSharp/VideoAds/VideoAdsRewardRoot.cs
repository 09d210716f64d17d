/*
 * The modal dialog shown after a journal ad reward; it returns Close or WatchMore. On construction
 * it plays the reward reveal with input locked and starts a check every half second on whether
 * another ad can be offered. The Watch More button disappears once today's cap is reached; until
 * then it is enabled only while offers are available, and a spinner shows while they are not.
 * Either button flies coin icons into the coin panel while the panel counts up from the pre-reward
 * total, then dismisses the dialog with the chosen result.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace alsanor.switchcraft.application {
	public class VideoAdsRewardRoot : AnimatedModalSceneRoot<VideoAdsRewardRoot.Result> {
		public enum Result {
			Close,
			WatchMore,
		}

		public CoinsPanel coinsPanel;

		public Button claimRewardButton;
		public Button watchMoreButton;
		public CanvasGroup watchMoreButtonCanvasGroup;
		public UISpinner watchMoreButtonSpinner;
		
		[Header("Reward")]
		public Animation rewardRevealAnimation;
		public TextMeshProUGUI coinsRewardLabel;
		public Image coinsRewardImage;

		[Inject] protected UserDataModel _userDataModel;
		[Inject] protected IConfigService _configService;
		[Inject] protected ITrackingService _trackingService;
		[Inject] protected IVideoAdsService _videoAdsService;
		[Inject] protected CommandFactory _commandFactory;
		[Inject] protected FlyingIconOverlayEngine _flyingIconOverlayEngine;
		[Inject] protected IAudioService _audioService;

		private bool _isAnimating;

		private int RewardAmount {
			get { return _configService.GetConfig<VideoAdsConfig>().journal.rewardAmount; }
		}

		protected override bool HandleBackButton() {
			return false;
		}

		public override void OnPostConstruct() {
			base.OnPostConstruct();

			claimRewardButton.AddClickListener(HandleClaimReward);
			watchMoreButton.AddClickListener(HandleWatchMore);
			StartCoroutine(RevealRewardRoutine());
			StartCoroutine(CheckVideoAdsStatusRoutine());
		}

		private IEnumerator RevealRewardRoutine() {
			// Input stays locked until the reveal animation stops playing.
			var blockInputToken = _blockInputEngine.LockInput("reward reveal animation");
			// The coin panel stays hidden until a button is pressed. DismissAfterAnimatingReward
			// shows it again.
			coinsPanel.gameObject.SetActive(false);
			coinsRewardLabel.text = RewardAmount.ToString();
			rewardRevealAnimation.Play();
			while (rewardRevealAnimation.isPlaying) {
				yield return null;
			}
			_blockInputEngine.UnlockInput(blockInputToken);
		}
		
		private IEnumerator CheckVideoAdsStatusRoutine() {
			// A single WaitForSeconds instance is reused on every pass. It waits in scaled time.
			var waitForSeconds = new WaitForSeconds(0.5f);

			// Checking stops as soon as a dismiss animation starts, so the Watch More button is
			// not changed during that animation.
			while (!_isAnimating) {
				int dailyCap = _configService.GetConfig<VideoAdsConfig>().journal.dailyCap;
				// For example, with dailyCap 5, a count of 5 hides the button for good and ends
				// the check, while a count of 4 keeps the button.
				bool isDailyCapReached = _userDataModel.progress.videoAdsInventory.journalVideoAdsToday >= dailyCap;


				if (isDailyCapReached) {
					watchMoreButton.gameObject.SetActive(false);
					yield break;
				}
				
				bool canWatchVideos = _videoAdsService.GetState() == VideoAdsService.State.OffersAvailable;

				watchMoreButton.interactable = canWatchVideos;
				watchMoreButtonCanvasGroup.alpha = canWatchVideos ? 1f : 0.7f;
				watchMoreButtonSpinner.gameObject.SetActive(!canWatchVideos);
				
				yield return waitForSeconds;
			}		
		}

		private void HandleClaimReward() {
			StartCoroutine(DismissAfterAnimatingReward(Result.Close));
		}

		private void HandleWatchMore() {
			StartCoroutine(DismissAfterAnimatingReward(Result.WatchMore));
		}

		private IEnumerator DismissAfterAnimatingReward(Result result) {
			var blockInputToken = _blockInputEngine.LockInput("reward animation");
			// _isAnimating is set first, which ends CheckVideoAdsStatusRoutine at its next pass.
			_isAnimating = true;

			var flyingIconData = new FlyingIconOverlayEngine.Data {
				amount = 8,
				from = coinsRewardImage.transform.position,
				to = coinsPanel.coinsImage.transform.position,
				sprite = coinsRewardImage.sprite,
				fromScale = 1.6f,
				toScale = 1f,
			};

			// The reward is credited before this dialog opens, so subtracting RewardAmount gives
			// the starting count. For example, 1520 coins with a reward of 20 count up from 1500
			// to 1520.
			var oldCoins = _userDataModel.progress.coins - RewardAmount;
			var newCoins = _userDataModel.progress.coins;
			coinsPanel.gameObject.SetActive(true);
			// With DOTween's From(), the panel grows from scale 0 to its current scale over 0.3
			// seconds.
			coinsPanel.transform.DOScale(0f, 0.3f).From();
			// The count-up takes its timing from the flying icons, so the number rises as the
			// icons arrive.
			coinsPanel.AnimateFromTo(oldCoins, newCoins, flyingIconData.TimeFromFirstHitToLast, flyingIconData.FlyTime);
			yield return _flyingIconOverlayEngine.Animate(flyingIconData);
			yield return new WaitForSeconds(0.3f);
			_blockInputEngine.UnlockInput(blockInputToken);
			Dismiss(result);
		}
	}
}
