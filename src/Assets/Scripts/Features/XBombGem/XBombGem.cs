/*
 * Runs the X bomb super gem. A match handler replaces a matched entity with one and stores the
 * match color in its configuration string, which OnInitItem parses back when configuring the
 * entity. When hit, Execute builds the blast directions: four diagonals plus optional vertical and
 * horizontal pairs. It delays removal of matched entities on those lines so the blast can reach
 * them, hits the bomb's own cell when the match did not include it, and sends an explosion along
 * each direction. XBombGemConfig supplies the timing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
    using System;

    public static class EntityXBombGemExtensions
    {
        public static bool IsXBombGem(this Entity e)
        {
            return e != null && e.type == XBombGemExtensions.TYPE;
        }

        /// <summary>
        /// Active means an X bomb not yet flagged as triggered; Execute sets that flag when the
        /// bomb fires.
        /// </summary>
        public static bool IsActiveXBombGem(this Entity e)
        {
            return e.IsXBombGem() && !e.triggered;
        }
    }

    [Serializable]
    public class XBombGemConfig
    {
        /// <summary>
        /// Seconds. The removal delay in Execute is distance times propagationDuration plus
        /// hitDuration, and hitDuration also schedules the bomb's own hit.
        /// </summary>
        public float propagationDuration = 0.06f;
        public float hitDuration = 0.3f;
    }

    public class XBombGem : Feature, IMatchHandler
    {
        /// <summary>
        /// The four diagonal directions every blast uses. The list is static and shared, so Execute
        /// copies it into a pooled list before adding extras.
        /// </summary>
        private static readonly List<IntVector2> defaultDirections = new List<IntVector2>
                                                                         {
                                                                             new IntVector2(1, 1),
                                                                             new IntVector2(1, -1),
                                                                             new IntVector2(-1, -1),
                                                                             new IntVector2(-1, 1)
                                                                         };

        [Inject] private Pool pool = null;
        [Inject] private Events events = null;
        [Inject] private Configuration configuration = null;
        [Inject] private Explosions explosions = null;
        [Inject] private Grid grid = null;
        [Inject] private HitEntity hitEntity = null;
        [Inject] private Round round;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig = null;

        public XBombGemConfig AnimationConfig
        {
            get
            {
                return configuration.core.animations.xBombGem;
            }
        }

        /// <summary>
        /// A Random color marks the entity for smart assignment, and the sprite index is the
        /// color's integer value.
        /// </summary>
        public static void ConfigureEntity(Entity e, IntVector2 pos, EntityColor color)
        {
            e.type = XBombGemExtensions.TYPE;
            e.move.target = pos;
            e.position = (Vector2) pos;
            e.layer = Layer.Item;
            e.swappable = true;
            e.trickling = true;
            e.matchable = true;
            e.triggerBySwapping = true;
            e.triggerByHitting = true;
            e.color = color;
            e.spriteIndex = (int) color;
            e.needsSmartAssignment = color == EntityColor.Random;
            e.lookupDefinitionForSmartAssignment = "o";
            e.isSuperGem = true;
        }

        public void HandleMatch(Entity entityToReplace, Match match)
        {
            Create(entityToReplace);
            match.showMergeAnimation = true;
            round.tracking.xBombGem.created++;
        }

        #region Feature
        
        /// <summary>
        /// The color is parsed from the configuration string, which Create fills from the matched
        /// entity's color.
        /// </summary>
        public void OnInitItem(Entity e)
        {
            if (e.definition == XBombGemExtensions.DEFINITION)
            {
                EntityColor color = (EntityColor) e.ParseConfiguration();
                ConfigureEntity(e, e.move.target, color);
            }
        }

        public void OnRegisterAssetProxiesToPreload()
        {
            AssetLoader.RegisterEntityViewAssetProxy(XBombGemExtensions.TYPE);
        }

        #endregion

        public void OnEntityViewCreated(Entity e, EntityView view)
        {
            if (e.type == XBombGemExtensions.TYPE)
            {
                view.SetIdleAnimation("linegem_idle");
            }
        }

        #region Visitors
        
        /// <summary>
        /// Only hitpoint triggers fire an X bomb here; other trigger types return false.
        /// </summary>
        public bool OnTrigger(Entity e, TriggerType type, ref HitContext context)
        {
            if (type == TriggerType.Hitpoint && e.IsXBombGem())
            {
                Execute(e, context);
                round.tracking.xBombGem.triggered++;
                return true;
            }

            return false;
        }

        public void Execute(Entity e, HitContext context)
        {
            // Pooled list, cleared and refilled on each call and released at the end. It holds up
            // to eight directions when both extra axes are enabled.
            var directions = ListPool<IntVector2>.Create();

            e.triggered = true;

            directions.Clear();
            directions.AddRange(defaultDirections);

            if (e.xBombGem.addVertical)
            {
                directions.Add(IntVector2.up);
                directions.Add(IntVector2.down);
            }

            if (e.xBombGem.addHorizontal)
            {
                directions.Add(IntVector2.left);
                directions.Add(IntVector2.right);
            }

            if (context.match != null)
            {
                // For each matched entity, the unit vector from it to the bomb is compared with
                // the unit blast directions. For example, an entity at offset (-2,-2) gives the
                // same normalized vector as (1,1), so it lies on a diagonal, while (-2,-1) matches
                // nothing.
                foreach (var entity in context.match.entities)
                {
                    // entity was hit by that match, so find out if direction is propagated
                    Vector2 idirection = ((Vector2) e.gridPosition - entity.gridPosition).normalized;
                    bool found = false;
                    foreach (var direction in directions)
                    {
                        if (((Vector2) direction).normalized == idirection)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // The hit count passed on is 1 if this match already hit the entity and 2
                        // otherwise.
                        var hit = entity.hitByMatch == context.match ? 1 : 2;

                        if (hitEntity.WillDestroyEntityWhenHitPosition(entity, hit, context.match))
                        {
                            // Removal is postponed until the blast reaches the entity: with
                            // defaults, a crude distance of 3 gives 3 × 0.06 + 0.3 = 0.48 s after
                            // now.
                            var duration = e.gridPosition.CrudeDistance(entity.gridPosition) *
                                           AnimationConfig.propagationDuration;
                            entity.keepUntil = Engine.time + duration +
                                               AnimationConfig.hitDuration;
                        }
                    }
                }

                // Only a bomb that is not itself in the match gets its own cell hit here.
                if (context.match.entities.Contains(e) == false)
                {
                    // entity was NOT hit by any match so we let it explode directly
                    HitXBomb(e, context);
                }
            }
            else
            {
                // entity was NOT hit by any match so we let it explode directly
                HitXBomb(e, context);
            }

            context.match = null; // forget about the match (so the series e.g. only gets points for the directions)
            // Hits from the explosions below are attributed to the bomb.
            context.triggeredBy = e;

            foreach (var direction in directions)
            {
                explosions.ExplodeInDirection(e, direction, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);

                // This option adds two parallel lines per direction, offset one cell up and one
                // cell down from the bomb.
                if (e.xBombGem.addLinesToEachSide)
                {
                    explosions.ExplodeWithOffsetInDirection(e, e.gridPosition, IntVector2.up, direction, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
                    explosions.ExplodeWithOffsetInDirection(e, e.gridPosition, IntVector2.down, direction, AnimationConfig.hitDuration, AnimationConfig.propagationDuration, context);
                }
            }

            ListPool<IntVector2>.Release(directions);
        }

        #endregion

        /// <summary>
        /// Hits the bomb's own cell once, scheduled hitDuration after now.
        /// </summary>
        private void HitXBomb(Entity e, HitContext newContext)
        {
            hitEntity.HitAtPosition(e.gridPosition, 1, Engine.time + AnimationConfig.hitDuration, ref newContext);
        }

        /// <summary>
        /// Creates a pool entity with the X bomb definition at the replaced entity's cell, encodes
        /// the color into configuration, and links it through replaceBy. It is then initialized
        /// through InitItem.
        /// </summary>
        private void Create(Entity activeEntity)
        {
            var e = pool.CreateEntity(false);
            e.definition = XBombGemExtensions.DEFINITION;
            e.configuration = EntityColors.IntToString(activeEntity.color);
            e.position = (Vector2) (e.move.target = activeEntity.gridPosition);
            activeEntity.replaceBy = e;
            events.InitItem(e);
        }

        /// <summary>
        /// Adds one brush per sprite on the XBombGem prefab's SpriteView, with the sprite index as
        /// configuration; index 0 is the only one not passed as random. The group icon is the first
        /// brush's sprite, so at least one sprite is required, because First throws on an empty
        /// list.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();

            var prefab = AssetLoader.Load<GameObject>("Entities/XBombGem", ".prefab");
            var spriteView = prefab.GetComponent<SpriteView>();
            var sprites = spriteView.sprites;
            for (int i = 0; i < sprites.Length; i++)
            {
                Sprite sprite = sprites[i];

                brushes.Add(Gem.CreateBrush(
                    XBombGemExtensions.ASSET_NAME,
                    XBombGemExtensions.DEFINITION,
                    i, sprite,
                    i > 0)); // isRandomBrush
            }

            brushGroups.Add(new BrushGroup("Gem grower brushes", brushes.First().sprite, brushes));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective
            {
                color = EntityColor.Random,
                type = LineGemExtensions.OBJECTIVE_TYPE
            });
        }
    }
}
