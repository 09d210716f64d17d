/*
 * Three trickling modes: resolveSpawner, swipeDirection and Directional.
 */
namespace PuzzleCore
{
    public enum TricklingMode
    {
        resolveSpawner,
        swipeDirection,
        Directional
    }
}
