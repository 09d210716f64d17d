/*
 * Loads the hub as a coroutine behind the loading screen: it syncs user data, authenticates,
 * fetches config, checks for a forced update, loads the "Hub" context scene and waits for HubRoot
 * startup.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.hub;

namespace alsanor.switchcraft.application {
    public class LoadHubCommand : BaseAsyncCommand {
        [Inject] protected ApplicationContext _applicationContext;
        public Coroutine ExecuteAsync(bool isApplicationLaunch) {
            return StartCoroutine(Run(isApplicationLaunch));
        }

        private IEnumerator Run(bool isApplicationLaunch) {
            spiritbubbles.SBDebug.AddBreadcrumb("Loading hub");
            ApplicationController.SetTimeScaleToOne();
            
            bool fast = _applicationContext.IsContextLoaded("Hub");
            ShowLoadingScreenCommand loadingScreen = _commandFactory.Get<ShowLoadingScreenCommand>();
            yield return loadingScreen.ExecuteAsync(true, fast);
            
            // The launch flag decides when user data is synced: before authentication and config
            // fetch on a normal return to the hub, or only after the force-update check at
            // application launch.
            if (!isApplicationLaunch) {
                
                yield return _commandFactory.Get<SyncUserDataCommand>().ExecuteAsync();
            }
            spiritbubbles.SbsService.AuthenticateSBS();
            yield return _commandFactory.Get<ConfigServiceSwitchAndFetchCommand>().ExecuteAsync();

            yield return _commandFactory.Get<CheckForForceUpdateCommand>().ExecuteAsync();

            if(isApplicationLaunch) {
                yield return _commandFactory.Get<SyncUserDataCommand>().ExecuteAsync();
            }
            yield return _commandFactory.Get<LoadMainContextSceneCommand>().ExecuteAsync("Hub");

            // This coroutine finishes only when HubRoot.Startup's coroutine finishes.
            yield return SceneRoot.GetInstance<HubRoot>().Startup();
        }
    }
}
