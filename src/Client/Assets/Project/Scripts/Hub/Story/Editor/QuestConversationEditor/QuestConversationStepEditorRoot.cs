/*
 * Modal scene that edits one dialogue step through a fixed set of panels. Configure keeps two JSON
 * deep copies: an original that is never touched and a working copy that every panel reads and
 * writes. Picking a new step type in the general panel resets the working copy with SetupForType
 * and reconfigures all panels. On close or apply, each panel writes its edits into the working
 * copy and the sanitizer runs. The JSON of both copies is then compared: apply returns the working
 * copy only if it differs, while close asks for confirmation when there are changes and returns an
 * empty result. OnPostConstruct has to run before Configure, since it builds the panel list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class QuestConversationStepEditorRoot : AnimatedModalSceneRoot<QuestConversationStepEditorRoot.Result>
	{
		public UnityEngine.UI.Button closeButton;
		public UnityEngine.UI.Button applyButton;
		public QuestConversationEditorGeneralPanel generalPanel;
		public QuestConversationEditorSpeechPanel speechPanel;
		public QuestConversationEditorShowItemPanel showItemPanel;
		public QuestConversationEditorFindObjectPanel findObjectPanel;
		public QuestConversationEditorDrawSymbolPanel drawSymbolPanel;
		public QuestConversationEditorUnlockDecorationPanel unlockDecorationPanel;
		public QuestConversationEditorDiscussAllGatePanel discussAllGatePanel;
		public QuestConversationEditorConsequencePanel consequencePanel;
		public QuestConversationEditorConditionsPanel conditionsPanel;
		public QuestConversationEditorAudioPanel audioPanel;

		[Inject] protected CommandFactory _commandFactory;
		[Inject] protected UserDataModel _userDataModel;

		private List<BaseQuestConversationEditorPanel> _panels;
		private DialogueStepConfig _originalStep;
		private DialogueStepConfig _stepWorkingCopy;


		public void Configure(DialogueStepConfig step)
		{
			// Two separate copies keep the caller's step unedited and keep a fixed baseline for
			// HasChanges.
			_originalStep = DeepCopy.WithJson(step);
			_stepWorkingCopy = DeepCopy.WithJson(step);

			UpdateUI();
		}

		private void UpdateUI()
		{
			_panels.ForEach((p) => p.Configure(_stepWorkingCopy));
		}

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();

			// The order of this list is the order in which panels are configured and apply their
			// changes.
			_panels = new List<BaseQuestConversationEditorPanel> {
				generalPanel,
				speechPanel,
				showItemPanel,
				findObjectPanel,
				drawSymbolPanel,
				unlockDecorationPanel,
				discussAllGatePanel,
				consequencePanel,
				conditionsPanel,
				audioPanel,
			};

			generalPanel.changeStepTypeSignal.AddListener((type) =>
			{
				DialogueStepUtils.SetupForType(_stepWorkingCopy, type);
				UpdateUI();
			});

			closeButton.AddClickListener(HandleCloseButton);
			applyButton.AddClickListener(HandleApplyButton);
		}

		protected override bool HandleBackButton()
		{
			HandleCloseButton();
			return true;
		}

		private void HandleCloseButton()
		{
			// Pending panel edits are pulled in first so they count as changes.
			ApplyChangesToWorkingCopy();

			if (HasChanges())
			{
				StartCoroutine(AreYouSureRoutine());
			}
			else
			{
				Dismiss(new Result());
			}
		}

		private IEnumerator AreYouSureRoutine()
		{
			var showAreYouSure = _commandFactory.Get<ShowModalDialogCommand<AreYouSureDialogRoot, AreYouSureDialogRoot.Result>>();

			yield return showAreYouSure.ExecuteAsync((root) =>
			{
				root.Configure("There're step changes, are you sure?", "No", "Yes");
				return null;
			});

			// Any answer other than Yes leaves the editor open with its edits kept.
			if (showAreYouSure.UserAction == AreYouSureDialogRoot.Result.Yes)
			{
				Dismiss(new Result());
			}
		}

		private void HandleApplyButton()
		{
			ApplyChangesToWorkingCopy();

			// A Result with a null newStep tells the caller there is nothing to apply.
			Dismiss(HasChanges() ?
				new Result { newStep = _stepWorkingCopy } :
				new Result());
		}

		private void ApplyChangesToWorkingCopy()
		{
			_panels.ForEach((p) => p.ApplyChanges(ref _stepWorkingCopy));
			ChapterConfigSanitizer.ProcessStep(_stepWorkingCopy);
		}

		private bool HasChanges()
		{
			// The copies are compared as serialized by JsonUtility, so only fields it writes
			// affect the result.
			var jsonNew = JsonUtility.ToJson(_stepWorkingCopy);
			var jsonOld = JsonUtility.ToJson(_originalStep);

			return jsonNew != jsonOld;
		}

		/// <summary>
		/// All four transitions return sequences with no tweens added.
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

		/// <summary>
		/// newStep is null unless apply found changes.
		/// </summary>
		public class Result
		{
			public DialogueStepConfig newStep;
		}
	}
}
