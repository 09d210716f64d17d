/*
 * Displays one conversation choice. Configure stores the option, shows its line and dispatches
 * optionButtonPressed with this panel on click. It then reveals the panel after revealDelay with a
 * 0.2 s fade and a scale-up.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Alsanor.Signals;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class ConversationOptionPanel : MonoBehaviour {

        public Button button;
        public TextMeshProUGUI label;
        public CanvasGroup canvasGroup;

        public Signal<ConversationOptionPanel> optionButtonPressed = new Signal<ConversationOptionPanel>();

        public DialogueOption Option { get; private set; }

        public void Configure(DialogueOption option, float revealDelay) {
            Option = option;
            label.text = Option.line;

            button.AddClickListener(() => { optionButtonPressed.Dispatch(this); }, .1f);

            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, .2f).SetDelay(revealDelay);
            // From() makes the tween start at 0.7 and grow to the panel's current scale.
            canvasGroup.transform.DOScale(.7f, .2f).From().SetDelay(revealDelay);
        }
    }
}
