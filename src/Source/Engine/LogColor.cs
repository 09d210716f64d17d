/*
 * An enum that declares no named values.
 */
namespace PuzzleCore
{
    public enum LogColor
    {
    }
}
