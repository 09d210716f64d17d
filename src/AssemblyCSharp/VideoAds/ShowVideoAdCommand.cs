/*
 * Plays one video ad and waits for its outcome. ExecuteAsync stores the origin and the coin
 * amount, then starts Run. Run mutes the music, subscribes to the service's status signal and
 * calls ShowAd, then checks every frame until a result is set. After that it requests fresh offers
 * and restores the music volume. The first status update after subscribing decides the outcome: it
 * is mapped to End, Cancel or Fail and tracked together with the elapsed ad time.
 */
using System.Collections;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using UnityEngine;

namespace alsanor.spiritbubbles.application {
	public class ShowVideoAdCommand : BaseAsyncCommand {
		[Inject] protected IVideoAdsService _videoAdsService;
		[Inject] protected IAudioService _audioService;

		private string _origin;
		private int _netCoins;
		private bool _isShowingAd;
		private float _adStartTime;

		public enum ShowResult {
			End,
			Fail,
			Cancel,
		}

		public ShowResult Result { get; private set; }

		public Coroutine ExecuteAsync(string origin, int netCoins) {
			_origin = origin;
			_netCoins = netCoins;

			return StartCoroutine(Run());
		}

		private IEnumerator Run() {
			SBDebug.AddBreadcrumb("ShowVideoAdCommand: Starting");

			float oldMusicVolume = _audioService.MusicVolume;
			_audioService.MusicVolume = 0;
			_isShowingAd = true;
			_adStartTime = Time.realtimeSinceStartup;
			// The listener is added before ShowAd, so a status that ShowAd dispatches
			// synchronously is still received.
			_videoAdsService.VideoAdsStatusUpdatedSignal.AddListener(HandleVideoAdsStatusUpdated);
			
			Track("start");
			_videoAdsService.ShowAd();
			
			// The loop exits only after FinishShowingWithResult clears _isShowingAd, so Result is
			// always set when the coroutine moves on.
			while (_isShowingAd) {
				yield return null;
			}

			_commandFactory.Get<RefreshVideoAdsCommand>().Execute();
			_audioService.MusicVolume = oldMusicVolume;
			SBDebug.AddBreadcrumb("ShowVideoAdCommand: Finished");
		}

		private void HandleVideoAdsStatusUpdated(VideoAdsService.State newState) {
			// remove the listener, we don't want to be trigged a 2nd time 
			_videoAdsService.VideoAdsStatusUpdatedSignal.RemoveListener(HandleVideoAdsStatusUpdated);
			
			switch (newState) {
				case VideoAdsService.State.CompletedOffer:
					FinishShowingWithResult(ShowResult.End);
					break;
				case VideoAdsService.State.AbortedOffer:
					FinishShowingWithResult(ShowResult.Cancel);
					break;
				case VideoAdsService.State.OffersUnavailable:
				case VideoAdsService.State.Error:
				case VideoAdsService.State.DeviceBlacklisted:
					FinishShowingWithResult(ShowResult.Fail);
					break;
				default:
					FinishShowingWithResult(ShowResult.Fail);
					SBDebug.LogWarning("Unexpected VideoAdsService state while watching an ad", newState.ToString());
					break;
			}
		}


		void FinishShowingWithResult(ShowResult result) {
			switch (result) {
				case ShowResult.End:
					// Only the End result reports the coin amount. Start, fail and cancel track
					// zero.
					Track("end", _netCoins);
					break;
				case ShowResult.Fail:
					Track("fail");
					break;
				case ShowResult.Cancel:
					Track("cancel");
					break;
			}
			
			_isShowingAd = false;
			Result = result;
		}

		private void Track(string userAction, int netCoins = 0) {
			// Counts whole seconds since Run began, with the fraction cut off. For example, 12.8
			// seconds is tracked as 12.
			int adTime = (int) (Time.realtimeSinceStartup - _adStartTime);
			var trackingData = new VideoAdTrackingData {
				adTime = adTime,
				origin = _origin,
				provider = "fyber",
				userAction = userAction,
				netCoins = netCoins
			};
			_commandFactory.Get<TrackVideoAdCommand>().Execute(trackingData);
		}
	}
}
