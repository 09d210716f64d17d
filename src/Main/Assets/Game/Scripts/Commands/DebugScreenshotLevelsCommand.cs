/*
 * Captures one PNG screenshot of every level; it runs only in the editor. Run detaches coroutine
 * runners, remembering their parents in _runnerParents, and deactivates every SceneRoot. For each
 * level it then loads the Gameplay scene additively, builds and initializes the level, waits
 * briefly, and calls CaptureScreenshot. After that it destroys the Engine and unloads the scene.
 * Finally it reactivates the screens and restores the runners' parents. CaptureScreenshot writes
 * the image into the project folder and moves it into a Screenshots subfolder.
 */
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.gameplay;
using UnityEngine.SceneManagement;

using PuzzleCore;
using System.IO;
using File = System.IO.File;

namespace alsanor.switchcraft.application
{
	public class DebugScreenshotLevelsCommand : AsyncCommand
	{
		[Inject]
		protected LevelModel _levelModel;

    private readonly Dictionary<CoroutineRunner, Transform> _runnerParents = new Dictionary<CoroutineRunner, Transform>();

    protected override IEnumerator Run ()
		{
      // Outside the editor the command ends immediately and changes nothing.
      if (!Application.isEditor)
      {
        yield break;
      }

      // Detach coroutine runners.
      CoroutineRunner[] runners = Object.FindObjectsOfType<CoroutineRunner>();
      // Runners are moved to the scene root so they stay active. Deactivating a parent GameObject
      // would also deactivate them and stop their coroutines.
      foreach (var runner in runners)
      {
        _runnerParents[runner] = runner.transform.parent;
        runner.transform.parent = null;
      }

      // Disable all screens.
      SceneRoot[] roots = Object.FindObjectsOfType<SceneRoot>();
      // Hides existing screens so only the gameplay scene appears in the captures.
      foreach (var root in roots)
      {
        root.gameObject.SetActive(false);
      }

      // Loop over levels.
      for (int levelNumber = 1; levelNumber <= _levelModel.levels.Count; levelNumber++)
      {
  			// Each level gets a freshly loaded Gameplay scene, which is unloaded again at the end
  			// of the iteration.
  			yield return SceneManager.LoadSceneAsync("Gameplay", LoadSceneMode.Additive);
        Engine engine = Object.FindObjectOfType<Engine>();
        if (engine == null)
        {
          engine = Object.Instantiate(Resources.Load<Engine>("Engine"));
        }
        // The level number returned by the engine is the one used for the level data and the file
        // name.
        int currentLevelNumber = engine.CreateNewStream(levelNumber, false);
        PuzzleCore.Level level = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(currentLevelNumber);
        yield return Injector.Get<GameplayPuzzleCoreFlow>().InitLevel(level);
        // A short real-time wait lets the level render, and it is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(.05f);
        yield return StartCoroutine(CaptureScreenshot(currentLevelNumber));
        Object.Destroy(Object.FindObjectOfType<Engine>().gameObject);
        yield return SceneManager.UnloadSceneAsync("Gameplay");
      }

      // Re-enable all screens.
      foreach (var root in roots)
      {
        root.gameObject.SetActive(true);
      }

      // Re-attach coroutine runners.
      foreach (var pair in _runnerParents)
      {
        pair.Key.transform.parent = pair.Value;
      }
    }

    private IEnumerator CaptureScreenshot(int level)
    {
      // Levels are numbered from 1, hence index level - 1. Level 7 with id "abc" gives
      // "0007_abc.png", so files sort by level number.
      string screenShotName = string.Format("{0:D4}_{1}.png", level, _levelModel.levels[level - 1].id);
      ScreenCapture.CaptureScreenshot(screenShotName);
      // The screenshot is written at the end of the frame, so one frame passes before the file is
      // moved.
      yield return null;
      DirectoryInfo originDirectory = new DirectoryInfo(Application.dataPath).Parent;
      string screenshotOriginPath = Path.Combine(originDirectory.ToString(), screenShotName);
      string screenshotsPath = Path.Combine(originDirectory.ToString(), "Screenshots");
      if (!Directory.Exists(screenshotsPath))
      {
        Directory.CreateDirectory(screenshotsPath);
      }
      string screenshotDestinationPath = Path.Combine(screenshotsPath, screenShotName);
      // File.Move throws if the destination exists, so an older capture of the same name is
      // deleted first.
      if (File.Exists(screenshotDestinationPath))
      {
        File.Delete(screenshotDestinationPath);
      }
      File.Move(screenshotOriginPath, screenshotDestinationPath);
    }
	}
}
