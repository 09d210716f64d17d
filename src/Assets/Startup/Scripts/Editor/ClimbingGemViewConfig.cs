/*
 * Serializable view references for climbing gems: a spawner prefab and a sprite view.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class ClimbingGemViewConfig
    {
        public EntityView spawnerPrefab;
        public SpriteView spriteView;
    }
}
