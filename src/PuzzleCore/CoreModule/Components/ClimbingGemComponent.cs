/*
 * Climbing gem state: config index, last moved turn and move count.
 */
namespace PuzzleCore
{
    public struct ClimbingGemComponent
    {
        public int configIndex;
        public int lastMovedTurn;
        public int moves;
    }
}
