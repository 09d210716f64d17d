/*
 * Serializable integer bounds given by min and max grid corners.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public struct IntBound
    {
        public IntVector2 min;
        public IntVector2 max;
    }
}
