/*
 * Clear brush with three components, for the Field, Item and Cover layers. Each has an empty
 * Allowed list and no replacement, so an occupied cell on those layers fails the rule and is
 * cleared.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
	public
	class ClearBrush : ABrush
	{
		public const string BRUSH_GROUP_NAME = "Clear BrushGroup";

		public ClearBrush(Sprite sprite)
			: base(typeof(ClearBrush).Name, sprite)
		{
			isClearBrush = true;
			this.AddBrushComponents( new FilterBrushComponent(FilterRule.Create(Layer.Field, null, FilterRule.Type.Allowed))
								   , new FilterBrushComponent(FilterRule.Create(Layer.Item, null, FilterRule.Type.Allowed))
								   , new FilterBrushComponent(FilterRule.Create(Layer.Cover, null, FilterRule.Type.Allowed))
								   );
		}
	}
}
