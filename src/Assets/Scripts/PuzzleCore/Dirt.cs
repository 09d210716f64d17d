/*
 * Turns items defined as "d" into Dirt, a blocking, trickling item that stops hits and can be
 * damaged by hits on neighbouring cells. It also registers a level-editor brush for Dirt and
 * offers Dirt as an objective with autoAmount set.
 */
using System;
using System.Collections.Generic;
using Alsanor.Coroutines;
using UnityEngine;
using PuzzleCore;

#pragma warning disable 649

namespace PuzzleCore
{
	public class Dirt : Feature
	{
        [Inject]
        LevelEditorViewConfig levelEditorViewConfig;

		public void OnInitItem(Entity e)
		{
            if (e.definition == "d")
            {
                e.type = "Dirt";
                e.blocking       = true;
                e.hittableByNeighbors = true;
                e.trickling      = true;
                e.hitBlocking    = true;
                e.hitpoints      = e.ParseConfiguration(1);
            }
        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // Dirt may only be painted onto cells whose field is a BackgroundField.
            brushGroups.AddSimpleBrushGroup(Layer.Item, "Dirt", "d", FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed, "BackgroundField"));
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() {type = "Dirt", autoAmount = true}
            );
        }
	}
}
