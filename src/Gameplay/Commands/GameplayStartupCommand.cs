/*
 * Runs the startup of a gameplay round as one chain of coroutines. First it readies the board view
 * with the UI hidden and creates or reuses the puzzle engine. It then fixes the level number,
 * exchanges booster state and optional level data with the engine's event stream, initializes the
 * level and fills RoundModel. After starting music, it saves pre-game booster choices, tracks the
 * round start and signals that the Gameplay context has loaded. Finally it shows the objectives
 * dialog, animates the board in, shows any tutorial and the UI, and only then starts the level.
 */
using System;
using System.Collections;
using System.Linq;
using PuzzleCore;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.application.Command;
using alsanor.switchcraft.hub;
using Debug = UnityEngine.Debug;


namespace alsanor.switchcraft.gameplay
{
    public class GameplayStartupCommand : BaseAsyncCommand
    {
        [Inject] protected ApplicationSignals _applicationSignals;
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected RoundModel _roundModel;
        [Inject] protected LevelModel _levelModel;
        [Inject] protected IAudioService _audioService;
        [Inject] protected ContextModel _contextModel;


        /// <summary>
        /// Returns the coroutine so the caller can yield on the whole startup.
        /// </summary>
        public Coroutine ExecuteAsync(GameplayStartParameters startParameters)
        {
            return StartCoroutine(Run(startParameters));
        }


        /// <summary>
        /// The steps run strictly in this order. StartLevel comes last, so play begins only after
        /// the objectives pause and any tutorial dialog have finished and the UI is visible.
        /// </summary>
        private IEnumerator Run(GameplayStartParameters startParameters)
        {
            yield return StartCoroutine(BeforeLoadingScreenRoutine(startParameters));

            yield return StartCoroutine(ShowObjectivesPanelRoutine());

            AnimateGameBoardIn();

            yield return StartCoroutine(ShowTutorialIfAny());

            ShowUI();

            Injector.Get<GameplayPuzzleCoreFlow>().StartLevel();
        }


        private IEnumerator BeforeLoadingScreenRoutine(GameplayStartParameters startParameters)
        {
            InitializeGameplayView();

            yield return StartCoroutine(LoadPuzzleCoreAndSetupModel(startParameters));

            _audioService.StartMusic();

            // Runs after the stream exchange, so during playback the booster selections read from
            // the stream are the ones saved.
            SavePreGameBoostersUsage();

            _commandFactory.Get<TrackStartOfRoundCommand>().Execute();
            _applicationSignals.contextFinishedLoading.Dispatch("Gameplay");
        }

        private IEnumerator LoadPuzzleCoreAndSetupModel(GameplayStartParameters startParameters)
        {
            // Reuses an Engine already in the scene and instantiates the Engine resource only when
            // none is found.
            Engine engine = UnityEngine.Object.FindObjectOfType<Engine>();
            if (engine == null)
            {
                engine = UnityEngine.Object.Instantiate(Resources.Load<Engine>("Engine"));
            }

            int currentLevel = startParameters.level;

            // The event stream is saved to file only in the CI environment.
            bool isSavingStreamToFile = SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.CI;
            // The engine may return a level number other than the one requested; its result
            // replaces the request before the level is capped.
            currentLevel = engine.CreateNewStream(currentLevel, isSavingStreamToFile);//if not record, uses supplied commandline settings

            // Capping happens before the level is linked, fetched or stored, so every later step
            // sees the legal number.
            SanityCheckIfLevelNumberIsLegal(ref currentLevel);

            SBDebug.AddBreadcrumb(String.Format("Starting level {0}", currentLevel));
            _commandFactory.Get<LinkPuzzleCoreUserStateCommand>().Execute(currentLevel);
            Level currentPuzzleCoreLevel = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(currentLevel);

            // Must run before InitLevel, so that level data from the stream is already written
            // into the Level object the flow initializes.
            ReadWriteCurrentLevelToEventStream(engine, ref currentPuzzleCoreLevel);
            yield return Injector.Get<GameplayPuzzleCoreFlow>().InitLevel(currentPuzzleCoreLevel);

            _roundModel.startParameters = startParameters;
            _roundModel.isTrackingSupressed = Engine.isPlayback;
            _roundModel.level = currentLevel;
            // Read after InitLevel has completed, so it reflects the initialized round's move
            // count.
            _roundModel.movesGiven = Injector.Get<Round>().availableMoves;
            _roundModel.isLevelHard = _commandFactory.Get<IsLevelHardCommand>().Execute(currentLevel);
        }

        /// <summary>
        /// CapLevelCommand decides the legal range; an out-of-range level is logged and then
        /// replaced through the ref parameter by the capped value.
        /// </summary>
        private void SanityCheckIfLevelNumberIsLegal(ref int level)
        {
            int checkedLevel = _commandFactory.Get<CapLevelCommand>().Execute(level);
            if (checkedLevel != level)
            {
                SBDebug.LogError(String.Format("Illegal level passed to gameplay! Was {0}, capped to {1}", level, checkedLevel));
                level = checkedLevel;
            }
        }

