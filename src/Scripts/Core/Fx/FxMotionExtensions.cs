using UnityEngine;

namespace PuzzleCore
{
    public static class FxMotionExtensions
    {
        /// <summary>Starts the effect's motion (its FxMotion, added if missing) to the local position after the delay.</summary>
        public static FxMotion LoadOrCreateMotion(this GameObject fx, Vector3 to, float delay)
        {
            // A null effect gives null and nothing is moved; an FxMotion already on it is reused,
            // not doubled.
            if (fx == null)
            {
                return null;
            }
            var motion = fx.GetComponent<FxMotion>();
            if (motion == null)
            {
                motion = fx.AddComponent<FxMotion>();
            }
            motion.MoveTo(to, delay);
            return motion;
        }
    }
}
