using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>Dirt over an item (cover d&lt;hitpoints&gt;): it locks the item beneath, is hit by matches next to it
    /// and by matches with the item, and counts toward the Dirt objective like the dirt item does.</summary>
    public class DirtWithItem : Feature
    {
        [Inject] private Pool pool;
        [Inject] private CoverController coverController;
        [Inject] private Configuration configuration;

        public void OnInitCover(Entity e)
        {
            if (e.definition != EntityType.Definitions.DirtWithItem)
            {
                return;
            }
            e.type = EntityType.DirtWithItem;
            e.objectiveType = EntityType.Dirt;
            e.blocking = true;
            e.hitBlocking = true;
            e.hittableByNeighbors = true;
            e.trickling = false;
            e.hitpoints = e.ParseConfiguration(1);
            e.dissolveDuration = configuration.core.animations.dirtWithItem.dissolveDuration;
        }

        public void OnLevelInitialized()
        {
            foreach (var e in pool.entities)
            {
                if (e.type == EntityType.DirtWithItem)
                {
                    coverController.LockItemUnderCover(e);
                }
            }
        }

        public void OnEntityDestroyed(Entity e)
        {
            if (e.type == EntityType.DirtWithItem)
            {
                coverController.UnlockItemUnderCover(e);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Cover, EntityType.DirtWithItem, EntityType.Definitions.DirtWithItem, Box.CoverFilters());
        }
    }
}
