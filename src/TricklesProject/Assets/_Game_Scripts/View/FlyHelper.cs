/*
 * Moves a GameObject from its current position to a target along a curved path over a set
 * duration. A coroutine started through StartEngineCoroutine updates the position once per frame.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace PuzzleCore
{
    public class FlyHelper
    {
        public static void FlyCurved(GameObject go, Vector3 to, Vector3 bending, float duration, Ease easeType)
        {
            go.StartEngineCoroutine(DoFlyCurved(go, to, bending, duration, easeType));
        }

        private static IEnumerator DoFlyCurved(GameObject go, Vector3 to, Vector3 bending, float duration,
            Ease easeType)
        {
            float timeStarted = Engine.time;
            Vector3 startPosition = go.transform.position;

            while (Engine.time < timeStarted + duration)
            {
                float progress = Engine.time - timeStarted;
                // The DOTween ease maps elapsed time against the duration onto the fraction used
                // for the straight-line part of the path.
                float easedProgress = EaseManager.Evaluate(easeType, null, progress, duration, -1f, -1f);

                Vector3 currentPos = Vector3.Lerp(startPosition, to, easedProgress);
                // The offset follows a half sine of the un-eased progress: zero at the start and
                // end and full bending at the midpoint; a bending.x of 2 adds about 1.41 a quarter
                // of the way through.
                currentPos.x += bending.x * Mathf.Sin(Mathf.Clamp01(progress / duration) * Mathf.PI);
                currentPos.y += bending.y * Mathf.Sin(Mathf.Clamp01(progress / duration) * Mathf.PI);
                go.transform.position = currentPos;

                yield return null;
            }

            // The last frame can stop short of the target, so the position is set to it exactly
            // after the loop.
            go.transform.position = to;
        }
    }
}
