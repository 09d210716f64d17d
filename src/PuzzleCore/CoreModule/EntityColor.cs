/*
 * Entity colors: None is -1, Random 0, concrete colors 1 to 7, Any 8.
 */
namespace PuzzleCore
{
    public enum EntityColor
    {
        None = -1,
        Random = 0,
        Red = 1,
        Yellow = 2,
        Green = 3,
        Blue = 4,
        Purple = 5,
        Orange = 6,
        White = 7,
        Any = 8
    }
}
