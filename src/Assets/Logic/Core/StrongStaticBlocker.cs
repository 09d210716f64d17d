/*
 * Turns items defined as "S" into strong static blockers and offers them to the level editor as
 * brushes and objectives. Unlike the "s" blocker, it also sets blockSupergemPropagation and leaves
 * hitBlocking unset. Its editor sprites come from the strong blocker hit-point view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    public class StrongStaticBlocker : Feature
    {
        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitItem(Entity e)
        {
            if (e.definition == "S")
            {
                e.type = "StrongStaticBlocker";
                e.blocking = true;
                e.blockSupergemPropagation = true;
                e.hittableByNeighbors = true;
                e.trickling = false;
                e.hitpoints = e.ParseConfiguration();
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var subBrushes = new List<ABrush>();

            // The loop starts at 1 because sprite 0 is the group icon below. Each later index i
            // becomes the configuration string and picks sprite i, so an array of length 1 yields
            // an empty group.
            for (int i = 1; i < LevelEditorSprites.Length; i++)
            {
                var sprite = LevelEditorSprites[i];
                var brush = new SimpleBrush(
                                Layer.Item,
                                name: "StrongStaticBlocker",
                                definition: "S",
                                configuration: i.ToString(),
                                sprite: sprite,
                                filters: new[] {
                                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new string [] {"BackgroundField", "HeatField"}),
                                FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed, new string[] {"Ice"})});

                subBrushes.Add(brush);
            }

            // Index 0 is read unconditionally, so an empty sprite array throws here.
            var brushGroup = new BrushGroup(GetType().Name + " BrushGroup", LevelEditorSprites[0], subBrushes);
            brushGroups.Add(brushGroup);
        }

        private Sprite[] LevelEditorSprites { get { return levelEditorViewConfig.strongStaticBlockerHitpointsView.sprites; } }

        public void OnLevelEditorInitPossibleObjectives(List<PuzzleCore.Objective> possibleObjectives)
        {
            // Uses the same type string that OnInitItem assigns, so the objective lines up with
            // entities set up by this feature.
            possibleObjectives.Add(new PuzzleCore.Objective { type = "StrongStaticBlocker", autoAmount = true });
        }
    }
}
