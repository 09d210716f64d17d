/*
 * Board layers, numbered from zero, with Null set to minus one.
 */
namespace PuzzleCore
{
    public enum Layer
    {
        Null = -1,
        Field = 0,
        Item = 1,
        Cover = 2,
        Flying = 3,
        Grid = 4
    }
}
