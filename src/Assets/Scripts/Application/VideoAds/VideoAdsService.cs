namespace alsanor.switchcraft.application
{
	using System.Collections;
	using System.Collections.Generic;
	using FyberPlugin;
	using UnityEngine;
	using Alsanor.Signals;
	using alsanor.spiritbubbles;

	/// <summary>
	/// Controls the video ad state machine.
	/// Depends on Spirit Bubbles.
	/// </summary>
	/// <example>
	/// Add this service to your main entry point.
	/// <code>
	/// #if VIDEO_ADS
	/// _services.AddComponent<VideoAdsService>();
	/// #endif
	/// </code>
	/// </example>
	public class VideoAdsService : MonoBehaviour, IInjectable, IVideoAdsService {
		/// <summary>
		/// Video state enum holding the vide state.
		/// </summary>
		public enum State {
			Idle,
			WarmingUpMediation,
			RefreshingOffers,
			OffersAvailable,
			OffersUnavailable,
			AbortedOffer,
			CompletedOffer,
			Error,
			DeviceBlacklisted
		}

		private const string RESULT_CLOSE_FINISHED = "CLOSE_FINISHED";
		private const string RESULT_CLOSE_ABORTED = "CLOSE_ABORTED";
		private const string RESULT_ERROR = "ERROR";
		private const int FYBER_NATIVE_EXCEPTION_AMOUNT_FLUSH = 5;
		private const string FYBER_PARAMETER_WARM_UP_MEDIATORS_TIME = "pub0";
		private const int WARM_UP_MEDIATORS_TIME_SECONDS = 10;

		/// <summary>
		/// An reference to the video ad settings.
		/// </summary>
		private Settings _settings;
		/// <summary>
		/// The current video ad.
		/// </summary>
		private Ad _videoAd;
		/// <summary>
		/// The current video state.
		/// </summary>
		private State _state;
		/// <summary>
		/// A list of devices for which the video ad display will be disabled.
		/// </summary>
		private List<string> _deviceBlacklist;
		/// <summary>
		/// Counts how many times a fatal NativeException has occurred since the last dump.
		/// </summary>
		private int _fyberNativeExceptionCounter;
		private string _fyberNativeExceptionsMessages = string.Empty;
		private bool _isInit;
		private int _warmUpMediatorTimeUsed;
		private bool _didRequestVideoWhileWarmingUp;

		/// <summary>
		/// This signal is dispatched any time there is a update to the video ad.
		/// </summary>
		private Signal<State> _videoAdsStatusUpdatedSignal = new Signal<State>();
		/// <summary>
		/// This signal is dispatched any time there is a update to the video ad.
		/// </summary>
		public Signal<State> VideoAdsStatusUpdatedSignal {
			get { return _videoAdsStatusUpdatedSignal; }
		}

		/// <summary>
		/// Listen to video ads state changes.
		/// </summary>
		void OnEnable() {
			FyberCallback.AdAvailable += OnAdAvailable;
			FyberCallback.AdNotAvailable += OnAdNotAvailable;
			FyberCallback.RequestFail += OnRequestFail;
			FyberCallback.AdStarted += OnAdStarted;
			FyberCallback.AdFinished += OnAdFinished;
			FyberCallback.NativeError += OnNativeError;
		}

		/// <summary>
		/// Remove the video ads state change listeners.
		/// </summary>
		void OnDisable() {
			FyberCallback.AdAvailable -= OnAdAvailable;
			FyberCallback.AdNotAvailable -= OnAdNotAvailable;
			FyberCallback.RequestFail -= OnRequestFail;
			FyberCallback.AdStarted -= OnAdStarted;
			FyberCallback.AdFinished -= OnAdFinished;
			FyberCallback.NativeError -= OnNativeError;
		}

		/// <summary>
		/// Initialises video ads functionality with a given blacklist.
		/// </summary>
		/// <param name="deviceBlacklist">A list of device models for which the ad is disabled.</param>
		public void Init(List<string> deviceBlacklist) {
			if (_isInit) {
				return;
			}

			SBDebug.AddBreadcrumb("VIDEO ADS : INIT");
			SetState(State.Idle);
			_deviceBlacklist = deviceBlacklist;

			//https://developer.fyber.com/hc/en-us/articles/115002554505
			//The App Id is the primary unique identifier for your app in Fyber SDK,
			//it can be obtained in the App Dashboard (see point 4 in Quick Start). You should
			//not include any sensitive user Personally Identifiable Information (PII) as first or
			//third party cookies or other persistent device identifiers with the App Id as
			//this app_id will be shared with third parties.
			_settings = Fyber.With("YOUR_FYBER_APP_ID")
							.WithUserId(Alsanor.Services.SBS.Authentication.GetUserContext().user_id)
							.WithSecurityToken("YOUR_FYBER_SECURITY_TOKEN")
							.Start();

			if (_settings != null) {
				_settings.NotifyUserOnReward(false);
				_settings.NotifyUserOnCompletion(false);
				_isInit = true;
				StartCoroutine(WarmUpMediation(WARM_UP_MEDIATORS_TIME_SECONDS));
			} else {
				SBDebug.LogError("VIDEO ADS : INITIALISATION FAILED");
			}
		}

		/// <summary>
		/// Starts a coroutine that waits <c>warmUpTime</c> seconds and sets the video ad state to <c>Idle</c>.
		/// This coroutine exists to accommodate the warm up initialisation time required by certain ad fill networks.
		/// </summary>
		/// <param name="warmUpTime">The amount of time to wait for the video ad service to pre-initialise (seconds).</param>
		/// <returns>A IEnumerator coroutine.</returns>
		private IEnumerator WarmUpMediation(int warmUpTime) {
#if CI
			// skip the warm up mediation for the savegame creator app.
			// it would be too slow otherwise.
			if (SBDebug.IsInsideTestHarness()) {
				yield break;
			}
#endif
			_warmUpMediatorTimeUsed = warmUpTime;
			SetState(State.WarmingUpMediation);

			yield return new WaitForSecondsRealtime(warmUpTime);

			// if still in warming up state
			if (_state == State.WarmingUpMediation) {
				// move to idle
				SetState(State.Idle);
			}

			// if the video ad service was asked to refresh in the mean time
			if (_didRequestVideoWhileWarmingUp) {
				// request the ad again
				Refresh();
			}
		}

		/// <summary>
		/// Checks the device for video ad offers.
		/// Each device must be dually blacklisted, according to both Unity and Fyber blacklists.
		/// Ordinarily, <c>shouldNotifyUserOnReward</c> is set to false as we want to reserve the choice
		/// to call Fyber SDK's VirtualCurrency API, when an ad reward is granted, to the developer.
		/// </summary>
		/// <param name="shouldNotifyUserOnReward">Whether Fyber SDK should process reward notifications.</param>
		public void Refresh(bool shouldNotifyUserOnReward = false) {
			// if warming up, wait
			if (_state == State.WarmingUpMediation) {
				_didRequestVideoWhileWarmingUp = true;
				return;
			}

			if (_deviceBlacklist != null && _deviceBlacklist.Contains(SystemInfo.deviceModel)) {
				SBDebug.AddBreadcrumb("VIDEO ADS : DON'T SHOW VIDEO ADS BECAUSE " + SystemInfo.deviceModel + " IS BLACKLISTED");
				SetState(State.DeviceBlacklisted);
				return;
			}
			if (_state == State.RefreshingOffers) {
				return;
			}
			SBDebug.AddBreadcrumb("VIDEO ADS : REFRESH USING DEVICE " + SystemInfo.deviceModel);
			SetState(State.RefreshingOffers);

			// tell the service we did warm up but it didn't ready anyway
			string warmUpMediatorsTime = _warmUpMediatorTimeUsed.ToString();
			VirtualCurrencyRequester virtualCurrencyRequester = VirtualCurrencyRequester.Create().NotifyUserOnReward(shouldNotifyUserOnReward);
			RewardedVideoRequester.Create().NotifyUserOnCompletion(shouldNotifyUserOnReward).WithVirtualCurrencyRequester(virtualCurrencyRequester).AddParameter(FYBER_PARAMETER_WARM_UP_MEDIATORS_TIME, warmUpMediatorsTime).Request();
		}

		/// <summary>
		/// Displays the current ad if there is one.
		/// </summary>
		public void ShowAd() {
			if (_videoAd != null) {
				_videoAd.Start();
				_videoAd = null;
			}
		}

		/// <summary>
		/// Returns the video ad state.
		/// </summary>
		/// <returns>The video ad state.</returns>
		public State GetState() {
			return _state;
		}

		private void OnAdAvailable(Ad ad) {
#if AD_TEST
			if (ad.IsTest) {
				Debug.Log("OnAdAvailable - it's a test ad");
			}
#endif
			if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
				_videoAd = ad;
				SetState(State.OffersAvailable);
			}
		}

		private void OnAdNotAvailable(AdFormat adFormat) {
			if (adFormat == AdFormat.REWARDED_VIDEO) {
				SetState(State.OffersUnavailable);
			}
		}

		private void OnRequestFail(RequestError error) {
			SBDebug.AddBreadcrumb("VIDEO ADS : REQUEST FAILED : " + error.Description);
			SetState(State.Error);
		}

		private void OnAdStarted(Ad ad) {
			if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
				SBDebug.AddBreadcrumb("VIDEO ADS : VIDEO AD STARTED");
			}
		}

		private void OnAdFinished(AdResult result) {
			if (result.AdFormat == AdFormat.REWARDED_VIDEO) {
				SBDebug.AddBreadcrumb("VIDEO ADS : AD FINISHED WITH RESULT : " + result.Message);
				if (result.Status == AdStatus.OK) {
					switch (result.Message) {
						case RESULT_CLOSE_ABORTED:
							SetState(State.AbortedOffer);
							break;

						case RESULT_CLOSE_FINISHED:
							SetState(State.CompletedOffer);
							break;

						default:
							SBDebug.AddBreadcrumb("VIDEO ADS : ERROR PLAYING VIDEO : " + result.Message);
							SetState(State.Error);
							break;
					}
				} else {
					SBDebug.LogError("VIDEO ADS : ERROR PLAYING VIDEO", result.Message);
					SetState(State.Error);
				}
			}
		}

		/// <summary>
		/// Sets the video state, and broadcasts a signal if the video state was different than the desired one.
		/// </summary>
		/// <param name="newState">The desired svideo state.</param>
		private void SetState(State newState) {
			if (newState != _state) {
				_state = newState;
				BroadcastState();
			}
		}

		/// <summary>
		/// Dispatches a <c>VideoAdsStatusUpdatedSignal</c> with the current video state.
		/// </summary>
		private void BroadcastState() {
			_videoAdsStatusUpdatedSignal.Dispatch(_state);
		}

		/// <summary>
		/// When a native exception occurs in Fyber, it can be relayed back via this callback.
		/// The causes of these exceptions vary. When a native exception occurs, it is most
		/// likely indicative of a flaw in the underlying ad network implementation, but
		/// can also be caused by a flaw in the developer's use of the SDK (for example,
		/// incorrectly constructing objects, passing illegal values, etc.)
		/// There are many events that could trigger these exceptions, among them but not limited
		/// to: a failure to create a Javascript context in the ad, unforeseen exception from
		/// within ad network SDK, etc.
		///</summary>
		private void OnNativeError(string message) {
			_fyberNativeExceptionCounter++;
			_fyberNativeExceptionsMessages += string.Format("{0} ", message);
			if (_fyberNativeExceptionCounter > FYBER_NATIVE_EXCEPTION_AMOUNT_FLUSH) {
				string logMessage = string.Format("VIDEO ADS : {0} NATIVE EXCEPTIONS OCCURED {1}", _fyberNativeExceptionCounter, _fyberNativeExceptionsMessages);
				SBDebug.LogWarning(logMessage);
				_fyberNativeExceptionsMessages = string.Empty;
				_fyberNativeExceptionCounter = 0;
			}
			// reset state - next try might succeed
			SetState(State.Error);
		}
	}
}
