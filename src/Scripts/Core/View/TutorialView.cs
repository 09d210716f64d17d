/*
 * Shows tutorial text in a TMP label and hides the whole object when the text is null or empty.
 */
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Shows the text of the current tutorial step.</summary>
    public class TutorialView : View
    {
        public TMPro.TMP_Text label;

        public string text
        {
            get { return label != null ? label.text : string.Empty; }
            set
            {
                if (label != null) label.text = value;
                // Visibility follows the text even when no label is assigned.
                gameObject.SetActive(!string.IsNullOrEmpty(value));
            }
        }
    }
}
