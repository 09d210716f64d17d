/*
 * Serializable dissolve duration setting for colour boxes, defaulting to 0.3.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class ColorBoxAnimationConfig
    {
        public float dissolveDuration = 0.3f;
    }
}
