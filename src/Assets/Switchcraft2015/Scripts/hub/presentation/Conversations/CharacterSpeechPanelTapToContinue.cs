/*
 * Shows a tap-to-continue hint after a delay. Show first hides the hint, then waits, fades the
 * image back to the color captured in Awake and plays the animation. Hide cancels any pending
 * show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace alsanor.switchcraft.hub {
    public class CharacterSpeechPanelTapToContinue : MonoBehaviour {

        public Animation thisAnimation;
        public Image image;

        private Color _imageColor;

        private void Awake() {
            _imageColor = image.color;
            Hide();
        }

        public void Show(float delay) {
            // Calling Show again restarts the delay, because Hide stops the running coroutine.
            Hide();
            StartCoroutine(ShowRoutine(delay));
        }

        private IEnumerator ShowRoutine(float delay) {
            yield return new WaitForSeconds(delay);
            image.DOColor(_imageColor, .15f);
            thisAnimation.Play();
        }

        public void Hide() {
            StopAllCoroutines();
            image.color = Color.clear;
            thisAnimation.Stop();
        }
    }
}
