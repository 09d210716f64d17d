/*
 * Moves an effect to a target local position after an optional delay, starting at minSpeed and
 * speeding up by accel, or shows it in place after a delay. Duration is the delay plus the travel
 * or show time. The shared routine field marks the latest motion: a Move coroutine checks it each
 * frame and stops once another motion has replaced it.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Moves an effect on the engine's clock: after a delay it accelerates from <see cref="minSpeed"/> to its
    /// target (local position). <see cref="Duration"/> is the time from the start to the arrival.</summary>
    public class FxMotion : MonoBehaviour
    {
        public float minSpeed = 3f;
        public float accel = 12f;

        public float Duration { get; private set; }

        IEnumerator routine;

        /// <summary>
        /// Solves distance = minSpeed·t + ½·accel·t² for t. Example: distance 2, minSpeed 3, accel
        /// 12 gives (√57 − 3) / 12 ≈ 0.38 s. Without acceleration the speed is constant, and with
        /// both values at zero the result is 0.
        /// </summary>
        public static float ComputeMotionDuration(float distance, float minSpeed, float accel)
        {
            if (accel <= 0f)
            {
                return minSpeed > 0f ? distance / minSpeed : 0f;
            }
            return (Mathf.Sqrt(minSpeed * minSpeed + 2f * accel * distance) - minSpeed) / accel;
        }

        public void MoveTo(Vector3 target, float delay)
        {
            var from = transform.localPosition;
            var travel = ComputeMotionDuration(Vector3.Distance(from, target), minSpeed, accel);
            Duration = delay + travel;
            Run(Move(from, target, delay, travel));
        }

        /// <summary>Shows the effect where it is after the delay, for the given time.</summary>
        public void ShowInPlace(float delay, float duration)
        {
            Duration = delay + duration;
            Run(Show(delay));
        }

        void Run(IEnumerator motion)
        {
            // Set before the coroutine starts, so when Move first reads routine it finds itself
            // current.
            routine = motion;
            this.StartEngineCoroutine(motion);
        }

        IEnumerator Show(float delay)
        {
            // The object is hidden during a positive delay; a zero or negative delay shows it at
            // once.
            gameObject.SetActive(delay <= 0f);
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
                gameObject.SetActive(true);
            }
        }

        IEnumerator Move(Vector3 from, Vector3 to, float delay, float travel)
        {
            var self = routine;
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            var start = Engine.time;
            while (self == routine && Engine.time - start < travel)
            {
                var t = Engine.time - start;
                // Uses the same formula as ComputeMotionDuration, so the distance reaches the
                // total just as travel runs out.
                var distance = minSpeed * t + 0.5f * accel * t * t;
                var total = Vector3.Distance(from, to);
                // A zero distance lerps with 1 and lands straight on the target.
                transform.localPosition = Vector3.Lerp(from, to, total > 0f ? distance / total : 1f);
                yield return null;
            }
            // Only a motion that is still current snaps to the end; a replaced one leaves the
            // transform to its successor.
            if (self == routine)
            {
                transform.localPosition = to;
            }
        }
    }
}
