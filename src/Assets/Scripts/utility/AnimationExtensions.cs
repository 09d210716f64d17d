/*
 * Plays a named clip and calls back after the clip's length by running a wait coroutine on the
 * given MonoBehaviour.
 */
using UnityEngine;
using System;
using System.Collections;

namespace alsanor.switchcraft
{
    public static class AnimationExtensions
    {
        public static void Play(this Animation anim, MonoBehaviour container, string clipName, Action onComplete)
        {
            // A null Animation or a missing clip returns without playing or calling onComplete.
            if (anim == null || anim.GetClip(clipName) == null)
            {
                //do not perform the animation
                return;
            }

            AnimationState clip = anim[clipName];
            anim.Play(clipName);
            // On an inactive container the clip still plays but no wait starts, so onComplete is
            // never called.
            if (container.gameObject.activeInHierarchy)
            {
                container.StartCoroutine(WaitForAnimation(container, clip.length, onComplete));
            }
        }

        private static IEnumerator WaitForAnimation(MonoBehaviour container, float time, Action onComplete)
        {
            yield return new WaitForSeconds(time);

            //check if container is valid anymore
            if (container != null && container.gameObject.activeInHierarchy)
            {
                onComplete();
            }
        }
    }
}
