/*
 * Shows or hides the additive Loading scene through its LoadingRoot. To show, it loads the scene
 * if absent, locks input, and plays either a fade to black or the full loading screen. To hide, it
 * waits an optional delay, fades out, unloads the scene and only then releases the input lock. The
 * LoadingRoot is cached in the command, and the input token is kept on the LoadingRoot between
 * show and hide.
 */
using System.Collections;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles.application;

using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application {
    public class ShowLoadingScreenCommand : BaseAsyncCommand {
        private LoadingRoot _loadingRoot;
        
        #region injections
        [Inject]
        protected IBlockInputEngine _blockInputEngine;

        #endregion
        #region Construction / Initialisation

        public ShowLoadingScreenCommand() {
        }

        /// <summary>
        /// Sets the base class's coroutine runner field directly from the given runner.
        /// </summary>
        public ShowLoadingScreenCommand(ICoroutineRunner runner) {
            _coroutineRunner = runner;
        }

        #endregion

        public Coroutine ExecuteAsync(bool show, bool fastLoad, float delay = 0.0f, bool firstLoad = false) {
            return StartCoroutine(Run(show, fastLoad, delay, firstLoad));
        }

        protected IEnumerator Run(bool show, bool fastLoad, float delay, bool firstLoad) {

            SBDebug.AddBreadcrumb(string.Format("ShowLoadingScreenCommand show={0}, fastLoad={1}, delay={2}, firstLoad={3}", show, fastLoad, delay, firstLoad));
            // Stays true when the Loading scene was already open, in which case a show call does
            // nothing, so the animation is not replayed and input is not locked twice.
            bool allreadyLoaded = true;
            // Unity's null check is also true once the cached LoadingRoot has been destroyed by
            // unloading its scene, so the next call on this command looks it up again.
            if(_loadingRoot==null) {
                Scene loadingScene = SceneManager.GetSceneByName("Loading");
                // Hiding never loads the scene; if Loading isn't open, _loadingRoot stays null and
                // the hide does nothing.
                if (show && (!loadingScene.IsValid())) {
                    yield return SceneManager.LoadSceneAsync("Loading", LoadSceneMode.Additive);
                    loadingScene = SceneManager.GetSceneByName("Loading");
                    allreadyLoaded = false;
                }
                if (loadingScene.IsValid()) {
                    GameObject[] rootGameObjects = loadingScene.GetRootGameObjects();
                    // The first root object that has a LoadingRoot is used.
                    foreach (var rootGameObject in rootGameObjects) {
                        _loadingRoot = rootGameObject.GetComponent<LoadingRoot>();
                        if (_loadingRoot) {
                            break;
                        }
                    }
                }
            }

            if(_loadingRoot != null) {
                if (show) {
                    if (!allreadyLoaded)
                    {
                        // Checking the stored token keeps at most one input lock per loading
                        // screen.
                        if (_blockInputEngine != null && _loadingRoot.BlockInputToken == null)
                        {
                            _loadingRoot.BlockInputToken = _blockInputEngine.LockInput("Loading screen");
                        }
                        if (fastLoad)
                        {
                            yield return StartCoroutine(_loadingRoot.FadeToBlack());
                        }
                        else
                        {
                            yield return StartCoroutine(_loadingRoot.ShowLoadingScreen(firstLoad));
                        }
                    }
                } else {
                    if (delay > 0.0f) {
                        yield return new WaitForSeconds(delay);
                    }
                    yield return StartCoroutine(_loadingRoot.Fade());
                    // The token is read before the unload because the LoadingRoot lives in the
                    // Loading scene and is destroyed with it.
                    BlockInputToken blockInputToken = _loadingRoot.BlockInputToken;
                    yield return SceneManager.UnloadSceneAsync("Loading");
                    if (_blockInputEngine != null && blockInputToken != null)
                    {
                        _blockInputEngine.UnlockInput(blockInputToken);
                    }
                }
            }
        }
    }
}
