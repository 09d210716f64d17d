/*
 * Moves an effect entity from the origin along a direction to draw a coloured trail, and returns
 * the move's duration. The gradient is picked once per pooled use, and Clear re-arms that pick for
 * the next reuse.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class FxSimpleLineGem : PoolableView, IFxLineGemEffect
    {
        [SerializeField]
        private TrailRenderer trailRenderer = null;
        [SerializeField]
        private Gradient[] gradients;

        private bool initialized = false;

        public float AnimateLine(Entity e, Entity fxEntity, IntVector2 direction, IntVector2 origin, float propagationDuration)
        {
            if (!initialized)
            {
                initialized = true;

                // A color value of 1 selects gradients[0].
                trailRenderer.colorGradient = gradients[(int)e.color - 1];
                trailRenderer.Clear();
            }

            var k = e.gridPosition.CrudeDistance(origin);
            // A larger k leaves fewer steps: k = 5 moves 15 cells from origin over 15 times
            // propagationDuration.
            var duration = propagationDuration * (20 - k);

            fxEntity.Move(origin + (direction * (20 - k)), duration);

            return duration;
        }

        public override void Clear()
        {
            initialized = false;
        }
    }
}
