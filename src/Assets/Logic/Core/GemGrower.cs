/*
 * Turns a "Gg" grower into a gem recolorer: when a hit brings it to zero hitpoints it stops taking
 * hits and launches spawnAmount flying effects, and each one turns a gem of another color into the
 * grower's color. If entities have not settled, the grow is queued in sequencedGemGrowing and
 * started later, either on settle or by the delayed action of the grow before it. Each grow keeps
 * a pooled GrowContext. When every active context has counted spawnAmount arrivals or timeouts,
 * all growers reset together and their recolored gems go to arrivingSystem. currentlyTargeted
 * keeps two flights from claiming the same gem.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;

namespace PuzzleCore
{

    public static class EntityGemGrowerExtensions
    {
        /// <summary>
        /// Matches by substring, so types built by FormatEntityType such as "GemGrowerGem3" count;
        /// a null entity or type gives false.
        /// </summary>
        public static bool IsGemGrower(this Entity e)
        {
            return e != null && e.type != null && e.type.Contains("GemGrower");
        }
    }
    
    [System.Serializable]
    public class GemGrowerAnimationConfig
    {
        /// <summary>
        /// Both the number of flights per grow and the count a GrowContext must reach before the
        /// reset.
        /// </summary>
        public int spawnAmount = 4;
        /// <summary>
        /// Added up per flight, so with the default 0.1 the flights start at 0.1, 0.2, 0.3 and 0.4.
        /// </summary>
        public float gemDelay = 0.1f;
        /// <summary>
        /// Wait after one grower fires before the next queued grow is started.
        /// </summary>
        public float multiGrowerDelay = 0.3f;
        /// <summary>
        /// Bounds for the random bend angle; GrowGemsForEntity flips the sign on even indices so
        /// the flights alternate sides.
        /// </summary>
        public int minDegrees = 45;
        public int maxDegrees = 45;
        public float tangentLengthFactor = 0.4f;
        public float timePerUnit = 0.28f;
        public float spawnedGemStartRotation = 145;
    }

    [RequiresFeatures(typeof(Gem))]
    public class GemGrower : Feature
    {
        [Inject] private Grid grid;
        [Inject] private ArrivingSystem arrivingSystem;
        [Inject] private ViewFactory viewFactory;
        [Inject] private DelayedActionSystem delayedActionSystem;
        [Inject] private Events events;
        [Inject] private Pool pool;
        [Inject] private ObjectiveSystem objectiveSystem;
        [Inject] private PuzzleCore.Configuration configuration;
        [Inject] private LevelEditorLevels levelEditorLevels;
        [Inject] private HitEntity hitEntity;
        [Inject] private FlyToTargetController flyToTargetController;
        [Inject] private BoardView boardView;
        [Inject] private Core core;

        private GemGrowerAnimationConfig animationConfig
        {
            get { return configuration.core.animations.gemGrower; }
        }

        /// <summary>
        /// Deferred grows, popped one at a time, so queued growers fire in order rather than all at
        /// once.
        /// </summary>
        private readonly List<Action> sequencedGemGrowing = new List<Action>();
        /// <summary>
        /// Filled by OnInitItem; used to choose which colored FX to preload and as the fallback
        /// target list for gem objectives.
        /// </summary>
        private List<Entity> gemGrowersOnBoard = new List<Entity>();

        /// <summary>
        /// Indexed by color value, so colors must be below 8; only colors of growers on the board
        /// get an entry.
        /// </summary>
        private readonly AssetProxy<GameObject>[] gemGrowerFX = new AssetProxy<GameObject>[8];
        private readonly AssetProxy<FxStopParticleSystemAndDestroy> fxCharged = AssetLoader.LoadLater<FxStopParticleSystemAndDestroy>("FX/fx_gemGrower_charge_up", ".prefab");
        private readonly AssetProxy<GameObject> fxShoot = AssetLoader.LoadLater<GameObject>("FX/fx_gemGrower_shoot", ".prefab");

        /// <summary>
        /// Gems claimed by a flight in progress; CanBeTargeted skips them, and a claim is dropped
        /// on arrival or when the target is lost.
        /// </summary>
        private readonly List<Entity> currentlyTargeted = new List<Entity>();
        /// <summary>
        /// Reused buffer for FindTarget, cleared before each search.
        /// </summary>
        private readonly EntityList tempTargets = new EntityList();
        /// <summary>
        /// Grows in progress; the reset waits until all of them are done, so overlapping grows
        /// finish together.
        /// </summary>
        private List<GrowContext> currentlyGrowingContexts = new List<GrowContext>();

        public void OnLevelEnded()
        {
            sequencedGemGrowing.Clear();
            gemGrowersOnBoard.Clear();
        }
        
        /// <summary>
        /// The type becomes "GemGrowerGem" plus the color so that IsGemGrower matches it. Not
        /// destructable, so hits only lower its hitpoints.
        /// </summary>
        public void OnInitItem(Entity e)
        {
            if (e.definition == "Gg")
            {
                var splitConfig = e.SplitConfiguration();
                e.color = e.ParseColorFromSplitConfig(splitConfig);
                e.hitpoints = e.ParseHitPointsFromSplitConfig(splitConfig);
                
                e.type = FormatEntityType((int) e.color);
                e.blocking = true;
                e.hittableByNeighbors = true;
                e.destructable = false;
                e.gemGrower.preserveCountWhenReshuffling = true;
                gemGrowersOnBoard.Add(e);
            }
        }
        
        /// <summary>
        /// Starts at most one queued grow per settle; later ones are chained by the delayed action
        /// in GrowGemsForEntity.
        /// </summary>
        public void OnEntitiesSettled()
        {
            if (sequencedGemGrowing.Count > 0)
            {
                sequencedGemGrowing.PopFirst().Invoke();
            }
        }

        /// <summary>
        /// Fires only at exactly zero hitpoints. Setting hitable to false blocks further hits until
        /// IncrementCountAndCheckIfDone restores it. The charge-up effect is made now, so it shows
        /// while the grow waits in the queue.
        /// </summary>
        public void OnHit(Entity e)
        {
            if (e.IsGemGrower() && e.hitpoints == 0)
            {
                var growContext = Pool<GrowContext>.Create();

                if (!viewFactory.isHeadless)
                {
                    growContext.chargeUpEffect =
                        Obj.Create(fxCharged.asset, e.view.gameObject); //because fx needs to be modified afterwards, it's not cached
                }

                e.hitable = false;
                if (!core.EntitiesSettled)
                {
                    sequencedGemGrowing.Add(() => GrowGemsForEntity(growContext, e));
                }
                else
                {
                    GrowGemsForEntity(growContext, e);
                }
            }
        }

        public void OnRegisterAssetProxiesToPreload()
        {
            foreach (int color in gemGrowersOnBoard.Select(e => e.color).Distinct())
            {
                gemGrowerFX[color] =
                    AssetLoader.LoadLater<GameObject>("FX/fx_gemGrower" + color, ".prefab");
            }
        }
        
        /// <summary>
        /// For "Gem" objectives, when growers exist, targets gems that fulfil the objective and are
        /// not being destroyed. If there are none, it falls back to growers of the objective's
        /// color, checked by canBeHit. It returns true even when targets stays empty; false leaves
        /// the objective to other handlers.
        /// </summary>
        public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {
            if (objective.type == "Gem" && gemGrowersOnBoard.Count > 0)
            {
                targets.Set(e => objectiveSystem.IsEntityFulfillingObjective(e, objective) && !e.willBeDestroyed);

                if (targets.Count == 0)
                {
                    foreach (Entity gemGrower in gemGrowersOnBoard)
                    {
                        if (gemGrower.color == objective.color)
                        {
                            targets.Add(gemGrower);
                        }
                    }

                    if (targets.Count > 0)
                    {
                        targets.validate = (e) => e.canBeHit;
                    }
                }
                
                return true;
            }

            return false;
        }


        /// <summary>
        /// Each flight finds its target lazily through FindTarget, which skips the grower's own
        /// color. A timeout also counts toward completion, so a flight that finds no gem still lets
        /// the reset happen.
        /// </summary>
        private void GrowGemsForEntity(GrowContext growContext, Entity e)
        {
            growContext.gemGrower = e;
            currentlyGrowingContexts.Add(growContext);

            float time = 0;
            for (int i = 0; i < animationConfig.spawnAmount; i++)
            {
                time += animationConfig.gemDelay;

                int degrees = LogicRandom.Range(animationConfig.minDegrees, animationConfig.maxDegrees);
                if (i % 2 == 0)
                {
                    degrees = -degrees;
                }

                flyToTargetController
                    .FlyToBezier((FlyTo flyTo, float time1) => FindTarget(flyTo, e.color), null, e.position, degrees,
                        animationConfig.tangentLengthFactor, animationConfig.timePerUnit, 3f, time)
                    .OnTargetFound(OnTargetFound)
                    .OnStartFlying(flyTo => OnStartFlying(flyTo, e.color))
                    .OnTargetReached(flyTo => OnTargetReached(flyTo, growContext))
                    .OnTargetLost(ReleaseTarget)
                    .OnTimeout(x => { IncrementCountAndCheckIfDone(growContext); })
                    .OnGetRotation(FlyTo.GetRotationBySamplingCurve)
                    .OnGetScale(FlyTo.GetScaleBySamplingCurve)
                    .OnGetModifiedMove(FlyTo.GetModifiedMoveBySamplingCurve);
            }

            // Same headless guard as in OnHit, where chargeUpEffect is created.
            if (!viewFactory.isHeadless)
            {
                growContext.chargeUpEffect.Deactivate ();
            }
            viewFactory.ShowFxAtEntity(fxShoot, e, false);

            // Chains the queue: the next waiting grower fires multiGrowerDelay later without
            // waiting for another settle.
            delayedActionSystem.After(animationConfig.multiGrowerDelay, () =>
            {
                if (sequencedGemGrowing.Count > 0)
                {
                    sequencedGemGrowing.PopFirst().Invoke();
                }
            });
        }

        /// <summary>
        /// Creates the flight's visual lazily from the colored FX, parented to the board view;
        /// skipped if a view exists or when headless.
        /// </summary>
        private void OnStartFlying(FlyTo flyTo, EntityColor color)
        {
            if (flyTo.view == null && !viewFactory.isHeadless)
            {
                flyTo.SetView(Obj.CreateGameObject(gemGrowerFX[(int) color], boardView.gameObject).transform);
            }
        }

        /// <summary>
        /// Records the gem for the arriving check, recolors it, counts the flight, then drops the
        /// claim and the highlight.
        /// </summary>
        private void OnTargetReached(FlyTo flyTo, GrowContext growContext)
        {
            growContext.lockedTargets.Add(flyTo.target.entity);
            ReplaceEntityColor(growContext.gemGrower, flyTo.target.entity);
            IncrementCountAndCheckIfDone(growContext);
            ReleaseTarget(flyTo.target.entity);
        }

        /// <summary>
        /// Example: grower A at 4/4 and B at 2/4 with spawnAmount 4; nothing resets until B reaches
        /// 4. Then both growers get their starting hitpoints back from their configuration, become
        /// hittable, and hand their locked gems to arrivingSystem. Each context then goes back to
        /// the pool.
        /// </summary>
        private void IncrementCountAndCheckIfDone(GrowContext growContext)
        {
            growContext.doneCount++;
            if (currentlyGrowingContexts.All(t => t.doneCount >= animationConfig.spawnAmount))
            {
                //reset gem growers and kick of arrivingCheck
                foreach (var g in currentlyGrowingContexts)
                {
                    Entity gemGrower = g.gemGrower;
                    gemGrower.hitpoints = gemGrower.ParseHitPointsFromSplitConfig(gemGrower.SplitConfiguration());
                    gemGrower.hitable = true;
                    viewFactory.UpdateSprite(gemGrower);
                    foreach (Entity t in g.lockedTargets)
                    {
                        arrivingSystem.AddIfApplicable(t);
                    }
                    Pool<GrowContext>.Release(g);
                }

                currentlyGrowingContexts.Clear();
            }
        }


        /// <summary>
        /// Claims the gem and highlights it for the flight's remaining time.
        /// </summary>
        private void OnTargetFound(FlyTo flyTo)
        {
            currentlyTargeted.Add(flyTo.target.entity);
            flyTo.target.entity.Highlight(flyTo.timeLeftFlying);
        }

        /// <summary>
        /// With no earlier target a random candidate is picked. Otherwise it takes the candidate
        /// nearest by CrudeDistance to the earlier target's grid position. Gives null when no gem
        /// qualifies.
        /// </summary>
        private FlyToTarget FindTarget(FlyTo prevFlyTo, EntityColor notOfColor)
        {
            tempTargets.Clear();
            tempTargets.Set(e => CanBeTargeted(e, notOfColor), useDefaultFilter: true);
            Entity target = (prevFlyTo.target != null
                ? tempTargets.OrderBy(t => t.gridPosition.CrudeDistance(prevFlyTo.target.entity.gridPosition)).FirstOrDefault()
                : tempTargets.Random(e => CanBeTargeted(e, notOfColor), true));

            return target != null ? new FlyToTarget(target) : null;
        }

        /// <summary>
        /// Only plain "Gem" entities of another color that can interact, are not being destroyed
        /// and are not claimed.
        /// </summary>
        private bool CanBeTargeted(Entity item, EntityColor notOfColor)
        {
            return item.type == "Gem" && item.color != notOfColor && item.canInteract && !item.willBeDestroyed &&
                   !currentlyTargeted.Contains(item);
        }

        private void ReleaseTarget(Entity target)
        {
            target.DisableHighlight(true);
            currentlyTargeted.Remove(target);
        }

        private string FormatEntityType(int color)
        {
            return "GemGrowerGem" + color;
        }

        /// <summary>
        /// Color, configuration string and spriteIndex all follow the grower's color; the view is
        /// refreshed only when one exists.
        /// </summary>
        private void ReplaceEntityColor(Entity gemGrower, Entity target)
        {
            target.color = gemGrower.color;
            target.configuration = (target.color).IntToString();
            target.reshuffle.preserveState = gemGrower.gemGrower.preserveCountWhenReshuffling;
            target.spriteIndex = (int) gemGrower.color;

            if (target.view != null)
            {
                target.view.UpdateView();
                viewFactory.UpdateSprite(target);
            }
        }


        public void OnLevelEditorInitItem(Entity e)
        {
            if (e.definition == "Gg")
            {
                e.hitpoints = 0;
            }
        }

        /// <summary>
        /// Hitpoints are written as the prefab's HitpointsView sprite count minus one, not the
        /// entity's current value; for example, 4 sprites give 3.
        /// </summary>
        public bool OnLevelEditorSerializeEntity(Entity e, ref string serialized)
        {
            if (e.IsGemGrower())
            {
                var array = e.SplitConfiguration();
                e.ParseColorFromSplitConfig(array);
                var ghost = AssetLoader.Load<GameObject>("Entities/" + FormatEntityType((int)e.color), ".prefab");
                int hitpoints = ghost.GetComponent<HitpointsView>().sprites.Length - 1;
                serialized = e.FormatEntityColorHpConfiguration((int) e.color, hitpoints);
                return true;
            }

            return false;
        }

        /// <summary>
        /// One brush per configured color with zero hitpoints; the group icon comes from the first
        /// brush, so the color list must not be empty.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var subBrushes = new List<ABrush>();

            EntityColor[] colorList = configuration.core.colors;
            foreach (int color in colorList)
            {
                subBrushes.Add(SimpleBrush.CreateSimpleItem(FormatEntityType(color), "Gg".FormatColorHpConfiguration(color, 0)));
            }

            brushGroups.Add(new BrushGroup("Gem grower brushes", subBrushes[0].sprite, subBrushes));
        }

        /// <summary>
        /// Per-grow state; Clear resets every field so a pooled instance starts fresh.
        /// </summary>
        private class GrowContext : IPoolable
        {
            public int doneCount;
            public readonly List<Entity> lockedTargets = new List<Entity>();

            public Entity gemGrower;
            public FxStopParticleSystemAndDestroy chargeUpEffect;
            
            public void Clear()
            {
                doneCount = 0;
                lockedTargets.Clear();
                gemGrower = null;
                chargeUpEffect = null;
            }
        }
    }
}
