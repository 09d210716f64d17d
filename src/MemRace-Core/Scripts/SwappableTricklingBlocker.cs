/*
 * Defines "T" items as swappable, trickling blockers with hit points. Color removers can target
 * them, and they keep their state through reshuffles. It also adds an editor brush and objective,
 * and stops "T" entries from spawning while a reshuffle is in progress.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public static class EntitySwappableTricklingBlockerExtensions
    {
        public static bool IsSwappableTricklingBlocker(this Entity e)
        {
            // Null-safe: a null entity reports false instead of throwing.
            return e != null && e.type == "SwappableTricklingBlocker";
        }
    }
    
    public class SwappableTricklingBlocker : Feature
    {
        [Inject]
        private Round round;

        [Inject]
        private ReshuffleSystem reshuffleSystem;

        public void OnInitItem(Entity e)
        {
            if (e.definition == "T")
            {
                e.type = "SwappableTricklingBlocker";
                e.blocking = true;
                e.hittableByNeighbors = true;
                e.trickling = true;
                e.swappable = true;
                e.hitBlocking = true;
                e.hitpoints = e.ParseConfiguration();
                e.colorRemover.targetable = true;
                e.reshuffle.allowed = true;
                e.reshuffle.preserveState = true;
            }
        }

        [Default(false)]
        public bool OnShouldEntryNotSpawn(SpawningSet.Entry entry)
        {
            return entry.definition == "T" && reshuffleSystem.inProgress;
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // Unlike the static blockers, the only filter allows BackgroundField fields, with no
            // HeatField or Ice rule.
            brushGroups.AddSimpleBrushGroup(
                            Layer.Item, "SwappableTricklingBlocker", "T",
                            true,
                            FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new string [] {"BackgroundField"})
                            );
        }

        public void OnLevelEditorInitPossibleObjectives(List<PuzzleCore.Objective> possibleObjectives)
        {
            possibleObjectives.Add(new PuzzleCore.Objective { type = "SwappableTricklingBlocker", autoAmount = true });
        }
    }
}