        /// <summary>
        /// Recording and playback share one layout: a Boolean flag, level JSON only when the flag
        /// is true, then an Int32 amount and a Boolean selected for each booster in list order. No
        /// booster count is stored, so playback relies on the booster list having the same length
        /// and order as when the stream was recorded.
        /// </summary>
        private void ReadWriteCurrentLevelToEventStream(Engine engine, ref Level currentPuzzleCoreLevel)
        {
            if (engine.enginePrefs.recordMode && engine.writer != null)
            {
                // A false flag tells the playback branch that no level JSON follows.
                engine.writer.Write(false); //just to be save
                foreach (Booster booster in _userDataModel.progress.boosters)
                {
                    engine.writer.Write(booster.amount);
                    engine.writer.Write(booster.selected);
                }
            }
            else if (!engine.enginePrefs.recordMode && engine.reader != null)
            {
                // Saved so that, after a failed parse, reading restarts here and the booster
                // values are read from this position.
                long position = engine.reader.BaseStream.Position;

                try
                {
                    if (engine.reader.ReadBoolean())
                    {
                        string replayData = engine.reader.ReadString();
                        if (!string.IsNullOrEmpty(replayData))
                        {
                            // FromJsonOverwrite changes only the fields present in the JSON and
                            // leaves the rest of the fetched level as it was.
                            JsonUtility.FromJsonOverwrite(replayData, currentPuzzleCoreLevel);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Couldn't parse level from eventstream, will try without.\n" + e);
                    //this try/catch-construct allows backward compatibility for event streams that do not have that extra Json data yet
                    engine.reader.BaseStream.Position = position;
                }

                // Overwrites the user's booster amounts and selections with the recorded values.
                foreach (Booster booster in _userDataModel.progress.boosters)
                {
                    booster.amount = engine.reader.ReadInt32();
                    booster.selected = engine.reader.ReadBoolean();
                }
            }
        }


        private static void InitializeGameplayView()
        {
            GameplayRoot gameplayRoot = SceneRoot.GetInstance<GameplayRoot>();
            // Shifts the board 20 units left on x; AnimateGameBoardIn later moves it to the
            // center.
            gameplayRoot.boardViewTransform.transform.Translate(-20, 0, 0);
            gameplayRoot.uiRoot.Hide();
        }

        private static void AnimateGameBoardIn()
        {
            Injector.Get<BoardView>().AnimateToCenter();
        }

        /// <summary>
        /// The dialog call is not awaited. The routine waits 0.1 s before opening it and 1.7 s
        /// after, 1.8 s in total, so the board animation starts on that timer whether or not the
        /// dialog is still open.
        /// </summary>
        private IEnumerator ShowObjectivesPanelRoutine()
        {
            yield return new WaitForSeconds(0.1f);
            _commandFactory.Get<ShowModalDialogCommand<GameplayObjectiveDialogRoot>>().ExecuteAsync(root =>
            {
                root.Configure(_roundModel.level);
                return null;
            });
            yield return new WaitForSeconds(1.7f);
        }

        private IEnumerator ShowTutorialIfAny()
        {
            Level currentPuzzleCoreLevel = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(_roundModel.level);
            // The tutorial is matched by the puzzle level's id, not by the level number; Find
            // returns null when nothing matches, and then no tutorial is shown.
            var tutorial = _levelModel.tutorials.Find(t => t.levelId == currentPuzzleCoreLevel.id);

            if (tutorial != null)
            {
                yield return StartCoroutine(LoadTutorialRoutine(tutorial));
            }
        }

        private IEnumerator LoadTutorialRoutine(GameplayTutorial gameplayTutorial)
        {
            yield return new WaitForSeconds(0.5f);

            LoadImagesCommand loadImages = _commandFactory.Get<LoadImagesCommand>();
            // The images for all steps are loaded first, because Configure receives the loaded
            // images.
            yield return loadImages.ExecuteAsync(gameplayTutorial.tutorialSteps.Select(step => step.imagePath));

            yield return _commandFactory.Get<ShowModalDialogCommand<GameplayTutorialRoot>>().ExecuteAsync(root =>
            {
                root.Configure(gameplayTutorial, loadImages.images);
                return null;
            });
        }

        private static void ShowUI()
        {
            SceneRoot.GetInstance<GameplayRoot>().uiRoot.Show();
        }

        private void SavePreGameBoostersUsage()
        {
            // Stores the type of each booster marked selected at round start.
            _roundModel.preGameBoostersUsed = _userDataModel.progress.boosters.FindAll(b => b.selected).ConvertAll(b => b.type);
        }
    }
}
