/*
 * An alternative heat field where "h" and "r" fields need no hits and cook any gem standing on
 * them. OnInitField records that the level has heat fields. OnAssetsLoaded then converts every
 * item on the starting grid without smoke, and OnEntityArrived converts items as they land, with
 * smoke. Gems are cooked in place by rebuilding their view, while other items triggered by
 * destruction get a hit instead. The Swapper's pending matches are consulted so that swapped items
 * are not handled twice.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	[RequiresFeatures(typeof(Swapper))]
	public class HeatFieldCookOnTop : Feature, IOnInitField, IOnLevelEditorInitBrushes, IOnLevelEditorInitPossibleObjectives, IOnEntityArrived, IOnAssetsLoaded
	{
		[Inject]
		Grid grid;

		[Inject]
		Pool pool;

		[Inject]
		ViewFactory viewFactory;

		[Inject]
		HitEntity hitEntity;

		[Inject]
		Gem gemFeature;

		[Inject]
		Events events;

		[Inject]
		FindMatches findMatches;

		[Inject]
		ProcessMatchesSystem processMatchesSystem;

		[Inject]
		Round round;

		[Inject]
		Swapper swapper;

		bool levelHasHeatFields;

		[Inject]
		LevelEditorViewConfig levelEditorViewConfig;

		[Inject]
		Configuration configuration;
		
		readonly AssetProxy<GameObject> smokePrefab = AssetLoader.LoadLater("FX/fx_smoke", ".prefab");

		public void OnInitField(Entity e)
		{
			if (e.definition == "h" || e.definition == "r")
			{
				e.type = "HeatField";
				e.color = EntityColor.None;
				// Both definitions behave the same here: no reset, zero hitpoints, and always the
				// "HeatField1" prefab.
				e.heatFieldComponent.resetFieldAfterCooked = false;
				e.destructable = false;
				e.hitpoints = 0;
				e.prefab = "HeatField" + 1; 
				// This flag gates both entry points, so levels without heat fields skip the grid
				// scan and the per-arrival checks.
				levelHasHeatFields = true;
			}
		}

		public void OnAssetsLoaded()
		{
			// Visits every cell of grid.items and runs Execute on each non-empty one with steam
			// disabled.
			if(levelHasHeatFields)
			{
				Entity item;
				var items = grid.items;
				int width = items.GetLength(0);
				int height = items.GetLength(1);
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						item = items[x, y];
						if (item != null)
						{
							Execute(item, false);
						}
					}
				}
			}
		}

		public void OnEntityArrived(Entity item)
		{
			if(levelHasHeatFields)
			{
				// Items belonging to the swapper's current matches are skipped.
				if (!swapper.matches.SelectMany(m => m.entities).Contains(item)) // do not do it twice after swaping
				{
					Execute(item, true);
				}
			}
		}

		private void Execute(Entity item, bool showSteam)
		{
			var field = grid.GetFieldIfValid(item.gridPosition);
			if(IsHeatField(field))
			{
				// Uncooked gems are converted; any other item that is triggered by destroying
				// receives a single hit through hitEntity.
				if (item.type == "Gem" && item.objectiveType != "CookedGem")
				{
					ConvertToCookedGem(item, field, showSteam);
				} 
				else if(item.triggerByDestroying)
				{
					hitEntity.Hit(item, 1, 0f);
				}
			}
		}

		/// <summary>
		/// The entity itself is kept, so its grid position and colour are unchanged; only its
		/// objective type, prefab and view change. Smoke appears only when requested and the prefab
		/// has finished loading.
		/// </summary>
		private void ConvertToCookedGem(Entity item, Entity field, bool showSteam)
		{
			if (showSteam && smokePrefab.finishedLoading)
				smokePrefab.CreateGameObject(field.view.gameObject);

			if (item.view)
			{
				item.view.Destroy();
				item.view = null;
			}
				
			item.objectiveType = "CookedGem";
			item.prefab = "CookedGem";
			item.reshuffle.allowed = false;
			viewFactory.Create(item);
		}

		private bool IsHeatField(Entity e)
		{
			return e != null && e.type == "HeatField";
		}

		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			AddBrushGroup(brushGroups, "HeatField", "h");
		}

		private void AddBrushGroup(List<BrushGroup> brushGroups, string name, string definition)
		{
			var brushes = new List<ABrush>();
			var spriteView = levelEditorViewConfig.heatfieldView.GetComponent<HitpointsView>();
			// A single brush with configuration "0", using sprite index 3 for both the brush and
			// the group icon.
			brushes.Add(new SimpleBrush(Layer.Field, name, definition, "0", spriteView.GetSprite(3)));
			var brushGroup = new BrushGroup(name, spriteView.GetSprite(3), brushes);
			brushGroups.Add(brushGroup);
		}

		/// <summary>
		/// Only the CookedGem objectives are offered here, with no HeatFieldHeated objective, since
		/// these fields never track heating.
		/// </summary>
		public virtual void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
		{
			possibleObjectives.Ensure(new Objective { color = EntityColor.Random, type = "CookedGem" });
			foreach (var color in configuration.core.colors)
			{
				possibleObjectives.Ensure(new Objective { color = color, type = "CookedGem" });
			}
		}
	}
}
