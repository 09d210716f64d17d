/*
 * Flags for an X-bomb gem adding horizontal, vertical or side lines.
 */
namespace PuzzleCore
{
    public struct XBombGemComponent
    {
        public bool addHorizontal;
        public bool addVertical;
        public bool addLinesToEachSide;
    }
}
