/*
 * Groups adjacent "m" cover tiles into blockers that are cleared as a whole. Groups are built once
 * at level start by a flood fill over grid neighbours, and a group's hitpoints are the sum of its
 * tiles. When hits bring that sum to zero, every tile is removed together. A tile that reaches
 * zero on its own stays in place, frozen, while the rest keep taking hits. The item under each
 * tile stays locked until that tile is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PuzzleCore
{
    public class MultiTileBlocker : Feature
    {
        [Inject]
        private Pool pool;

        [Inject]
        private Grid grid;

        [Inject]
        private ArrivingSystem arrivingSystem;

        [Inject]
        private CoverController coverController;

        [Inject]
        private PuzzleCore.Configuration configuration;

        private List<Group> groups = new List<Group>();

        public void OnInitCover(Entity e)
        {
            if (e.definition == "m")
            {
                e.type = "MultiTileBlocker";
                e.blocking = true;
                e.hitBlocking = true;
                e.hittableByNeighbors = true;
                e.trickling = false;
                e.destructable = true;
                e.hitpoints = e.ParseConfiguration(0);
                e.dissolveDuration = configuration.core.animations.multiTileBlocker.dissolveDuration;
            }
        }

        /// <summary>
        /// A tile that is not yet in any group starts one, and FillFrom pulls in its whole
        /// connected cluster, so later tiles of the same cluster are skipped. Every tile locks its
        /// item, grouped or not.
        /// </summary>
        public void OnLevelInitialized()
        {
            foreach (var e in pool)
            {
                if (e.type != "MultiTileBlocker")
                {
                    continue;
                }

                if (!groups.Any(g => g.Contains(e)))
                {
                    var group = new Group();
                    group.tiles.Add(e);
                    e.multiTileBlocker.group = group;
                    FillFrom(e, group);
                    groups.Add(group);
                }

                coverController.LockItemUnderCover(e);
            }
        }

        public class Group
        {
            public List<Entity> tiles = new List<Entity>();
            /// <summary>
            /// Computed on each read; for example, tiles at 2, 0 and 1 give 3.
            /// </summary>
            public int hitpoints { get { return tiles.Sum(e => e.hitpoints); } }

            public bool Contains(Entity e)
            {
                return tiles.Contains(e);
            }
        }

        /// <summary>
        /// Recursive depth-first fill over grid.allDirections; the Contains check stops it from
        /// revisiting tiles and ends the recursion.
        /// </summary>
        private void FillFrom(Entity e, Group group)
        {
            foreach (var d in grid.allDirections)
            {
                var c = e.gridPosition + d;
                var cover = grid.GetCoverIfValid(c);
                if (cover != null && cover.type == "MultiTileBlocker" && !group.Contains(cover))
                {
                    group.tiles.Add(cover);
                    cover.multiTileBlocker.group = group;
                    FillFrom(cover, group);
                }
            }
        }

        /// <summary>
        /// The group check comes first. With tiles at 1 and 0, a hit that drops the first to 0
        /// makes the sum 0, so all tiles are removed. willBeDestroyed keeps that from running
        /// twice.
        /// </summary>
        public void OnHit(Entity e)
        {
            if (e.type != "MultiTileBlocker")
            {
                return;
            }

            if (e.multiTileBlocker.group.hitpoints <= 0 && !e.willBeDestroyed)
            {
                foreach (var tile in e.multiTileBlocker.group.tiles)
                {
                    tile.RemoveAnimated();
                }
            }
            else if (e.hitpoints == 0)
            {
                // This cover is permanent, don't do anything when at 0.
                e.destructable = false;
                e.hitable = false;
            }
        }

        /// <summary>
        /// Frees the item under this tile once the tile itself is gone.
        /// </summary>
        public void OnEntityDestroyed(Entity entity)
        {
            if (entity.type != "MultiTileBlocker")
            {
                return;
            }

            coverController.UnlockItemUnderCover(entity);
        }

        /// <summary>
        /// Only on listed background fields, never over the listed item types, and with an IsEmpty
        /// rule for item "o".
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(
                Layer.Cover,
                "MultiTileBlocker",
                "m",
                FilterRule.Create(Layer.Item, null, FilterRule.Type.NotAllowed, new string[] { "Dirt", "StaticBlocker", "StrongTricklingBlocker", "StrongStaticBlocker" }),
                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new string[] { "BackgroundField", "HeatField" }),
                FilterRule.Create(Layer.Item, "o", FilterRule.Type.IsEmpty, new string[0])
            );
        }

        public void OnLevelEditorInitPossibleObjectives(List<PuzzleCore.Objective> possibleObjectives)
        {
            possibleObjectives.Add(new PuzzleCore.Objective { type = "MultiTileBlocker", autoAmount = true });
        }
    }
}
