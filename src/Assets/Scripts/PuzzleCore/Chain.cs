using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>Chain (c&lt;hitpoints&gt;): a cover that chains the item beneath to its cell: it cannot be swapped
    /// or fall, but it still matches, and a match with it (or an explosion) hits the chain instead of the item. It
    /// counts toward the Chain objective when destroyed.</summary>
    public class Chain : Feature
    {
        [Inject] private Pool pool;
        [Inject] private CoverController coverController;

        public void OnInitCover(Entity e)
        {
            if (e.definition != EntityType.Definitions.Chain)
            {
                return;
            }
            e.type = EntityType.Chain;
            e.hitBlocking = true;
            e.trickling = false;
            e.hitpoints = e.ParseConfiguration(1);
        }

        public void OnLevelInitialized()
        {
            foreach (var e in pool.entities)
            {
                if (e.type == EntityType.Chain)
                {
                    coverController.LockItemUnderCover(e);
                }
            }
        }

        public void OnEntityDestroyed(Entity e)
        {
            if (e.type == EntityType.Chain)
            {
                coverController.UnlockItemUnderCover(e);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Cover, EntityType.Chain, EntityType.Definitions.Chain, Box.CoverFilters());
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = EntityType.Chain, autoAmount = true });
        }
    }
}
