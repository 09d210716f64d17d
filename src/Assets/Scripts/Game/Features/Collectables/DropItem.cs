/*
 * Drop items ("D") are coloured items that trickle down and get hit once they arrive directly
 * above a "^" target field. At level start, each DropItem objective becomes a global spawning
 * constraint whose remaining total is the target minus the matching items already on the board.
 * During play, OnConfirmDirection tracks the last swipe direction.
 * OnFillTargetsForSpecialObjective uses that direction to list the entities in front of each drop
 * item. Editor hooks add the brushes and objectives, and remove the generated constraints again
 * when a level is serialized.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PuzzleCore
{
    /// <summary>
    /// Null-tolerant type checks, written so they can be passed as method groups, as in
    /// pool.entities.Where.
    /// </summary>
    public static class EntityDropItemExtensions
    {
        public static bool IsDropItem(this Entity e)
        {
            return e != null && e.type == "DropItem";
        }

        public static bool IsDropItemTarget(this Entity e)
        {
            return e != null && e.type == "DropItemTarget";
        }
    }

    public class DropItem : Feature, IOnLevelInitialized, IOnInitItem, IOnEntityArrived, IOnInitField, IOnConfirmDirection, IOnFillTargetsForSpecialObjective, IOnLevelEditorInitPossibleObjectives, IOnLevelEditorInitBrushes, IOnLevelEditorSerializeLevel
    {
        [Inject]
        protected BoardView boardView;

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
        TricklingAreas tricklingAreas;

        [Inject]
        LevelEditorViewConfig levelEditorViewConfig;

        /// <summary>
        /// Starts as Down until the first direction is confirmed.
        /// </summary>
        Direction moveDirection = Direction.Down;

        /// <summary>
        /// One target list per drop item, indexed in pool order; the lists are cleared and refilled
        /// between calls rather than recreated.
        /// </summary>
        List<List<Entity>> potentialTargets = new List<List<Entity>>();

        public virtual void OnInitItem(Entity e)
        {
            if (e.definition == "D")
            {
                ConfigureDropItem(e, (EntityColor)e.ParseConfiguration(), e.gridPosition);
            }
        }

        /// <summary>
        /// Colour sets both the entity colour and the sprite index. The item stays unhittable until
        /// OnEntityArrived finds a target below it.
        /// </summary>
        private void ConfigureDropItem(Entity e, EntityColor color, IntVector2 position)
        {
            e.type = "DropItem";
            e.trickling = true;
            e.hitable = false;
            e.swappable = true;
            e.sticky = true;
            e.spriteIndex = (int)color;
            e.color = color;
        }

        public void OnInitField(Entity e)
        {
            if (e.definition == "^")
            {
                e.blocking = true;
                e.hitable = false;
                e.type = "DropItemTarget";
            }
        }

        /// <summary>
        /// For each DropItem objective, finds or creates the "D" constraint for that colour, with
        /// min 0 and max -1, and switches it to counting a remaining total.
        /// </summary>
        public virtual void OnLevelInitialized()
        {
            foreach (var objective in round.objectiveProgress)
            {
                if (objective.type != "DropItem")
                    continue;

                // Creates the constraint list when the level has none and stores it on the level.
                var globalSpawningConstraints = round.currentLevel.globalSpawningConstraints ?? (round.currentLevel.globalSpawningConstraints = new List<SpawningConstraint>());

                var colorAsString = EntityColors.IntToString(objective.color);
                int constraintIndex = globalSpawningConstraints.FindIndex(c => c.definition == "D" && c.configuration == colorAsString);

                if (constraintIndex == -1)
                {
                    var constraint = new SpawningConstraint
                    {
                        definition = "D",
                        configuration = colorAsString,
                        min = 0,
                        max = -1
                    };
                    globalSpawningConstraints.Add(constraint);
                    constraintIndex = globalSpawningConstraints.Count - 1;
                }

                var globalSpawningConstraint = globalSpawningConstraints[constraintIndex];
                // A target of 10 with 3 matching drop items already on the board leaves 7 to
                // spawn.
                globalSpawningConstraint.totalLeftToSpawn = (objective.targetAmount) - grid.items.Flatten().Count(i => i != null && i.type == objective.type && i.color == objective.color);
                globalSpawningConstraint.useTotalLeftToSpawn = true;
                // Writing the element back keeps the change even if SpawningConstraint is a
                // struct, whose indexed read returns a copy.
                globalSpawningConstraints[constraintIndex] = globalSpawningConstraint;
            }
        }

        public virtual void OnEntityArrived(Entity e)
        {
            if (e.type == "DropItem")
            {
                // The target field is looked up one row below the item, at y - 1.
                var fieldBelow = grid.GetFieldIfValid(new IntVector2(e.gridPosition.x, e.gridPosition.y - 1));
                if (fieldBelow != null && fieldBelow.type == "DropItemTarget")
                {//item arrived in button
                    e.hitable = true;
                    hitEntity.HitPosition(e, 1);
                }
            }
        }

        public void OnConfirmDirection(IntVector2 pos, Direction dir)
        {
            moveDirection = dir;
        }

        /// <summary>
        /// For a DropItem objective, builds one list of hittable, destructible entities per drop
        /// item and merges them into targets. Returns true for DropItem objectives even when
        /// nothing was found.
        /// </summary>
        public virtual bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {
            if (objective.type == "DropItem")
            {
                int i = 0;
                foreach (var dropItem in pool.entities.Where(EntityDropItemExtensions.IsDropItem))
                {
                    if (potentialTargets.Count <= i)
                        potentialTargets.Add(new List<Entity>());

                    var targetList = potentialTargets[i];
                    targetList.Clear();

                    // When a hit cannot reach the drop item, the only candidate is whatever would
                    // be hit at its move target.
                    if (!hitEntity.CanHitReach(dropItem))
                    {
                        var entity = hitEntity.GetEntityThatWouldBeHitAtPosition(dropItem.move.target);
                        if (entity != null && entity.canBeHit && entity.destructable)
                            targetList.Add(entity);
                    }
                    else
                    {
                        // The trickling area containing the move target decides the direction: the
                        // last swipe direction if that area allows it, otherwise the area's own
                        // direction.
                        var currentTricklingArea = Array.Find(tricklingAreas.areas, area => area.positions.Contains(dropItem.move.target));
                        var direction = moveDirection;
                        if (!currentTricklingArea.directions.Contains(direction))
                            direction = currentTricklingArea.direction;
                        
                        var directionVector = direction.DirToVector2();

                        var curr = dropItem.move.target;
                        // The loop steps one cell before checking it, so the start cell is never
                        // added. It ends once a step leaves the grid.
                        do
                        {
                            curr += directionVector;
                            var curEntity = grid.GetHighestEntityIfValid(curr);
                            if (curEntity != null && curEntity.canBeHit && curEntity.destructable)
                                targetList.Add(curEntity);
                        } while (grid.IsValidPosition(curr));
                    }
                    i++;
                }

                // List order is shuffled, then targets are taken depth by depth across all lists.
                // Lists [A,B] and [C] give A,C,B, or C,A,B after the shuffle.
                if(potentialTargets.Count > 0)
                {
                    potentialTargets.Shuffle();
                    int maxCount = potentialTargets.Max(t => t.Count);

                    for (int j = 0; j < maxCount; j++)
                    {
                        for (int k = 0; k < potentialTargets.Count; k++)
                        {
                            var list = potentialTargets[k];
                            if(list.Count > j)
                            {
                                targets.Add(list[j]);
                            }
                        }
                    }

                    // Only when something was added is the result flagged as ordered and every
                    // list emptied.
                    if(targets.Count > 0)
                    {
                        targets.isOrdered = true;
                        foreach (var item in potentialTargets)
                        {
                            item.Clear();
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            var viewPrefab = levelEditorViewConfig.dropItem;
            var spriteView = viewPrefab.spriteView;

            // One objective per sprite index from 1 up, with the index used as the colour.
            for (int i = 1; i < spriteView.sprites.Length; i++)
            {
                possibleObjectives.Add(new Objective { type = "DropItem", color = (EntityColor)i });
            }
        }

        public virtual void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var brushes = new List<ABrush>();
            var dropItem = levelEditorViewConfig.dropItem;
            var spriteView = dropItem.spriteView;

            for (int i = 1; i < spriteView.sprites.Length; i++)
            {
                brushes.Add(Gem.CreateBrush("DropItem", "D", i, spriteView.sprites[i], true));
            }
            // The target field brush carries Allowed filter rules for the Item and Cover layers.
            brushes.Add(new SimpleBrush(Layer.Field, "DropItemTarget", "^", string.Empty, dropItem.targetSprite, 
                FilterRule.Create(Layer.Item, null, FilterRule.Type.Allowed),
                FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed)));

            var brushGroup = new BrushGroup("DropItem BrushGroup", spriteView.sprites[1], brushes);
            brushGroups.Add(brushGroup);
        }

        /// <summary>
        /// Removes only constraints shaped exactly like those OnLevelInitialized generates, so they
        /// are not saved. Hand-authored "D" constraints with other bounds stay.
        /// </summary>
        public void OnLevelEditorSerializeLevel(Level level)
        {
            if (level.globalSpawningConstraints != null)
            {
                level.globalSpawningConstraints.RemoveAll(s => s.definition == "D"
                    && s.useTotalLeftToSpawn
                    && s.min == 0
                    && s.max == -1);
            }
        }
    }
}
