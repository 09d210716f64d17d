/*
 * Loads a scene additively, finds its root object of the given type, injects it and calls its
 * post-construct step. Both the root and the Scene are available to the caller once the returned
 * coroutine finishes. It throws if the root cannot be found or the scene did not load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace alsanor.spiritbubbles.foundation
{
    public class LoadSceneAdditiveCommand<TSceneRoot> : BaseAsyncCommand where TSceneRoot : SceneRoot
    {
        private const string SCENE_ROOT_SUFFIX = "Root";

        [Inject]
        protected Injector _injector;

        public TSceneRoot LoadedSceneRoot { get; private set; }
        public Scene LoadedScene { get; private set; }

        public Coroutine ExecuteAsync(string sceneName = null)
        {
            return StartCoroutine(LoadRoutine(sceneName));
        }

        protected IEnumerator LoadRoutine(string sceneName)
        {
            if (sceneName == null)
            {
                // With no name given, the scene name is the type name minus its last four
                // characters; for example, ModalDialogBackgroundRoot loads ModalDialogBackground.
                var name = typeof(TSceneRoot).Name;
                sceneName = name.Substring(0, name.Length - SCENE_ROOT_SUFFIX.Length);
            }

            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            LoadedSceneRoot = SceneRoot.GetInstance<TSceneRoot>();

            if (LoadedSceneRoot == null)
            {
                throw new UnityException("LoadedSceneRoot was null for " + typeof(TSceneRoot));
            }

            // Injection runs before OnPostConstruct, so the root already has its dependencies
            // there.
            _injector.Inject(LoadedSceneRoot);
            LoadedSceneRoot.OnPostConstruct();

            LoadedScene = SceneManager.GetSceneByName(sceneName);

            if (!LoadedScene.isLoaded || !LoadedScene.IsValid())
            {
                throw new UnityException("Error loading the scene " + sceneName);
            }
        }
    }
}
