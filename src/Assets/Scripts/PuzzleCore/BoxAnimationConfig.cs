/*
 * Serializable animation setting: a dissolve duration, 0.3 unless serialized data overrides it.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class BoxAnimationConfig
    {
        public float dissolveDuration = 0.3f;
    }
}
