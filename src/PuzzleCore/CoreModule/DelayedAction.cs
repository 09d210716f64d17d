/*
 * An action paired with a float time at which it is due.
 */
using System;

namespace PuzzleCore
{
    public struct DelayedAction
    {
        public float time;
        public Action action;
    }
}
