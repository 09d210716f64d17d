/*
 * Turns matches into line gems, special items that clear a horizontal or vertical row when hit.
 * HandleMatch picks a direction from the swap or from the layout of the match, and Create builds a
 * pooled entity that is handed to events.InitItem; OnInitItem configures any entity whose
 * definition is H or V through ConfigureEntity. On a hitpoint trigger, OnTrigger calls Execute,
 * which delays the destruction of cells in a pending match, hits the gem's own cell and sends
 * explosions along its axis, plus any extra parallel lines. The class also registers view assets,
 * the idle animation, level-editor brushes and an objective.
 */
using System.Linq;
using System.Collections.Generic;


namespace PuzzleCore {
    public static class EntityLineGemExtensions {
        public static bool IsLineGem(this Entity e) {
            // Null-safe, so a null entity is simply not a line gem.
            return e != null && e.type == "LineGem";
        }

        public static bool IsActiveLineGem(this Entity e) {
            // Execute sets triggered, so a gem stops counting as active once it has exploded.
            return e.IsLineGem() && !e.triggered;
        }
    }

    [System.Serializable]
    public class LineGemAnimationConfig {
        public float propagationDuration = 0.06f;
        public float hitDuration = 0.30f;
    }
    public class LineGem : Feature, IMatchHandler {
        [Inject]
        private Pool pool;
        [Inject]
        private Events events;
        [Inject]
        private Configuration configuration;
        [Inject]
        private Explosions explosions;
        [Inject]
        private Grid grid;
        [Inject]
        private HitEntity hitEntity;
        [Inject]
        private ViewFactory viewFactory;
        [Inject]
        private BoardView boardView;
        [Inject]
        private Round round;

        /// <summary>
        /// Read through configuration on every access rather than cached.
        /// </summary>
        LineGemAnimationConfig AnimationConfig {
            get {
                return configuration.core.animations.lineGem;
            }
        }

        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitItem(Entity e) {
            if (DefinitionIsLineGem(e)) {
                // The configuration string holds the color, written by Create through IntToString.
                EntityColor color = (EntityColor)e.ParseConfiguration();
                ConfigureEntity(e, color, e.definition);
            }
        }

        public void OnRegisterAssetProxiesToPreload()
        {
            AssetLoader.RegisterEntityViewAssetProxy("LineGemH");
            AssetLoader.RegisterEntityViewAssetProxy("LineGemV");
        }

        public void HandleMatch(Entity entityToReplace, Match match) {
            // For a swapped entity, a move within the same column gives V, so swapping from (3,5)
            // into (3,4) yields a vertical gem. Without a swap, V is chosen only when every
            // matched cell shares the replaced entity's x, and any other layout gives H.
            string lineGemDirection = (entityToReplace.swap.active) ?
                ((entityToReplace.swap.from.x == entityToReplace.gridPosition.x) ? "V" : "H") :
                (match.entities.All(e => e.gridPosition.x == entityToReplace.gridPosition.x) ? "V" : "H")
            ;
            Create(entityToReplace, lineGemDirection);
            match.showMergeAnimation = true;
            
            round.tracking.lineGem.created++;
        }

        public bool OnTrigger(Entity e, TriggerType type, ref HitContext context) {
            // Any other trigger type, or an entity that is not a line gem, returns false and
            // leaves the context unchanged.
            if (type != TriggerType.Hitpoint) return false;
            if (!e.IsLineGem()) return false;
            
            Execute(e, context);

            round.tracking.lineGem.triggered++;

            return true;
        }

