/*
 * Line gem directions, horizontal and vertical, plus extra lines on each side.
 */
namespace PuzzleCore
{
    public struct LineGemComponent
    {
        public bool horizontal;
        public bool vertical;
        public int additionalLinesToEachSide;
    }
}
