/*
 * Wires application signals to handlers when constructed and removes them when deconstructed. Each
 * handler turns its signal into commands from the inherited command factory. Launch runs a
 * coroutine that awaits the config fetch and the force-update check, then runs the synchronous
 * setup commands in order, and finally awaits loading the hub. Hub, gameplay and reload requests
 * are acted on only while the context model reports a valid current context. Each of them
 * invalidates that context before starting its load command, so a request that arrives before the
 * context is valid again is refused with a warning. Context-finished notices are passed on to the
 * context model.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    /// <summary>
    /// Root controller for the complete application.
    /// Check this file to see how the game flow works.
    /// </summary>
    public class ApplicationController : BaseCommandController
    {
        #region Dependencies

        [Inject]
        protected ApplicationSignals _applicationSignals;

        [Inject]
        protected ICoroutineRunner _coroutineRunner;

        [Inject]
        protected ContextModel _contextModel;

        #endregion

        #region IController

        protected override void OnPostConstruct()
        {
            // Every listener added here has a matching RemoveListener in OnDeconstruct. Keep the
            // two lists in step.
            _applicationSignals.launchApplication.AddListener(HandleLaunchApplication);
            _applicationSignals.contextFinishedLoading.AddListener(HandleContextFinishedLoading);
            _applicationSignals.loadHub.AddListener(HandleLoadHub);
            _applicationSignals.loadGameplay.AddListener(HandleLoadGameplay);
            _applicationSignals.reloadGameplay.AddListener(HandleReloadGameplay);
        }

        protected override void OnDeconstruct()
        {
            _applicationSignals.launchApplication.RemoveListener(HandleLaunchApplication);
            _applicationSignals.contextFinishedLoading.RemoveListener(HandleContextFinishedLoading);
            _applicationSignals.loadHub.RemoveListener(HandleLoadHub);
            _applicationSignals.loadGameplay.RemoveListener(HandleLoadGameplay);
            _applicationSignals.reloadGameplay.RemoveListener(HandleReloadGameplay);
        }

        #endregion

        #region Signal Handlers

        public void HandleLaunchApplication()
        {
            _coroutineRunner.StartRoutine(LaunchRoutine());
        }

        private IEnumerator LaunchRoutine()
        {
            // Both steps are yielded on, so the setup commands below run only after the config
            // fetch and the force-update check complete.
            yield return _commandFactory.Get<ConfigServiceSwitchAndFetchCommand>().ExecuteAsync();
            yield return _commandFactory.Get<CheckForForceUpdateCommand>().ExecuteAsync();

            // These commands run synchronously, one after another in this order, before the hub
            // load begins.
            _commandFactory.Get<ApplicationReadyForTrackingCommand>().Execute();
            _commandFactory.Get<LoadUserDataCommand>().Execute();
            _commandFactory.Get<SetupBoostersStateCommand>().Execute();
            _commandFactory.Get<InitLevelModelCommand>().Execute();
            _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelStep.loading_100);
            _commandFactory.Get<InitVideoAdsCommand>().Execute();
            // Launch passes true here, while the hub request handler passes false.
            yield return _commandFactory.Get<LoadHubCommand>().ExecuteAsync(true);
        }

        private void HandleContextFinishedLoading(string contextName)
        {
            _contextModel.HandleContextFinishedLoading(contextName);
        }

        private void HandleLoadHub()
        {
            if (_contextModel.IsCurrentContextValid())
            {
                // Invalidated before the load starts, so further load requests are refused until
                // the context is valid again.
                _contextModel.InvalidateCurrentContext();
                // The asynchronous result is started but not yielded on here.
                _commandFactory.Get<LoadHubCommand>().ExecuteAsync(false);
            }
            else
            {
                SBDebug.LogWarning("Trying to load Hub with invalid context");
            }
        }

        private void HandleLoadGameplay(GameplayStartParameters startParameters)
        {
            if (_contextModel.IsCurrentContextValid())
            {
                _contextModel.InvalidateCurrentContext();
                _commandFactory.Get<LoadGameplayCommand>().ExecuteAsync(startParameters);
            }
            else
            {
                SBDebug.LogWarning("Trying to load Gameplay with invalid context");
            }
        }

        private void HandleReloadGameplay(GameplayStartParameters startParameters)
        {
            if (_contextModel.IsCurrentContextValid())
            {
                _contextModel.InvalidateCurrentContext();
                _commandFactory.Get<ReloadGameplayCommand>().ExecuteAsync(startParameters);
            }
            else
            {
                SBDebug.LogWarning("Trying to load Gameplay with invalid context");
            }
        }

        #endregion

        #region Debug settings
        /// <summary>
        /// Resets Unity's global time scale, undoing any slow or fast motion set elsewhere.
        /// </summary>
        public static void SetTimeScaleToOne()
        {
            Time.timeScale = 1.0f;
        }
        #endregion
    }
}
