/*
 * Opens an empty row or column on the Field layer. It shifts each pooled entity whose move target
 * is at or past the clicked index one cell further along that axis, using
 * ABrush.UpdateEntityPosition with this component's events.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
	public class AddRowOrColumnBrushComponent : ABrushComponent
	{
		private AddRowOrColumnBrush.Dimension dimension;

		public AddRowOrColumnBrushComponent(AddRowOrColumnBrush.Dimension dimension)
			: base(Layer.Field)
		{
			this.dimension = dimension;
		}

		public override bool Paint(IntVector2 gridPosition)
		{
			Boolean entityMoved = false;
			foreach (Entity entity in this.pool.entities) {
				// This compares the move target, not the current position. Adding a column at x=3
				// moves an entity targeted at x=3 to x=4 and leaves one at x=2 in place.
				if ( this.dimension == AddRowOrColumnBrush.Dimension.Column
					&& entity.move.target.x >= gridPosition.x ) {
					ABrush.UpdateEntityPosition(entity, new IntVector2(entity.move.target.x + 1, entity.move.target.y), this.events);
					entityMoved = true;
				}

				if ( this.dimension == AddRowOrColumnBrush.Dimension.Row
					&& entity.move.target.y >= gridPosition.y ) {
					ABrush.UpdateEntityPosition(entity, new IntVector2(entity.move.target.x, entity.move.target.y + 1), this.events);
					entityMoved = true;
				}
			}

			// This is false when no entity lay at or past the index.
			return entityMoved;
		}
	}
}
