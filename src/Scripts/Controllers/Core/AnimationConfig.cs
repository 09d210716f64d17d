/*
 * Gathers per-feature animation settings into one serializable object, which the game reaches
 * through configuration.core.animations. MergerViewController, for example, reads its hit member.
 * Each member holds tunables for one board element or booster. The three nested classes each carry
 * only a spawnDuration of 0.5 for one pre-game booster.
 */
using UnityEngine;
using System;

namespace PuzzleCore
{
	/**
	 * Configuration for animations
	 */
	[Serializable] public class AnimationConfig
	{
		[Serializable] public class DoubleObjectiveRemoverGemPreGameBoosterAnimationConfig
		{
			public float spawnDuration = 0.5f;
		}

		[Serializable] public class LineAndBombPreGameBoosterAnimationConfig
		{
			public float spawnDuration = 0.5f;
		}

		[Serializable] public class RainbowPreGameBoosterAnimationConfig
		{
			public float spawnDuration = 0.5f;
		}

        /// <summary>
        /// Like doubleObjectiveRemoverGemPreGameBooster, lineAndBombPreGameBooster,
        /// rainbowPreGameBooster and jumpingBlocker, this field has no initializer. It is null on a
        /// plain new AnimationConfig() until something assigns it, unlike the fields created
        /// inline.
        /// </summary>
        public BoosterAnimationConfig boosters;
        public HitAnimationConfig hit = new HitAnimationConfig();
        public BoxAnimationConfig box = new BoxAnimationConfig();
        public ColorBoxAnimationConfig colorBox = new ColorBoxAnimationConfig();
        public DirtWithItemAnimationConfig dirtWithItem = new DirtWithItemAnimationConfig();
        public IceAnimationConfig ice = new IceAnimationConfig();
        public HiddenShapeAnimationConfig hiddenShape = new HiddenShapeAnimationConfig();
        public SpawnerAnimationConfig spawner = new SpawnerAnimationConfig();
        public ClimbingGemAnimationConfig climbingGem = new ClimbingGemAnimationConfig();
        public QueueObjectiveAnimationConfig queueObjective = new QueueObjectiveAnimationConfig();
        public RadiusDropItemAnimationConfig radiusDropItem = new RadiusDropItemAnimationConfig();
        public MultiTileBlockerAnimationConfig multiTileBlocker = new MultiTileBlockerAnimationConfig();
        public GemGrowerAnimationConfig gemGrower = new GemGrowerAnimationConfig();
        public InstantBlockerRemoverAnimationConfig instantBlockerRemover = new InstantBlockerRemoverAnimationConfig();
        public ObjectiveRemoverGemAnimationConfig objectiveRemoverGem = new ObjectiveRemoverGemAnimationConfig();
        public DoubleObjectiveRemoverGemPreGameBoosterAnimationConfig doubleObjectiveRemoverGemPreGameBooster;
        public BombGemAnimationConfig bombGem = new BombGemAnimationConfig();
        public LineGemAnimationConfig lineGem = new LineGemAnimationConfig();
        public XBombGemConfig xBombGem = new XBombGemConfig();
        public LineAndBombPreGameBoosterAnimationConfig lineAndBombPreGameBooster;
        public RainbowPreGameBoosterAnimationConfig rainbowPreGameBooster;
        public ColorReplacerAnimationConfig colorReplacer = new ColorReplacerAnimationConfig();
        public JumpingBlockerAnimationConfig jumpingBlocker;
        public MoveSystemAnimationConfig moveSystem = new MoveSystemAnimationConfig();
	}
}
