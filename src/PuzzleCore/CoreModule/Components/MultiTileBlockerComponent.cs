/*
 * Component referencing the multi-tile blocker group an entity belongs to.
 */
namespace PuzzleCore
{
    public struct MultiTileBlockerComponent
    {
        public MultiTileBlocker.Group group;
    }
}
