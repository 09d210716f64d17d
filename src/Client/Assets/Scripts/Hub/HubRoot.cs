/*
 * Wires each active decoration slot's button to a selection dialog and redraws the slots on
 * updateHub. Startup runs a coroutine that loads the chapter, resolves lives, claims the back
 * button, refreshes the hub and reports it loaded. It then awaits in turn the loading screen, a
 * due chapter announcement, boosters, rate-me, survey and each auto-start quest, and ends with a
 * completion check and another refresh.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	/// <summary>
	/// The hub's world: its decoration slots, and the startup that runs each time the hub is shown (chapter,
	/// lives, announcement, boosters, surveys, auto-started quests). On the back button it asks to quit.
	/// </summary>
	public class HubRoot : SceneRoot, IBackButtonHandler
	{
		public Camera uiCamera;
		public DecorationsConfig decorationsConfig;

		[Inject] protected CommandFactory _commandFactory;
		[Inject] protected ApplicationSignals _applicationSignals;
		[Inject] protected UserDataModel _userDataModel;
		[Inject] protected HubSignals _hubSignals;

		private DecorationSlot[] _decorationSlots = new DecorationSlot[0];

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();
			uiCamera.depth = UICameraDepthHelper.GetDepth(this);

			// FindObjectsOfType skips inactive objects, so only slots active at this moment are
			// ever wired and redrawn.
			_decorationSlots = FindObjectsOfType<DecorationSlot>();
			foreach (DecorationSlot slot in _decorationSlots)
			{
				slot.buttonSignal.AddListener(HandleDecorationSlotButton);
			}
			// The bootstrap guards this call, so the listener is added once and reused on later
			// visits.
			_hubSignals.updateHub.AddListener(UpdateDecorationSlots);
		}

		protected override void HandleDestroy()
		{
			BackButtonHandler.PopBackButtonHandler(this);
			// The null check covers destruction before injection filled _hubSignals.
			if (_hubSignals != null)
			{
				_hubSignals.updateHub.RemoveListener(UpdateDecorationSlots);
			}
		}

		public Coroutine Startup()
		{
			return StartCoroutine(StartupRoutine());
		}

		private IEnumerator StartupRoutine()
		{
			_commandFactory.Get<InitChapterModelCommand>().Execute();
			_commandFactory.Get<ResolveLifeAtRiskCommand>().Execute(false, true);
			BackButtonHandler.PushBackButtonHandler(this);
			// Draws the slots from saved progress before any dialog opens.
			_hubSignals.updateHub.Dispatch();
			_applicationSignals.contextFinishedLoading.Dispatch(LoadMainContextSceneCommand.HUB);

			yield return _commandFactory.Get<ShowLoadingScreenCommand>().ExecuteAsync(false, false);

			if (_commandFactory.Get<CheckIfNeedsChapterAnnouncement>().Execute())
			{
				yield return _commandFactory.Get<ShowModalDialogCommand<ChapterAnnouncementRoot>>().ExecuteAsync();
				StoryProgress storyProgress = _userDataModel.progress.storyProgress;
				// The announcement is marked seen and saved only after its dialog has closed.
				storyProgress.GetChapterProgress(storyProgress.currentChapter).sawAnnouncement = true;
				_commandFactory.Get<SaveUserDataCommand>().Execute();
			}

			yield return _commandFactory.Get<UnlockBoostersCommand>().ExecuteAsync();
			yield return _commandFactory.Get<ShowRateMeCommand>().ExecuteAsync();
			yield return _commandFactory.Get<ShowAgeGenderSurveyCommand>().ExecuteAsync();

			// The quest list is taken once; each auto-start quest is awaited before the next
			// starts.
			foreach (QuestConfig quest in _commandFactory.Get<GetNextQuestsCommand>().Execute().FindAll(q => q.autoStart))
			{
				yield return _commandFactory.Get<StartQuestCommand>().ExecuteAsync(quest);
			}

			_commandFactory.Get<CheckCurrentChapterCompletionCommand>().Execute();
			_hubSignals.updateHub.Dispatch();
		}

		private void UpdateDecorationSlots()
		{
			foreach (DecorationSlot slot in _decorationSlots)
			{
				DecorationPreference pref = _userDataModel.progress.storyProgress.GetDecorationPreference(slot.slotId);
				// No preference hides the slot; a selection displays it; the button shows when
				// decorations are new or nothing is selected, flagged true only for no selection.
				// E.g. an empty selection with no new decorations is left unhidden and gets a
				// button with true.
				bool hasSelection = pref != null && !string.IsNullOrEmpty(pref.selectedDecorationId);
				if (pref == null)
				{
					slot.Hide();
				}
				else if (hasSelection)
				{
					slot.DisplayDecoration(pref.selectedDecorationId, decorationsConfig);
				}
				if (pref != null && (pref.hasNewDecorations || !hasSelection))
				{
					slot.ShowSelectionButton(!hasSelection);
				}
			}
		}

		private void HandleDecorationSlotButton(string slotId)
		{
			StartCoroutine(DecorationSelectionRoutine(slotId));
		}

		private IEnumerator DecorationSelectionRoutine(string slotId)
		{
			yield return _commandFactory.Get<ShowModalDialogCommand<DecorationSelectionDialogRoot>>().ExecuteAsync(root =>
			{
				root.Configure(slotId);
				return null;
			});
			// Redraws after the dialog closes so a new choice shows at once.
			UpdateDecorationSlots();
		}

		public void OnBackButton()
		{
			StartCoroutine(QuitRoutine());
		}

		private IEnumerator QuitRoutine()
		{
			var showQuitDialog = _commandFactory.Get<ShowModalDialogCommand<QuitDialogRoot, QuitDialogRoot.UserAction>>();
			yield return showQuitDialog.ExecuteAsync();
			// Any other action just closes the dialog.
			if (showQuitDialog.UserAction == QuitDialogRoot.UserAction.Quit)
			{
				Application.Quit();
			}
		}
	}
}
