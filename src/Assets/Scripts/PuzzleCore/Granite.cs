/*
 * Turns items defined as "G" into Granite, which blocks, trickles and stops hits like Dirt but
 * does not get the hittableByNeighbors flag that Dirt sets. It also adds an editor brush with no
 * filter rule and offers Granite as an autoAmount objective.
 */
using Alsanor.Coroutines;
using PuzzleCore;
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 649

namespace PuzzleCore
{
    public class Granite : Feature
    {
        public void OnInitItem(Entity e)
        {
            if (e.definition == "G")
            {
                e.type = "Granite";
                e.blocking = true;
                e.trickling = true;
                e.hitBlocking = true;
                e.hitpoints = e.ParseConfiguration(1);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            brushGroups.AddSimpleBrushGroup(Layer.Item, "Granite", "G");
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() { type = "Granite", autoAmount = true }
            );
        }
    }
}
