/*
 * Adds a flame item that, once hit with no cover over it, flies along a curve to a random resting
 * gem and turns it into a cooked-gem objective. OnHit picks a target with FindTarget and starts
 * MoveToTargetCurved, which schedules HandleArrivedFlame after the flight time. On arrival the gem
 * is converted if it still passes IsRestingGem. Otherwise the eight neighbours of the landing cell
 * are tried, then a fresh random target, and the flame view is destroyed when none remains. The
 * level editor hooks register the flame brush and the cooked-gem objectives.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
    public class FlameCooking : Feature
    {
        [Inject] private Grid grid;
        [Inject] private HitEntity hitEntity;
        [Inject] private Round round;
        [Inject] private ViewFactory viewFactory;
        [Inject] private Pool pool;
        [Inject] private Spawner spawner;
        [Inject] private DelayedActionSystem delayedActionSystem;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;
        [Inject] private BoardView boardView;
        [Inject] private Configuration configuration;

        private readonly AssetProxy<GameObject> smokePrefab =
            AssetLoader.LoadLater("FX/fx_smoke");

        /// <summary>
        /// Seconds of flight per grid unit, and also the fixed duration of the short hop to a
        /// neighbouring gem.
        /// </summary>
        private float durationPerUnit = 0.25f;

        /// <summary>
        /// The eight neighbours of a cell, scanned in this order when a flame lands on a cell whose
        /// gem no longer qualifies.
        /// </summary>
        private IntVector2[] offsets = new[]
        {
            new IntVector2(-1, -1),
            new IntVector2(0, -1),
            new IntVector2(1, -1),
            new IntVector2(-1, 0),
            new IntVector2(1, 0),
            new IntVector2(-1, 1),
            new IntVector2(0, 1),
            new IntVector2(1, 1)
        };

        public void OnInitItem(Entity e)
        {
            // Only items defined as "F" become flames; they start non-destructable so that the
            // first hit activates them instead of removing them.
            if (e.definition == "F")
            {
                e.type = "Flame";
                e.definition = "F";
                e.trickling = true;
                e.hitable = true;
                e.swappable = true;
                e.hittableByNeighbors = true;
                e.destructable = false;
            }
        }

        public void OnHit(Entity e)
        {
            if (e.type == "Flame")
            {
                // A cover on the cell takes the hit, so the flame stays inactive until the cover
                // is gone.
                var cover = grid.GetCover(e.gridPosition);
                if (cover != null)
                {
                    hitEntity.Hit(cover);
                }
                else if (!e.destructable)
                {
                    // On the first hit activate the flame
                    e.destructable = true;
                    // Now that destructable is set, this hit can act on the flame item itself,
                    // while its view is still handed on to fly.
                    hitEntity.Hit(e);

                    // If no resting gem exists anywhere, no flight starts.
                    var target = FindTarget();
                    if (target != null)
                    {
                        MoveToTargetCurved(target, e.view, e.position);
                    }
                }

            }
        }

        private void MoveToTargetCurved(Entity target, EntityView movingFlame, Vector2 startPos)
        {
            var targetPos = target.position;
            // The control point sits one unit above the midpoint, so the Catmull-Rom path arcs
            // upward.
            var path = (Vector3) ((startPos + targetPos) / 2f);
            path.y += 1;
            // Example: a 1-unit flight gives 0.25 s, which is raised to the 0.5 s minimum; a
            // 4-unit flight gives 1 s.
            var duration = (targetPos - startPos).magnitude * durationPerUnit;
            duration = Mathf.Max(0.5f, duration);

            // This is Unity's null check, since the view may be missing or destroyed. The delayed
            // arrival logic below still runs either way.
            if (movingFlame)
            {
                var flameRenderer = movingFlame.GetComponent<SpriteRenderer>();
                flameRenderer.MoveToFlyingLayer();
                var trailRenderer = movingFlame.GetComponent<TrailRenderer>();
                trailRenderer.enabled = true;
                trailRenderer.MoveToEffectsLayer();

                movingFlame.transform.DOLocalPath(new Vector3[] { path, targetPos }, duration, PathType.CatmullRom);
                // Scales up to 2 over half the duration and yoyos back, so the flame ends at its
                // original scale when it lands.
                movingFlame.transform.DOScale(2, duration / 2).SetLoops(2, LoopType.Yoyo);
            }

            // The arrival runs after the same duration as the tween, so the gem state is re-read
            // at landing time.
            delayedActionSystem.After(duration, () => HandleArrivedFlame(movingFlame, startPos, targetPos));
        }

        private void HandleArrivedFlame(EntityView movingFlame, Vector2 startPos, Vector2 targetPos)
        {
            // During the flight the target may have moved, been destroyed or been cooked, so the
            // cell is looked up again by position.
            var item = grid.GetItem(targetPos);
            if (IsRestingGem(item))
            {
                ConvertToCookedGem(item, movingFlame);
            }
            else
            {
                FindTargetCloseByAndDirectlyMoveThere(movingFlame, startPos, targetPos);
            }
        }

        private void FindTargetCloseByAndDirectlyMoveThere(EntityView movingFlame, Vector2 startPos, Vector2 targetPos)
        {
            // Mirrors the neighbour offsets depending on the horizontal direction of travel.
            // Mathf.Sign returns 1 for 0, so a purely vertical arrival uses them unmirrored.
            var curveSign = (int) Mathf.Sign(startPos.x - targetPos.x);

            for (int i = 0; i < offsets.Length; i++)
            {
                var offsetCheckPosition = (IntVector2) targetPos + offsets[i] * curveSign;
                var item = grid.GetItemIfValid(offsetCheckPosition);
                if (IsRestingGem(item))
                {
                    // Retargets to the first qualifying neighbour and hops straight there. Because
                    // the arrival check repeats, a flame can hop several times.
                    targetPos = item.position;
                    if (movingFlame)
                    {
                        movingFlame.transform.DOLocalMove(targetPos, durationPerUnit);
                    }
                    delayedActionSystem.After(durationPerUnit, () => HandleArrivedFlame(movingFlame, startPos, targetPos));
                    return;
                } 
            }

            // When no neighbour qualifies, the flame arcs from its current landing point to a new
            // random target.
            var newTarget = FindTarget();
            if (newTarget != null)
            {
                MoveToTargetCurved(newTarget, movingFlame, targetPos);
            }
            else if (movingFlame)
            {
                movingFlame.Destroy();
            }
        }

        private void ConvertToCookedGem(Entity item, EntityView movingFlame)
        {
            if (movingFlame)
            {
                movingFlame.Destroy();
            }

            // The old view is replaced, and the smoke effect below is attached to the new
            // item.view created for the cooked gem.
            if (item.view)
            {
                item.view.Destroy();
                item.view = null;
            }

            item.objectiveType = ObjectiveType.CookedGem;
            item.prefab = ObjectiveType.CookedGem;
            // Cooked gems are excluded from reshuffles, and IsRestingGem rejects them so no flame
            // targets them again.
            item.reshuffle.allowed = false;
            viewFactory.Create(item);
            Obj.CreateGameObject(smokePrefab, item.view.gameObject, Vector3.zero);
        }

        private Entity FindTarget()
        {
            //sample a lot of random points
            for (int i = 0; i < 100; i++)
            {
                // Random sampling is tried first so targets are spread over the board.
                var x = LogicRandom.Range(0, grid.size.x);
                var y = LogicRandom.Range(0, grid.size.y);
                var item = grid.GetItem(new IntVector2(x, y));

                if (IsRestingGem(item))
                {
                    return item;
                }
            }

            // A fallback scan in grid order finds a target whenever any qualifying gem exists, and
            // returns null otherwise.
            return grid.items.Flatten().FirstOrDefault(IsRestingGem);
        }

        private bool IsRestingGem(Entity item)
        {
            if (item == null)
                return false;

            var field = grid.GetField(item.gridPosition);
            var cover = grid.GetCover(item.gridPosition);

            // A gem qualifies only if it is not marked for destruction and not already cooked. It
            // must also be still or approaching its cell, with no blocking field or cover there.
            return item.type == "Gem"
                   && !item.willBeDestroyed
                   && item.objectiveType != ObjectiveType.CookedGem
                   && (!item.move.active || item.move.approaching)
                   && (field == null || !field.blocking)
                   && (cover == null || !cover.blocking);
        }

        virtual public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            // Offers a random-colour cooked-gem objective plus one for each configured colour.
            possibleObjectives.Ensure(new Objective { color = EntityColor.Random, type = ObjectiveType.CookedGem });

            foreach (var color in configuration.core.colors)
            {
                possibleObjectives.Ensure(new Objective { color = color, type = ObjectiveType.CookedGem });
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // Registers the flame brush on the item layer, using the same "F" definition that
            // OnInitItem recognises.
            brushGroups.AddSimpleBrushGroup(Layer.Item, "Flame", "F", true);
        }
    }
}
