/*
 * Dropdown that, after opening on click or submit, moves its generated list up under the nearest
 * parent canvas, so the list is no longer nested inside the dropdown's own transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace PuzzleCore
{
    public class LevelEditorDropdown : TMP_Dropdown
    {
        public OptionData CurrentElement
        {
            // Null when no option is selected, for example when there are no options or the value
            // is out of range.
            get { return options.Count > value && value >= 0 ? options[value] : null; }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            MoveDropdownListDirectlyBeneathCanvas();
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            MoveDropdownListDirectlyBeneathCanvas();
        }

        private void MoveDropdownListDirectlyBeneathCanvas()
        {
            // The open list carries its own Canvas. While the list is closed none is found and
            // nothing moves.
            Canvas dropdownListCanvas = GetComponentInChildren<Canvas>();
            if (dropdownListCanvas)
            {
                dropdownListCanvas.transform.SetParent(GetComponentInParent<Canvas>().transform);
            }
        }
    }
}
