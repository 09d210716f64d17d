/*
 * Gold items ("g") block, trickle, block hits and can be hit by neighbours, with hitpoints parsed
 * from the configuration with a default of 1. The editor gets a Gold brush group with an Allowed
 * filter rule for "BackgroundField" on the field layer, and a Gold objective whose amount is set
 * automatically.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    public class Gold : Feature, IOnInitItem, IOnLevelEditorInitBrushes, IOnLevelEditorInitPossibleObjectives
    {
        public void OnInitItem(Entity e)
        {
            if (e.definition == "g")
            {
                e.type = "Gold";
                e.blocking = true;
                e.hittableByNeighbors = true;
                e.trickling = true;
                e.hitBlocking = true;
                e.hitpoints = e.ParseConfiguration(1);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Item, "Gold", "g", true,
                FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, "BackgroundField"));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = "Gold", autoAmount = true });
        }
    }
}
