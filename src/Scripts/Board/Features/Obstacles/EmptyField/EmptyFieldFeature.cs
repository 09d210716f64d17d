/*
 * Marks "x" cells as empty fields that block movement and water and cannot be hit.
 * IsNullOrEmptyField treats a cell with no field the same as an empty one. In the level editor,
 * empty fields get a brush whose icon comes from the prefab's child SpriteRenderer, and each "x"
 * field gets a view built from that prefab.
 */
using UnityEngine;

namespace PuzzleCore
{
	public static class EntityEmptyFieldExtensions
	{
		public static bool IsEmptyField(this Entity field)
		{
			return field != null && field.type == "EmptyField";
		}

		public static bool IsNullOrEmptyField(this Entity field)
		{
			return field == null || field.type == "EmptyField";
		}
	}

	public class EmptyField : Feature
	{
		public void OnInitField(Entity e)
		{
			if (e.definition == "x")
			{
				e.type = "EmptyField";
				e.blocking = true;
				e.blockWater = true;
				e.hitable = false;
			}
		}

		#region LevelEditor

		[Inject]
		private LevelEditorViewConfig levelEditorViewConfig;

		[Inject]
		private BoardView boardView;

		[Inject]
		private LevelEditorViewFactory viewFactory;

		[Priority(-100)]
		public void OnLevelEditorInitBrushes(System.Collections.Generic.List<BrushGroup> brushGroups)
		{
			// Takes the first SpriteRenderer in the prefab's hierarchy, so the brush icon matches
			// the board view.
			var sprite = levelEditorViewConfig.emptyFieldPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
			var brush = new SimpleBrush(Layer.Field, "EmptyField", "x", string.Empty, sprite,
                FilterRule.Create(Layer.Item), FilterRule.Create(Layer.Cover));
			var brushGroup = new BrushGroup("EmptyField BrushGroup", sprite, brush);
			brushGroups.Add(brushGroup);
		}

		public void OnLevelEditorInitField(Entity e)
		{
			if (e.definition == "x")
			{
				// The view is created under the board view at the entity's position and then
				// linked back to the entity, but only when creation returns a view.
				e.view = Obj.Create<EntityView>(levelEditorViewConfig.emptyFieldPrefab, boardView, e.position);
				if (e.view != null)
				{
					e.view.entity = e;
				}
			}
		}

		[Inject]
		private Pool pool;

		[Inject]
		private Grid grid;
		#endregion
	}
}
