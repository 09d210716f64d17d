/*
 * Component struct holding a bomb gem's integer radius.
 */
namespace PuzzleCore
{
    public struct BombGemComponent
    {
        public int radius;
    }
}
