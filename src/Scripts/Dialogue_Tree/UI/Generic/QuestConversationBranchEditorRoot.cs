/*
 * Runs a modal editor for the branching steps of one conversation. Configure makes two JSON deep
 * copies of the conversation: one is kept only for comparison and the other is edited through a
 * ConversationConfigAccessor. Every step-panel signal calls one accessor change, then rebuilds all
 * step panels and the graph panel from the accessor's steps-and-lanes list. Close, back and apply
 * compare the two copies as JSON to decide what to return. Configure must run before any handler
 * fires, because every handler uses the accessor it creates.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class QuestConversationBranchEditorRoot
        : spiritbubbles.foundation.AnimatedModalSceneRoot<QuestConversationBranchEditorRoot.Result> {
        public ScrollRect scrollRect;
        public Button closeButton;
        public Button applyButton;

        public Toggle editModeToggle;

        public RectTransform stepPanelsContainer;
        public QuestConversationBranchEditorStepPanel stepPanelPrefab;

        public QuestConversationBranchEditorGraphPanel graphPanel;

        [Inject]
        protected spiritbubbles.foundation.CommandFactory _commandFactory;
        [Inject]
        protected application.UserDataModel _userDataModel;
        
        /// <summary>
        /// Live step panel instances. UpdateUI destroys and recreates all of them after every edit,
        /// so no panel reference stays valid across a rebuild.
        /// </summary>
        private readonly List<QuestConversationBranchEditorStepPanel> _stepPanels = new List<QuestConversationBranchEditorStepPanel>();
        /// <summary>
        /// Never edited after Configure. Only HasChanges reads it, as the baseline for spotting
        /// edits.
        /// </summary>
        private ConversationConfig _originalConversationConfig;
        private ConversationConfig _conversationConfigWorkingCopy;
        private ConversationConfigAccessor _workingCopyAccessor;
        /// <summary>
        /// A step id to scroll to after the next rebuild, or -1 for none. HandleBranchFromStep sets
        /// it, and UpdateGraphPanelRoutine uses it and resets it one frame later.
        /// </summary>
        private int _idToFocusOn = -1;

        private bool _isInEditMode;

        /// <summary>
        /// The dismiss code builds a default Result (null config, id -1) on close, on a confirmed
        /// discard, or on apply with nothing changed.
        /// </summary>
        public class Result {
            public ConversationConfig newConversationConfig;
            public int jumpToStepId = -1;
        }

        public override void OnPostConstruct() {
            base.OnPostConstruct();

            // The editor always opens in view mode, and the field and the toggle are set together
            // so they start in agreement.
            editModeToggle.isOn = _isInEditMode = false;
            editModeToggle.onValueChanged.AddListener( (val) => { 
                _isInEditMode = val;
                _stepPanels.ForEach( (panel) => panel.SetEditMode(_isInEditMode) );
            });
            
            closeButton.AddClickListener(HandleCloseButton, 0.1f);
            applyButton.AddClickListener(HandleApplyButton, 0.1f);
        }
        
        public void Configure(ConversationConfig conversation) {
            // Two separate copies mean edits to the working copy cannot reach the baseline.
            // Cleanup runs only on the working copy, so any change it makes already counts as a
            // difference in HasChanges.
            _originalConversationConfig = DeepCopy.WithJson(conversation); //deep copy
            _conversationConfigWorkingCopy = DeepCopy.WithJson(conversation);
            _workingCopyAccessor = new ConversationConfigAccessor(_conversationConfigWorkingCopy);

            _workingCopyAccessor.Cleanup();
            UpdateStepsLanesAndUI();
        }

        /// <summary>
        /// The back button takes the same path as the close button, including the unsaved-changes
        /// prompt.
        /// </summary>
        protected override bool HandleBackButton() {
            HandleCloseButton();

            return true;
        }

        private void HandleCloseButton() {
            if (HasChanges()) { 
                StartCoroutine(AreYouSureRoutine());
            }
            else {
                Dismiss(new Result());
            }
        }
        
        /// <summary>
        /// Only a Yes answer dismisses the editor. Any other answer leaves the editor open with the
        /// working copy untouched.
        /// </summary>
        private IEnumerator AreYouSureRoutine() {
            ShowModalDialogCommand<AreYouSureDialogRoot, AreYouSureDialogRoot.Result> showAreYouSure =
                _commandFactory.Get<ShowModalDialogCommand<AreYouSureDialogRoot, AreYouSureDialogRoot.Result>>();
            yield return showAreYouSure.ExecuteAsync((root) => {
                root.Configure("There're quest changes, are you sure?", "No", "Yes");
                return null;
            });

            if (showAreYouSure.UserAction == AreYouSureDialogRoot.Result.Yes) {
                Dismiss(new Result());
            }
        }

        private void UpdateStepsLanesAndUI() {
            UpdateUI(_workingCopyAccessor.BuildStepsAndLanes());
        }
        
        /// <summary>
        /// Destroys and recreates every step panel. The prefab is switched on only while cloning,
        /// so the clones start active and the template stays hidden.
        /// </summary>
        private void UpdateUI(List<ConversationConfigAccessor.StepAndLane> stepsAndLanes) {
            _stepPanels.ForEach(p => Destroy(p.gameObject));
            _stepPanels.Clear();

            stepPanelPrefab.gameObject.SetActive(true);

            for (int i = 0; i < stepsAndLanes.Count; ++i) {
                ConversationConfigAccessor.StepAndLane stepAndLane = stepsAndLanes[i];
                QuestConversationBranchEditorStepPanel stepPanel = Instantiate(stepPanelPrefab);
                stepPanel.transform.SetParent(stepPanelsContainer, false);
                stepPanel.Configure(stepAndLane);
                // Each new panel takes the current edit mode, so a rebuild keeps the toggle's
                // state.
                stepPanel.SetEditMode(_isInEditMode);
                
                stepPanel.stepSelectedSignal.AddListener(HandleStepSelected);
                stepPanel.deleteStepSignal.AddListener(HandleDeleteStep);
                stepPanel.duplicateStepSignal.AddListener(HandleDuplicateStep);
                stepPanel.branchFromStepSignal.AddListener(HandleBranchFromStep);
                stepPanel.jumpToStepSignal.AddListener(HandleJumpToStep);
                stepPanel.setNextSignal.AddListener(HandleSetNext);
                stepPanel.copyFromSignal.AddListener(HandleCopyFrom);

                _stepPanels.Add(stepPanel);
            }

            stepPanelPrefab.gameObject.SetActive(false);                

            StartCoroutine(UpdateGraphPanelRoutine());
        }

        /// <summary>
        /// Waits one frame with the graph hidden, since Unity's Destroy takes effect at the end of
        /// the frame and the old panels are then gone. Moving the graph to the last sibling draws
        /// it above the step panels.
        /// </summary>
        private IEnumerator UpdateGraphPanelRoutine() {
            graphPanel.gameObject.SetActive(false);
            yield return null;
            graphPanel.gameObject.SetActive(true);
            graphPanel.transform.SetAsLastSibling();
            
            graphPanel.Configure(_stepPanels);

            if (_idToFocusOn != -1) {
                FocusOnStep(_idToFocusOn);
                _idToFocusOn = -1;
            }
        }

        /// <summary>
        /// A ScrollRect position of 1 is the top. For example, with 10 panels, index 2 gives
        /// (10-2-1)/10 = 0.7. An id that is not found gives index -1 and scrolls to 1, the top.
        /// </summary>
        private void FocusOnStep(int idToFocusOn) {
            int focusedStepPanelIndex = _stepPanels.FindIndex(sp => sp.StepAndLane.step.id == idToFocusOn);
            float normalizedYPosition = (float)(_stepPanels.Count - focusedStepPanelIndex - 1) / _stepPanels.Count;

            scrollRect.DOVerticalNormalizedPos(normalizedYPosition, 0.2f);
        }

        private void HandleStepSelected(DialogueStepConfig step) {
            StartCoroutine(EditStepRoutine(step));
        }
        
        private IEnumerator EditStepRoutine(DialogueStepConfig step) {
            // Assigning the toggle fires its listener when the value changes, which also turns
            // edit mode off on every panel.
            editModeToggle.isOn = _isInEditMode = false;
            
            ShowModalDialogCommand<QuestConversationStepEditorRoot, QuestConversationStepEditorRoot.Result> showStepEditor =
                _commandFactory.Get<ShowModalDialogCommand<QuestConversationStepEditorRoot, QuestConversationStepEditorRoot.Result>>();
            yield return showStepEditor.ExecuteAsync((root)=> {
                root.Configure(step);
                return null;
            });

            // A null newStep means the step editor made no change, and then the UI is not rebuilt.
            if (showStepEditor.UserAction.newStep != null) {
                _workingCopyAccessor.ReplaceStep(step, showStepEditor.UserAction.newStep);
                UpdateStepsLanesAndUI();
            }
        }

        private void HandleDeleteStep(DialogueStepConfig step) {
            _workingCopyAccessor.DeleteStep(step.id);
            UpdateStepsLanesAndUI();
        }

        private void HandleDuplicateStep(DialogueStepConfig step) {
            _workingCopyAccessor.DuplicateStep(step.id);
            UpdateStepsLanesAndUI();
        }

        private void HandleBranchFromStep(DialogueStepConfig step) {
            // The id that BranchFromStep returns is scrolled into view after the rebuild finishes.
            _idToFocusOn = _workingCopyAccessor.BranchFromStep(step.id);
            UpdateStepsLanesAndUI();
        }

        private void HandleJumpToStep(DialogueStepConfig step) {
            // Jumping always hands back the working copy, whether or not HasChanges would report
            // an edit.
            Dismiss(new Result() {
                newConversationConfig = _conversationConfigWorkingCopy,
                jumpToStepId = step.id
            });
        }

        private void HandleSetNext(DialogueStepConfig step, int nextId) {
            _workingCopyAccessor.SetNext(step.id, nextId);
            UpdateStepsLanesAndUI();
        }

        private void HandleCopyFrom(DialogueStepConfig step, int copyFromId) {
            _workingCopyAccessor.CopyFrom(step.id, copyFromId);
            UpdateStepsLanesAndUI();
        }

        private void HandleApplyButton() {
            if (HasChanges()) { 
                Dismiss(new Result() {
                            newConversationConfig = _conversationConfigWorkingCopy
                        });
            }
            else {
                Dismiss(new Result());
            }
        }

        /// <summary>
        /// Compares the JsonUtility serialisations, so only fields that JsonUtility serialises
        /// count as changes.
        /// </summary>
        private bool HasChanges() {
            string json = JsonUtility.ToJson(_conversationConfigWorkingCopy);
            string origJson = JsonUtility.ToJson(_originalConversationConfig);

            return json != origJson;
        }

        /// <summary>
        /// The open, close, suspend and resume sequences are all empty, so these transitions have
        /// no animation.
        /// </summary>
        protected override Sequence CreateOpenSequence() {
            return DOTween.Sequence();
        }

        protected override Sequence CreateCloseSequence() {
            return DOTween.Sequence();
        }

        protected override Sequence CreateSuspendSequence() {
            return DOTween.Sequence();
        }

        protected override Sequence CreateResumeSequence() {
            return DOTween.Sequence();
        }
    }
}
