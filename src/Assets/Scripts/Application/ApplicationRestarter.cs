/*
 * Tears the running game down and reloads it from scratch. Run stops all tweens, clears the stored
 * config fetch time, resets tracking, destroys application roots, modal backgrounds and the puzzle
 * engine, and clears the scene registry and the context. Restart then spawns a persistent helper
 * object whose coroutine reloads the scenes and finally destroys itself.
 */
using DG.Tweening;
using PuzzleCore;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class ApplicationRestarter : MonoBehaviour
    {
        public static void Run()
        {
            SBDebug.AddBreadcrumb("ApplicationRestarter::Run");
            DOTween.KillAll();

            // Deleting the timestamp makes the next config switch-and-fetch treat the configs as
            // stale and wait for a fresh fetch.
            ConfigService.ResetSuccessfulFetchTime();

            ApplicationServicesHolder servicesHolder = ApplicationServicesHolder.FindInstance();
            if(servicesHolder != null)
            {
                ITrackingService trackingService = servicesHolder.TrackingService;
                if(trackingService != null)
                {
                    trackingService.Reset();
                }
            }

            ApplicationRoot[] roots = FindObjectsOfType<ApplicationRoot>();
            foreach (ApplicationRoot root in roots)
            {
                Destroy(root.gameObject);
            }

            var modalRoots = FindObjectsOfType<spiritbubbles.application.ModalDialogBackgroundRoot>();
            foreach (spiritbubbles.application.ModalDialogBackgroundRoot root in modalRoots)
            {
                Destroy(root.gameObject);
            }

            alsanor.spiritbubbles.foundation.SceneRoot.ClearRegistry();

            PuzzleCore.Engine engine = FindObjectOfType<PuzzleCore.Engine>();
            if(engine != null)
            {
                Destroy(engine.gameObject);
            }

            Context.ClearAll();

            Restart();
        }

        public static void Restart()
        {
            var go = new GameObject("ApplicationRestarter");
            go.AddComponent<ApplicationRestarter>();
            DontDestroyOnLoad(go);
        }

        /// <summary>
        /// Waiting one frame first lets the Destroy calls issued by Run take effect, since Unity
        /// defers them to the end of the frame. Loading the Empty scene before unloading assets
        /// means nothing from the old scene still holds them.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            yield return SceneManager.LoadSceneAsync("Empty");
            Resources.UnloadUnusedAssets();
            yield return SceneManager.LoadSceneAsync("Application");
            Destroy(gameObject);
        }
    }
}
