/*
 * Editor panel for a level's objectives. A dropdown lists objectives that can still be added, and
 * each row shows the level's objective alongside its round progress. Adding creates instances from
 * the chosen catalogue entry in both round.currentLevel.objectives and round.objectiveProgress,
 * and removes that option from the dropdown. Deleting reverses this and reinserts the option at
 * its place in the sorted possibleObjectives order. InitPossibleObjectives fills and sorts that
 * catalogue through Events, and Init then builds the dropdown from it and rebuilds the rows,
 * pairing level objectives and progress by index.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PuzzleCore
{
    [RegisterAs(typeof(IObjectiveListView))]
    public class LevelEditorObjectivesListView : MonoBehaviour, IObjectiveListView
    {
        [Inject] private Round round;
        [Inject] private Events events;
        [Inject] private Grid grid;
        [Inject] LevelEditor levelEditor;

        [SerializeField] private TMP_Dropdown possibleObjectivesDropdown;
        
        [SerializeField] private UnityEngine.UI.Button addButton;
        [SerializeField] private LevelEditorObjectiveView prefab;
        [SerializeField] private GameObject objectivesPanelContent;

        /// <summary>
        /// Catalogue of all addable objectives, sorted by type then color. Dropdown positions are
        /// worked out against it by type and color.
        /// </summary>
        public List<Objective> possibleObjectives = new List<Objective>();
        private List<LevelEditorObjectiveView> objectiveViews = new List<LevelEditorObjectiveView>();

        public GameObject ObjectivesContainer { get { return gameObject; } }

        private void Awake()
        {
            Injector.Inject(this);
            addButton.onClick.AddListener(AddObjectiveFromDropdown);
            // The template row stays hidden. Every visible row is a clone.
            prefab.gameObject.SetActive(false);
        }

        public void Init()
        {
            // Starts from the full catalogue. AddObjectiveView then removes the options the level
            // already uses.
            List<TMP_Dropdown.OptionData> options = possibleObjectives.Select<Objective, TMP_Dropdown.OptionData>(obj => new ObjectiveOptionData(obj)).ToList();
            possibleObjectivesDropdown.options = options;

            Obj.DestroyChildren(objectivesPanelContent);
            objectiveViews.Clear();

            // Pairs objectives and progress by index, so objectiveProgress needs at least as many
            // entries as the level has objectives.
            for (int i = 0; i < round.currentLevel.objectives.Length; i++)
            {
                Objective levelObjective = round.currentLevel.objectives[i];
                Objective roundObjective = round.objectiveProgress[i];
                AddObjectiveView(levelObjective, roundObjective);
            }
        }

        public void InitPossibleObjectives()
        {
            events.LevelEditorInitPossibleObjectives(possibleObjectives);
            // The sort order, type then color, is the order in which deleted objectives are
            // restored into the dropdown.
            possibleObjectives.Sort(CompareObjective);
        }

        private int CompareObjective(Objective x, Objective y)
        {
            int comparison = x.type.CompareTo(y.type);
            if (comparison == 0)
            {
                comparison = x.color.CompareTo(y.color);
            }
            return comparison;
        }

        public Vector3 GetPositionOfObjectiveView(Objective objective)
        {
            // Matches the round objective by reference. An unknown objective yields Vector3.zero.
            for (int i = 0; i < objectiveViews.Count; i++)
            {
                if (objectiveViews[i].roundObjective == objective)
                {
                    return objectiveViews[i].transform.position;
                }
            }
            return Vector3.zero;
        }

        public void AnimateMatchingObjective(Objective objective)
        {
        }

        /// <summary>
        /// In edit mode, add the objective with the selected type from the dropdown to the level.
        /// </summary>
        private void AddObjectiveFromDropdown()
        {
            // An empty dropdown gives an out-of-range index here, so adding needs at least one
            // option.
            ObjectiveOptionData optionData = possibleObjectivesDropdown.options[possibleObjectivesDropdown.value] as ObjectiveOptionData;
            // Separate instances are made for the level and for the round from the same catalogue
            // entry.
            Objective levelObjective = new Objective(optionData.objective);
            Objective roundObjective = new Objective(optionData.objective);

            round.currentLevel.objectives = round.currentLevel.objectives.Concat(new[] { levelObjective }).ToArray();
            round.objectiveProgress.Add(roundObjective);

            levelEditor.UpdateObjectiveTargetAmount(levelObjective);
            levelEditor.UpdateObjectiveTargetAmount(roundObjective);

            AddObjectiveView(levelObjective, roundObjective);
        }

        /// <summary>
        /// In edit mode, instantiate a new row for the objective with a delete button
        /// and remove the objective from the dropdown of possible objectives.
        /// </summary>
        private void AddObjectiveView(Objective levelObjective, Objective roundObjective)
        {
            // The row is created beside the hidden template, then moved into the content panel.
            LevelEditorObjectiveView view = Obj.Create(prefab, prefab.transform.parent.gameObject);
            view.transform.SetParent(objectivesPanelContent.transform);
            view.Init(levelObjective, roundObjective);
            // The closure captures this view, so its delete button removes exactly this row.
            view.deleteButton.onClick.AddListener(() => DeleteObjectiveFromLevel(view));
            objectiveViews.Add(view);

            // Options are matched by ToString. When no option matches, for example one already
            // removed, the dropdown is left as it is.
            TMP_Dropdown.OptionData optionData = possibleObjectivesDropdown.options.FirstOrDefault(o => ((ObjectiveOptionData)o).objective.ToString() == levelObjective.ToString());
            if (optionData != null)
            {
                possibleObjectivesDropdown.options.Remove(optionData);
                possibleObjectivesDropdown.RefreshShownValue();
                // Keeps the selection inside the shortened list. For example, value 5 with 5
                // options left becomes 4.
                possibleObjectivesDropdown.value = Mathf.Min(possibleObjectivesDropdown.value, possibleObjectivesDropdown.options.Count - 1);
            }
        }

        private void DeleteObjectiveFromLevel(LevelEditorObjectiveView view)
        {
            // Except compares by equality and also drops duplicate entries from the result.
            round.currentLevel.objectives = round.currentLevel.objectives.Except(new[] { view.levelObjective }).ToArray();
            round.objectiveProgress.Remove(view.roundObjective);
            Obj.Destroy(view);
            objectiveViews.Remove(view);

            // Catalogue index of the deleted objective. -1 means it is not in the catalogue, and
            // no option is restored.
            int index = FindObjectiveIndex(view.levelObjective);
            if (index > -1)
            {
                Objective objective = possibleObjectives[index];
                ObjectiveOptionData optionData = new ObjectiveOptionData(objective);

                // Turns the catalogue index into a dropdown index. Each remaining level objective
                // found earlier in the catalogue is missing from the dropdown, so it shifts the
                // slot up by one. For example, catalogue index 3 with two earlier objectives still
                // in the level inserts at 1.
                foreach (Objective levelObjective in round.currentLevel.objectives)
                {
                    if (FindObjectiveIndex(levelObjective) < index)
                    {
                        index--;
                    }
                }
                // The clamp keeps the insert position within the current option count.
                possibleObjectivesDropdown.options.Insert(Mathf.Clamp(index, 0, possibleObjectivesDropdown.options.Count), optionData);
                possibleObjectivesDropdown.RefreshShownValue();
            }
        }

        private int FindObjectiveIndex(Objective objective)
        {
            // Matches on type and color only, while AddObjectiveView matches on ToString.
            return possibleObjectives.FindIndex(o => { return o.type == objective.type && o.color == objective.color; });
        }

        private class ObjectiveOptionData : TMP_Dropdown.OptionData
        {
            public Objective objective;

            /// <summary>
            /// The option caption is the objective's ToString.
            /// </summary>
            public ObjectiveOptionData(Objective objective) : base(objective.ToString())
            {
                this.objective = objective;
            }
        }
    }
}
