/*
 * Starts the Facebook SDK and marks the app as activated. _initializationState guards Initialize:
 * a call while FB.Init is still pending is ignored, a call after the SDK is ready only activates
 * the app, and any other call starts FB.Init with OnInitComplete as its callback.
 */
using Facebook.Unity;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application {
	public class FacebookService : UnityEngine.MonoBehaviour, IFacebookService {
		InitializationState _initializationState;

		public void Initialize() {
			SBDebug.AddBreadcrumb("Facebook service: init, AppId=" + FacebookSettings.AppId);
			if (_initializationState != InitializationState.Initializing) {
				if (!FB.IsInitialized) {
					_initializationState = InitializationState.Initializing;
					FB.Init(SbsEnvironment.CurrentFacebookId, true, true, true, false, true, null, "en_US", null,
						OnInitComplete);
				} else {
					FB.ActivateApp();
				}
			}
		}

		private void OnInitComplete() {
			if (FB.IsInitialized) {
				_initializationState = InitializationState.Initialized;
				FB.ActivateApp();
				SBDebug.AddBreadcrumb("Facebook service: initialized, activating app");
			} else {
				// On failure the state is reset, so a later Initialize call tries FB.Init again.
				_initializationState = InitializationState.NotInitialized;
				SBDebug.AddBreadcrumb("Facebook service: failed to initialize");
			}
		}
	}
}
