/*
 * Offers the level editor one "Gem" objective for each colour in the core configuration.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class GemObjective : Feature, IOnLevelEditorInitPossibleObjectives
	{
		[Inject]
		Configuration configuration;

		public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
		{
			foreach(var color in configuration.core.colors)
			{
				possibleObjectives.Add(new Objective {color = color, type = "Gem" });
			}
		}
	}
}
