/*
 * Moves the app into gameplay as a coroutine: it shows the loading screen, resets time scale,
 * destroys a found SpiritBubblesEventSystem object, loads the "Gameplay" context scene, starts
 * GameplayRoot with the given parameters, then hides the loading screen after a short pause.
 */
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.gameplay;
using UnityEngine;

namespace alsanor.switchcraft.application {
    public class LoadGameplayCommand : BaseAsyncCommand {
        [Inject] protected ApplicationContext _applicationContext;

        /// <summary>
        /// Returns the started Coroutine so a caller can yield on it until the whole load finishes.
        /// </summary>
        public Coroutine ExecuteAsync(GameplayStartParameters startParameters) {
            return StartCoroutine(Run(startParameters));
        }

        IEnumerator Run(GameplayStartParameters startParameters) {
            SBDebug.AddBreadcrumb(string.Format("Loading gameplay, level {0}", startParameters.level));
            LoadMainContextSceneCommand loading = _commandFactory.Get<LoadMainContextSceneCommand>();

            // The same fast flag goes to both the show and hide calls, so the loading screen opens
            // and closes in the same mode.
            bool fast = _applicationContext.IsContextLoaded("Gameplay");
            ShowLoadingScreenCommand loadingScreen = _commandFactory.Get<ShowLoadingScreenCommand>();
            yield return loadingScreen.ExecuteAsync(true, fast);
            
            ApplicationController.SetTimeScaleToOne();

            // Only the first instance found is destroyed; if none exists, nothing is removed.
            SpiritBubblesEventSystem eventSystem = UnityEngine.Object.FindObjectOfType<SpiritBubblesEventSystem>();
            if (eventSystem != null)
            {
                UnityEngine.Object.Destroy(eventSystem.gameObject);
            }

            yield return loading.ExecuteAsync("Gameplay");

            SceneRoot.GetInstance<GameplayRoot>().Startup(startParameters);

            // Waits 0.2 seconds after Startup before hiding the loading screen.
            yield return new WaitForSeconds(0.2f);

            yield return loadingScreen.ExecuteAsync(false, fast);
        }
    }
}
