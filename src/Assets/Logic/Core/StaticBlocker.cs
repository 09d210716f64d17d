/*
 * Turns items defined as "s" into static blockers with hit points and registers them with the
 * level editor. OnInitItem sets the blocking flags when an item is set up.
 * OnLevelEditorInitBrushes offers one brush per hit-point sprite.
 * OnLevelEditorInitPossibleObjectives lets levels target the type. The injected view config
 * supplies every editor sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    public class StaticBlocker : Feature
    {
        [Inject]
        private LevelEditorViewConfig levelEditorViewConfig;

        public void OnInitItem(Entity e)
        {
            // Entities with any other definition pass through unchanged.
            if (e.definition == "s")
            {
                e.type = "StaticBlocker";
                e.blocking = true;
                e.hitBlocking = true;
                e.hittableByNeighbors = true;
                e.trickling = false;
                e.hitpoints = e.ParseConfiguration();
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            var subBrushes = new List<ABrush>();

            // Index 0 is skipped, so four sprites give brushes with configurations "1", "2" and
            // "3", each with its own sprite. An array of length 0 or 1 gives an empty group that
            // is still added.
            for (int i = 1; i < LevelEditorSprites.Length; i++)
            {
                var sprite = LevelEditorSprites[i];
                var brush = new SimpleBrush(
                                Layer.Item,
                                name: "StaticBlocker",
                                definition: "s",
                                configuration: i.ToString(),
                                sprite: sprite,
                                filters: new[] {
                                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, new string [] {"BackgroundField", "HeatField"}),
                                FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed, new string[] {"Ice"})});

                subBrushes.Add(brush);
            }

            // The group icon comes from its own config sprite, not from the hit-point sprite
            // array.
            var brushGroup = new BrushGroup(GetType().Name + " BrushGroup", levelEditorViewConfig.staticBlockerBrushGroupSprite, subBrushes);
            brushGroups.Add(brushGroup);
        }

        public void OnLevelEditorInitPossibleObjectives(List<PuzzleCore.Objective> possibleObjectives)
        {
            possibleObjectives.Add(new PuzzleCore.Objective { type = "StaticBlocker", autoAmount = true });
        }

        private Sprite[] LevelEditorSprites { get { return levelEditorViewConfig.staticBlockerHitpointsView.sprites; } }
    }
}
