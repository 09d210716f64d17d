/*
 * The ice feature sets up cover entities with the ice definition code and locks the items beneath
 * them once the level is initialized. It unlocks an item when its ice is destroyed, and it adds
 * the ice brush and objective to the level editor.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>Ice (i&lt;hitpoints&gt;): a cover that freezes the item beneath in place. Matches with that item and
    /// matches next to it hit the ice instead of the item; it counts toward the Ice objective when destroyed.</summary>
    public class Ice : Feature
    {
        [Inject] private Pool pool;
        [Inject] private CoverController coverController;
        [Inject] private Configuration configuration;
        [Inject] private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitCover(Entity e)
        {
            if (e.definition != EntityType.Definitions.Ice)
            {
                return;
            }
            e.type = EntityType.Ice;
            // Unlike Box, this does not set blocking, only hitBlocking and hittableByNeighbors.
            e.hitBlocking = true;
            e.hittableByNeighbors = true;
            e.trickling = false;
            // Hitpoints come from the entity's configuration, with 1 as the fallback.
            e.hitpoints = e.ParseConfiguration(1);
            e.dissolveDuration = configuration.core.animations.ice.dissolveDuration;
        }

        public void OnLevelInitialized()
        {
            foreach (var e in pool.entities)
            {
                if (e.type == EntityType.Ice)
                {
                    // Locking must wait until the level is built so that the item beneath exists;
                    // OnEntityDestroyed releases it.
                    coverController.LockItemUnderCover(e);
                }
            }
        }

        public void OnEntityDestroyed(Entity e)
        {
            if (e.type == EntityType.Ice)
            {
                coverController.UnlockItemUnderCover(e);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // A single brush with an empty configuration string whose sprite also serves as the
            // group icon.
            var brush = new SimpleBrush(Layer.Cover, EntityType.Ice, EntityType.Definitions.Ice, string.Empty,
                levelEditorViewConfig.iceSprite, Box.CoverFilters());
            brushGroups.Add(new BrushGroup("Ice BrushGroup", levelEditorViewConfig.iceSprite, brush));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = EntityType.Ice, autoAmount = true });
        }
    }
}
