/*
 * Makes water spread across the board. Fields defined as "w" are water and items defined as "W"
 * are outlets. Once assets load, each water field fills every free neighbouring cell with new
 * water and reaches adjacent outlets, and each new cell spreads again after a short delay.
 * Destroying an entity that held water back reopens its cell, and spreading resumes from a
 * neighbouring water cell or reached outlet. Other hooks pick booster targets for the outlet
 * objective and add editor brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using UnityEngine;
using PuzzleCore;

#pragma warning disable 649

namespace PuzzleCore
{
    public class Water : Feature
    {
        /// <summary>
        /// Delay between spreading steps; each filled cell or reached outlet spreads again after
        /// this delay.
        /// </summary>
        const float delay = 0.2f;

        [Inject]
        Grid grid;
        [Inject]
        ViewFactory viewFactory;
        [Inject]
        Pool pool;
        [Inject]
        HitEntity hitEntity;
        [Inject]
        LevelEditor levelEditor;
        [Inject]
        Events events;

        public void OnInitField(Entity e)
        {
            if (e.definition == "w")
            {
                InitWater(e);
            }
        }

        public void OnInitItem(Entity e)
        {
            if (e.definition == "W")
            {
                InitOutlet(e);
            }
        }

        void InitWater(Entity e)
        {
            e.type = "Water";
            e.hitable = false;
            // blockWater makes a water entity count as an obstacle in IsFree.
            e.blockWater = true;
        }

        void InitOutlet(Entity e)
        {
            e.type = "WaterOutlet";
            e.hitable = false;
            e.destructable = false;
            // Outlets start unhittable with 1 hitpoint. Spread hits a reached outlet down to 0,
            // which OnEntityDestroyed reads as reached, and destructable stays false.
            e.hitpoints = 1;
        }

        /// <summary>
        /// Places a pooled water field directly on its cell; the caller stores it in grid.fields.
        /// </summary>
        Entity Create(IntVector2 pos)
        {
            var e = pool.CreateEntity(true);
            e.position = pos;
            e.move.target = pos;
            e.layer = Layer.Field;
            InitWater(e);
            viewFactory.Create(e);
            return e;
        }

        public void OnAssetsLoaded()
        {
            // Spreading is only simulated in play, not in the editor.
            if (levelEditor.inEditMode)
            {
                return;
            }

            Entity e;
            var fields = grid.fields;
            var width = fields.GetLength(0);
            var height = fields.GetLength(1);

            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    e = fields[x, y];
                    if (e != null && e.type == "Water")
                    {
                        Spread(e.gridPosition);
                    }
                }
            }
        }

        public void OnEntityDestroyed(Entity destroyedEntity)
        {
            var pos = destroyedEntity.gridPosition;
            // Only an entity that blocked water, and whose cell is now free, reopens a path.
            if (destroyedEntity.blockWater && IsFree(pos))
            {
                for (var i = 0; i < grid.allDirections.Length; i++)
                {
                    var thisPos = pos + grid.allDirections[i];
                    if (grid.IsValidPosition(thisPos))
                    {
                        var field = grid.GetField(thisPos);
                        var item = grid.GetItem(thisPos);
                        if ((field != null && field.type == "Water") || (item != null && item.type == "WaterOutlet" && item.hitpoints == 0))
                        {
                            Spread(thisPos);
                            // Spreads from the first water cell or reached outlet found, which
                            // fills the freed cell along with its other free neighbours.
                            return;
                        }
                    }
                }
            }
        }

        void Spread(IntVector2 basePosition)
        {
            for (var i = 0; i < grid.allDirections.Length; i++)
            {
                var pos = basePosition + grid.allDirections[i];
                if (grid.IsValidPosition(pos))
                {
                    var item = grid.GetItemIfValid(pos);
                    // An outlet whose canBeHit is false is made hittable and hit for 1, and its
                    // own cell spreads after the delay.
                    if (item != null && item.type == "WaterOutlet" && !item.canBeHit)
                    {
                        item.hitable = true;
                        hitEntity.Hit(item, 1);
                        item.After(delay, (e) => Spread(pos));
                    }
                    if (IsFree(pos))
                    {
                        var newWater = Create(pos);
                        // Storing the field means the cell is no longer free, so no later spread
                        // refills it, and spreading ends when no free cells remain.
                        grid.fields[pos.x, pos.y] = newWater;
                        newWater.After(delay, (e) => Spread(pos));
                    }
                }
            }
        }

        bool IsFree(IntVector2 pos)
        {
            // A cell is free when it has no field and every entity there either lets water through
            // or is being removed this frame, so a blocker's destruction opens its cell.
            return grid.GetField(pos) == null && grid.GetEntitiesAtPosition(pos).All(e => !e.blockWater || e.shouldRemoveThisFrame);
        }

        bool HasWaterNeighbor(Entity entity)
        {
            for (var i = 0; i < grid.allDirections.Length; i++)
            {
                var field = grid.GetFieldIfValid(entity.gridPosition + grid.allDirections[i]);
                if (field != null && field.type == "Water")
                {
                    return true;
                }
            }
            return false;
        }

        public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {
            if (objective.type == "WaterOutlet")
            {
                // The outlet objective targets hittable water blockers that touch water, since
                // clearing one lets the water advance.
                targets.Set(e => e.blockWater && e.canBeHit && HasWaterNeighbor(e));
                return true;
            }
            return false;
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // The outlet brush takes its sprite from the WaterOutlet prefab and is grouped under
            // the Water field brush.
            var prefab = AssetLoader.Load<GameObject>("Entities/WaterOutlet", ".prefab", true);
            var sprite = prefab.GetComponent<SpriteRenderer>().sprite;
            var outlet = new SimpleBrush(Layer.Item, "WaterOutlet", "W", string.Empty, sprite, new [] {
                    FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed),
                    FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed)
                });

            brushGroups.AddSimpleBrushGroup(Layer.Field, "Water", "w", outlet);
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() {type = "WaterOutlet", autoAmount = true}
            );
        }
    }
}
