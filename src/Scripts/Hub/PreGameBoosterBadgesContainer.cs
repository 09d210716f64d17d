/*
 * Animates a pre-game booster badge: a pop-in reveal that callers can wait on as a coroutine, and
 * a switch between the amount label and a selected marker. Selecting hides the count and pops the
 * marker in, and deselecting does the reverse. Each SetSelected call first completes any running
 * selection sequence, so the earlier state's end values are in place before the new tweens start.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace alsanor.switchcraft.hub
{
    public class PreGameBoosterBadgesContainer : MonoBehaviour
    {
        public TextMeshProUGUI badgeAmountLabel;
        public Transform badgeAmountTransform;

        public CanvasGroup badgeSelectedCanvasGroup;
        public Transform badgeSelectedTransform;
        
        private Sequence _selectionSequence;

        public IEnumerator RevealRoutine()
        {
            // Starting at 0.2 scale, the sequence overshoots to 1.2 and then settles at 1, giving
            // 0.32 seconds of tweens.
            transform.localScale = Vector3.one * 0.2f;        
            var revealSequence = DOTween.Sequence()
                .Append(transform.DOScale(1.2f, 0.25f))
                .Append(transform.DOScale(1, 0.07f));

            // A timeScale of 1.5 plays the sequence 1.5 times faster, so the 0.32 seconds of
            // tweens finish in about 0.21 seconds.
            revealSequence.timeScale = 1.5f;
            
            yield return revealSequence.WaitForCompletion();
        }

        public void SetSelected(bool isSelected, bool isInstant = false)
        {
            // The old sequence is completed before a new one is built, so two sequences never
            // tween the same label and transforms at once.
            if (_selectionSequence != null)
            {
                _selectionSequence.Kill(true);
            }

            if (isSelected)
            {
                // When selected, the label is forced visible and fades to clear over 0.1 s while
                // its transform squashes to 0.6 and bounces back. From 0.17 s the marker fades in
                // and scales from 0.2 through 1.1 to 1, and the last tween ends at 0.35 s of
                // sequence time.
                _selectionSequence = DOTween.Sequence()
                    .InsertCallback(0, () => { badgeAmountLabel.alpha = 1; })
                    .Insert(0, badgeAmountLabel.DOColor(Color.clear, 0.1f))
                    .Insert(0, badgeAmountTransform.DOScale(0.6f, 0.07f))
                    .Insert(0.07f, badgeAmountTransform.DOScale(1f, 0.1f))
                    .Insert(0.17f, badgeAmountTransform.DOScale(1.1f, 0.05f))
                    .Insert(0.17f, badgeAmountTransform.DOScale(1, 0.03f))
                    .InsertCallback(0, () => { badgeSelectedCanvasGroup.alpha =  0; })
                    .Insert(0.17f, badgeSelectedCanvasGroup.DOFade( 1, 0.17f))
                    .InsertCallback(0.17f, () => { badgeSelectedTransform.localScale = Vector3.one * 0.2f;})
                    .Insert(0.17f, badgeSelectedTransform.DOScale(1.1f, 0.13f))
                    .Insert(0.3f, badgeSelectedTransform.DOScale(1, 0.05f));
                
                    _selectionSequence.timeScale = 1.5f;
            }
            else
            {
                // When deselected, the marker fades out and shrinks from 1 via 1.1 to 0.2 by 0.18
                // s. The label is hidden at the start and fades back to white from 0.25 s while
                // its transform bounces, and the last tweens end at 0.35 s.
                _selectionSequence = DOTween.Sequence()
                    .InsertCallback(0, () => { badgeAmountLabel.alpha = 0; })
                    .Insert(0.25f, badgeAmountLabel.DOColor(Color.white, 0.1f))
                    .Insert(0.1f, badgeAmountTransform.DOScale(1.1f, 0.03f))
                    .Insert(0.13f, badgeAmountTransform.DOScale(1f, 0.05f))
                    .Insert(0.18f, badgeAmountTransform.DOScale(0.6f, 0.1f))
                    .Insert(0.28f, badgeAmountTransform.DOScale(1, 0.07f))
                    .InsertCallback(0, () => {badgeSelectedCanvasGroup.alpha =  1;})
                    .Insert(0, badgeSelectedCanvasGroup.DOFade( 0, 0.17f))
                    .InsertCallback(0, () => {badgeSelectedTransform.localScale = Vector3.one;})
                    .Insert(0, badgeSelectedTransform.DOScale(1.1f, 0.05f))
                    .Insert(0.05f, badgeSelectedTransform.DOScale(0.2f, 0.13f));
                
                _selectionSequence.timeScale = 1.5f;
            }

            // For an instant change, the newly built sequence is completed at once, so every
            // element jumps to its final state without animation.
            if (isInstant)
            {
                _selectionSequence.Kill(true);
            }
        }
        
    }
}
