/*
 * Holds the level comment editor's close, save and delete buttons and its text field, and fills
 * the field with an existing comment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class CommentLevelEditView : View
    {
        public Button closeButton;
        public Button saveButton;
        public Button deleteButton;
        public TMP_InputField commentInput;

        public void InitInputText(string currentComment)
        {
            commentInput.text = currentComment;
        }
    }
}
