/*
 * Runs an in-game level editor that switches between editing a level and test-playing it, and
 * reacts to gameplay events during play. The constructor wires the editor toolbar to handlers, but
 * only when running in the editor scene. Init loads the engine, config and levels, then enters
 * edit or play mode through SwitchEditMode. Starting play records the level and boosters into an
 * event stream, or reads them back during playback, then runs the shared level initialization
 * chain. A win, a loss or a level switch calls QuitPlaying, which raises LevelEnded; OnLevelEnded
 * then switches back to edit mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Coroutines;
using DG.Tweening;
using Newtonsoft.Json.Linq;

namespace PuzzleCore {
	public class LevelEditor : Feature {
		[Inject] InitLevel initLevel;
		[Inject] Events events;
		[Inject] LevelEditorLevels levels;
		[Inject] Grid grid;
		[Inject] LevelEditorActions levelEditorActions;
		[Inject] LevelEditorObjectivesListView objectivesListView;
		[Inject] LevelEditorAdditionalConfigView additionalConfigView;
		[Inject] LevelEditorContext context;
		[Inject] SpawningSetsEditorView spawningSetsView;
		[Inject] Configuration config;
		[Inject] Round round;
		[Inject] Brushes brushes;
		[Inject] Pool pool;
		[Inject] AlertView alertView;
		[Inject] User user;
		[Inject] DelayedActionSystem delayedActionSystem;
		[Inject] LevelEditorObjectivesListView levelEditorObjectivesListView;
		[Inject] ObjectiveSystem objectiveSystem;
		[Inject] Core core;
		[Inject] FlyToTargetController flyToTargetController;
		[Inject] ViewFactory viewFactory;
		[Inject] UnitTestGenerator unitTestGenerator;

		public bool inEditMode;
		public readonly bool runningInEditorScene;

		IEnumerator initLevelEnumerator;
		EventStreamInputModule eventStreamModule;
		StandaloneInputModule standaloneModule;

		public LevelEditor() {
			// The editor is active only when the toolbar actions were injected and the application
			// is playing. Otherwise no listeners are added and most handlers below do nothing.
			runningInEditorScene = levelEditorActions != null && Application.isPlaying;
			if (!runningInEditorScene) {
				return;
			}

			levelEditorActions.editButton.onClick.AddListener(() => QuitPlaying());
			levelEditorActions.playButton.onClick.AddListener(() => StartPlaying());
			levelEditorActions.saveButton.onClick.AddListener(() => Save());
			levelEditorActions.saveAllButton.onClick.AddListener(() => SaveAll());
			levelEditorActions.loadFromButton.onClick.AddListener(() => LoadFrom());
			levelEditorActions.newLevelButton.onClick.AddListener(() => AddNewLevel());
			levelEditorActions.duplicateLevelButton.onClick.AddListener(() => DuplicateLevel());
			levelEditorActions.levelDropdown.onValueChanged.AddListener(SetLevel);
			levelEditorActions.inputField.onEndEdit.AddListener(UpdateLevelId);
			levelEditorActions.previousLevelButton.onClick.AddListener(() => DecrementLevel());
			levelEditorActions.nextLevelButton.onClick.AddListener(() => IncrementLevel());
			levelEditorActions.moveLevel = MoveLevel;
			levelEditorActions.deleteLvlButton.onClick.AddListener(() => DeleteCurrentLevel());
			levelEditorActions.activeToggle.onValueChanged.AddListener(SwitchActiveToggleOfCurrentLevel);
			levelEditorActions.copyCodeToClipboardButton.onClick.AddListener(levels.CopyCodeToClipboard);
			levelEditorActions.createUnitTestButton.onClick.AddListener(unitTestGenerator.Save);
			levelEditorActions.onDestroy = HandleDestroy;
			levelEditorActions.undoRedoPanel.gameObject.SetActive(false);

			Application.logMessageReceived += HandleLogMessageReceived;
			EventStreamWindowCommunicator.onRestartRequested = HandleReplay;
		}

		void HandleDestroy() {
			// Undoes the two global hooks set in the constructor, so a destroyed editor no longer
			// gets log messages or restart requests.
			Application.logMessageReceived -= HandleLogMessageReceived;
			EventStreamWindowCommunicator.onRestartRequested = null;
		}

		void HandleReplay() {
			QuitPlaying();
			
			// switch to replay this last stream on starting the level again
			if (!Engine.isPlayback) {
				EnginePrefs.SwitchToPlayback(Engine.instance.timeline.path);
				Engine.instance.eventStreamAction = EventStreamAction.Playback;
			}
			
			StartPlaying();
		}

		void QuitPlaying() {
			// Cancels pending delayed actions, views, fly animations and all tweens before ending
			// the round, so nothing from the finished run touches the next level.
			delayedActionSystem.Clear();
			viewFactory.Clear();
			flyToTargetController.Clear();
			DOTween.KillAll();
			round.EndRound();
			if (!Engine.isPlayback) {
				// A recorded stream is saved only while recording, never while playing one back.
				Engine.instance.SaveStream();
			}
			// Raising LevelEnded leads to OnLevelEnded, which returns the editor to edit mode.
			events.LevelEnded();
		}

		public void StartPlaying() {
			SwitchEditMode(false);
		}

		void IncrementLevel() {
			// The index is clamped to the last level. With 5 levels at index 4, Min(4, 5) gives 4,
			// so SetLevel sees no change and does nothing.
			SetLevel(Math.Min(levels.Count - 1, levels.currentLevelIndex + 1));
		}

		void DecrementLevel() {
			SetLevel(Math.Max(0, levels.currentLevelIndex - 1));
		}

		void HandleLogMessageReceived(string condition, string stacktrace, LogType type) {
			// In the editor scene, exceptions and failed asserts appear as an alert, not only in
			// the log.
			if (runningInEditorScene && (type == LogType.Exception || type == LogType.Assert)) {
				alertView.Show(condition);
			}
		}

		[Priority(-100)]
		public bool OnHandleException(Exception e) {
			// In the editor scene the exception is logged and true is returned. Elsewhere false is
			// returned.
			if (runningInEditorScene) {
				Debug.LogException(e);
				return true;
			}
			return false;
		}

		public void Init() {
			AssetLoader.logWarningWhenLoadingSync = false;
			// The setup only runs after asset bundles are preloaded. Levels must be loaded before
			// the dropdown and level state are filled from them.
			events.PreloadAssetBundles(null).ContinueWith(() => {
				GameObject.Instantiate<Engine>(Resources.Load<Engine>("Engine"));
				LoadEditorConfig();
				levels.LoadLevels();
				levelEditorObjectivesListView.InitPossibleObjectives();
				brushes.Init();
				UpdateLevelDropdown();
				UpdateLevelState();
				events.LevelEditorInitialized();
				// During playback the editor goes straight into play, so the recorded session
				// starts without a click.
				SwitchEditMode(!Engine.isPlayback);
			}).Start();
		}

		void LoadEditorConfig() {
			var textAsset = Resources.Load<TextAsset>("Config/editor");
			// A missing or empty editor config asset falls back to a default config object.
			if (textAsset != null && !string.IsNullOrEmpty(textAsset.text)) {
				config.editor = JsonUtility.FromJson<Configuration.LevelEditorConfig>(textAsset.text);
			} else {
				config.editor = new Configuration.LevelEditorConfig();
			}
		}

		void SwitchEditMode(bool inEditMode) {
			this.inEditMode = inEditMode;
			events.EnableColorAssignment(!inEditMode);
			if (inEditMode) {
				DisableEventStreamInputModule();
				InitCurrentLevel().Start();
			} else if (Engine.isPlayback || levels.SerializeCurrentLevel()) {
				Engine.instance.StartCoroutine(StartGameplay());
			} else {
				// Serializing failed, so the editor stays in edit mode. The parameter is also set
				// to true so the visibility and load-warning lines below treat this as edit mode.
				this.inEditMode = inEditMode = true;
			}

			levelEditorActions.UpdateVisibility(inEditMode);
			AssetLoader.logWarningWhenLoadingSync = !inEditMode;
		}
	

		/// <summary>
		/// Each call appends its steps to any init chain still running, so initializations run one
		/// after another and never overlap.
		/// </summary>
		public IEnumerator InitCurrentLevel() {
			initLevelEnumerator = (initLevelEnumerator ?? Coroutines.Empty())
				.ContinueWith(() => Engine.instance.saveStream = !inEditMode && !Engine.isPlayback)
				.ContinueWith(() => LogLevelIfInPlayback(levels.CurrentLevel))
				.ContinueWith(() => viewFactory.UpdateSpriteLayerVisibilityToOriginalValues())
				.ContinueWith(() => initLevel.Initialize(levels.CurrentLevel))
				.ContinueWith(() => initLevel.InitUI());
			// The captured chain clears the field only if no newer call has replaced it. A later
			// chain keeps its reference until it completes.
			var localInitLevelEnumerator = initLevelEnumerator;
			initLevelEnumerator.OnComplete(() => {
				if (localInitLevelEnumerator == initLevelEnumerator) {
					initLevelEnumerator = null;
				}
			});
			return initLevelEnumerator;
		}

		void LogLevelIfInPlayback(Level level) {
			if (Engine.isPlayback) {
				Log.Info("Level in playback:\n" + JsonUtility.ToJson(level, true));
			}
		}

		void DisableEventStreamInputModule() {
			// Both input modules are looked up or created once and cached. The standalone module
			// is added to the engine object only on the first call.
			eventStreamModule = eventStreamModule ?? Engine.instance.GetComponent<EventStreamInputModule>();
			eventStreamModule.DeactivateModule();
			eventStreamModule.enabled = false;
			Engine.instance.inputModule = null;

			standaloneModule = standaloneModule ?? Engine.instance.gameObject.AddComponent<StandaloneInputModule>();
			// While editing, input comes from the standalone module, which is forced active, and
			// not from the event stream.
			standaloneModule.forceModuleActive = true;
			standaloneModule.enabled = true;
		}

		IEnumerator StartGameplay() {
			// Hands input back from the standalone module before gameplay starts.
			if (standaloneModule) {
				standaloneModule.forceModuleActive = false;
				standaloneModule.enabled = false;
			}
			user.state.gameResult = GameResult.None;
			ReadWriteCurrentLevelToEventStream();
			// Event streaming is paused while the level loads and resumed after InitCurrentLevel
			// finishes. Only then does the level start.
			Engine.DisableEventStreamForLoading();
			
			events.LevelEditorStartPlaying();
			yield return InitCurrentLevel();
			
			Engine.EnableEventStreamAfterLoading();
			core.StartLevel();
		}

		void ReadWriteCurrentLevelToEventStream() {
			// The stream is created with the 1-based level position, so index 2 gives 3.
			Engine.instance.CreateNewStream(levels.currentLevelIndex + 1);
			if (!Engine.isPlayback) {
				// When recording, the level JSON is written first, then each booster's amount and
				// selected flag. Playback must read these back in the same order and with the same
				// booster count.
				var json = JsonUtility.ToJson(levels.CurrentLevel);
				Engine.instance.writer.Write(json);
				foreach (var booster in user.state.boosters) {
					Engine.instance.writer.Write(booster.amount);
					Engine.instance.writer.Write(booster.selected);
				}
			} else {
				var json = Engine.instance.reader.ReadString();
				// An empty recorded level leaves the current level unchanged. The booster values
				// are still read.
				if (!string.IsNullOrEmpty(json)) {
					levels.CurrentLevel = JsonUtility.FromJson<Level>(json);
				}
				foreach (var booster in user.state.boosters) {
					booster.amount = Engine.instance.reader.ReadInt32();
					booster.selected = Engine.instance.reader.ReadBoolean();
				}
			}
		}

		void SetLevel(int levelIndex) {
			SetLevel(levelIndex, false);
		}

		public void SetLevel(int levelIndex, bool force) {
			// Nothing happens when the index is unchanged unless force is set. Add, duplicate and
			// delete use force to reload the same index.
			if (levels.currentLevelIndex != levelIndex || force) {
				levels.SetLevelIndex(levelIndex, inEditMode);
				UpdateLevelDropdown();
				if (!inEditMode) {
					// In play mode, leaving the level ends the run. OnLevelEnded then re-enters
					// edit mode with the new level.
					QuitPlaying();
				} else if (!Engine.isPlayback) {
					// In edit mode the new level is initialized again through SwitchEditMode.
					SwitchEditMode(true);
				}
				UpdateLevelState();
			}
		}

		void MoveLevel(int delta) {
			// The dropdown is rebuilt only when the move actually changed the list.
			if (levels.MoveLevelInList(delta)) {
				UpdateLevelDropdown();
			}
		}

		void DeleteCurrentLevel() {
			// Deleting needs two clicks. The first turns the button image red, the second deletes
			// the level and resets the colour to white.
			var image = levelEditorActions.deleteLvlButton.GetComponentInChildren<Image>();
			if (image.color == Color.red) {
				levels.DeleteCurrentLevel();
				SetLevel(levels.currentLevelIndex, true);
				image.color = Color.white;
			} else {
				image.color = Color.red;
			}
		}

		void SwitchActiveToggleOfCurrentLevel(bool active) {
			levels.CurrentLevelActive = active;
		}

		void UpdateLevelDropdown() {
			levelEditorActions.UpdateLevelDropdown(levels.Ids, levels.currentLevelIndex);
		}

		void UpdateLevelId(string newLevelId) {
			// Surrounding whitespace is trimmed from the typed id before it is stored.
			levels.UpdateCurrentLevelId(newLevelId.Trim());
			UpdateLevelDropdown();
		}

		void UpdateLevelState() {
			levelEditorActions.commentLevelPanel.UpdateCommentButtonState();
			levelEditorActions.levelDifficultyPanel.UpdateDifficultyState();
			levelEditorActions.activeToggle.isOn = levels.CurrentLevelActive;
			var image = levelEditorActions.deleteLvlButton.GetComponentInChildren<Image>();
			// Resetting the delete button to white cancels a half-finished two-click delete when
			// the level changes.
			image.color = Color.white;
		}

		void AddNewLevel() {
			levels.AddNewLevel();
			SetLevel(levels.currentLevelIndex, true);
		}

		void DuplicateLevel() {
			levels.DuplicateCurrentLevel();
			SetLevel(levels.currentLevelIndex, true);
		}

		void Save() {
			levels.SaveCurrentLevel();
			// After saving, the current level is initialized again.
			InitCurrentLevel().Start();
		}

		void SaveAll() {
			levels.SaveAll();
			InitCurrentLevel().Start();
		}

		void LoadFrom() {
			levels.LoadFrom();
		}

		void Share() {
			levels.Share();
		}

		[Priority(-100)]
		public bool OnOutOfMoves() {
			// Returns true only in the editor scene, after showing the remaining objectives and
			// ending the run.
			return Lose();
		}

		[Priority(-100)]
		public bool OnLevelLost() {
			return Lose();
		}

		[Priority(1000)]
		public void OnLevelEnded() {
			if (runningInEditorScene) {
				// Runs whenever a level ends in the editor scene, including through QuitPlaying,
				// and brings back edit mode.
				SwitchEditMode(true);
			}
		}

		[Priority(-100)]
		public bool OnLevelWon() {
			// A win quits only once entities have settled. Because both the win and settle events
			// check this, whichever comes last ends the run.
			return QuitPlayingIfWonAndSettled();
		}

		[Priority(-100)]
		public void OnEntitiesSettled() {
			QuitPlayingIfWonAndSettled();
		}

		bool QuitPlayingIfWonAndSettled() {
			if (runningInEditorScene && core.EntitiesSettled && user.state.gameResult == GameResult.Won) {
				alertView.Show("Level won!\nMoves Left: " + round.movesLeft);
				QuitPlaying();
				return true;
			}
			return false;
		}

		bool Lose() {
			if (runningInEditorScene) {
				string message = "Objectives Remaining: \n";
				for (int i = 0; i < round.objectiveProgress.Count; i++) {
					// Builds one line for each objective: the progress entry, then its
					// NeededAmountActual.
					message += round.objectiveProgress[i] + ": " + round.objectiveProgress[i].NeededAmountActual + "\n";
				}
				alertView.Show("You lost!\n" + message);
				QuitPlaying();
			}
			return runningInEditorScene;
		}

		[Priority(100)]
		public void OnInitField(Entity e) {
			// Entity init events are forwarded to the editor-specific events only while editing,
			// not during test play.
			if (inEditMode) {
				events.LevelEditorInitField(e);
			}
		}

		[Priority(100)]
		public void OnInitItem(Entity e) {
			if (inEditMode) {
				events.LevelEditorInitItem(e);
			}
		}

		[Priority(100)]
		public void OnInitCover(Entity e) {
			if (inEditMode) {
				events.LevelEditorInitCover(e);
			}
		}
		
		public void OnLevelEditorInitField(Entity e) { }
		
		public void OnLevelEditorInitItem(Entity e) { }
		
		public void OnLevelEditorInitCover(Entity e) { }

		[Priority(1000)]
		public void OnLevelInitialized() {
			if (runningInEditorScene) {
				// After every level initialization in the editor scene, the auto objectives,
				// spawning set dropdown and extra config views are refreshed before the editor
				// events are raised.
				UpdateAutoAmountObjectives();
				spawningSetsView.UpdateDropdown();
				InitAdditionalConfigViews();
				events.LevelEditorLevelInitialized();
				events.LevelEditorSpawningSetsChanged(levels.CurrentLevel.spawningSets);
			}
		}

		public void InitAdditionalConfigViews() {
			// The view is cleared first so that repeated initializations do not stack duplicate
			// groups.
			additionalConfigView.Clear();
			foreach (var feature in events.features.dynamicFeatures) {
				var group = additionalConfigView.CreateVerticalGroup(label : feature.name);
				var dropdown = additionalConfigView.CreateDropdown(group.gameObject, feature.options);
				// Each dynamic feature gets a labelled group with a dropdown. The dropdown shows
				// the feature's current value and writes changes back through its setter.
				dropdown.value = feature.getValue();
				dropdown.onValueChanged.AddListener (feature.setValue);
				// Handlers can add their own controls to each feature group. Afterwards the whole
				// view is offered for extension.
				events.LevelEditorExtendAdditionalConfigView(additionalConfigView, group);
			}
			events.LevelEditorInitAdditionalConfigViews(additionalConfigView);
		}

		public void OnLevelEditorPaintedEnded() {
			// Painting can change which entities count toward objectives, so auto amounts are
			// recalculated after each paint.
			UpdateAutoAmountObjectives();
		}

		void UpdateAutoAmountObjectives() {
			for (int i = 0; i < round.currentLevel.objectives.Length; i++) {
				var objective = round.currentLevel.objectives[i];
				if (objective.autoAmount) {
					UpdateObjectiveTargetAmount(objective);
					// The recalculated target is copied to the progress entry with the same index,
					// so objectiveProgress must follow the order of the level's objectives.
					round.objectiveProgress[i].targetAmount = objective.targetAmount;
				}
			}
		}

		public void UpdateObjectiveTargetAmount(Objective objective) {
			if (objective.autoAmount) {
				// The default count is used only when no event handler computed the amount and
				// returned true.
				if (!events.LevelEditorUpdateAutoAmountObjective(objective)) {
					objective.targetAmount = 0;
					for (int layer = 0; layer < Grid.layerCount; layer++) {
						for (int x = 0; x < grid.size.x; x++) {
							for (int y = 0; y < grid.size.y; y++) {
								var entity = grid.GetEntity(layer, new IntVector2(x, y));
								if (entity != null && objectiveSystem.IsEntityFulfillingObjective(entity, objective)) {
									// Every matching entity on every layer and cell adds its
									// hitpoints, and entities with zero hitpoints add at least 1.
									// Two matches with 3 and 0 hitpoints give 3 + 1 = 4.
									objective.targetAmount += Math.Max(entity.hitpoints, 1);
								}
							}
						}
					}
				}
			}
		}
	}
}
