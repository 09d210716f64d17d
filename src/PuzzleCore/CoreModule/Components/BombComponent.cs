/*
 * Component struct holding a bomb's integer radius.
 */
namespace PuzzleCore
{
    public struct BombComponent
    {
        public int radius;
    }
}
