/*
 * Serializable uncover and flying durations, defaulting to 0.5 and 0.75.
 */
using System;

namespace PuzzleCore {
    [Serializable]
    public class HiddenShapeAnimationConfig {
        public float uncoverLength = 0.5f;
        public float flyingLength = 0.75f;
    }
}
