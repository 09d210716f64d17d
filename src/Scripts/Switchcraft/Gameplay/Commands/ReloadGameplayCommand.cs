/*
 * Restarts gameplay without loading the context scene again: it shows the loading screen,
 * deactivates GameplayRoot, unloads every scene not listed in CONTEXTSCENES, releases and
 * re-bootstraps the Gameplay context, reactivates the root and calls Startup with the new
 * parameters, then hides the loading screen.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
    public class ReloadGameplayCommand : BaseAsyncCommand {

        #region injections
        
        [Inject] protected ApplicationContext _applicationContext;
        #endregion

        public Coroutine ExecuteAsync(GameplayStartParameters startParameters) {
            return StartCoroutine(Run(startParameters));
        }

        IEnumerator Run(GameplayStartParameters startParameters) {
            SBDebug.AddBreadcrumb("Reloading gameplay");

            ApplicationController.SetTimeScaleToOne();
            
            ShowLoadingScreenCommand loadingScreen = _commandFactory.Get<ShowLoadingScreenCommand>();
            // Fast mode is passed unconditionally here, while LoadGameplayCommand checks whether
            // the context is loaded.
            yield return loadingScreen.ExecuteAsync(true, true);

            

            SceneRoot.GetInstance<gameplay.GameplayRoot>().gameObject.SetActive(false);

            // Walks the indices from last to first because unloading a scene shifts the indices of
            // later ones; with three scenes it visits 2, 1, then 0.
            for(int i = UnityEngine.SceneManagement.SceneManager.sceneCount-1; i>-1; --i){
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                if (!LoadMainContextSceneCommand.CONTEXTSCENES.Contains(scene.name)) {
                    yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
                }
            }
            // Waits one frame before Resources.UnloadUnusedAssets and one frame after it.
            yield return null;
            Resources.UnloadUnusedAssets();
            yield return null;

            ChildContextBootstrap context = _applicationContext.GetSceneContext("Gameplay");
            context.ReleaseContext();
            context.BootstrapContext(_applicationContext);
            // The root is reactivated only after the context is bootstrapped again, and Startup
            // runs on the reactivated root.
            SceneRoot.GetInstance<gameplay.GameplayRoot>().gameObject.SetActive(true);
            SceneRoot.GetInstance<gameplay.GameplayRoot>().Startup(startParameters);

            yield return new WaitForSeconds(0.2f);

            yield return loadingScreen.ExecuteAsync(false, true);
        }
    }
}
