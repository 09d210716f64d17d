/*
 * Holds inspector-assigned prefabs, sprites and sub-configs that level-editor features use to
 * build entity views and brush-group icons. The class only stores references and has no behavior
 * of its own.
 */
using UnityEngine;


namespace PuzzleCore
{
    public class LevelEditorViewConfig : View
    {
        /// <summary>
        /// Used by ReshuffleControl both as the view prefab for "rc" covers and as the source of
        /// its brush sprites. Its child SpriteView needs at least three sprites, in the order of
        /// the sprite indices 0, 1 and 2 chosen for the covers.
        /// </summary>
        public EntityView reshuffleControl;
        public Sprite rotate;
        public EntityView fluidSpawnerReceiverPrefab;
        public Sprite colorBoxBrushGroupSprite;
        public SpriteView colorBoxSpriteView;
        public Sprite iceSprite;
        public HitpointsView backgroundHitpointsView;
        public EntityView portalEntrance;
        public EntityView portalExit;
        public Sprite portalBrushGroupSprite;
        public EntityView emptyFieldPrefab;
        public Sprite gemBrushGroupSprite;
        public SpriteView gemSpriteView;
        public ShooterEditorViewConfig shooter;
        public EntityView spawnerPrefab;
        public EntityView spawnerVisualPrefab;
        public ClimbingGemViewConfig[] climbingGem;
        public EntityView heatfieldView;
        public EntityView heatfieldResetView;
        public DropItemEditorViewConfig dropItem;
        public Sprite gold;
        public JumperEditorViewConfig jumper;
        public HitpointsView DirtHitpointsView;
        public SpriteView staticBlockerHitpointsView;
        public Sprite staticBlockerBrushGroupSprite;
        public HitpointsView strongStaticBlockerHitpointsView;
        public Sprite strongTricklingBlockerSprite;
        public SpriteView freeMoveGemSpriteView;
        public Sprite freeMoveGemBrushGroupSprite;
        public Sprite rainbowSprite;
        public Sprite addRowOrColumnBrushGroupSprite;
        public Sprite addRowBrushSprite;
        public Sprite addColumnBrushSprite;
        public Sprite clearBrushSprite;

    }
}
