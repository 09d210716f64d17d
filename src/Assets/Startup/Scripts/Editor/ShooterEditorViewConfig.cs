/*
 * Serializable editor views for shooters: a hitpoints view without a direction, one hitpoints view
 * each for left, up, right and down, and a sprite view for the target.
 */
using System;

namespace PuzzleCore
{
    [Serializable]
    public class ShooterEditorViewConfig
    {
        public HitpointsView shooterHitpointsView;
        public HitpointsView shooterLeftHitpointsView;
        public HitpointsView shooterUpHitpointsView;
        public HitpointsView shooterRightHitpointsView;
        public HitpointsView shooterDownHitpointsView;
        public SpriteView shooterTarget;
    }
}
