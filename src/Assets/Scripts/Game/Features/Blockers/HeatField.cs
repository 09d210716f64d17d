/*
 * Turns field cells defined as "h" or "r" into heat fields that take hits. Once a field's
 * hitpoints reach zero it is heated, and any item later destroyed on top of it is cooked into a
 * CookedGem. OnInitField sets up the field. OnTrigger records the heated state and the item
 * resting there at that moment. OnEntityDestroyed reacts to item removals on a heated field by
 * showing smoke, cooking the item and, for "r" fields, resetting the field. The heatedUp flag and
 * triggeredHeat on the field's heatFieldComponent are the state shared between those two handlers,
 * and the remaining methods feed the level editor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public class HeatField : Feature, IOnInitField, IOnTrigger, IOnEntityDestroyed, IOnLevelEditorInitBrushes, IOnLevelEditorInitField, IOnLevelEditorInitPossibleObjectives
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
		LevelEditorViewConfig levelEditorViewConfig;

		[Inject]
		Round round;

		[Inject]
		BoardView boardView;

		[Inject]
		Configuration configuration;

		readonly AssetProxy<GameObject> smokePrefab = AssetLoader.LoadLater("FX/fx_smoke", ".prefab");

		public void OnInitField(Entity e)
		{
			if (e.definition == "h" || e.definition == "r")
			{
				e.type = "HeatField";
				e.color = EntityColor.None;
				// Only "r" fields go cold again after cooking; "h" fields stay heated for the rest
				// of the level.
				e.heatFieldComponent.resetFieldAfterCooked = e.definition == "r";
				e.triggerByHitting = true;
				e.destructable = false;
				// Hitpoints are parsed from the configuration with 1 as the default, and the
				// prefab name carries the count, so 3 hitpoints selects "HeatField3".
				e.hitpoints = e.ParseConfiguration(1);
				e.prefab = "HeatField" + e.hitpoints;
			}
		}

		/// <summary>
		/// Returns true for every trigger on a heat field, so no other feature handles it; false
		/// passes non-heat-field entities on.
		/// </summary>
		public bool OnTrigger(Entity triggered, TriggerType trigger)
		{
			if (IsHeatField(triggered))
			{
				// Only a hitpoint trigger that has brought the field to zero heats it.
				if (trigger == TriggerType.Hitpoint && triggered.hitpoints == 0)
				{
					triggered.objectiveType = "HeatFieldHeated";
					triggered.heatFieldComponent.heatedUp = true;
					// The item resting here when the field heats is stored, so OnEntityDestroyed
					// skips cooking that particular item.
					triggered.heatFieldComponent.triggeredHeat = grid.GetItem(triggered.gridPosition);
				}
				else
				{
					// Any other trigger clears the triggered flag, leaving the field able to react
					// to later hits.
					triggered.triggered = false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only item-layer removals matter. The item to cook is chosen in this order: a stationary
		/// item already at the same cell, then the destroyed entity's replacement, then the
		/// destroyed entity itself.
		/// </summary>
		public void OnEntityDestroyed(Entity destroyed)
		{
			if (destroyed.layer != Layer.Item)
				return;

			var newItem = FindNewItemAtGridPos(destroyed) 
				?? destroyed.replaceBy
				?? destroyed;

			var field = grid.GetEntity(0, destroyed.gridPosition);
			// Nothing happens when there is no field, the field is still cold, or the candidate is
			// the item recorded at heating time.
			if (field == null || !field.heatFieldComponent.heatedUp || field.heatFieldComponent.triggeredHeat == newItem)
				return;

			// Colourless items are left alone unless they are triggered by destruction.
			if (newItem.color == EntityColor.None && !newItem.triggerByDestroying)
				return;

			// An already cooked item is not cooked a second time.
			if (newItem.objectiveType == "CookedGem")
				return;

			smokePrefab.CreateGameObject(field.view.gameObject);

			// With no replacement, a fresh cooked gem is spawned in place of the destroyed item.
			// Otherwise the replacement is tagged as cooked and fired through TriggerNewItem 0.3
			// seconds later.
			if (newItem == destroyed)
				newItem = CreateCookedGem(newItem);
			else
			{
				newItem.objectiveType = "CookedGem";
				newItem.After(0.3f, TriggerNewItem);
			}

			AvoidTricklingAndCheckForMatchAfter(newItem);

			if (field.heatFieldComponent.resetFieldAfterCooked)
				ResetHeatField(field);
		}

		/// <summary>
		/// Holds move.active for 0.6 seconds, then clears it and processes any match the item
		/// completes at its cell. While the flag is set, FindNewItemAtGridPos ignores the item.
		/// </summary>
		void AvoidTricklingAndCheckForMatchAfter(Entity item)
		{
			item.move.active = true;
			item.After(0.6f, e =>
			{
				e.move.active = false;

				var match = findMatches.FindMatchAtPosition(e.gridPosition, grid.items);
				if (match != null)
					processMatchesSystem.ProcessMatches(new List<Match>() { match });
			});
		}

		/// <summary>
		/// Builds a gem "o" whose configuration is the destroyed item's colour as an integer and
		/// initialises it through the Gem feature. Reshuffling is disabled, and the old view is
		/// destroyed because the new entity gets its own.
		/// </summary>
		private Entity CreateCookedGem(Entity destroyed)
		{
			var entity = pool.CreateEntity();
			entity.definition = "o";
			entity.configuration = ((int)destroyed.color).ToString();
			entity.layer = Layer.Item;
			entity.move.target = destroyed.gridPosition;
			entity.position = (Vector2)destroyed.gridPosition;
			gemFeature.OnInitItem(entity);
			// Objective type and prefab are assigned after gemFeature.OnInitItem, so they override
			// whatever that call set.
			entity.objectiveType = "CookedGem";
			entity.prefab = "CookedGem";
			entity.reshuffle.allowed = false;
			viewFactory.Create(entity);

			if (destroyed.view)
				destroyed.view.Destroy();

			return entity;
		}

		/// <summary>
		/// Linear scan over every pool entity, returning the first other stationary entity on the
		/// same layer and cell, or null.
		/// </summary>
		private Entity FindNewItemAtGridPos(Entity destroyed)
		{
			for (int i = 0; i < pool.entities.Count; i++)
			{
				var item = pool.entities[i];
				if (item.layer == destroyed.layer && item != destroyed && !item.move.active && item.gridPosition == destroyed.gridPosition)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Restores hitpoints from the configuration and clears the heated and triggered flags, so
		/// the field must be hit down to zero again before it cooks.
		/// </summary>
		private void ResetHeatField(Entity field)
		{
			field.heatFieldComponent.heatedUp = false;
			field.hitpoints = field.ParseConfiguration(1);
			field.triggered = false;
			viewFactory.UpdateSprite(field);
		}

		private void TriggerNewItem(Entity newItem)
		{
			// Skips items already removed this frame or already triggered; otherwise marks the
			// item and raises a Destroyed trigger with an empty hit context.
			if (!newItem.shouldRemoveThisFrame && !newItem.triggered)
			{
				newItem.triggered = true;
				var hitContext = new HitContext();
				events.Trigger(newItem, TriggerType.Destroyed, ref hitContext);
			}
		}

		private bool IsHeatField(Entity e)
		{
			return e != null && e.type == "HeatField";
		}

		public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
		{
			AddBrushGroup(brushGroups, "HeatField", "h");
			AddBrushGroup(brushGroups, "HeatFieldReset", "r");
		}

		private void AddBrushGroup(List<BrushGroup> brushGroups, string name, string definition)
		{
			var brushes = new List<ABrush>();
			var heatfieldView = definition == "h" ? levelEditorViewConfig.heatfieldView : levelEditorViewConfig.heatfieldResetView;
			var spriteView = heatfieldView.GetComponent<HitpointsView>();
			// The brush configuration is the sprite index, which OnInitField reads back as
			// hitpoints. A view with 4 sprites yields brushes "1", "2" and "3".
			for (int i = 1; i < spriteView.sprites.Length; i++) // skip first sprite
			{
				brushes.Add(new SimpleBrush(Layer.Field, name, definition, i.ToString(), spriteView.GetSprite(i)));
			}
			var brushGroup = new BrushGroup(name, spriteView.GetSprite(1), brushes);
			brushGroups.Add(brushGroup);
		}

		public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
		{
			possibleObjectives.Add(new Objective { type = "HeatFieldHeated" });
			// CookedGem objectives are registered with Ensure, for a random colour and then for
			// each configured colour; HeatFieldCookOnTop registers the same objectives.
			possibleObjectives.Ensure(new Objective { color = EntityColor.Random, type = "CookedGem" });
			foreach (var color in configuration.core.colors)
			{
				possibleObjectives.Ensure(new Objective { color = color, type = "CookedGem" });
			}
		}

		public void OnLevelEditorInitField(Entity e)
		{
			if (IsHeatField(e))
			{
				// In the editor, "h" fields use the plain heat field view and every other heat
				// field uses the reset view.
				var prefab = e.definition == "h" ? levelEditorViewConfig.heatfieldView : levelEditorViewConfig.heatfieldResetView;
				e.view = prefab.Create<EntityView>(boardView, e.position);
				e.view.entity = e;
			}
		}
	}
}
