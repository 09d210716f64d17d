/*
 * Extension methods for Unity's Animation component that play a clip stretched to a set duration,
 * or play a clip only if it exists.
 */
using UnityEngine;

namespace PuzzleCore
{
    public static class AnimationExtensions
    {
        public static void Play(this Animation animation, string clipName, float length)
        {
            var animationState = animation [clipName];
            var factor = animationState.clip.length;
            // The speed scales the clip to last length seconds. A 2-second clip with length 1 gets
            // speed 2.
            animationState.speed = factor / length;
            animation.Play(clipName);
        }

        public static void PlayIfAvailable(this Animation animation, string clipName)
        {
            // A name with no matching state does nothing here, instead of going through the
            // indexer.
            foreach (AnimationState state in animation)
            {
                if (state.name == clipName)
                {
                    animation.Play(state.name);
                    break;
                }
            }
        }
    }
}
