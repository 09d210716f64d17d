/*
 * Turns items defined as "ß" into a blocker that trickles yet still blocks, blocks hits and can be
 * hit by neighbours. It gives the level editor one brush and one objective for it. Unlike the
 * static blockers, it has a single brush with an empty configuration and one fixed sprite, which
 * is also the group icon.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    public class StrongTricklingBlocker : Feature
    {
        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitItem(Entity e)
        {
            if (e.definition == "ß")
            {
                e.type = "StrongTricklingBlocker";
                e.blocking = true;
                e.hittableByNeighbors = true;
                e.trickling = true;
                e.blockSupergemPropagation = true;
                e.hitBlocking = true;
                e.hitpoints = e.ParseConfiguration();
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var subBrushes = new List<ABrush>();

            // Placement is limited to BackgroundField or HeatField fields, with Ice as the only
            // allowed cover. These are the same rules as the static blockers.
            FilterRule[] filterRule = new[] {
                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new string [] {"BackgroundField", "HeatField"}),
                FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed, new string[] {"Ice"})};

            var brush = new SimpleBrush(
                            Layer.Item,
                            name: "StrongTricklingBlocker",
                            definition: "ß",
                            configuration: string.Empty,
                            sprite: levelEditorViewConfig.strongTricklingBlockerSprite,
                            filters: filterRule);
            subBrushes.Add(brush);

            // The group name is a fixed string rather than built from GetType().Name, so renaming
            // the class does not change it.
            var brushGroup = new BrushGroup("StrongTricklingBlocker BrushGroup", levelEditorViewConfig.strongTricklingBlockerSprite, subBrushes);
            brushGroups.Add(brushGroup);
        }

        public void OnLevelEditorInitPossibleObjectives(List<PuzzleCore.Objective> possibleObjectives)
        {
            possibleObjectives.Add(new PuzzleCore.Objective { type = "StrongTricklingBlocker", autoAmount = true });
        }
    }
}
