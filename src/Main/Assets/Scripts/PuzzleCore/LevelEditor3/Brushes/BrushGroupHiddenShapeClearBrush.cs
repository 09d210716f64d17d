/*
 * Clear brush that removes a hidden shape from a BackgroundField cell. When the Field entity at
 * the cell is a BackgroundField with a nonzero hiddenShape id, it replaces that entity with the
 * definition "b" plus the entity's hitpoints. The replacement goes through a FilterBrushComponent
 * on the Field layer.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class BrushGroupHiddenShapeClearBrush: ABrush
	{
		private FilterBrushComponent filterBrushComponent;

		public
		BrushGroupHiddenShapeClearBrush(Sprite brushGroupSprite) : base("Clear HiddenShape", brushGroupSprite)
		{
			isClearBrush = true;
			SetClearComponent();
		}

		private
		void SetClearComponent()
		{
			filterBrushComponent = new FilterBrushComponent(FilterRule.Create(Layer.Field, null, FilterRule.Type.NotAllowed, "BackgroundField"));
			filterBrushComponent.layerIdForFadeSortingLayers = -1;
			this.brushComponents.Add(filterBrushComponent);
		}

		public override bool Paint(IntVector2 gridPosition)
		{
			var entity = grid.GetEntityIfValid((int)Layer.Field, gridPosition);
			var entityTypeMatchesFilterRule = EntityTypeMatchesFilterRule(entity);
			if(entityTypeMatchesFilterRule) {
				filterBrushComponent.ReplaceEntity(gridPosition, "b" + entity.hitpoints);
			}
			// False when the cell held no matching field, which signals that nothing changed.
			return entityTypeMatchesFilterRule;
		}

		private
		bool EntityTypeMatchesFilterRule(Entity e)
		{
			return e != null && IsBackgroundFieldWithHiddenShape(e);
		}

		private
		bool IsBackgroundFieldWithHiddenShape(Entity field)
		{
			return field != null && field.type == "BackgroundField" && field.hiddenShape.id != 0;
		}
	}
}
