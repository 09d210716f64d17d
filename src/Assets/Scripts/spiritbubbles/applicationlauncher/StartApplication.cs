/*
 * Boots the game. Awake initializes error reporting, tracking and SbsService. Start initializes
 * Facebook and launches a coroutine that keeps the screen awake, asks for 60 frames per second,
 * waits for the loading screen to show and then loads the Application scene.
 */
using UnityEngine;
using alsanor.switchcraft.application;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using LoadSceneMode = UnityEngine.SceneManagement.LoadSceneMode;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.applicationlauncher
{
    public class StartApplication : MonoBehaviour
    {
        public TrackingService trackingService;
        public CoroutineRunner coroutineRunner;
        public FacebookService facebookService;
        
        private void Awake()
        {
            ErrorService.Instance.Init();

            trackingService.Init();
            SbsService.Init();
        }

        private void Start()
        {
            facebookService.Initialize();
            StartCoroutine(LoadApplicationRoutine());
        }

        System.Collections.IEnumerator LoadApplicationRoutine()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.targetFrameRate = 60;

            SBDebug.AddBreadcrumb("Loading Application");

            var loadCommand = new ShowLoadingScreenCommand(coroutineRunner);
            yield return loadCommand.ExecuteAsync(true, false, 0f, true);

            // Additive mode keeps this launcher scene and its services loaded alongside the
            // Application scene.
            yield return SceneManager.LoadSceneAsync("Application", LoadSceneMode.Additive);
        }
    }
}
