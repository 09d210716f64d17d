/*
 * Component recording, as a float time, when an exploding blocker was last hit.
 */
namespace PuzzleCore
{
    public struct ExplodingBlockerComponent
    {
        public float lastHitTime;
    }
}
