using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PuzzleCore
{
    /// <summary>
    /// This InputMode class is used to check if one of the Inputfields is focused.
    /// Some of the Editor functions are disabled while editing text for example
    /// </summary>
    public static class InputMode
    {
        static bool textEditMode;

        static void EnterTextEditMode(string txt) => textEditMode = true;
        static void LeaveTextEditMode(string txt) => textEditMode = false;

        /// <summary>
        /// Register the Events for text input mode start and end
        /// as remove and add listener, to avoid double entries   
        /// </summary>
        public static void RegisterInputField(TMP_InputField inputField)
        {
            inputField.onSelect.RemoveListener(EnterTextEditMode);
            inputField.onSelect.AddListener(EnterTextEditMode);

            inputField.onDeselect.RemoveListener(LeaveTextEditMode);
            inputField.onDeselect.AddListener(LeaveTextEditMode);

            inputField.onEndEdit.RemoveListener(LeaveTextEditMode);
            inputField.onEndEdit.AddListener(LeaveTextEditMode);
        }

        public static bool TextEditMode => textEditMode;   
    }
}
