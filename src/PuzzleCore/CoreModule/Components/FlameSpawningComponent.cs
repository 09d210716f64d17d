/*
 * Empty component struct with no fields, usable only as a marker.
 */
namespace PuzzleCore
{
    public struct FlameSpawningComponent
    {
    }
}
