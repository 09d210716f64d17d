/*
 * Plays a rainbow effect from an entity to its targets in a color; returns a float.
 */
using UnityEngine;

namespace PuzzleCore
{
    public interface IFxRainbowEffect
    {
        float AnimateRainbow(Entity e, Entity[] targets, Color color);
    }
}
