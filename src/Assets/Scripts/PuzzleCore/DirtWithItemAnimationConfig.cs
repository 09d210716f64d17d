/*
 * Serializable dissolve duration setting for dirt over items, defaulting to 0.3.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class DirtWithItemAnimationConfig
    {
        public float dissolveDuration = 0.3f;
    }
}