        public void Execute(Entity e, HitContext context) {
            // Set first, so IsActiveLineGem reports false from this point on.
            e.triggered = true;
            var horizontal = e.lineGem.horizontal;
            var vertical = e.lineGem.vertical;

            // In case a match is caused by the line gem explosion, change entity propagation so the entity will be destroyed by the new match
            if (context.match != null) {
                foreach (var entity in context.match.entities) {
                    bool willHitEntityInHorizontalLine = horizontal && entity.gridPosition.y == e.gridPosition.y;
                    bool willHitEntityInVerticalLine = vertical && entity.gridPosition.x == e.gridPosition.x;

                    if (willHitEntityInHorizontalLine || willHitEntityInVerticalLine) {
                        // 1 when this match has already hit the entity, otherwise 2.
                        var hitNumber = (entity.hitByMatch == context.match) ? 1 : 2;
                        if (hitEntity.WillDestroyEntityWhenHitPosition(entity, hitNumber, context.match)) {
                            // A cell 3 steps away with the defaults gets a delay of 3 × 0.06 =
                            // 0.18, so keepUntil is now + 0.48 and the cell stays until the
                            // explosion reaches it.
                            float delay = e.gridPosition.CrudeDistance(entity.gridPosition) * AnimationConfig.propagationDuration;
                            entity.keepUntil = Engine.time + delay + AnimationConfig.hitDuration;
                        }
                    }
                }
            }

            // The explosion's hits are attributed to the gem, and the match is cleared so they are
            // no longer tied to it.
            context.triggeredBy = e;
            context.match = null;

            // Only an unmatched gem gets a hit on its own cell, timed hitDuration ahead.
            if (!e.matched) {
                hitEntity.HitAtPosition(e.gridPosition, 1, Engine.time + AnimationConfig.hitDuration, ref context);
            }

            if (horizontal) {
                explosions.ExplodeInDirection(e, IntVector2.left, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
                explosions.ExplodeInDirection(e, IntVector2.right, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
            }

            if (vertical) {
                explosions.ExplodeInDirection(e, IntVector2.up, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
                explosions.ExplodeInDirection(e, IntVector2.down, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
            }

            // Both loops step by 2 from -n to n. With n = 1 the offsets are (±1, ±1), the four
            // diagonal neighbours, and each starts a line parallel to the gem's axis.
            if (e.lineGem.additionalLinesToEachSide > 0) {
                for (int i = -1 * e.lineGem.additionalLinesToEachSide; i <= e.lineGem.additionalLinesToEachSide; i += 2) {
                    for (int j = -1 * e.lineGem.additionalLinesToEachSide; j <= e.lineGem.additionalLinesToEachSide; j += 2) {
                        // 1: Explode in the corners
                        var direction = new IntVector2(i, j);
                        IntVector2 gridPositionToCheck = e.gridPosition + direction;
                        if (horizontal) {
                            // Explode horizontally on the corner
                            IntVector2 hDir = new IntVector2(direction.x, 0);
                            // The animated line runs along row offset j in the corner's x
                            // direction. Propagation starts at the corner cell, and the callback
                            // removes the line view through DestroyLineView.
                            var line = explosions.AnimateLine(e, hDir, e.gridPosition.NewWithDeltaY(j), AnimationConfig.propagationDuration);
                            explosions.Propagate(
                                gridPositionToCheck,
                                hDir,
                                AnimationConfig.hitDuration,
                                AnimationConfig.propagationDuration,
                                AnimationConfig.propagationDuration,
                                () => explosions.DestroyLineView(direction, line),
                                false,
                                context);
                        }
                        if (vertical) {
                            // The vertical counterpart uses column offset i and the corner's y
                            // direction.
                            IntVector2 vDir = new IntVector2(0, direction.y);
                            var line = explosions.AnimateLine(e, vDir, e.gridPosition.NewWithDeltaX(i), AnimationConfig.propagationDuration);
                            explosions.Propagate(
                                gridPositionToCheck,
                                vDir,
                                AnimationConfig.hitDuration,
                                AnimationConfig.propagationDuration,
                                AnimationConfig.propagationDuration,
                                () => explosions.DestroyLineView(direction, line),
                                false,
                                context);
                        }
                    }
                }
            }
        }

        public Entity Create(Entity activeEntity, string lineGemDirection)
        {
            // The new entity takes the replaced entity's grid position and color, and replaceBy
            // links the two.
            var entity = pool.CreateEntity();
            entity.definition = lineGemDirection;
            entity.configuration = activeEntity.color.IntToString();
            entity.position = entity.move.target = activeEntity.gridPosition;

            activeEntity.replaceBy = entity;
            // InitItem runs before the view is built.
            events.InitItem(entity);

            viewFactory.Create(entity);
            entity.view.PlayCreationEffectIfPossible();
            return entity;
        }

        public void OnEntityViewCreated(Entity e, EntityView view) {
            // Compares the type that ConfigureEntity assigns.
            if (e.type == "LineGem") {
                view.SetIdleAnimation("linegem_idle");
            }
        }

        /// <summary>
        /// Static, so it can configure an entity without an instance. A direction other than H or V
        /// leaves both lineGem flags false, while the prefab name still appends it. A Random color
        /// marks the gem for smart assignment, with "o" as the lookup definition.
        /// </summary>
        public static void ConfigureEntity(Entity e, EntityColor color, string lineGemDirection) {
            e.type = "LineGem";
            e.layer = Layer.Item;
            e.prefab = "LineGem" + lineGemDirection;
            e.swappable = true;
            e.trickling = true;
            e.matchable = true;
            e.triggerBySwapping = true;
            e.triggerByHitting = true;
            e.lineGem.vertical = lineGemDirection == "V";
            e.lineGem.horizontal = lineGemDirection == "H";
            e.color = color;
            e.spriteIndex = (int)color;
            e.needsSmartAssignment = (color == EntityColor.Random);
            e.lookupDefinitionForSmartAssignment = "o";
            e.isSuperGem = true;
        }

        bool DefinitionIsLineGem(Entity e) {
            // Only the bare definitions H and V mark an item as a line gem.
            return e.definition == "H" || e.definition == "V";
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();
            SpriteView spriteViewHorizontal = AssetLoader.Load<EntityView>("Entities/LineGemH").GetComponent<SpriteView>();
            SpriteView spriteViewVertical = AssetLoader.Load<EntityView>("Entities/LineGemV").GetComponent<SpriteView>();

            // The sprite count of the vertical view bounds the loop, and it indexes the horizontal
            // sprites too, so both views need at least that many. The last argument is true for
            // every index after the first.
            for (int i = 0; i < spriteViewVertical.sprites.Length; i++)
            {
                brushes.Add(Gem.CreateBrush("LineGem", "H", i, spriteViewHorizontal.sprites[i], i > 0));
                brushes.Add(Gem.CreateBrush("LineGem", "V", i, spriteViewVertical.sprites[i], i > 0));
            }

            // The group's icon is the first horizontal sprite.
            BrushGroup brushGroup = new BrushGroup("LineGem BrushGroup", spriteViewHorizontal.sprites[0], brushes);
            brushGroups.Add(brushGroup);
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives) {
            // The line gem objective is offered with a Random color.
            possibleObjectives.Add(new Objective() {
                color = EntityColor.Random,
                type = LineGemExtensions.OBJECTIVE_TYPE,
            });
        }
    }
}
