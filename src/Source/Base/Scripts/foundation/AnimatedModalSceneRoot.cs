/*
 * Gives modal scene roots DOTween animations for open, close, suspend and resume, all on one
 * CanvasGroup. The four lifecycle routines are sealed, and each waits for a sequence built by a
 * matching virtual factory, so subclasses change the motion by overriding those factories. Every
 * sequence runs on unscaled time, is recyclable and is killed when it completes. The non-generic
 * subclass fixes the action type to DefaultModalUserAction and maps dismissal and the back button
 * to Ok.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    public abstract class AnimatedModalSceneRoot<TUserAction> : ModalSceneRoot<TUserAction>
    {
        /// <summary>
        /// The fade and the local Y motion both act on this group and its transform, so it must be
        /// assigned before any routine runs.
        /// </summary>
        public CanvasGroup canvasGroup;

        protected sealed override IEnumerator OpenRoutine()
        {
            yield return CreateOpenSequence().WaitForCompletion();
        }

        protected sealed override IEnumerator SuspendRoutine()
        {
            yield return null;

            yield return CreateSuspendSequence().WaitForCompletion();
        }

        protected sealed override IEnumerator ResumeRoutine()
        {
            yield return CreateResumeSequence().WaitForCompletion();
        }

        protected sealed override IEnumerator CloseRoutine()
        {
            yield return null;

            yield return CreateCloseSequence().WaitForCompletion();
        }

        protected virtual Sequence CreateOpenSequence()
        {
            // From() plays these tweens from the given values toward the current ones: alpha rises
            // from 0 and local Y comes down from 500, both over 0.3 s.
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.0f, canvasGroup.DOFade(0.0f, 0.3f).From())
                .Insert(0.0f, canvasGroup.transform.DOLocalMoveY(500.0f, 0.3f).From().SetEase(Ease.OutBack));
        }

        protected virtual Sequence CreateCloseSequence()
        {
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.0f, canvasGroup.DOFade(0.0f, 0.3f))
                .Insert(0.0f, canvasGroup.transform.DOLocalMoveY(500f, 0.3f).SetEase(Ease.InBack));
        }

        protected virtual Sequence CreateSuspendSequence()
        {
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.0f, canvasGroup.DOFade(0.0f, 0.2f))
                .Insert(0.0f, canvasGroup.transform.DOLocalMoveY(-500f, 0.2f))
                .InsertCallback(0.0f, () =>
                {
                    // Input is cut at the very start of the suspend, so a covered dialog cannot be
                    // clicked while it slides away.
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                });
        }

        protected virtual Sequence CreateResumeSequence()
        {
            // Waits 0.2 s, then over 0.1 s fades back to full alpha and returns to local Y 0
            // rather than to a stored position. Controls come back only at 0.3 s, after the motion
            // ends.
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.2f, canvasGroup.DOFade(1f, 0.1f))
                .Insert(0.2f, canvasGroup.transform.DOLocalMoveY(0.0f, 0.1f))
                .InsertCallback(0.3f, () =>
                {
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                });
        }
    }

    public abstract class AnimatedModalSceneRoot : AnimatedModalSceneRoot<DefaultModalUserAction>
    {
        public void Dismiss()
        {
            Dismiss(DefaultModalUserAction.Ok);
        }

        public void DismissOnResume()
        {
            DismissOnResume(DefaultModalUserAction.Ok);
        }

        protected override bool HandleBackButton()
        {
            Dismiss();
            return true;
        }
    }
}
