/*
 * Shows the gameplay UI by activating it and fading its canvas group from 0 to 1 over half a
 * second. Hiding deactivates it at once, with no fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayUIRoot : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public void Show()
        {
            canvasGroup.alpha = 0f;
            gameObject.SetActive(true);
            canvasGroup.DOFade(1, 0.5f);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
