/*
 * Simulates the video ad service with timed coroutines. Init creates the status signal and must
 * run before any other call, because SetStatus dispatches on that signal. Refresh goes to
 * RefreshingOffers and, after _refreshTime seconds, to OffersAvailable or OffersUnavailable
 * depending on availableVideoCount. ShowAd reports CompletedOffer after three real seconds and
 * then uses up one video.
 */
using System.Collections;
using System.Collections.Generic;
using Alsanor.Signals;
using UnityEngine;

namespace alsanor.switchcraft.application {
	public class MockVideoAdsService : MonoBehaviour, IVideoAdsService {
		public const int DEFAULT_AVAILABLE_VIDEOS = 5;

		VideoAdsService.State _state;
		public int availableVideoCount = DEFAULT_AVAILABLE_VIDEOS;
		private float _refreshTime = 2f;

		public void Init(List<string> deviceBlacklist) {
			VideoAdsStatusUpdatedSignal = new Signal<VideoAdsService.State>();
			SetStatus(VideoAdsService.State.Idle);
		}

		public void Refresh(bool shouldNotifyUserOnReward = false) {
			StartCoroutine(RefreshRoutine());
		}

		public void ShowAd() {
			StartCoroutine(ShowAdRoutine());
		}

		public VideoAdsService.State GetState() {
			return _state;
		}

		public Signal<VideoAdsService.State> VideoAdsStatusUpdatedSignal { get; private set; }

		IEnumerator ShowAdRoutine() {
			yield return new WaitForSecondsRealtime(3f);
			SetStatus(VideoAdsService.State.CompletedOffer);
			availableVideoCount--;
		}

		IEnumerator RefreshRoutine() {
			SetStatus(VideoAdsService.State.RefreshingOffers);
			yield return new WaitForSecondsRealtime(_refreshTime);
			SetStatus(availableVideoCount > 0 ? VideoAdsService.State.OffersAvailable : VideoAdsService.State.OffersUnavailable);
		}

		void SetStatus(VideoAdsService.State state) {
			_state = state;
			VideoAdsStatusUpdatedSignal.Dispatch(_state);
		}

		/// <summary>
		/// This method carries the CI conditional attribute, so calls to it compile only when the
		/// CI symbol is defined. Tests use it to force any state directly.
		/// </summary>
		[System.Diagnostics.Conditional("CI")]
		public void CI_SetStatus(VideoAdsService.State state) {
			SetStatus(state);
		}

		[System.Diagnostics.Conditional("CI")]
		public void CI_SetRefreshTime(float newRefreshTime) {
			_refreshTime = newRefreshTime;
		}
	}
}
