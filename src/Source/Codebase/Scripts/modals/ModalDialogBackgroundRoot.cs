/*
 * Holds the shared dark backdrop behind modal dialogs. It starts hidden at its own camera depth
 * and fades in or out on request. Taps on its full-screen button go to the back button handler, so
 * tapping the backdrop acts like pressing back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft;

namespace alsanor.spiritbubbles.application
{
    public class ModalDialogBackgroundRoot : SceneRoot
    {
        public CanvasGroup canvasGroup;
        public Camera uiCamera;
        public Button fullScreenDismissButton;

        private Sequence _activeSequence;

        public void Initialize()
        {
            canvasGroup.alpha = 0.0f;
            uiCamera.depth = UICameraDepthHelper.GetDepth(this);
            gameObject.SetActive(false);

            fullScreenDismissButton.AddClickListener(HandleFullScreenButton, 0.1f);
        }

        public void SetVisible(bool isVisible)
        {
            if (_activeSequence != null)
            {
                // Completing with callbacks first finishes any running fade, including a pending
                // hide's deactivation, so a new fade never fights an old one.
                _activeSequence.Complete(true);
            }

            if (isVisible)
            {
                gameObject.SetActive(true);

                _activeSequence = DOTween.Sequence()
                    .Append(canvasGroup.DOFade(1.0f, 0.3f));
            }
            else
            {
                _activeSequence = DOTween.Sequence()
                    .Append(canvasGroup.DOFade(0.0f, 0.3f))
                    .OnComplete(() => gameObject.SetActive(false));
            }
        }

        public void HandleFullScreenButton()
        {
            BackButtonHandler.Instance.HandleBackButtonPressed();
        }
    }
}
