/*
 * Switches the main context scene between Gameplay and Hub, with Loading kept alongside. These
 * context scenes stay loaded and are switched on or off rather than reloaded. Every other open
 * scene is unloaded first. If the target is already the active scene, its context is only released
 * and bootstrapped again. Otherwise every other context scene except Loading is deactivated, the
 * target is loaded additively and registered if needed, activated, and then unused assets are
 * unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles;
using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles.application;

namespace alsanor.switchcraft.application {
    public class LoadMainContextSceneCommand : BaseAsyncCommand {

        #region Commands

        public const string GAMEPLAY = "Gameplay";
        public const string HUB = "Hub";
        public const string LOADING = "Loading";
        
        /// <summary>
        /// Scenes named here survive the unload pass at the start of Run. Any other open scene is
        /// unloaded on every switch.
        /// </summary>
        public static readonly List<string> CONTEXTSCENES = new List<string>() { GAMEPLAY, HUB, LOADING,};
        #endregion

        #region injections
        [Inject] protected ApplicationContext _applicationContext;
        #endregion
        
        public Coroutine ExecuteAsync(string scene) {
            return StartCoroutine(Run(scene));
        }

        IEnumerator Run(string sceneName) {

            // Runs from the last index down because each awaited unload shrinks sceneCount;
            // counting up would skip the scene after each removed one.
            for(int i = SceneManager.sceneCount-1; i>-1; --i){
                var scene = SceneManager.GetSceneAt(i);
                if (!CONTEXTSCENES.Contains(scene.name)) {
                    yield return SceneManager.UnloadSceneAsync(scene);
                }
            }
            
            // Re-entering the active scene resets its context in place instead of reloading, e.g.
            // going from Gameplay to Gameplay.
            if (sceneName == SceneManager.GetActiveScene().name) {
                ChildContextBootstrap sceneContext = _applicationContext.GetSceneContext(sceneName);
                sceneContext.ReleaseContext();
                sceneContext.BootstrapContext(_applicationContext);
                yield break;
            }

            //Disable loaded Scenes
            //and send event to let the Scene-Contexts know they are not used anymore
            for (int i = 0; i < SceneManager.sceneCount; i++) {
                Scene scene = SceneManager.GetSceneAt(i);
                // Loading is left active, so a loading screen shown during the switch stays
                // visible.
                if (scene.name != sceneName && !LOADING.Equals(scene.name)) {
                    ToggleSceneActive(scene.name, false);
                }
            }
            
            //Load new scene 
            Scene sceneToLoad = SceneManager.GetSceneByName(sceneName);
            // IsValid is false when the scene is not loaded, so only the first visit loads and
            // registers it. Later visits reactivate the copy that was switched off.
            if (!sceneToLoad.IsValid()) {
                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                // Registration must come before the ToggleSceneActive below, which looks the
                // context up by scene name in the application context.
                RegisterLoadedContext(SceneManager.GetSceneByName(sceneName));
            }
            
            ToggleSceneActive(sceneName, true);

            yield return null;
            
            // The returned operation is not awaited; the single frame yielded after it is all the
            // wait given.
            Resources.UnloadUnusedAssets();
            
            yield return null;
            
        }

        private void RegisterLoadedContext(Scene scene) {
            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            foreach (GameObject rootGameObject in rootGameObjects) {
                // Each root object with a ChildContextBootstrap is registered under the scene's
                // name.
                ChildContextBootstrap sceneContext = rootGameObject.GetComponent<ChildContextBootstrap>();
                if(sceneContext!=null) {
                    sceneContext.RegisterContext(_applicationContext, scene.name);
                }
            }
        }
        
        /// <summary>
        /// Does nothing for a null or empty name, or for a scene that isn't loaded.
        /// </summary>
        private void ToggleSceneActive(string contextScene, bool active) {
            if (!string.IsNullOrEmpty(contextScene)) {
                Scene openScene = SceneManager.GetSceneByName(contextScene);
                if (openScene.IsValid()) {
                    GameObject[] rootGameObjects = openScene.GetRootGameObjects();
                    foreach (GameObject rootGameObject in rootGameObjects) {
                        rootGameObject.gameObject.SetActive(active);
                    }
                    
                    //Send event for context handling
                    ChildContextBootstrap sceneContext = _applicationContext.GetSceneContext(contextScene);
                    // On activation the context is bootstrapped before SetActiveScene; on
                    // deactivation it is released after the root objects are switched off.
                    if(active) {
                        sceneContext.BootstrapContext(_applicationContext);
                        SceneManager.SetActiveScene(openScene);
                    } else {
                        sceneContext.ReleaseContext();
                    }
                }
            }
        }
    }
}
