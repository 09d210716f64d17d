/*
 * An action taking an entity, paired with a float time for deferred running.
 */
using System;

namespace PuzzleCore
{
    public struct DelayedEntityAction
    {
        public float time;
        public Action<Entity> action;
    }
}
