/*
 * Swap state: active flag, partner entity, starting cell and whether this side originated it.
 */
namespace PuzzleCore
{
    public struct SwapComponent
    {
        public bool active;
        public Entity partner;
        public IntVector2 from;
        public bool originator;
    }
}
