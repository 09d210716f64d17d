/*
 * Four grid directions plus None, numbered zero to four.
 */
namespace PuzzleCore
{
    public enum Direction
    {
        None = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        Left = 4
    }
}
