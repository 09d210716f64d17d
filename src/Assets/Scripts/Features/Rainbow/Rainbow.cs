/*
 * Runs the rainbow super gem: a match handler spawns one in place of a matched entity, and
 * OnInitItem configures it. When it is swapped or destroyed, OnTrigger picks a partner, which is
 * either the swap partner or a random colored neighbor, then collects every hittable, matchable
 * item of the partner's color. ExecuteOnTargets plays the effect and freezes the targets until it
 * ends. It then turns plain gems into the partner's super gem type when the partner has one, hits
 * the targets, and shortly after hits the rainbow itself in a target's color. Two rainbows
 * together go to a board-wide hit instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PuzzleCore
{
    public class Rainbow : Feature, IMatchHandler
    {
        [Inject] private Pool pool = null;
        [Inject] private ViewFactory viewFactory = null;
        [Inject] private Grid grid = null;
        [Inject] private HitEntity hitEntity = null;
        [Inject] private Sounds sounds = null;
        [Inject] private Explosions explosions = null;
        [Inject] private Events events = null;
        [Inject] private BoardView boardView = null;
        [Inject] private DelayedActionSystem delayedActionSystem = null;
        [Inject] private Configuration configuration = null;
        [Inject] private Round round;

        /// <summary>
        /// Extra seconds after the effect duration before the rainbow itself is hit, so its own hit
        /// lands after the targets' hits.
        /// </summary>
        private const float DELAY_FOR_HITTING_RAINBOW_AFTER_EXPLOSION_TRIGGERED = 0.2f;

        /// <summary>
        /// The four orthogonal neighbor offsets searched by GetRandomOtherItem; diagonal neighbors
        /// are never considered.
        /// </summary>
        private readonly IntVector2[] neighborOffset = new []
        {
            new IntVector2(0, -1),
            new IntVector2(-1, 0),
            new IntVector2(1, 0),
            new IntVector2(0, 1)
        };

        /// <summary>
        /// Scratch list shared by GetRandomOtherItem and GetItemsOfColor. Each call clears it, so
        /// the list GetItemsOfColor returns stays valid only until the next call to either method.
        /// </summary>
        private List<Entity> reusableList = new List<Entity>();

        /// <summary>
        /// Effect spawned at the rainbow's position in ExecuteOnTargets; its IFxRainbowEffect child
        /// supplies the animation duration that paces every delayed hit.
        /// </summary>
        private readonly AssetProxy<GameObject> rainbowExplosionPrefab =
            AssetLoader.LoadLater("FX/fx_rainbow", ".prefab");

        /// <summary>
        /// Effect handed to explosions.HitBoard when two rainbows are combined.
        /// </summary>
        private readonly AssetProxy<GameObject> rainbowRainbowComboFxPrefab =
            AssetLoader.LoadLater<GameObject>("FX/fx_combo_rainbow_rainbow", ".prefab");

        [Inject] private LevelEditorViewConfig levelEditorViewConfig = null;

        #region Feature

        public void OnRegisterAssetProxiesToPreload()
        {
            AssetLoader.RegisterEntityViewAssetProxy("Rainbow");
        }

        /// <summary>
        /// Only entities carrying the rainbow definition are configured; move.target, set for
        /// example by Create, becomes the entity's position.
        /// </summary>
        public void OnInitItem(Entity e)
        {
            if (e.definition == RainbowExtensions.DEFINITION)
            {
                ConfigureEntity(e, e.move.target);
            }
        }

        #endregion

        #region IMatchHandler

        /// <summary>
        /// The matched entity is replaced by a new rainbow through replaceBy, and the match is
        /// flagged to show the merge animation.
        /// </summary>
        public void HandleMatch(Entity entityToReplace, Match match)
        {
            Create(entityToReplace);
            match.showMergeAnimation = true;
            round.tracking.rainbow.created++;
        }

        #endregion

        #region Visitors

        public bool OnCheckForValidTriggerBySwapping(Entity triggered)
        {
            return triggered.IsRainbowGem() && IsValidSwap(triggered);
        }

        /// <summary>
        /// With no partner the swap is accepted; otherwise the partner must be matchable or itself
        /// triggered by swapping, so a partner with both flags false does not fire the rainbow.
        /// </summary>
        bool IsValidSwap(Entity triggeredEntity)
        {
            var partner = triggeredEntity.swap.partner;
            return partner != null ? partner.canMatch || partner.triggerBySwapping : true;
        }

        [Priority(-5)]
        public bool OnTrigger(Entity triggered, TriggerType type, ref HitContext context)
        {
            // The partner depends on how the rainbow fired: on destruction a random colored
            // neighbor (or fallback gem), on a swap the swap partner. Any other trigger type gets
            // no partner and returns false.
            Entity other = null;
            if (type == TriggerType.Destroyed)
                other = GetRandomOtherItem(triggered);
            else if (type == TriggerType.Swapping)
                other = triggered.swap.partner;

            if (other == null)
                return false;

            // Either side may be the rainbow, so this works whether the rainbow or its partner was
            // the triggered entity; if both are rainbows, the triggered one is used.
            Entity rainbow = triggered.IsRainbowGem() ? triggered : other.IsRainbowGem() ? other : null;
            if (rainbow == null)
                return false;

            // Normalizes so that other always refers to the non-rainbow side, or to the second
            // rainbow.
            other = triggered == rainbow ? other : triggered;

            // The partner is marked triggered now; ExecuteOnTargets clears the flag again on the
            // partner when a converter is in use.
            other.triggered = true;

            // Stays null for plain partners, so their same-colored items are only hit, not
            // converted.
            Func<Entity, bool> transformEntity = null;

            // Each super gem type selects a converter that turns same-colored plain gems into the
            // partner's type before they are hit, and bumps the matching combo counter.
            switch (other.type)
            {
                case "BombGem":
                    transformEntity = e => ConvertToBombGem(e, other);
                    round.tracking.rainbow.comboBombGem++;
                    break;
                case "LineGem":
                    transformEntity = e => ConvertToLineGem(e, other);
                    round.tracking.rainbow.comboLineGem++;
                    break;
                case "SwappableObjectiveRemover":
                    transformEntity = e => ConvertToSwappableObjectiveRemover(e, other);
                    round.tracking.rainbow.comboOrg++;
                    break;
                case "XBombGem":
                    transformEntity = e => ConvertToXBombGem(e, other);
                    round.tracking.rainbow.comboXBombGem++;
                    break;
                // Two rainbows skip the color search: both are made hittable, the board is hit
                // after the configured clear delay, and the method returns here.
                case "Rainbow":
                    //get a second rainbow (or the other partner) into the game
                    rainbow.hitable = other.hitable = true;
                    explosions.HitBoard(triggered, other, 1, context, rainbowRainbowComboFxPrefab, configuration.core.superGemCombos.rainbowRainbowComboClearBoardDelay);
                    round.tracking.rainbow.comboRainbow++;
                    return true;
                default:
                    round.tracking.rainbow.triggered++;
                    break;
            }

            // The partner is among the targets whenever it can be hit and can match, because it
            // has the searched color.
            var entitiesWithOtherColor = GetItemsOfColor(other.color);

            ExecuteOnTargets(rainbow, other, entitiesWithOtherColor, transformEntity, context);

            return true;
        }

        #endregion

        public void OnEntityViewCreated(Entity e, EntityView view)
        {
            if (e.type == "Rainbow")
            {
                view.SetIdleAnimation("rainbow_idle");
            }
        }

        /// <summary>
        /// Converts a plain gem into a bomb gem with its own color and the partner's radius. The
        /// partner and any non-Gem type are skipped, and a false result leaves the target to be hit
        /// unconverted.
        /// </summary>
        private bool ConvertToBombGem(Entity e, Entity swapped)
        {
            if (e != swapped && e.type == "Gem")
            {
                BombGem.ConfigureEntity(e, e.color, swapped.bombGem.radius);
                return true;
            }

            return false;
        }

        private bool ConvertToLineGem(Entity e, Entity swapped)
        {
            if (e != swapped && e.type == "Gem")
            {
                // Orientation is a coin flip: a roll above 0.5 gives horizontal, anything else,
                // including exactly 0.5, gives vertical.
                var horizontalOrVertical = LogicRandom.Range(0f, 1f) > .5f ? "H" : "V";

                LineGem.ConfigureEntity(e, e.color, horizontalOrVertical);

                return true;
            }

            return false;
        }

        private bool ConvertToSwappableObjectiveRemover(Entity e, Entity swapped)
        {
            if (e != swapped && e.type == "Gem")
            {
                SwappableObjectiveRemover.ConfigureEntity(e, e.color);

                return true;
            }

            return false;
        }

        private bool ConvertToXBombGem(Entity e, Entity swapped)
        {
            if (e != swapped && e.type == "Gem")
            {
                // The converted gem keeps its grid position and color.
                XBombGem.ConfigureEntity(e, e.gridPosition, e.color);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Collects up to four orthogonal neighbors with a real color (not None or Random) and
        /// picks one at random. With none, it falls back to the first non-moving plain gem in grid
        /// order, which may be null and then makes OnTrigger return false.
        /// </summary>
        private Entity GetRandomOtherItem(Entity e)
        {
            reusableList.Clear();

            //look for one neighbour
            foreach (var offset in neighborOffset)
            {
                var pos = e.gridPosition + offset;
                var item = grid.GetItemIfValid(pos);

                if (item != null && item.color != EntityColor.None && item.color != EntityColor.Random)
                {
                    reusableList.Add(item);
                }
            }

            if (reusableList.IsNullOrEmptyCollection())
            {
                return grid.items
                    .Flatten()
                    .FirstOrDefault(i => i != null && !i.move.active && i.type == "Gem");
            }

            return reusableList.Random();
        }
        
        /// <summary>
        /// Scans the whole grid column by column; the result is the shared scratch list, so
        /// ExecuteOnTargets must finish reading it before another lookup runs.
        /// </summary>
        private List<Entity> GetItemsOfColor(EntityColor color)
        {
            reusableList.Clear();

            for (int x = 0, xCnt = grid.size.x; x < xCnt; x++)
            {
                for (int y = 0, yCnt = grid.size.y; y < yCnt; y++)
                {
                    var item = grid.items[x, y];
                    if (item != null && item.color == color && item.canBeHit && item.canMatch)
                    {
                        reusableList.Add(item);
                    }
                }
            }

            return reusableList;
        }

        private void ExecuteOnTargets(Entity rainbow, Entity other, List<Entity> targets, Func<Entity, bool> transformEntity, HitContext context)
        {
            // Stays 0 when the rainbow has no view or the effect component is missing; all target
            // hits then run with no delay.
            float duration = 0f;

            if (rainbow.view != null)
            {
                var fxRainbow = Obj.CreateGameObject(rainbowExplosionPrefab, boardView.gameObject, rainbow.position);
                // get the animate rainbow methods
                var fxRainbowEffect = fxRainbow.GetComponentInChildren<IFxRainbowEffect>();
                if (fxRainbowEffect != null)
                {
                    // The tint is read from configuration.core.rgbaColors at the partner color's
                    // integer value minus one.
                    duration = fxRainbowEffect.AnimateRainbow(rainbow, targets.ToArray(),
                                                              configuration.core.rgbaColors[(int) other.color - 1]);
                }
                else
                {
                    Log.WarningFormat("No IFxLineGemEffect attached to the {0}", rainbowExplosionPrefab);
                }

                // The effect object outlives the animation by 1.5 s; for example, a 0.8 s
                // animation has its object destroyed at 2.3 s.
                delayedActionSystem.After(duration + 1.5f, () => Obj.Destroy(fxRainbow));
            }

            // tell targets to play hit animation
            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];

                // Each target is frozen until its callback runs, which resets freezeUntil to 0.
                target.freezeUntil = Single.MaxValue;
                target.After(duration, e =>
                                            {
                                                e.freezeUntil = 0.0f;

                                                // Targets already scheduled for destruction are
                                                // skipped entirely, neither converted nor hit.
                                                if (e.willBeDestroyed == false)
                                                {
                                                    if (transformEntity != null)
                                                    {
                                                        // The partner is never converted; it only has its
                                                        // triggered flag cleared before it is hit like the
                                                        // others.
                                                        if (e == other)
                                                        {
                                                            e.triggered = false;
                                                        }
                                                        else if (hitEntity.CanHitReach(e) && transformEntity(target))
                                                        {
                                                            // Conversion changes the entity's type, so its old
                                                            // view is replaced by one built from the new data.
                                                            RecreateView(e);
                                                        }
                                                    }

                                                    // Every remaining target, converted or not, is hit
                                                    // here with the same arguments the rainbow later
                                                    // uses for itself.
                                                    hitEntity.HitPositionAndNeighbors(e, 1, 0.0f, context);
                                                }
                                            });
            }

            // The rainbow is frozen while the effect plays, and the explosion sound is timed to
            // the moment the targets are hit.
            rainbow.freezeUntil = Single.MaxValue;
            rainbow.After(duration, e =>
                {
                    sounds.explosion.Play();
                });

            // get the rainbow out of the game and into the board
            var rainbowColor = targets.IsNullOrEmptyCollection() ? rainbow.color : targets[0].color;   // switch to the first target's color
            // With a 0.8 s duration, targets are hit at 0.8 s and the rainbow, recolored and made
            // hittable, at 1.0 s. When no targets were found, it keeps its own color.
            rainbow.After(duration + DELAY_FOR_HITTING_RAINBOW_AFTER_EXPLOSION_TRIGGERED, e =>
            {
                e.color = rainbowColor;
                e.hitable = true;
                hitEntity.HitPositionAndNeighbors(e, 1, 0.0f, context);
            });
        }

        private void DestroyFxEntityPlusView(Entity fxEntity)
        {
            pool.DestroyEntity(fxEntity);
            Obj.Destroy(fxEntity.view);
        }

        /// <summary>
        /// Destroys the current view and clears the reference before the factory builds a new one
        /// from the entity's updated data.
        /// </summary>
        private void RecreateView(Entity e)
        {
            Obj.Destroy(e.view);
            e.view = null;
            viewFactory.Create(e);
        }

        /// <summary>
        /// Builds an unconfigured pool entity with the rainbow definition at the replaced entity's
        /// grid cell and links it through replaceBy. It then sends the entity through InitItem,
        /// where OnInitItem configures it using the move.target set here.
        /// </summary>
        private Entity Create(Entity activeEntity)
        {
            var e = pool.CreateEntity(false);
            e.definition = RainbowExtensions.DEFINITION;
            e.position = (Vector2) (e.move.target = activeEntity.gridPosition);
            activeEntity.replaceBy = e;
            events.InitItem(e);
            return e;
        }

        /// <summary>
        /// No color is assigned here; the rainbow only takes a color in ExecuteOnTargets. Its
        /// hittability comes from configuration, and the combo and trigger paths set hitable to
        /// true explicitly.
        /// </summary>
        private void ConfigureEntity(Entity e, IntVector2 pos)
        {
            e.type = "Rainbow";
            e.prefab = "Rainbow";
            e.move.target = pos;
            e.position = (Vector2) pos;
            e.layer = Layer.Item;
            e.swappable = true;
            e.trickling = true;
            e.triggerBySwapping = true;
            e.triggerByDestroying = true;
            e.triggerByObjectiveRemover = true;
            e.isSuperGem = true;
            e.hitable = configuration.core.rainbow.hitable;
        }

        /// <summary>
        /// Adds a single level editor brush for the rainbow, with index 0 and the sprite from the
        /// editor config, in its own brush group.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();
            brushes.Add(Gem.CreateBrush(
                RainbowExtensions.ASSET_NAME, 
                RainbowExtensions.DEFINITION, 
                0, 
                levelEditorViewConfig.rainbowSprite,
                true));

            var mainBrush = new BrushGroup("Rainbow BrushGroup", levelEditorViewConfig.rainbowSprite, brushes);
            brushGroups.Add(mainBrush);
        }

        /// <summary>
        /// Lets levels offer a rainbow objective whose color is Random.
        /// </summary>
        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective
            {
                color = EntityColor.Random,
                type = RainbowExtensions.OBJECTIVE_TYPE
            });
        }
    }
}
