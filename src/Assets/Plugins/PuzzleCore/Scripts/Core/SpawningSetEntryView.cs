/*
 * A single editor row. It edits either one SpawningSet entry (weight, min and max) or one
 * SpawningConstraint (min and max) at a given index. The Init overload used picks the mode, and
 * the other reference is left null, so the handlers branch on whether set is null. Each edit
 * parses an integer, then copies the element out, changes it and stores it back, which keeps edits
 * even if the elements are value types. Remove only reports the index to the owner.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class SpawningSetEntryView : View
    {
        /// <summary>
        /// The owner receives this row's index and performs the removal.
        /// </summary>
        public Action<int> onRemove;
        
        /// <summary>
        /// The position in set.entries or constraints. It must stay valid for the bound list.
        /// </summary>
        public int index;
        [SerializeField] private Image image;
        [SerializeField] private TMP_InputField weight;
        [SerializeField] private TMP_InputField min;
        [SerializeField] private TMP_InputField max;
        [SerializeField] private Button removeButton;

        private SpawningSet set;
        private List<SpawningConstraint> constraints;
        
        /// <summary>
        /// Listeners are attached once, so any text that Init writes before Start triggers no
        /// handler.
        /// </summary>
        private void Start()
        {
            weight.onValueChanged.AddListener(HandleWeightChanged);
            min.onValueChanged.AddListener(HandleMinChanged);
            max.onValueChanged.AddListener(HandleMaxChanged);
            removeButton.onClick.AddListener(HandleRemove);
        }

        private void InitCommon(int index, Sprite sprite)
        {
            this.index = index;
            image.sprite = sprite;
            // Clearing both references makes the two modes exclusive for a reused row.
            set = null;
            constraints = null;

            // Constraint mode hides the weight container, so it is shown again here in case the
            // row is reused.
            weight.transform.parent.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }
        
        public void Init(SpawningSet set, int index, Sprite sprite)
        {
            InitCommon(index, sprite);
            this.set = set;

            var entry = set.entries[index];
            weight.text = entry.weight.ToString();
            min.text = entry.min.ToString();
            max.text = entry.max.ToString();
        }
        
        public void Init(List<SpawningConstraint> constraints, int index, Sprite sprite)
        {
            InitCommon(index, sprite);
            this.constraints = constraints;

            var constraint = constraints[index];
            // Constraints have no weight, so the whole weight container is hidden.
            weight.transform.parent.gameObject.SetActive(false);
            min.text = constraint.min.ToString();
            max.text = constraint.max.ToString();
        }

        private void HandleRemove()
        {
            onRemove?.Invoke(index);
        }

        private void HandleWeightChanged(string newWeight)
        {
            // There is no null check because the weight input is reachable only in set mode.
            var entry = set.entries[index];
            // A failed TryParse sets the out value to 0, so clearing the field stores a weight of
            // 0.
            int.TryParse(newWeight, out entry.weight);
            set.entries[index] = entry;
        }
        
        private void HandleMinChanged(string newMin)
        {
            if (set != null)
            {
                var entry = set.entries[index];
                int.TryParse(newMin, out entry.min);
                set.entries[index] = entry;
            }
            else
            {
                var constraint = constraints[index];
                // Parsing goes through a local before assignment, and bad text likewise yields 0.
                int.TryParse(newMin, out var parsedMin);
                constraint.min = parsedMin;
                constraints[index] = constraint;
            }
        }
        
        private void HandleMaxChanged(string newMax)
        {
            if (set != null)
            {
                // This mirrors the min handler: the entry is copied, its max is overwritten, and
                // the entry is stored back at the same index.
                var entry = set.entries[index];
                int.TryParse(newMax, out entry.max);
                set.entries[index] = entry;
            }
            else
            {
                var constraint = constraints[index];
                // For example, typing "12a" fails to parse and sets the constraint's max to 0.
                int.TryParse(newMax, out var parsedMax);
                constraint.max = parsedMax;
                constraints[index] = constraint;
            }
        }
    }
}
