/*
 * Runs explosion effects and the hits they cause: a single explosion at an entity with optional
 * neighbor hits, a whole-board hit around a triggering pair, and line explosions that advance one
 * cell per step through delayed actions. Line propagation hits each cell through HitEntityInLine
 * and stops when it leaves the grid or when the hit entity blocks supergem propagation, then calls
 * a stop callback that can end the line effect. Timing relies on DelayedActionSystem and
 * Engine.time, and view creation is skipped when the view factory is headless.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
    class Explosions : Controller
    {
        [Inject] private Pool pool;
        [Inject] private BoardView boardView;
        [Inject] private HitEntity hitEntity;
        [Inject] private ViewFactory viewFactory;
        [Inject] private DelayedActionSystem delayedActionSystem;
        [Inject] private Configuration configuration;
        [Inject] private Grid grid;
        [Inject] private Events events;
        [Inject] private DisplacementController displacementController;

        private readonly AssetProxy<GameObject> explosionPrefab = AssetLoader.LoadLater<GameObject>("FX/fx_explosion");
        private readonly AssetProxy<FxDisplacementData> displacementPrefab = AssetLoader.LoadLater<FxDisplacementData>("FX/fx_displacement");
        private readonly AssetProxy<GameObject> lineExplosionPrefab = AssetLoader.LoadLater("FX/fx_linegem");

        private Configuration.SuperGemCombosConfig Config
        {
            get { return configuration.core.superGemCombos; }
        }

        /// <summary>
        /// A removeDelay above zero becomes an absolute removal time, e.g. 0.4 at Engine.time 2
        /// gives 2.4; zero or less passes 0 on.
        /// </summary>
        public void Explode(Entity target, bool hitNeighbors = false, int amount = 1, float removeDelay = 0.4f, HitContext context = default(HitContext))
        {
            Show(target);
            float timeToRemove = removeDelay > 0 ? Engine.time + removeDelay : 0;
            Hit(target, amount, hitNeighbors, timeToRemove, context);
        }

        public void Show(Vector2 position)
        {
            if (explosionPrefab.asset != null)
                Obj.CreateGameObject((GameObject)explosionPrefab, (GameObject) boardView, position);
        }

        /// <summary>
        /// Collects the highest valid entity in every cell except the triggering pair, freezes them
        /// until just after the hit, optionally plays an effect with timed displacement, and after
        /// hitDelay hits them all and then the triggering pair; triggeredWith must not be null
        /// because its keepUntil is written.
        /// </summary>
        public void HitBoard(Entity triggeredEntity, Entity triggeredWith, int damage, HitContext context, AssetProxy<GameObject> hitFx = null, float hitDelay = 0)
        {
            var entitiesToHit = ListPool<Entity>.Create();
            for (int x = 0; x < grid.size.x; ++x)
            {
                for (int y = 0; y < grid.size.y; ++y)
                {
                    var entity = grid.GetHighestEntityIfValid(new IntVector2(x, y));
                    if (entity != null && CanHitOnClearBoard(entity, triggeredEntity, triggeredWith) && entity != triggeredEntity &&
                        entity != triggeredWith)
                    {
                        entitiesToHit.Add(entity);
                        // The extra 0.1 keeps canInteract false for these entities until slightly
                        // after the delayed hit lands.
                        entity.freezeUntil = Engine.time + hitDelay + 0.1f;
                    }
                }
            }

            var keepUntil = 0f;
            if (hitFx != null && hitFx.asset != null)
            {
                viewFactory.ShowFxAtPosition(hitFx, triggeredEntity.position);
                // keepUntil is a captured local, so the displacement callbacks below overwrite the
                // value the hit callback later reads when they run before it.
                keepUntil = Engine.time + Mathf.Max(hitDelay);

                var triggerDelays = hitFx.asset.GetComponent<FxTriggerDisplacementAfterDelays>();
                if (triggerDelays != null)
                {
                    var displacementData = hitFx.asset.GetComponent<FxDisplacementData>();
                    foreach (var delay in triggerDelays.triggerDelays)
                    {
                        // Copied per iteration so each scheduled callback reads its own delay
                        // entry.
                        var delayCpy = delay;

                        delayedActionSystem.After(delay.timeDelay, () =>
                        {
                            displacementController.AddEffect(entitiesToHit, triggeredEntity.gridPosition, displacementData, delayCpy.inverted);
                            keepUntil = Engine.time + Mathf.Max(hitDelay);
                        }
                            );
                    }
                }
            }

            delayedActionSystem.After(hitDelay, () =>
            {
                foreach (var entity in entitiesToHit)
                {
                    hitEntity.HitPosition(entity, damage, 0, context);
                    if (entity.willBeDestroyed)
                    {
                        // Holds doomed entities on the board until keepUntil, since
                        // shouldRemoveThisFrame waits for it.
                        entity.keepUntil = keepUntil;
                    }
                }
                ListPool<Entity>.Release(entitiesToHit);

                hitEntity.HitPosition(triggeredEntity, damage, 0, context);
                hitEntity.HitPosition(triggeredWith, damage, 0, context);
                triggeredEntity.keepUntil = triggeredWith.keepUntil = keepUntil;
                if (Config.removeAdditionalObjective)
                {
                    hitEntity.FulfillObjectiveIfNecessary(triggeredEntity);
                }
            });
        }

        public void ExplodeInDirection(Entity e, IntVector2 direction, float hitDuration, float propagationDuration, HitContext context)
        {
            ExplodeFromOriginInDirection(e, e.gridPosition, direction, hitDuration, propagationDuration, context);
        }

        /// <summary>
        /// Unlike ExplodeFromOriginInDirection, which starts hitting one cell past its origin, this
        /// variant first hits the offset cell itself, e.g. entity at (3,3), offset (0,1) and
        /// direction up hits (3,4) and then propagates from (3,5).
        /// </summary>
        public void ExplodeWithOffsetInDirection(Entity e, IntVector2 origin, IntVector2 offset, IntVector2 direction, float hitDuration, float propagationDuration, HitContext context)
        {
             IntVector2 gridPos = e.gridPosition + offset;
             HitEntityInLine(gridPos, direction, hitDuration, false, ref context);
            ExplodeFromOriginInDirection(e, gridPos, direction, hitDuration, propagationDuration, context);
        }

        /// <summary>
        /// Starts the line animation and a displacement at origin, then propagates from the next
        /// cell; the stop callback ends the line view, which is null when headless and then
        /// ignored.
        /// </summary>
        public void ExplodeFromOriginInDirection(Entity e,IntVector2 origin, IntVector2 direction, float hitDuration, float propagationDuration, HitContext context)
        {
            var view = AnimateLine(e,direction, origin, propagationDuration);

            ShowDisplacement(origin, direction);

            Propagate(origin + direction, direction, hitDuration, propagationDuration, propagationDuration, () =>
            {
                DestroyLineView(direction, view);
            }, false, context);
        }

        /// <summary>
        /// Recursive step: each valid cell shows displacement at once and is hit after
        /// adjustedPropagationDuration; the next delay is shortened by how late this step ran so
        /// the line keeps its configured pace, e.g. configured 0.1, scheduled 0.1, actual 0.13
        /// gives 0.07 for the next cell.
        /// </summary>
        public void Propagate(IntVector2 gridPosition, IntVector2 delta, float hitDuration, float adjustedPropagationDuration, float configuredPropagationDuration, Action stoppedPropagation,
            bool onlyPropagate = false, HitContext context = default(HitContext))
        {
            if (grid.IsValidPosition(gridPosition))
            {
                ShowDisplacement(gridPosition, delta);

                var startTime = Engine.time;
                delayedActionSystem.After(adjustedPropagationDuration, () =>
                {
                    var entity = HitEntityInLine(gridPosition, delta, hitDuration, onlyPropagate, ref context);

                    if (BlocksSuperGemPropagation(entity))
                    {
                        stoppedPropagation();
                        return;
                    }

                    var time = Engine.time - startTime;
                    var timeToOvershoot = time - adjustedPropagationDuration;
                    var nextPropagationDuration = configuredPropagationDuration - timeToOvershoot;
                    // onlyPropagate applies to the first cell only; every later cell is hit, and
                    // the context, possibly changed by the ref call above, is handed on.
                    Propagate(gridPosition + delta, delta, hitDuration, nextPropagationDuration, configuredPropagationDuration, stoppedPropagation, false, context);
                });
            }
            else
            {
                // Leaving the grid ends the line at once, without a delay.
                stoppedPropagation();
            }
        }

        private Entity HitEntityInLine(IntVector2 gridPosition, IntVector2 delta, float hitDuration, bool onlyPropagate, ref HitContext context)
        {
            // With requireItemForHit only an item in the cell counts; otherwise the target is
            // resolved the same way a hit at that cell would resolve it.
            var entity = configuration.core.lineGem.requireItemForHit ? grid.GetItemIfValid(gridPosition) : hitEntity.GetEntityThatWouldBeHitAtPosition(gridPosition);

            if (!onlyPropagate && entity != null)
            {
                if (entity.IsLineGem() && configuration.core.lineGem.turnLineGemDirectionOnLineGemHit)
                {
                    TurnLineGemDirection(entity, delta);
                }

                hitEntity.HitAtPosition(gridPosition, 1, Engine.time + hitDuration, ref context);
            }
            // Returned even when onlyPropagate skipped the hit, so a blocker still stops the line.
            return entity;
        }

        private void ShowDisplacement(IntVector2 gridPosition, IntVector2 delta)
        {
            if (displacementPrefab != null)
            {
                displacementController.AddEffectWithRadius(gridPosition, 1, delta, displacementPrefab);
            }
        }

        /// <summary>
        /// Binds a line effect view to a temporary pooled entity that the animator receives and
        /// DestroyLineView can stop; the entity is destroyed after the duration the effect reports,
        /// or at once when no IFxLineGemEffect is found. Returns null when headless.
        /// </summary>
        public EntityView AnimateLine(Entity e, IntVector2 direction, IntVector2 origin, float propagationDuration)
        {
            var resultDuration = 0f;
            if (!viewFactory.isHeadless)
            {
                var lineGo = Obj.CreateGameObject((GameObject)lineExplosionPrefab, (GameObject)boardView, origin);
                var fxEntity = pool.CreateEntity();
                fxEntity.view = lineGo.GetComponent<EntityView>();
                fxEntity.position = origin;
                fxEntity.view.entity = fxEntity;

                var animator = lineGo.GetComponentInChildren<IFxLineGemEffect>();
                if (animator != null)
                    resultDuration = animator.AnimateLine(e, fxEntity, direction, origin, propagationDuration);
                else
                    Log.WarningFormat("No IFxLineGemEffect attached to the {0}", lineExplosionPrefab);

                delayedActionSystem.After(resultDuration, () => DestroyFxEntityPlusView(fxEntity));

                return fxEntity.view;
            }
            return null;
        }

        /// <summary>
        /// Plays the blocked animation only when the cell past the view's current position is on
        /// the visible board; the fx entity is destroyed when that animation ends.
        /// </summary>
        public void DestroyLineView(IntVector2 direction, EntityView lineView)
        {
            if (lineView != null && grid.IsValidPositionOnVisibleBoard(lineView.entity.gridPosition + direction))
            {
                lineView.entity.StopMove();
                var animTime = lineView.PlayAnimation("linegem_blocked");
                lineView.entity.After(animTime, DestroyFxEntityPlusView);
            }
        }

        private void Show(Entity e)
        {
            Show(e.position);
        }

        private void Hit(Entity target, int amount, bool hitNeighbors, float timeToRemove, HitContext context)
        {
            hitEntity.HitPosition(target, amount, timeToRemove, context);
            if (hitNeighbors)
            {
                hitEntity.HitNeighbors(target, amount, timeToRemove, context);
            }
        }

        /// <summary>
        /// Rainbow gems and color replacers are spared unless they are one of the triggering pair;
        /// every other entity may be hit.
        /// </summary>
        private bool CanHitOnClearBoard(Entity e, Entity triggeredEntity, Entity triggeredWith)
        {
            var result = e.IsRainbowGem() || e.IsColorReplacer();
            if (result && !(e == triggeredEntity || e == triggeredWith))
                return false;

            return true;
        }

        /// <summary>
        /// A gem with both axes is left alone; otherwise a gem hit along its own axis flips both
        /// flags, so a vertical gem hit moving up becomes horizontal, while a hit across its axis
        /// changes nothing.
        /// </summary>
        void TurnLineGemDirection(Entity hitLineGem, IntVector2 delta)
        {
            if (hitLineGem.lineGem.horizontal && hitLineGem.lineGem.vertical) return;

            if ((delta == IntVector2.up || delta == IntVector2.down) && hitLineGem.lineGem.vertical ||
                (delta == IntVector2.right || delta == IntVector2.left) && hitLineGem.lineGem.horizontal)
            {
                hitLineGem.lineGem.horizontal = !hitLineGem.lineGem.horizontal;
                hitLineGem.lineGem.vertical = !hitLineGem.lineGem.vertical;
            }
        }

        private void DestroyFxEntityPlusView(Entity fxEntity)
        {
            pool.DestroyEntity(fxEntity);
            Obj.Destroy(fxEntity.view);
        }

        private bool BlocksSuperGemPropagation(Entity item)
        {
            return item != null && item.blockSupergemPropagation;
        }
    }
}
