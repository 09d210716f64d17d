/*
 * Component carrying the integer amount of a free-move gem.
 */
namespace PuzzleCore
{
    public struct FreeMoveGemComponent
    {
        public int amount;
    }
}
