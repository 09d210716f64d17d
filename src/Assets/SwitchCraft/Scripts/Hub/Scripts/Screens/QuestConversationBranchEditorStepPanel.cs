/*
 * One node of the conversation branch editor. Configure shows a step's id, type, speaker,
 * condition and a shortened description, builds one anchor per lane up to the step's own lane, and
 * decides which controls apply to the step. GetPosition returns the visible anchor's world
 * position, which the graph panel uses to draw links, so Configure must run first. Button presses
 * and input edits become signals that carry the step. Selecting works in any mode; delete,
 * duplicate, branch and jump fire only in edit mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;
using alsanor.switchcraft.application;
using TMPro;

namespace alsanor.switchcraft.hub
{
    public class QuestConversationBranchEditorStepPanel : MonoBehaviour
    {
        public TextMeshProUGUI idLabel;
        public TextMeshProUGUI stepTypeLabel;
        public TextMeshProUGUI speakerNameLabel;
        public TextMeshProUGUI conditionLabel;
        public CharacterDescriptionsConfig characterDescriptionsConfig;
        public TextMeshProUGUI descriptionLabel;

        public Button selectStepButton;
        public Button deleteStepButton;
        public Button duplicateStepButton;
        public Button branchFromStepButton;
        public Button jumpToStepButton;
        public TMP_InputField setNextInputField;
        public TMP_InputField copyFromInputField;

        public RectTransform editModeControlsContainer;

        public RectTransform nodeAnchorsContainer;
        public Image nodeAnchorPrefab;

        public Signal<DialogueStepConfig> stepSelectedSignal = new Signal<DialogueStepConfig>();
        public Signal<DialogueStepConfig> deleteStepSignal = new Signal<DialogueStepConfig>();
        public Signal<DialogueStepConfig> duplicateStepSignal = new Signal<DialogueStepConfig>();
        public Signal<DialogueStepConfig> branchFromStepSignal = new Signal<DialogueStepConfig>();
        public Signal<DialogueStepConfig, int> setNextSignal = new Signal<DialogueStepConfig, int>();
        public Signal<DialogueStepConfig, int> copyFromSignal = new Signal<DialogueStepConfig, int>();
        public Signal<DialogueStepConfig> jumpToStepSignal = new Signal<DialogueStepConfig>();

        /// <summary>
        /// One image for each lane from 0 through the step's lane; only the last is shown, and its
        /// transform is kept as the point that GetPosition reports.
        /// </summary>
        readonly List<Image> _nodeAnchors = new List<Image>();
        Transform _activeNodeAnchor = null;

        bool _isInEditMode = false;

        public void Configure(ConversationConfigAccessor.StepAndLane stepAndLane)
        {
            // Stored first so that every handler dispatches the step currently shown.
            StepAndLane = stepAndLane;

            DialogueStepConfig step = stepAndLane.step;

            idLabel.text = string.Format("{0}", step.id);
            
            // Destroys the previous anchors, so reconfiguring a panel does not stack up extra
            // ones.
            _nodeAnchors.ForEach(p => Destroy(p.gameObject));
            _nodeAnchors.Clear();
            // The template is turned on only while it is cloned, so the clones start active; it is
            // hidden again afterwards.
            nodeAnchorPrefab.gameObject.SetActive(true);
            // For lane 2 this makes three anchors. The first two have their images disabled but
            // stay in the container ahead of the visible one.
            for (int i = 0; i <= stepAndLane.lane; ++i) {
                var nodeAnchor = Instantiate(nodeAnchorPrefab);
                nodeAnchor.transform.SetParent(nodeAnchorsContainer, false);
                bool isCurrentLane = i == stepAndLane.lane;
                nodeAnchor.enabled = isCurrentLane;
                if (isCurrentLane) {
                    _activeNodeAnchor = nodeAnchor.transform;
                }
                _nodeAnchors.Add(nodeAnchor);
            }
            nodeAnchorPrefab.gameObject.SetActive(false);

            DialogueStepType stepType = DialogueStepUtils.GetStepType(step);
            stepTypeLabel.text = string.Format("[{0}] ", stepType);

            // Most step types use the step's character; ShowItem and FindObject take the speaker
            // from their own sub-config. The label color comes from that speaker.
            string speakerName = step.character;
            if (stepType == DialogueStepType.ShowItem)
            {
                speakerName = step.showItem.speaker;
            }
            if (stepType == DialogueStepType.FindObject)
            {
                speakerName = step.findObject.speaker;
            }
            speakerNameLabel.color = characterDescriptionsConfig.GetColor(speakerName);
            speakerNameLabel.text = speakerName;

            conditionLabel.text = step.condition;

            var description = DialogueStepUtils.GetDescription(step);
            // Descriptions over 90 characters keep the first 90 plus "...", so a 120-character
            // text becomes 93 characters.
            if (description.Length > 90)
            {
                description = description.Substring(0, 90);
                description += "...";
            }

            // Wraps each bracketed part in bold rich-text tags. This runs after truncation, so the
            // tags do not count toward the 90 characters.
            description = description.Replace("[", "<b>[");
            description = description.Replace("]", "]</b>");
            descriptionLabel.text = description;

            // The set-next field appears only for end steps.
            setNextInputField.gameObject.SetActive(step.IsEnd);

            // Branching is offered only for Choice or Speech steps that are not end steps.
            branchFromStepButton.gameObject.SetActive(!step.IsEnd && (stepType == DialogueStepType.Choice || stepType == DialogueStepType.Speech));

            // only allow deleting steps that have at most 1 next step
            deleteStepButton.gameObject.SetActive(step.next.Count <= 1);
        }

        public Vector3 GetPosition()
        {
            return _activeNodeAnchor.position;
        }

        /// <summary>
        /// Shows or hides the edit controls. The edit-only handlers also check this flag, so their
        /// signals depend on edit mode and not just on whether a control is visible.
        /// </summary>
        public void SetEditMode(bool editMode)
        {
            _isInEditMode = editMode;
            editModeControlsContainer.gameObject.SetActive(_isInEditMode);
        }

        public ConversationConfigAccessor.StepAndLane StepAndLane { get; private set; }

        void OnEnable()
        {
            // Registered on enable and cleared on disable, so a panel that is enabled again does
            // not collect duplicate handlers. Clearing removes every listener on these events,
            // including any added elsewhere.
            selectStepButton.AddClickListener(HandleSelectStepButton, 0.1f);
            deleteStepButton.AddClickListener(HandleDeleteStepButton, 0.1f);
            duplicateStepButton.AddClickListener(HandleDuplicateStepButton, 0.1f);
            branchFromStepButton.AddClickListener(HandleBranchFromStepButton, 0.1f);
            jumpToStepButton.AddClickListener(HandleJumpToStepButton, 0.1f);
            setNextInputField.onEndEdit.AddListener(HandleSetNext);
            copyFromInputField.onEndEdit.AddListener(HandleCopyFrom);
        }

        void OnDisable()
        {
            selectStepButton.onClick.RemoveAllListeners();
            deleteStepButton.onClick.RemoveAllListeners();
            duplicateStepButton.onClick.RemoveAllListeners();
            branchFromStepButton.onClick.RemoveAllListeners();
            jumpToStepButton.onClick.RemoveAllListeners();
            setNextInputField.onEndEdit.RemoveAllListeners();
            copyFromInputField.onEndEdit.RemoveAllListeners();
        }

        void HandleSelectStepButton()
        {
            // Selection is not gated by edit mode.
            stepSelectedSignal.Dispatch(StepAndLane.step);
        }

        void HandleDeleteStepButton()
        {
            // Ignored outside edit mode. The duplicate, branch and jump handlers below use the
            // same guard.
            if (_isInEditMode)
            {
                deleteStepSignal.Dispatch(StepAndLane.step);
            }
        }

        void HandleDuplicateStepButton()
        {
            if (_isInEditMode)
            {
                duplicateStepSignal.Dispatch(StepAndLane.step);
            }
        }

        void HandleBranchFromStepButton()
        {
            if (_isInEditMode)
            {
                branchFromStepSignal.Dispatch(StepAndLane.step);
            }
        }

        void HandleJumpToStepButton()
        {
            if (_isInEditMode)
            {
                jumpToStepSignal.Dispatch(StepAndLane.step);
            }
        }

        void HandleSetNext(string value)
        {
            int step;
            // Input that is not an integer sends nothing; for example, "12" dispatches the step
            // with 12, while "abc" is dropped.
            if (int.TryParse(value, out step))
            {
                setNextSignal.Dispatch(StepAndLane.step, step);
            }
            // The field is cleared in both cases, so it is empty for the next entry.
            setNextInputField.text = String.Empty;
        }

        void HandleCopyFrom(string value)
        {
            int step;
            if (int.TryParse(value, out step))
            {
                copyFromSignal.Dispatch(StepAndLane.step, step);
            }
            copyFromInputField.text = String.Empty;
        }
    }
}
