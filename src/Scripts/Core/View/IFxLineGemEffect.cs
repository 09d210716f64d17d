/*
 * Plays a line effect from an origin along a direction; returns a float.
 */
namespace PuzzleCore
{
    public interface IFxLineGemEffect
    {
        float AnimateLine(Entity e, Entity fxEntity, IntVector2 direction, IntVector2 origin, float propagationDuration);
    }
}
