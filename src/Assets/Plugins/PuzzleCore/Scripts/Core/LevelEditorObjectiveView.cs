/*
 * Edits one objective's target amount in the level editor, keeping a level objective and its round
 * objective in step. Init binds both objectives and shows either the numeric input (manual mode)
 * or the auto button (auto mode). Committing -1 or pressing the auto button toggles auto mode, and
 * the editor then recomputes the target. FixedUpdate reads roundObjective, so Init must run before
 * the view is active.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class LevelEditorObjectiveView : View
    {
        [Inject] private Grid grid;
        [Inject] private LevelEditor levelEditor;

        public Objective levelObjective;
        public Objective roundObjective;
        public TextMeshProUGUI objectiveName;
        public TMP_InputField inputField;
        public TextMeshProUGUI currentAmount;
        public Button deleteButton;
        public Button autoButton;

        public ObjectiveViewConfigDrawer objectiveViewConfigDrawer;
        
        protected override void Awake()
        {
            // onEndEdit fires once the edit is committed, not on every keystroke.
            inputField.onEndEdit.AddListener(UpdateObjective);
            InputMode.RegisterInputField(inputField);
            base.Awake();
        }

        public void Init(Objective levelObjective, Objective roundObjective)
        {
            this.levelObjective = levelObjective;
            this.roundObjective = roundObjective;
            objectiveName.text = levelObjective.ToString();
            inputField.text = levelObjective.targetAmount.ToString();
            
            gameObject.SetActive(true);
            inputField.gameObject.SetActive(!levelObjective.autoAmount);
            autoButton.gameObject.SetActive(levelObjective.autoAmount);
            autoButton.onClick.AddListener(SwitchAutoAmount);

            if (levelObjective.config != null)
            {
                // The config drawer rebuilds its rows each time, so a repeated Init does not pile
                // up config widgets.
                objectiveViewConfigDrawer.DrawConfig(levelObjective.config);
            }
        }

        private void UpdateObjective(string newAmount)
        {
            // int.Parse accepts only integer text and throws on anything else, including an empty
            // field.
            levelObjective.targetAmount = int.Parse(newAmount);
            roundObjective.targetAmount = levelObjective.targetAmount;
            // -1 is the sentinel for auto. For example, committing "-1" stores -1 in both
            // objectives, and the toggle then turns autoAmount on and lets the editor compute the
            // real target.
            if (levelObjective.targetAmount == -1)
            {
                SwitchAutoAmount();
            }
        }

        /// <summary>
        /// The round objective is copied after both branches, so it also picks up a target that the
        /// editor recomputed in auto mode.
        /// </summary>
        private void SwitchAutoAmount()
        {
            levelObjective.autoAmount = !levelObjective.autoAmount;

            if (levelObjective.autoAmount)
            {
                levelEditor.UpdateObjectiveTargetAmount(levelObjective);
            }
            else
            {
                inputField.text = levelObjective.targetAmount.ToString();
            }
            roundObjective.targetAmount = levelObjective.targetAmount;
            autoButton.gameObject.SetActive(levelObjective.autoAmount);
            inputField.gameObject.SetActive(!levelObjective.autoAmount);
        }

        private void FixedUpdate()
        {
            currentAmount.text = GetRoundAmount().ToString();
            // In case of editor updates
            if (roundObjective.targetAmount < levelObjective.targetAmount)
            {
                // This only refreshes the shown text. levelObjective keeps its larger target until
                // the field is committed again.
                inputField.text = roundObjective.targetAmount.ToString();
            }
        }

        private int GetRoundAmount()
        {
            // Negative needed amounts are shown as zero, so -3 displays "0".
            return Math.Max(roundObjective.NeededAmountVisual, 0);
        }
    }
}
