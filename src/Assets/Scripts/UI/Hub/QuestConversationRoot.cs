/*
 * Runs a quest conversation as a modal scene. Configure keeps two copies of the config, gives the
 * working copy to the conversation model and calls Continue. Continue asks
 * TryAdvancingQuestConversationCommand to advance, then shows the current step either as character
 * speech or as an action panel loaded into actionPanelsContainer. Continue is called again on
 * taps, picked options, finished panels and immediate actions. When the conversation cannot
 * advance, the results are saved and the scene dismisses with a Result. CI-only controls can quit,
 * restart or edit the working copy, and any edits come back as modifiedConversation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub.Command;

namespace alsanor.switchcraft.hub
{
	public class QuestConversationRoot : AnimatedModalSceneRoot<QuestConversationRoot.Result>
	{
		public Camera uiCamera;
		public LocationPanel locationPanel;
		public CharacterAndSpeechPanel characterAndSpeechPanel;
		public CharacterEmotionPanel characterEmotionPanel;
		public RectTransform actionPanelsContainer;
		public Button continueButton;
		public QuestConversationTransportControls ci_QuestConversationTransportControls;

		[Inject]
		protected UserDataModel _userDataModel;

		[Inject]
		protected ChapterModel _chapterModel;

		[Inject]
		protected CommandFactory _commandFactory;

		[Inject]
		protected QuestConversationModel _conversationModel;

		[Inject]
		protected QuestConversationTrackingModel _conversationTrackingModel;

		[Inject]
		protected IAudioService _audioService;

		/// <summary>
		/// Only assigned in Configure and only read in CompileResultAndDismiss, where it is the
		/// baseline for detecting edits.
		/// </summary>
		private ConversationConfig _originalConversation;
		/// <summary>
		/// This is the config that actually plays. Restarts reuse it and the quest editor replaces
		/// it, so edits survive a restart.
		/// </summary>
		private ConversationConfig _conversationWorkingCopy;

		/// <summary>
		/// didForceQuit is true only for the CI quit button. modifiedConversation stays null unless
		/// the working copy's JSON differs from the original's.
		/// </summary>
		public struct Result
		{
			public bool didForceQuit;
			public ConversationConfig modifiedConversation;
		}

		public override bool RequiresDarkBackground { get { return false; } }

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();

			uiCamera.depth = UICameraDepthHelper.GetDepth(this);

			continueButton.AddClickListener(HandleContinueButton);
			// The transport controls show only in the CI environment, and only when conversation
			// editing is not disabled in the debug options.
			ci_QuestConversationTransportControls.gameObject.SetActive(SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.CI && !DebugOptions.Instance.isConversationEditingDisabled);
			// These handlers carry Conditional("CI"), so in builds without that symbol the calls
			// are removed and the buttons do nothing.
			ci_QuestConversationTransportControls.quitButton.AddClickListener(() => CI_HandleQuitButton());
			ci_QuestConversationTransportControls.restartButton.AddClickListener(() => CI_HandleRestartButton());
			ci_QuestConversationTransportControls.editStepButton.AddClickListener(() => CI_HandleEditStepButton());
			ci_QuestConversationTransportControls.editQuestButton.AddClickListener(() => CI_HandleEditQuestButton());
		}

		public void Configure(ConversationConfig conversationConfig)
		{
			// Both copies come from the same input, so the comparison at dismiss reports only
			// changes made during this scene.
			_originalConversation = DeepCopy.WithJson(conversationConfig);
			_conversationWorkingCopy = DeepCopy.WithJson(conversationConfig);
			StartConversation(_conversationWorkingCopy);
		}

		/// <summary>
		/// Resets the model to the given config and advances to its first step. firstStepOverride
		/// is stored on the model, and -1 is passed when there is no jump target.
		/// </summary>
		private void StartConversation(ConversationConfig conversationConfig, int firstStepOverride = -1)
		{
			_conversationModel.Setup(conversationConfig);
			_conversationModel.firstStepOverride = firstStepOverride;
			characterEmotionPanel.gameObject.SetActive(false);
			continueButton.gameObject.SetActive(true);
			HideSpeechAndActionPanels();

			Continue();
		}

		private void HideSpeechAndActionPanels()
		{
			characterAndSpeechPanel.gameObject.SetActive(false);

			// Unity's Destroy takes effect at the end of the frame, so destroying children while
			// looping over the transform does not break the loop.
			foreach (Transform child in actionPanelsContainer)
			{
				Destroy(child.gameObject);
			}
		}

		protected override bool HandleBackButton()
		{
			return false;
		}

		/// <summary>
		/// The count goes up before the lookup, so the first tap checks key 1. For example, a map
		/// holding key 3 tracks its funnel step on the third tap only.
		/// </summary>
		private void HandleContinueButton()
		{
			_conversationTrackingModel.tapsToContinueCount++;
			if (FunnelConstants.QUEST_TAP.ContainsKey(_conversationTrackingModel.questId))
			{
				Dictionary<int, FunnelStep> questTapMap = FunnelConstants.QUEST_TAP[_conversationTrackingModel.questId];
				int key = _conversationTrackingModel.tapsToContinueCount;
				if (questTapMap.ContainsKey(key))
				{
					_commandFactory.Get<TrackFunnelCommand>().Execute(questTapMap[key]);
				}
			}

			Continue();
		}

		/// <summary>
		/// nextIndex is the picked option's index from HandleOptionPicked and is 0 for every other
		/// caller. When advancing fails, CI outside presentation mode asks about a restart first.
		/// </summary>
		private void Continue(int nextIndex = 0)
		{
			var tryAdvanceQuestConversationCommand = _commandFactory.Get<TryAdvancingQuestConversationCommand>();
			var wasAbleToAdvanceConversation = tryAdvanceQuestConversationCommand.Execute(nextIndex);
			if (wasAbleToAdvanceConversation)
			{
				ShowCurrentDialogueStep();
			}
			else if (SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.CI &&
				     !DebugOptions.Instance.isPresentationMode)
			{
				StartCoroutine(DoYouWantToRestartRoutine());
			}
			else
			{
				FinishQuest();
			}
		}

		/// <summary>
		/// Results are saved before dismissing, which the CI force-quit path skips.
		/// </summary>
		private void FinishQuest()
		{
			_commandFactory.Get<SaveQuestConversationResultsCommand>().Execute();
			CompileResultAndDismiss(didForceQuit: false);
		}

		/// <summary>
		/// Any answer other than Yes ends the quest normally. Yes restarts from the working copy,
		/// edits included, without saving.
		/// </summary>
		private IEnumerator DoYouWantToRestartRoutine()
		{
			var showAreYouSure = _commandFactory.Get<ShowModalDialogCommand<AreYouSureDialogRoot, AreYouSureDialogRoot.Result>>();
			yield return showAreYouSure.ExecuteAsync(root =>
			{
				root.Configure("Quest over.\nRestart and keep testing?", "No", "Yes");
				return null;
			});
			if (showAreYouSure.UserAction == AreYouSureDialogRoot.Result.Yes)
			{
				StartConversation(_conversationWorkingCopy);
				yield break;
			}

			FinishQuest();
		}

		/// <summary>
		/// A forced quit dismisses without saving conversation results, but it still reports edits
		/// through modifiedConversation.
		/// </summary>
		[Conditional("CI")]
		private void CI_HandleQuitButton()
		{
			CompileResultAndDismiss(didForceQuit: true);
		}

		[Conditional("CI")]
		private void CI_HandleRestartButton()
		{
			StartConversation(_conversationWorkingCopy);
		}

		/// <summary>
		/// Both configs are serialized with JsonUtility and the strings compared. Equal text gives
		/// a null modifiedConversation; after EditQuestRoutine swaps in a changed config, the
		/// working copy is returned.
		/// </summary>
		private void CompileResultAndDismiss(bool didForceQuit = false)
		{
			var result = new Result()
			{
				didForceQuit = didForceQuit,
				modifiedConversation = JsonUtility.ToJson(_conversationWorkingCopy) != JsonUtility.ToJson(_originalConversation) ? _conversationWorkingCopy : null,
			};

			Dismiss(result);
		}

		/// <summary>
		/// Every step, action or speech, first updates the location panel with the chapter's
		/// location sounds.
		/// </summary>
		private void ShowCurrentDialogueStep()
		{
			var dialogueStep = _conversationModel.GetCurrentStep();
			locationPanel.Configure(dialogueStep, _chapterModel.currentChapterSoundsConfig.locationSounds);
			if (dialogueStep.IsAction)
			{
				HandleActionStep(dialogueStep);
			}
			else
			{
				HandleCharacterSpeechStep(dialogueStep);
			}
		}

		[Conditional("CI")]
		private void CI_HandleEditStepButton()
		{
			StartCoroutine(EditStepRoutine());
		}

		/// <summary>
		/// A non-null newStep replaces the current step through the model's config accessor.
		/// currentLineIndex then resets to 0 so the replacement shows from its first line. A null
		/// result changes nothing.
		/// </summary>
		private IEnumerator EditStepRoutine()
		{
			var showStepEditor = _commandFactory.Get<ShowModalDialogCommand<QuestConversationStepEditorRoot, QuestConversationStepEditorRoot.Result>>();
			yield return showStepEditor.ExecuteAsync(
				root =>
				{
					root.Configure(_conversationModel.GetCurrentStep());
					return null;
				});
			if (showStepEditor.UserAction.newStep != null)
			{
				var oldStepConfig = _conversationModel.GetCurrentStep();
				var newStepConfig = showStepEditor.UserAction.newStep;
				_conversationModel.configAccessor.ReplaceStep(oldStepConfig, newStepConfig);
				_conversationModel.currentLineIndex = 0;
				ShowCurrentDialogueStep();
			}
		}

		[Conditional("CI")]
		private void CI_HandleEditQuestButton()
		{
			StartCoroutine(EditQuestRoutine());
		}

		/// <summary>
		/// A non-null config becomes the new working copy, and the conversation restarts at
		/// jumpToStepId.
		/// </summary>
		private IEnumerator EditQuestRoutine()
		{
			var showEditor = _commandFactory.Get<ShowModalDialogCommand<QuestConversationBranchEditorRoot, QuestConversationBranchEditorRoot.Result>>();
			yield return showEditor.ExecuteAsync(root =>
			{
				root.Configure(_conversationWorkingCopy);
				return null;
			});
			if (showEditor.UserAction.newConversationConfig != null)
			{
				_conversationWorkingCopy = showEditor.UserAction.newConversationConfig;
				StartConversation(_conversationWorkingCopy, showEditor.UserAction.jumpToStepId);
			}
		}

		/// <summary>
		/// Input stays locked until the chosen handler calls onLoad, which releases this token.
		/// Unknown actions release it at once. Old panels are cleared so only the new one is in the
		/// container.
		/// </summary>
		private void HandleActionStep(DialogueStepConfig dialogueStep)
		{
			var token = _blockInputEngine.LockInput("Loading panel");
			HideSpeechAndActionPanels();
			System.Action onLoad = () => { _blockInputEngine.UnlockInput(token); };

			switch (dialogueStep.GetAction())
			{
				// Item and decoration steps leave the continue button visible, so the player taps
				// to go on. Name, avatar, find-object and draw-symbol steps hide the button and
				// advance from their panel's completion signal.
				case StoryConstants.Action.ShowItem:
					StartCoroutine(ShowItemRoutine(dialogueStep.showItem, onLoad));
					break;

				case StoryConstants.Action.SavePlayerName:
					StartCoroutine(EnterPlayerNameRoutine(onLoad));
					break;

				case StoryConstants.Action.SelectAvatar:
					StartCoroutine(SelectAvatarRoutine(onLoad));
					break;

				case StoryConstants.Action.UnlockDecoration:
					StartCoroutine(UnlockDecorationRoutine(dialogueStep.unlockDecoration, onLoad));
					break;

				case StoryConstants.Action.FindObject:
					StartCoroutine(FindObjectMinigameRoutine(dialogueStep.findObject, onLoad));
					break;

				// Consequence and audio steps load no panel and advance straight away.
				case StoryConstants.Action.Consequence:
					HandleConsequence(dialogueStep.consequence, onLoad);
					break;

				case StoryConstants.Action.DrawSymbol:
					StartCoroutine(DrawSymbolMinigameRoutine(dialogueStep.drawSymbol, onLoad));
					break;

				case StoryConstants.Action.Audio:
					HandleAudio(dialogueStep.audio, onLoad);
					break;


				default:
					onLoad();
					UnityEngine.Debug.LogError("Unknown action type:" + dialogueStep.action);
					break;
			}
		}

		/// <summary>
		/// The cast relies on ShowItemRoot exposing its ShowItemPanel as ActionPanel. onLoad runs
		/// last, so input stays locked until the panel is configured.
		/// </summary>
		private IEnumerator ShowItemRoutine(ShowItemConfig config, System.Action onLoad)
		{
			var load = _commandFactory.Get<LoadActionPanelCommand<ShowItemRoot>>();
			yield return load.ExecuteAsync(actionPanelsContainer);

			var showItemPanel = (ShowItemPanel)load.ActionPanel;

			if (FunnelConstants.QUEST_SHOW_ITEM.ContainsKey(_conversationTrackingModel.questId))
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.QUEST_SHOW_ITEM[_conversationTrackingModel.questId]);
			}

			showItemPanel.Configure(config, _chapterModel.currentChapterSoundsConfig.itemSounds, _userDataModel.progress.name);
			onLoad();
		}

		/// <summary>
		/// The name is stored in progress and saved before Continue, so it is persisted before the
		/// next step can display it.
		/// </summary>
		private IEnumerator EnterPlayerNameRoutine(System.Action onLoad)
		{
			var load = _commandFactory.Get<LoadActionPanelCommand<EnterPlayerNameRoot>>();
			yield return load.ExecuteAsync(actionPanelsContainer);

			var enterPlayerNamePanel = (EnterPlayerNamePanel)load.ActionPanel;

			enterPlayerNamePanel.Configure();

			_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelStep.quest1_show_save_name);

			continueButton.gameObject.SetActive(false);
			enterPlayerNamePanel.playerNameChosenSignal.AddListener(playerName =>
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelStep.quest1_save_name);

				_userDataModel.progress.name = playerName;
				_commandFactory.Get<SaveUserDataCommand>().Execute();
				continueButton.gameObject.SetActive(true);

				Continue();
			});

			onLoad();
		}
		private IEnumerator SelectAvatarRoutine(System.Action onLoad)
		{
			var load = _commandFactory.Get<LoadActionPanelCommand<AvatarSelectionRoot>>();
			yield return load.ExecuteAsync(actionPanelsContainer);

			var avatarSelectionPanel = (AvatarSelectionPanel)load.ActionPanel;

			avatarSelectionPanel.Configure();

			continueButton.gameObject.SetActive(false);
			avatarSelectionPanel.selectionFinishedSignal.AddListener(() =>
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelStep.intro_select_avatar);

				continueButton.gameObject.SetActive(true);

				Continue();
			});

			onLoad();
		}

		/// <summary>
		/// Besides showing the panel, the decoration id is recorded in the model's
		/// currentDialogueDecorations.
		/// </summary>
		private IEnumerator UnlockDecorationRoutine(UnlockDecorationConfig config, System.Action onLoad)
		{
			var load = _commandFactory.Get<LoadActionPanelCommand<UnlockDecorationRoot>>();
			yield return load.ExecuteAsync(actionPanelsContainer);

			var unlockDecorationPanel = (UnlockDecorationPanel)load.ActionPanel;
			unlockDecorationPanel.Configure(config.decoration);

			_conversationModel.currentDialogueDecorations.Add(config.decoration);

			onLoad();
		}

		private IEnumerator FindObjectMinigameRoutine(FindObjectConfig config, System.Action onLoad)
		{
			var load = _commandFactory.Get<LoadActionPanelCommand<FindObjectMinigameRoot>>();
			yield return load.ExecuteAsync(actionPanelsContainer);

			var findObjectMinigamePanel = (FindObjectMinigamePanel)load.ActionPanel;
			continueButton.gameObject.SetActive(false);

			// Finishing the minigame unlocks FIND_OBJECT_NO_HINT, so after one is completed, later
			// find-object minigames run without the hint.
			bool isShowingHint = !_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.FIND_OBJECT_NO_HINT);
			findObjectMinigamePanel.Configure(config, _userDataModel.progress.name, isShowingHint);
			findObjectMinigamePanel.minigameFinishedSignal.AddListener(() =>
			{
				_commandFactory.Get<UnlockFeatureCommand>().Execute(UnlockableFeatures.FIND_OBJECT_NO_HINT);
				continueButton.gameObject.SetActive(true);

				Continue();
			});

			onLoad();
		}

		/// <summary>
		/// The panel and then the symbol asset load in sequence, and the continue button hides only
		/// after both. The callback adds step_id to the panel's tracking data before sending a
		/// symbol event.
		/// </summary>
		private IEnumerator DrawSymbolMinigameRoutine(DrawSymbolConfig config, System.Action onLoad)
		{
			var loadPanel = _commandFactory.Get<LoadActionPanelCommand<DrawSymbolMinigameRoot>>();
			yield return loadPanel.ExecuteAsync(actionPanelsContainer);
			var drawSymbolMinigamePanel = (DrawSymbolMinigamePanel)loadPanel.ActionPanel;

			var loadDrawSymbol = _commandFactory.Get<LoadDrawSymbolAssetCommand>();
			yield return loadDrawSymbol.ExecuteAsync(config);

			continueButton.gameObject.SetActive(false);

			drawSymbolMinigamePanel.Configure(config, loadDrawSymbol.Asset,
				resultsForTracking =>
				{
					resultsForTracking["step_id"] = _conversationModel.currentStepId;
					_commandFactory.Get<TrackQuestConversationCommand>()
						.Execute("symbol", resultsForTracking);

					continueButton.gameObject.SetActive(true);

					Continue();
				});

			onLoad();
		}

		/// <summary>
		/// An empty popup or id is skipped. Continue runs before onLoad, so the next step starts
		/// while this step's lock is still held.
		/// </summary>
		private void HandleConsequence(ConsequenceConfig consequence, System.Action onLoad)
		{
			if (!string.IsNullOrEmpty(consequence.popup))
			{
				characterEmotionPanel.Configure(consequence.popup);
			}

			if (!string.IsNullOrEmpty(consequence.id))
			{
				_conversationModel.currentDialogueConsequences.Add(consequence.id);
			}

			Continue();
			onLoad();
		}

		private void HandleAudio(AudioConfig audio, System.Action onLoad)
		{
			// A positive delay plays through a coroutine without holding up the conversation. A
			// delay of zero or less plays at once.
			if (audio.delay > 0.0f)
			{
				StartCoroutine(PlayAudioAfterDelay(audio));
			}
			else
			{
				PlayAudio(audio);
			}

			Continue();
			onLoad();
		}

		private IEnumerator PlayAudioAfterDelay(AudioConfig audio)
		{
			yield return new WaitForSeconds(audio.delay);
			PlayAudio(audio);
		}

		private void PlayAudio(AudioConfig audio)
		{
			// Sound and music are handled separately: an empty reference is skipped, and both may
			// play.
			if (!string.IsNullOrEmpty(audio.soundReference))
			{
				_audioService.Play(audio.soundReference);
			}

			if (!string.IsNullOrEmpty(audio.musicReference))
			{
				_audioService.StartMusic(audio.musicReference);
			}
		}

		private void HandleCharacterSpeechStep(DialogueStepConfig dialogueStep)
		{
			StartCoroutine(HandleCharacterSpeechStepRoutine(dialogueStep));
		}

		private IEnumerator HandleCharacterSpeechStepRoutine(DialogueStepConfig dialogueStep)
		{
			var lockToken = _blockInputEngine.LockInput("Loading character step");

			foreach (Transform child in actionPanelsContainer)
			{
				Destroy(child.gameObject);
			}

			var loadCharacter = _commandFactory.Get<LoadCharacterCommand>();
			yield return loadCharacter.ExecuteAsync(dialogueStep);

			// When the load gives no asset, the model keeps the previous rig, and the panel reuses
			// the last loaded character.
			if (loadCharacter.Asset != null)
			{
				_conversationModel.lastLoadedCharacter = dialogueStep.character;
				_conversationModel.lastLoadedCharacterRig = loadCharacter.Asset;
			}

			characterAndSpeechPanel.gameObject.SetActive(true);
			characterAndSpeechPanel.Configure(dialogueStep, _conversationModel.currentLineIndex, _userDataModel.progress.name, _conversationModel.visitedSteps, _conversationModel.lastLoadedCharacterRig);
			continueButton.gameObject.SetActive(true);

			// Option steps hide the continue button. HandleOptionPicked removes this listener
			// before advancing, so each option step registers it once.
			if (dialogueStep.HasOptions)
			{
				continueButton.gameObject.SetActive(false);
				characterAndSpeechPanel.optionPicked.AddListener(HandleOptionPicked);
				if (FunnelConstants.QUEST_CHOICE_SHOW.ContainsKey(_conversationTrackingModel.questId))
				{
					_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.QUEST_CHOICE_SHOW[_conversationTrackingModel.questId]);
				}
			}

			_blockInputEngine.UnlockInput(lockToken);
		}

		/// <summary>
		/// The picked option's position in the current step's options becomes Continue's index. The
		/// choice id joins quest id and step id with an underscore; for example, quest q2 and step
		/// 7 give q2_7.
		/// </summary>
		private void HandleOptionPicked(DialogueOption option)
		{
			if (FunnelConstants.QUEST_CHOICE_MAKE.ContainsKey(_conversationTrackingModel.questId))
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.QUEST_CHOICE_MAKE[_conversationTrackingModel.questId]);
			}

			continueButton.gameObject.SetActive(true);

			var selectedOptionIndex = _conversationModel.GetCurrentStep().options.IndexOf(option);
			Dictionary<string, object> resultsForTracking = new Dictionary<string, object>();

			var choiceId = $"{_conversationTrackingModel.questId}_{_conversationModel.currentStepId}";
			resultsForTracking["ch_id"] = choiceId;
			resultsForTracking["step_id"] =
				_conversationModel.currentStepId;
			resultsForTracking["ch_indx"] = selectedOptionIndex;
			resultsForTracking["ch_txt"] = option.line.Truncate(45);
			_commandFactory.Get<TrackQuestConversationCommand>()
				.Execute("choice", resultsForTracking);

			characterAndSpeechPanel.optionPicked.RemoveListener(HandleOptionPicked);
			Continue(selectedOptionIndex);
		}

		/// <summary>
		/// All four transitions return empty DOTween sequences, so the modal opens, closes,
		/// suspends and resumes without animation.
		/// </summary>
		protected override Sequence CreateOpenSequence()
		{
			return DOTween.Sequence();
		}

		protected override Sequence CreateCloseSequence()
		{
			return DOTween.Sequence();
		}

		protected override Sequence CreateSuspendSequence()
		{
			return DOTween.Sequence();
		}

		protected override Sequence CreateResumeSequence()
		{
			return DOTween.Sequence();
		}
	}
}
