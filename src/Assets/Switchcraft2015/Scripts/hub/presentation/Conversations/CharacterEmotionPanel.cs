/*
 * Shows a text popup by fading it in over 0.2 s, holding it two seconds, fading out over 0.3 s and
 * then deactivating the object.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace alsanor.switchcraft.hub {
    /// <summary>A short popup over the conversation telling a consequence ("Peggy will remember that").</summary>
    public class CharacterEmotionPanel : MonoBehaviour {
        private const float SHOW_DURATION = 2f;

        public TextMeshProUGUI popupLabel;
        public CanvasGroup canvasGroup;

        private Sequence _sequence;

        public void Configure(string popup) {
            // Killing the old sequence keeps its completion callback from hiding a newly
            // configured popup.
            if (_sequence != null) {
                _sequence.Kill();
            }

            gameObject.SetActive(true);
            popupLabel.text = popup;
            canvasGroup.alpha = 0f;
            _sequence = DOTween.Sequence()
                .Append(canvasGroup.DOFade(1f, .2f))
                .Insert(.2f + SHOW_DURATION, canvasGroup.DOFade(0f, .3f))
                .OnComplete(() => gameObject.SetActive(false));
        }
    }
}
