/*
 * Loads the TScene scene additively, takes the action panel from its root, reparents that panel
 * under the caller's transform and then unloads the scene. ActionPanel is set only once the load
 * has finished, so callers must wait on the returned coroutine before reading it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.hub.Command {
    public class LoadActionPanelCommand<TScene> : BaseAsyncCommand where TScene : SceneRoot, IActionPanelRoot {

        public MonoBehaviour ActionPanel { get; private set; }

        public Coroutine ExecuteAsync(Transform parent) {
            return StartCoroutine(Run(parent));
        }

        protected IEnumerator Run(Transform parent) {
            LoadSceneAdditiveCommand<TScene> loadScene = _commandFactory.Get<LoadSceneAdditiveCommand<TScene>>();
            yield return loadScene.ExecuteAsync();
            ActionPanel = loadScene.LoadedSceneRoot.ActionPanel;
            ActionPanel.transform.SetParent(parent, false);
            // The panel was reparented first, which moves it into the parent's scene, so unloading
            // the loaded scene does not take the panel with it.
            SceneManager.UnloadSceneAsync(loadScene.LoadedScene);
        }
    }
}
