/*
 * Collects the player's name. Characters that the input font cannot render are refused. Each edit
 * is validated again, and the result sets the error text and whether confirming is allowed.
 * Confirming dispatches the typed text on saveNameSignal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace alsanor.switchcraft.hub {
    public class EnterPlayerNameInputPanel : MonoBehaviour {
        public TMP_InputField inputField;
        public TextMeshProUGUI errorLabel;
        public Button confirmationButton;

        public Signal<string> saveNameSignal = new Signal<string>();

        private readonly EnterPlayerNameValidator _validator = new EnterPlayerNameValidator();

        private void Awake() {
            // Returning '\0' tells the input field to drop the typed character, so unsupported
            // glyphs never enter the text.
            inputField.onValidateInput += (string text, int index, char addedChar) => { return inputField.fontAsset.HasCharacter(addedChar) ? addedChar : '\0'; };
            inputField.onValueChanged.AddListener((string value) => {
                _validator.Validate(value);
                errorLabel.text = _validator.IsValid ? string.Empty : _validator.ErrorMessage;
                confirmationButton.interactable = _validator.IsValid;
            });
            // Confirming stays disabled until an edit passes validation, since the field starts
            // without one.
            errorLabel.text = string.Empty;
            confirmationButton.interactable = false;

            confirmationButton.AddClickListener(() => { saveNameSignal.Dispatch(inputField.text); }, .1f);
        }
    }
}
