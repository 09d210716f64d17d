using UnityEngine;

namespace PuzzleCore
{
    /// <summary>
    /// Per-entity movement state: target cell, float origin and direction, progress flags, timing,
    /// speed and an entity moving in sync.
    /// </summary>
    public struct MoveComponent
    {
        public IntVector2 target;
        public Vector2 origin;
        public Vector2 dir;
        public bool active;
        public bool approaching;
        public bool useAcceleration;
        public float time;
        public float duration;
        public float speed;
        public Entity syncedEntity;
    }
}
