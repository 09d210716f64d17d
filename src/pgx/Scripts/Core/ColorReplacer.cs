/*
 * Implements a color-replacing super gem. When swapped or hit, it recolors the matchable items of
 * one chosen color to its own color. Depending on the partner's type, it may instead convert those
 * items into bomb, line, objective-remover or X-bomb gems, and then sets them off. Replacers come
 * from matches through HandleMatch, from level data with definition "c", or from a charged
 * power-up using the level's configured color. OnTrigger works out which side of the swap is the
 * replacer and picks a transform. TriggerColorReplacer picks colors and targets, and
 * ExecuteOnTargets times fx flights, transforms, the replacer's own hit and the follow-up hits or
 * arrivals.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public static class EntityColorReplacerExtensions
    {
        /// <summary>
        /// Null-safe, so it can be called on a missing swap partner.
        /// </summary>
        public static bool IsColorReplacer(this Entity e)
        {
            return e != null && e.type == "ColorReplacer";
        }
    }

    [Serializable]
    public class ColorReplacerAnimationConfig
    {
        /// <summary>
        /// Added to each successive target's fx start time, so flights leave the replacer one after
        /// another.
        /// </summary>
        public float convertGemDelay = 0.075f;
        /// <summary>
        /// Wait after the longest flight before the replacer is hit and the targets are set off.
        /// </summary>
        public float delayBeforeTrigger = 0.3f;
        /// <summary>
        /// Spacing between successive super gem targets set off in a super gem combo.
        /// </summary>
        public float triggerSuperGemDelay = 0.2f;
    }

    /// <summary>
    /// Per-level setting holding the color given to replacers spawned by a charged power-up.
    /// </summary>
    [Serializable]
    public class ColorReplacerConfig : ICloneable
    {
        public EntityColor color = EntityColor.None;

        public ColorReplacerConfig() { }

        public ColorReplacerConfig(EntityColor color) { this.color = color; }

        public object Clone()
        {
            return new ColorReplacerConfig
            {
                color = color,
            };
        }
    }

    public class ColorReplacer : Feature, IMatchHandler
    {
        /// <summary>
        /// Indexed by (int)EntityColor; OnRegisterAssetProxiesToPreload fills the slots for the
        /// current level's colors.
        /// </summary>
        readonly AssetProxy<GameObject>[] colorReplacerFxs = new AssetProxy<GameObject>[8];
        readonly AssetProxy<GameObject> rainbowColorReplacerComboFxPrefab = AssetLoader.LoadLater<GameObject>("FX/fx_combo_rainbow_colorreplacer");

        /// <summary>
        /// Rebuilt on each trigger and copied into a pooled list before use; cleared when the level
        /// ends.
        /// </summary>
        EntityList targets = new EntityList();
        /// <summary>
        /// Scratch counts reused by GetDominantColor.
        /// </summary>
        Dictionary<EntityColor, int> colorCounts = new Dictionary<EntityColor, int>();

        [Inject] Pool pool;
        [Inject] Grid grid;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] Round round;
        [Inject] DelayedActionSystem delayedActionSystem;
        [Inject] Events events;
        [Inject] ArrivingSystem arrivingSystem;
        [Inject] Configuration configuration;
        [Inject] Gem gemFeature;
        [Inject] ObjectiveSystem objectiveSystem;
        [Inject] PowerupController powerupController;

        /// <summary>
        /// Creates and stores a default config, with color None, on first access, so callers never
        /// get null.
        /// </summary>
        private ColorReplacerConfig config
        {
            get
            {
                var c = round.currentLevel.colorReplacer;
                if (c == null)
                {
                    c = new ColorReplacerConfig();
                    round.currentLevel.colorReplacer = c;
                }
                return c;
            }
        }

        private ColorReplacerAnimationConfig AnimationConfig { get { return configuration.core.animations.colorReplacer; } }

        /// <summary>
        /// A match that produces a replacer gives it the active entity's color and marks the merge
        /// animation.
        /// </summary>
        public void HandleMatch(Entity entityToReplace, Match match)
        {
            Create(entityToReplace, match.activeEntity.color);
            match.showMergeAnimation = true;
            round.tracking.colorReplacer.created++;
        }

        public void OnLevelEnded()
        {
            targets.Clear();
        }

        public void OnRegisterAssetProxiesToPreload()
        {
            foreach (var c in round.currentLevel.colors)
            {
                colorReplacerFxs[(int)c] = AssetLoader.LoadLater<GameObject>("FX/fx_colorReplacer" + (int)c);
            }
        }

        public void OnPowerUpCharged()
        {
            var entity = Create(powerupController.SpawnPosition, config.color, true);

            powerupController.SpawnPowerUpOnBoard(entity);
        }

        /// <summary>
        /// Built outside the entity list and without a view; the replaced entity's replaceBy points
        /// at the new replacer.
        /// </summary>
        public Entity Create(Entity entityToReplace, EntityColor color)
        {
            Entity entity = Create(entityToReplace.move.target, color, false);
            entityToReplace.replaceBy = entity;
            return entity;
        }

        /// <summary>
        /// When addToEntityList is false, the view is not created either.
        /// </summary>
        public Entity Create(IntVector2 pos, EntityColor color, bool addToEntityList = true)
        {
            var entity = pool.CreateEntity(addToEntityList);
            entity.definition = "c";
            entity.position = pos;
            entity.move.target = pos;
            entity.layer = Layer.Item;
            Init(entity, color);

            if (addToEntityList)
            {
                viewFactory.Create(entity);
            }
            return entity;
        }

        public void OnInitItem(Entity e)
        {
            if (e.definition == "c")
            {
                Init(e);
            }
        }

        /// <summary>
        /// A color that is not an actual color is read from configuration slot 0; Random marks the
        /// entity for smart assignment with lookup definition "o". spriteIndex follows the color
        /// index.
        /// </summary>
        private void Init(Entity e, EntityColor color = EntityColor.None)
        {
            e.type = "ColorReplacer";
            e.swappable = true;
            e.trickling = true;
            e.matchable = true;
            e.triggerBySwapping = true;
            e.triggerByHitting = true;
            e.triggerByObjectiveRemover = true;
            e.isSuperGem = true;
            if (!color.IsActualColor())
            {
                color = (EntityColor)e.ParseConfiguration(0);
            }
            e.color = color;
            e.needsSmartAssignment = color == EntityColor.Random;
            e.lookupDefinitionForSmartAssignment = "o";
            e.spriteIndex = (int)color;
        }

        public bool OnCheckForValidTriggerBySwapping(Entity triggered)
        {
            return triggered.IsColorReplacer() && IsValidSwap(triggered);
        }

        /// <summary>
        /// No partner counts as valid; otherwise the partner must be able to match or must itself
        /// trigger by swapping.
        /// </summary>
        private bool IsValidSwap(Entity triggeredEntity)
        {
            var partner = triggeredEntity.swap.partner;
            if (partner != null)
            {
                return partner.canMatch || partner.triggerBySwapping;
            }
            return true;
        }

        [Priority(-10)]
        public bool OnTrigger(Entity triggeredEntity, TriggerType type, ref HitContext context)
        {
            // Resolves roles from the swap, so the same pair gives the same originator and target
            // whichever entity was triggered.
            var originator = triggeredEntity.swap.originator ? triggeredEntity : triggeredEntity.swap.partner;
            var target = ReferenceEquals(triggeredEntity, originator) ? triggeredEntity.swap.partner : triggeredEntity;

            bool isColorReplacer = originator.IsColorReplacer() || target.IsColorReplacer();
            bool isBothColorReplacer = originator.IsColorReplacer() && target.IsColorReplacer();
            // When both sides are replacers, only the originator's call proceeds, so the combo
            // runs once; if neither side is a replacer, another handler must take it.
            if (!isColorReplacer || (isBothColorReplacer && !ReferenceEquals(originator, triggeredEntity)))
            {
                return false;
            }

            var replacer = originator.IsColorReplacer() ? originator : target;
            var otherGem = ReferenceEquals(replacer, originator) ? target : originator;
            // Rainbow combo: both are flagged as triggered and the board is hit with the combo fx
            // after the configured delay.
            if (otherGem.IsRainbowGem())
            {
                otherGem.hitable = true;
                otherGem.triggered = true;
                replacer.triggered = true;
                explosions.HitBoard(triggeredEntity, triggeredEntity.swap.partner, 2, context,
                    rainbowColorReplacerComboFxPrefab, configuration.core.superGemCombos.rainbowColorReplacerComboClearBoardDelay);
                round.tracking.colorReplacer.comboRainbow++;
                return true;
            }
            // Color and bomb radius are captured now, because the lambdas run later, after the
            // entities may have been replaced.
            var color = replacer.color;
            var otherType = otherGem != null ? otherGem.type : null;
            Func<Entity, Entity> transformAction;
            switch (otherType)
            {
                case "BombGem":
                    var radius = otherGem.bombGem.radius;
                    transformAction = (e) => ConvertToBombGem(e, color, radius);
                    round.tracking.colorReplacer.comboBombGem++;
                    break;
                case "LineGem":
                    transformAction = (e) => ConvertToLineGem(e, color);
                    round.tracking.colorReplacer.comboLineGem++;
                    break;
                case "SwappableObjectiveRemover":
                    transformAction = (e) => ConvertToSwappableObjectiveRemover(e, color);
                    round.tracking.colorReplacer.comboOrg++;
                    break;
                case "XBombGem":
                    transformAction = (e) => ConvertToXBomb(e, color);
                    round.tracking.colorReplacer.comboXBombGem++;
                    break;
                default:
                    transformAction = (e) => ReplaceEntityColor(e, color);
                    round.tracking.colorReplacer.triggered++;
                    break;
            }
            TriggerColorReplacer(replacer, type, transformAction, context);
            return true;
        }

        /// <summary>
        /// The match is cleared and triggeredBy is set to the replacer before the context is passed
        /// to the delayed hits.
        /// </summary>
        private void TriggerColorReplacer(Entity colorReplacer, TriggerType type, Func<Entity, Entity> transformAction, HitContext context)
        {
            targets.Clear();
            EntityColor colorToReplace = EntityColor.None;
            var additionalColor = EntityColor.None;

            context.match = null;
            context.triggeredBy = colorReplacer;

            // On a swap with a colored partner, the partner's color is replaced; if the partner is
            // a super gem, items of the replacer's own color join too, e.g. a red replacer with a
            // blue line gem targets both blue and red items.
            if (type == TriggerType.Swap)
            {
                var partner = colorReplacer.swap.partner;
                if (partner.HasValidColor())
                {
                    colorToReplace = colorReplacer.swap.partner.color;
                    if (partner.isSuperGem)
                    {
                        additionalColor = colorReplacer.color;
                    }
                }
            }

            // Without an actual color, or when it equals the replacer's own color, the dominant
            // color other than that one is used instead.
            if (!colorToReplace.IsActualColor() || colorToReplace == colorReplacer.color)
            {
                colorToReplace = GetDominantColor(colorToReplace.IsActualColor() ? colorToReplace : colorReplacer.color);
            }

            // Two replacers target every matchable item not already in the replacer's color,
            // excluding the pair themselves.
            if (colorReplacer.swap.partner.IsColorReplacer())
            {
                targets.Set((item) => item.color != colorReplacer.color && item.canMatch && !ReferenceEquals(item, colorReplacer) && !ReferenceEquals(item, colorReplacer.swap.partner));
            }
            else
            {
                targets.Set((item) => (item.color == colorToReplace || additionalColor.IsActualColor() && item.color == additionalColor) && item.canMatch && !ReferenceEquals(item, colorReplacer) && !ReferenceEquals(item, colorReplacer.swap.partner));
            }

            // The pooled copy keeps this trigger's targets separate from the shared field; the
            // final delayed step in ExecuteOnTargets releases it.
            var cachedTargets = ListPool<Entity>.Create();
            cachedTargets.AddRange(targets);

            ExecuteOnTargets(colorReplacer, cachedTargets, transformAction, context);

            sounds.colorReplacer.Play();
        }

        /// <summary>
        /// Counts matchable items per level color and returns the most frequent one that is not
        /// replaceColor and has no incomplete objective; the strict &gt; keeps the first color met
        /// on ties, and None comes back if nothing qualifies. Example: red 12, blue 9, green 5,
        /// replaceColor red, blue objective open gives green.
        /// </summary>
        EntityColor GetDominantColor(EntityColor replaceColor)
        {
            colorCounts.Clear();
            foreach (var c in round.currentLevel.colors)
            {
                colorCounts[c] = 0;
            }

            for (int x = 0; x < grid.size.x; x++)
            {
                for (int y = 0; y < grid.size.y; y++)
                {
                    var entity = grid.items[x, y];
                    if (entity != null && entity.canMatch && entity.color.IsActualColor())
                    {
                        colorCounts[entity.color]++;
                    }
                }
            }

            int maxCount = 0;
            var maxColor = EntityColor.None;

            foreach (var colorCount in colorCounts)
            {
                if (colorCount.Value > maxCount && colorCount.Key != replaceColor
                    && !round.objectiveProgress.Exists(t => t.color == colorCount.Key && !t.IsCompleted))
                {
                    maxColor = colorCount.Key;
                    maxCount = colorCount.Value;
                }
            }

            return maxColor;
        }

        private void ExecuteOnTargets(Entity colorReplacer, List<Entity> targets, Func<Entity, Entity> transformAction,
            HitContext context)
        {
            // In-place fx in the replacer's color on the replacer and its swap partner.
            ShowColorReplacerEffectOnEntity(colorReplacer, colorReplacer.color);
            ShowColorReplacerEffectOnEntity(colorReplacer.swap.partner, colorReplacer.color);

            float time = 0.0f;
            float maxTime = 0.0f;
            for (int i = 0; i < targets.Count; i++)
            {
                var localIndex = i;
                var target = targets[localIndex];
                var motionDuration = 0.0f;

                // Fx only appear when the replacer has a view; each flight starts time seconds
                // late (0, 0.075, 0.15 … with the default delay), and its duration sets the
                // target's highlight and transform delay. Without a view, the duration stays 0.
                if (colorReplacer.HasView())
                {
                    FxMotion motion = null;
                    int colorIndex = (int)colorReplacer.color;
                    GameObject fx = viewFactory.ShowFxAtEntity(colorReplacerFxs[colorIndex], colorReplacer, false);
                    motion = fx.LoadOrCreateMotion(target.view.transform.localPosition, time);
                    if (motion != null)
                    {
                        motionDuration = motion.Duration;
                        target.Highlight(motionDuration);
                    }
                }

                // After the flight, the field under the target is hit if reachable, then the
                // target is transformed unless it is unreachable or already about to be destroyed;
                // the result is written back so later steps use the new entity.
                delayedActionSystem.After(motionDuration, () =>
                {
                    var field = grid.GetField(target.move.target);
                    var hitContext = context;
                    if (field != null && hitEntity.CanHitReach(field))
                    {
                        hitEntity.Hit(field, ref hitContext);
                    }

                    if (hitEntity.CanHitReach(target) && !target.willBeDestroyed)
                    {
                        targets[localIndex] = transformAction(target);
                    }
                });

                time += AnimationConfig.convertGemDelay;
                maxTime = Mathf.Max(maxTime, motionDuration);
            }

            // Partner captured before the replacer itself is transformed.
            var swapPartner = colorReplacer.swap.partner;
            // Once the longest flight ends, the replacer is transformed, the partner's field is
            // hit, and the transformed partner is appended to the target list.
            colorReplacer.After(maxTime, (e) =>
            {
                colorReplacer = transformAction(colorReplacer);
                if (swapPartner != null)
                {
                    var field = grid.GetField(swapPartner.move.target);
                    var hitContext = context;
                    if (field != null && hitEntity.CanHitReach(field))
                    {
                        hitEntity.Hit(field, ref hitContext);
                    }
                    swapPartner = transformAction(swapPartner);
                    targets.Add(swapPartner);
                }
            });

            // Final step: the replacer is hit; unreachable targets are hit by position; in super
            // gem combos each super gem target is set off, staggered by triggerSuperGemDelay; the
            // rest go to the arriving system. The pooled list is then released.
            delayedActionSystem.After(maxTime + AnimationConfig.delayBeforeTrigger, () =>
            {
                sounds.explosion.Play();
                hitEntity.HitPosition(colorReplacer, 1, 0.0f, context);

                var triggerTime = 0.0f;
                foreach (var target in targets)
                {
                    if (!hitEntity.CanHitReach(target))
                    {
                        hitEntity.HitPosition(target);
                    }
                    else
                    {
                        if (swapPartner != null && swapPartner.isSuperGem && target.isSuperGem)
                        {
                            target.After(triggerTime, e =>
                            {
                                hitEntity.Hit(e);
                            });
                            triggerTime += AnimationConfig.triggerSuperGemDelay;
                        }
                        else
                        {
                            arrivingSystem.AddIfApplicable(target);
                        }
                    }
                }

                ListPool<Entity>.Release(targets);
            });
        }

        /// <summary>
        /// Shows the color's fx in place, and only on entities with a view.
        /// </summary>
        private void ShowColorReplacerEffectOnEntity(Entity e, EntityColor color)
        {
            if (e.HasView())
            {
                var fx = viewFactory.ShowFxAtEntity(colorReplacerFxs[(int)color], e, true);
                var motion = fx.GetComponent<FxMotion>();
                if (motion != null)
                {
                    motion.ShowInPlace(0.0f, 0.0f);
                }
            }
        }

        /// <summary>
        /// Fulfills any objective of the old entity, destroys it and its view, then registers a new
        /// item with the given definition and the same spawnedBy at the old grid cell and layer;
        /// callers configure it and create its view.
        /// </summary>
        private Entity RecreateEntity(Entity previous, string newDef)
        {
            hitEntity.FulfillObjectiveIfNecessary(previous);
            pool.DestroyEntity(previous);
            if (previous.HasView())
            {
                previous.view.DestroyView();
            }

            var newEntity = pool.CreateEntity();
            newEntity.position = (Vector2)(newEntity.move.target = previous.gridPosition);
            newEntity.layer = Layer.Item;
            newEntity.spawnedBy = previous.spawnedBy;
            newEntity.definition = newDef;

            grid.SetEntity(previous.layer, previous.gridPosition, newEntity);

            return newEntity;
        }

        /// <summary>
        /// Recolors in place; the view is refreshed unless an EntityChangeColor handler returns
        /// true.
        /// </summary>
        private Entity ReplaceEntityColor(Entity target, EntityColor colorToReplace)
        {
            target.color = colorToReplace;
            target.spriteIndex = (int)colorToReplace;

            if (target.HasView() && !events.EntityChangeColor(target, colorToReplace))
            {
                target.view.UpdateView();
                viewFactory.UpdateSprite(target);
            }

            return target;
        }

        private Entity ConvertToBombGem(Entity e, EntityColor colorToReplace, int radius)
        {
            var newEntity = RecreateEntity(e, "b");
            BombGem.ConfigureEntity(newEntity, colorToReplace, radius);
            viewFactory.Create(newEntity);

            return newEntity;
        }

        private Entity ConvertToLineGem(Entity e, EntityColor colorToReplace)
        {
            // Values above 0.5 give a horizontal line gem, the rest vertical.
            var lineOrientation = LogicRandom.Range(0f, 1f) > 0.5f ? "H" : "V";
            var newEntity = RecreateEntity(e, lineOrientation);
            LineGem.ConfigureEntity(newEntity, colorToReplace, lineOrientation);
            viewFactory.Create(newEntity);

            return newEntity;
        }

        private Entity ConvertToSwappableObjectiveRemover(Entity e, EntityColor colorToReplace)
        {
            var newEntity = RecreateEntity(e, "#");
            SwappableObjectiveRemover.ConfigureEntity(newEntity, colorToReplace);
            viewFactory.Create(newEntity);

            return newEntity;
        }

        private Entity ConvertToXBomb(Entity e, EntityColor colorToReplace)
        {
            var newEntity = RecreateEntity(e, "X");
            XBombGem.ConfigureEntity(newEntity, e.gridPosition, colorToReplace);
            viewFactory.Create(newEntity);

            return newEntity;
        }

        /// <summary>
        /// One brush per sprite of the replacer prefab, grouped under the class name.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();

            var prefab = AssetLoader.Load<GameObject>("Entities/ColorReplacer");
            var sprites = prefab.GetComponent<SpriteView>().sprites;

            for (int i = 0; i < sprites.Length; i++)
            {
                brushes.Add(Gem.CreateBrush("ColorReplacer", "c", i, sprites[i], i > 0));
            }

            var brushGroup = new BrushGroup(typeof(ColorReplacer).Name + " BrushGroup", sprites.First(), brushes);
            brushGroups.Add(brushGroup);
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective
            {
                color = EntityColor.Random,
                type = "ColorReplacer",
            });
        }

        /// <summary>
        /// The dropdown offers None plus the colors of every "o" spawning entry, sorted by name; it
        /// opens on the current config color, and a choice is stored back, falling back to Random
        /// when the text does not parse.
        /// </summary>
        [Priority(-1)]
        public void OnLevelEditorInitAdditionalConfigViews(LevelEditorAdditionalConfigView configView)
        {
            var group = configView.CreateVerticalGroup(null, this.GetType().Name);
            var additionalColorsQuery = round.currentLevel.spawningSets
                .SelectMany((s) => s.entries)
                .Where((e) => e.definition == "o")
                .Select((e) => ((EntityColor)int.Parse(e.configuration)).ToString())
                .OrderBy((s) => s);
            var dropdown = configView.CreateDropdown(group.gameObject, new[] { "None" }.Concat(additionalColorsQuery));
            dropdown.value = dropdown.options.FindIndex((g) => g.text == this.config.color.ToString());
            dropdown.onValueChanged.AddListener((int value) =>
            {
                this.config.color = EnumUtil.Parse(dropdown.options[value].text, EntityColor.Random);
            });
        }
    }
}
