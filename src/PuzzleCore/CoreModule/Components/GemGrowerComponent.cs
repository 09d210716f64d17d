/*
 * Component flag telling whether a gem grower keeps its count when reshuffling.
 */
namespace PuzzleCore
{
    public struct GemGrowerComponent
    {
        public bool preserveCountWhenReshuffling;
    }
}
