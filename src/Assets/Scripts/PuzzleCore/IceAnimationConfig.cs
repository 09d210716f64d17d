/*
 * Serializable animation setting: a dissolve duration that defaults to 0.3.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class IceAnimationConfig
    {
        public float dissolveDuration = 0.3f;
    }
}
