/*
 * Turns matched gems into bomb gems and explodes them when they are hit. A match handled through
 * HandleMatch calls Create, which builds an entity with definition "b" that OnInitItem configures
 * as a small-radius bomb. OnTrigger reacts only to hitpoint triggers on bomb gems and calls
 * ExplodeBomb. ExplodeBomb shows the explosion, schedules a hit on every cell of the square around
 * the bomb through HitLater and TryHit, and keeps a shared list of blocked directions. Explosion
 * prefabs are looked up by color index, so OnRegisterAssetProxiesToPreload must fill those arrays
 * before any bomb explodes.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;
using System.Diagnostics;

namespace PuzzleCore
{
    public class BombGem : Feature, IMatchHandler
    {
        [Inject] private Pool pool;
        [Inject] private Grid grid;
        [Inject] private HitEntity hitEntity;
        [Inject] private DelayedActionSystem delayedActionSystem;
        [Inject] private BoardView boardView;
        [Inject] private MoveSystem moveSystem;
        [Inject] private Events events;
        [Inject] private Configuration configuration;
        [Inject] private ViewFactory viewFactory;
        [Inject] private Round round;
        [Inject] private DisplacementController displacementController;

        /// <summary>
        /// Indexed by the integer value of EntityColor and filled in
        /// OnRegisterAssetProxiesToPreload, so every configured color must have a value below 8.
        /// </summary>
        private AssetProxy<GameObject>[] coloredExplosions =
            new AssetProxy<GameObject>[8];

        private AssetProxy<GameObject>[] coloredCreationFx =
            new AssetProxy<GameObject>[8];

        public const int SMALL_RADIUS = 1;
        public const int BIG_RADIUS = 2;

        private AssetProxy<GameObject> bigExplosion = AssetLoader.LoadLater("FX/fx_bombgem_explosion_big", ".prefab");   
          
        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        BombGemAnimationConfig animationConfig
        {
            get
            {
                return configuration.core.animations.bombGem;
            }            
        }

        Configuration.BombGemConfig config { get { return configuration.core.bombGem; } }

        /// <summary>
        /// Radius 1 reads index 0 and radius 2 reads index 1, so hitDuration needs one entry per
        /// radius.
        /// </summary>
        float GetHitDuration(int radius)
        {
            return animationConfig.hitDuration[radius - 1];
        }

        /// <summary>
        /// Indexed directly by the value passed in. HitLater passes the CrudeDistance of a cell
        /// from the bomb, so distance 0 reads index 0. ExplodeBomb passes the radius, so the array
        /// needs entries up to the largest radius.
        /// </summary>
        float GetTriggerHitDelay(int radius)
        {
            return animationConfig.triggerHitDelay[radius];
        }

        /// <summary>
        /// Items loaded with definition "b" always become small bombs here. The configuration
        /// string is parsed back into the color that Create wrote.
        /// </summary>
        public void OnInitItem(Entity e) {
            if (e.definition == "b") {
                EntityColor color = (EntityColor)e.ParseConfiguration();
                ConfigureEntity(e, color, SMALL_RADIUS);
            }
        }

        /// <summary>
        /// Puts a bomb gem in place of the chosen entity, plays its colored creation effect and
        /// counts it in the round's tracking.
        /// </summary>
        public void HandleMatch(Entity entityToReplace, Match match) {
            Entity gemEntity = Create(entityToReplace);
            match.showMergeAnimation = true;
            viewFactory.ShowFxAtEntity(coloredCreationFx[(int)gemEntity.color], gemEntity, true);
            
            round.tracking.bombGem.created++;
        }

        /// <summary>
        /// Returns true only when the entity was a bomb gem and a hitpoint trigger exploded it.
        /// Every other trigger type or entity is left alone and returns false.
        /// </summary>
        public bool OnTrigger(Entity e, TriggerType type, ref HitContext context) {
            if (type != TriggerType.Hitpoint) return false;
            if (!IsBombGem(e)) return false;
            
            Execute(e, context);

            round.tracking.bombGem.triggered++;

            return true;
        }

        public void OnEntityViewCreated(Entity e, EntityView view) {
            if (e.type == "BombGem") {
                view.SetIdleAnimation("bombgem_idle");
            }
        }

        /// <summary>
        /// Each configured color gets its own small-explosion and creation prefab. They are stored
        /// at the slot matching the color's integer value, which is where ExplodeBomb and
        /// HandleMatch look them up.
        /// </summary>
        public void OnRegisterAssetProxiesToPreload()
        {
            AssetLoader.RegisterEntityViewAssetProxy("BombGem");

            foreach (EntityColor color in configuration.core.colors)
            {
                coloredExplosions[(int)color] = AssetLoader.LoadLater("FX/fx_bombgem_explosion_small_" + color.IntToString(), ".prefab");
            }
            
            foreach (EntityColor color in configuration.core.colors)
            {
                coloredCreationFx[(int)color] = AssetLoader.LoadLater("FX/BombGem/fx_bombgem_creation_" + color.IntToString(), ".prefab");
            }
        }

        public void Execute(Entity bombEntity, HitContext context) {
            ExplodeBomb(bombEntity, null, context);
        }

        /// <summary>
        /// The order of steps matters. The match-related steps read context.match before it is
        /// cleared, and then every surrounding cell is scheduled with no match and the bomb as
        /// triggeredBy. The blockingPropagation list is shared by all scheduled hits of this one
        /// explosion.
        /// </summary>
        public void ExplodeBomb(Entity bombEntity, Entity comboBombEntity, HitContext context) {
            bombEntity.triggered = true;
            List<IntVector2> blockingPropagation = new List<IntVector2>();

            AssetProxy<GameObject> explosionAssetProxy;
            // Small bombs use their own color's explosion. A color of None or 0 has no colored
            // prefab, so a random configured color is used instead.
            if (bombEntity.bombGem.radius == SMALL_RADIUS)
            {
                var color = bombEntity.color == EntityColor.None || bombEntity.color == 0 ? configuration.core.colors.Random() : bombEntity.color;
                explosionAssetProxy = coloredExplosions[(int)color];
            }
            else
            {
                explosionAssetProxy = this.bigExplosion;
            }

            var explosion = viewFactory.ShowFxAtPosition(explosionAssetProxy, bombEntity.position);
            if (explosion != null)
            {
                explosion.transform.localRotation = explosionAssetProxy.asset.transform.localRotation;
                var displacementData = explosion.GetComponent<FxDisplacementData>();
                if (displacementData)
                {
                    // The displacement effect reaches three cells beyond the blast radius. For
                    // example, a radius 1 bomb passes 4.
                    displacementController.AddEffectWithRadius(bombEntity.position, bombEntity.bombGem.radius + 3, displacementData);
                }
            }

            // A bomb triggered by a swap hits itself, and the combo partner if there is one, both
            // at the same time: now plus the trigger delay and hit duration for its radius.
            // Otherwise the centre cell goes through HitLater with a zero delta, like the other
            // cells.
            if (context.match != null && context.match.type == Match.Type.TriggerBySwap) {
                float time = Engine.time + GetTriggerHitDelay(bombEntity.bombGem.radius) + GetHitDuration(bombEntity.bombGem.radius);

                context.triggeredBy = bombEntity;
                Hit(bombEntity, time, ref context);

                if (comboBombEntity != null) {
                    context.triggeredBy = comboBombEntity;
                    Hit(comboBombEntity, time, ref context);
                }
            } else {
                HitLater(bombEntity, new IntVector2(0, 0), blockingPropagation, context);
            }

            // In case a match is caused by the super gem explosion, change entity propagation so the entity will be destroyed by the new match
            if (context.match != null) {
                float time = Engine.time + GetHitDuration(bombEntity.bombGem.radius) + GetTriggerHitDelay(bombEntity.bombGem.radius);
                // Only match entities within the radius are checked. An entity this match already
                // hit counts as a second hit, and one that the next hit would destroy is kept
                // until the explosion's hits land.
                foreach (var entity in context.match.entities)
                {
                    if (bombEntity.gridPosition.CrudeDistance(entity.gridPosition) <= bombEntity.bombGem.radius)
                    {
                        var hitNumber = (entity.hitByMatch == context.match) ? 1 : 2;
                        if (hitEntity.WillDestroyEntityWhenHitPosition(entity, hitNumber, context.match))
                        {
                            entity.keepUntil = time;
                        }
                    }
                }
            }

            context.match = null;
            context.triggeredBy = bombEntity;

            // Covers the whole square of side 2r+1 except the centre. Radius 1 schedules 8 cells
            // and radius 2 schedules 24.
            for (int i = -bombEntity.bombGem.radius; i <= bombEntity.bombGem.radius; i++) {
                for (int j = -bombEntity.bombGem.radius; j <= bombEntity.bombGem.radius; j++) {
                    if (i != 0 || j != 0) {
                        HitLater(bombEntity, new IntVector2(i, j), blockingPropagation, context);
                    }
                }
            }
        }

        /// <summary>
        /// Cells outside the grid are skipped. The delay comes from the cell's distance to the
        /// bomb. A delay of 0 hits at once. Otherwise the entity there is frozen until the delay
        /// plus the hit duration have passed, and the hit is deferred.
        /// </summary>
        void HitLater(Entity bombEntity, IntVector2 delta, List<IntVector2> blockingPropagation, HitContext context) {
            var p = bombEntity.gridPosition;
            var pos = p + delta;
            
            if(!grid.IsValidPosition(pos))
                return;

            float hitEntityDuration = GetHitDuration(bombEntity.bombGem.radius);
            int distance = delta.CrudeDistance(IntVector2.zero);
            float propagationDelay = GetTriggerHitDelay(distance);

            if (propagationDelay == 0) {
                TryHit(bombEntity, delta, blockingPropagation, hitEntityDuration, context);
            } else {
                // The requireItemForHit setting chooses between the grid's item in that cell and
                // whatever the hit system would hit there. TryHit uses the same rule.
                var entityAtPos = config.requireItemForHit ? grid.GetItem(pos) : hitEntity.GetEntityThatWouldBeHitAtPosition(pos);
                if (entityAtPos != null) {
                    entityAtPos.freezeUntil = Engine.time + propagationDelay + hitEntityDuration;
                }
                delayedActionSystem.After(propagationDelay, () => {
                    TryHit(bombEntity, delta, blockingPropagation, hitEntityDuration, context);
                });
            }
        }

        /// <summary>
        /// The entity is read again when the deferred hit runs, so the cell's contents at that
        /// moment decide the outcome. The blocker itself is still hit unless an earlier blocker
        /// covers its direction. It is then recorded, so it only stops TryHit calls that run after
        /// it.
        /// </summary>
        void TryHit(Entity bombEntity, IntVector2 delta, List<IntVector2> blockingPropagation, float hitDuration, HitContext context) {
            var bombPos = bombEntity.gridPosition;
            var pos = bombPos + delta;
            var e = config.requireItemForHit ? grid.GetItem(pos) : hitEntity.GetEntityThatWouldBeHitAtPosition(pos);

            if (e != null) {
                if (!IsBlocked(delta, blockingPropagation)) {
                    context.triggeredBy = bombEntity;
                    Hit(e, Engine.time + hitDuration, ref context);
                }
                if (e.blockSupergemPropagation) {
                    blockingPropagation.Add(delta);
                }
            }
        }

        /**
         * Checks if a delta that contains another delta that was blocked. Two deltas are considered to be blocked if
         * they have same sign.
         * The delta, in this context, can never have more sign than the blockingDelta, therefore Math.Sign is used
         */
        bool IsBlocked(IntVector2 delta, List<IntVector2> blockingPropagation) {
            // Example: a blocker at delta (1,0) has sign (1,0), so (2,0) is blocked. (2,1) has
            // sign (1,1) and is not blocked.
            var deltaSign = new IntVector2(Math.Sign(delta.x), Math.Sign(delta.y));

            for (var i = 0; i < blockingPropagation.Count; ++i) {
                var blockingDelta = blockingPropagation[i];
                var blockingDeltaSign = new IntVector2(Math.Sign(blockingDelta.x), Math.Sign(blockingDelta.y));

                if (blockingDeltaSign.x == deltaSign.x && blockingDeltaSign.y == deltaSign.y) {
                    return true;
                }
            }
            return false;
        }

        void Hit(Entity e, float timeToRemove, ref HitContext context) {
            // Always one hit, at the entity's move target rather than its current position.
            hitEntity.HitAtPosition(e.move.target, 1, timeToRemove, ref context);
        }

        /// <summary>
        /// Definition and configuration must be set before InitItem. They carry the "b" definition
        /// and the active entity's color that OnInitItem reads. The replaced entity is pointed at
        /// the new gem through replaceBy.
        /// </summary>
        public Entity Create(Entity activeEntity) {
            Entity gemEntity = pool.CreateEntity();
            gemEntity.definition = "b";
            gemEntity.configuration = activeEntity.color.IntToString();
            gemEntity.position = gemEntity.move.target = activeEntity.gridPosition;

            activeEntity.replaceBy = gemEntity;

            events.InitItem(gemEntity);

            viewFactory.Create(gemEntity);
            gemEntity.view.PlayCreationEffectIfPossible();
            return gemEntity;
        }

        public static void ConfigureEntity(Entity e, EntityColor color, int bomGemRadius) {
            e.type = "BombGem";
            e.layer = Layer.Item;
            e.swappable = true;
            e.trickling = true;
            e.matchable = true;
            e.triggerBySwapping = true;
            e.triggerByHitting = true;
            e.bombGem.radius = bomGemRadius;
            e.spriteIndex = (int)color;
            e.color = color;
            // Random-colored bombs are flagged for smart assignment and look up the "o" definition
            // for it.
            e.needsSmartAssignment = (color == EntityColor.Random);
            e.lookupDefinitionForSmartAssignment = "o";
            e.isSuperGem = true;
        }

        public static bool IsBombGem(Entity e) {
            return e != null && e.type == "BombGem";
        }
        
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Item, "BombGem", "b", true);
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives) {
            possibleObjectives.Add(new Objective() {
                color = EntityColor.Random,
                type = "BombGem",
            });
        }
    }
}
