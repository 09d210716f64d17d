/*
 * Adds radius-based collection of drop items. Definition "@" becomes a coloured, trickling, sticky
 * moving target and "~" a fixed blocking target; neither can be hit or destroyed. When a drop item
 * arrives next to a target, or a moving target arrives next to drop items, the drop item is
 * removed and its view flown to the target, and on arrival the DropItem objective grows by one.
 * The objective is looked up in OnLevelInitialized and used by every later collection. When the
 * objective needs exactly one more item, spawning of that drop item is capped at zero.
 */
using System;
using System.Collections.Generic;
using Alsanor.Coroutines;
using UnityEngine;
using PuzzleCore;

#pragma warning disable 649

namespace PuzzleCore
{
    [Serializable]
    public class RadiusDropItemAnimationConfig
    {
        /// <summary>
        /// Flight time in seconds per grid unit travelled.
        /// </summary>
        public float timePerUnit = 0.18f;
    }

    [RequiresFeatures(typeof(DropItem))]
    public class RadiusDropItem : DropItem
    {
        [Inject]
        Grid grid;
        [Inject]
        HitEntity hitEntity;
        [Inject]
        Round round;
        [Inject]
        ViewFactory viewFactory;
        [Inject]
        Pool pool;
        [Inject]
        Spawner spawner;
        [Inject]
        LevelEditor levelEditor;
        [Inject]
        TricklingSystem tricklingSystem;
        [Inject]
        Configuration configuration;
        [Inject]
        FlyToTargetController flyToTargetController;
        [Inject]
        AnimationConfig animationConfig;
        [Inject]
        ObjectiveSystem objectiveSystem;

        /// <summary>
        /// Null if the level has no DropItem objective; RemoveSpawningConstraints returns early in
        /// that case.
        /// </summary>
        Objective objective;

        public override void OnInitItem(Entity e)
        {
            if (e.definition == "@")
            {
                ConfigureDropItemRadiusMovingTarget(e, (EntityColor)e.ParseConfiguration());
            }
            if (e.definition == "~")
            {
                ConfigureDropItemRadiusTarget(e);
            }
        }

        public override void OnLevelInitialized()
        {
            base.OnLevelInitialized();
            objective = round.objectiveProgress.Find(o => o.type == "DropItem");
        }

        void ConfigureDropItemRadiusMovingTarget(Entity e, EntityColor color)
        {
            e.type = "DropItemRadiusMovingTarget";
            e.trickling = true;
            e.hitable = false;
            e.destructable = false;
            e.swappable = true;
            e.sticky = true;
            // The sprite index is the colour's integer value.
            e.spriteIndex = (int) color;
            e.color = color;
        }

        void ConfigureDropItemRadiusTarget(Entity e)
        {
            e.type = "DropItemRadiusTarget";
            e.blocking = true;
            e.hitable = false;
            e.destructable = false;
        }

        public override void OnEntityArrived(Entity e)
        {
            if (e.type == "DropItem")
            {
                var radiusItems = grid.items.GetValidElementsAround(e.gridPosition);

                foreach (var t in radiusItems)
                {
                    if (t.type == "DropItemRadiusMovingTarget" || t.type == "DropItemRadiusTarget")
                    {
                        RemoveSpawningConstraints(e, objective);
                        CollectDropItem(e, t);
                        // A drop item is collected once, even when several targets surround it.
                        break;
                    }
                }
            }
            else if (e.type == "DropItemRadiusMovingTarget")
            {
                // A moving target collects every drop item around it, not just the first.
                var itemsAroundMovingTarget = grid.items.GetValidElementsAround(e.gridPosition);

                foreach (var item in itemsAroundMovingTarget)
                {
                    if (item.type == "DropItem")
                    {
                        RemoveSpawningConstraints(item, objective);
                        CollectDropItem(item, e);
                    }
                }
            }
        }

        void CollectDropItem(Entity item, Entity target)
        {
            // The view is detached and moved to the board container before Remove, so the flight
            // can still animate it.
            var oldView = item.view;
            if (oldView != null)
            {
                item.view.transform.SetParent(boardView.entitiesContainer.transform);
                item.view = null;
            }

            // Fetched before Remove; it is null in headless mode, where no views exist.
            var sprite = viewFactory.isHeadless ? null : objective.FetchSpriteFromEntity(item);

            item.Remove();

            // Flies from the removed item's grid position to the target at timePerUnit seconds per
            // unit.
            flyToTargetController.FlyToLinear(
               (f, a) => new FlyToTarget(target),
               oldView == null ? null : oldView.transform,
               item.gridPosition,
               animationConfig.radiusDropItem.timePerUnit
            ).OnTargetReached(
                (f) =>
                {
                    // Credits one item at the target's position, then destroys the detached view.
                    objectiveSystem.FlySpriteToObjectiveViewAndUpdateAmount(target.gridPosition, sprite, objective, 1);
                    if (oldView != null)
                    {
                        Obj.Destroy(oldView);
                    }
                }
            );
        }

        void RemoveSpawningConstraints(Entity e, Objective objective)
        {
            // Runs only when exactly one item is still needed; for example, NeededAmountActual 2
            // returns with no change.
            if (objective == null || objective.NeededAmountActual != 1)
            {
                return;
            }

            // min and max of 0 for this definition and configuration stop further spawns of it.
            var constraint = new SpawningConstraint {definition = e.definition, configuration = e.configuration, min = 0, max = 0};

            var index = -1;
            var constraints = round.currentLevel.globalSpawningConstraints;
            if (constraints == null)
            {
                // With no constraint list, the drop item is made hittable and destructable and hit
                // once instead.
                e.hitable = e.destructable = true;
                hitEntity.HitPosition(e, 1);
            }
            else
            {
                index = round.currentLevel.GetGlobalSpawningContraintsIndex(e.definition, e.configuration);
            }

            // An existing constraint for the same definition and configuration is replaced;
            // otherwise one is appended.
            if (index > -1)
            {
                constraints[index] = constraint;
            }
            else if (constraints != null)
            {
                constraints.Add(constraint);
            }
        }

        public override bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {
            // Radius drop items never add targets for special objectives.
            return false;
        }

        public override void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();

            brushes.Add(SimpleBrush.CreateSimpleItem("DropItemRadiusTarget", "~"));
            brushes.Add(SimpleBrush.CreateSimpleItem("DropItemRadiusMovingTarget", "@"));

            // The group's icon is the first brush's sprite, the fixed target.
            brushGroups.Add(new BrushGroup("DropItemRadiusTarget BrushGroup", brushes[0].sprite, brushes));
        }
    }
}
