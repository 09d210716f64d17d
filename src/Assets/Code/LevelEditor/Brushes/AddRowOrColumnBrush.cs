/*
 * Brush that adds one row or column. When its single component reports a change, the grid grows by
 * one in the chosen dimension and the board view is rebuilt immediately.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class AddRowOrColumnBrush : ABrush
	{
		public enum Dimension { Row, Column };
		private Dimension dimension;

		/// <summary>
		/// The name reads, for example, "Add Row Brush".
		/// </summary>
		public AddRowOrColumnBrush(Dimension dimension, Sprite sprite) : base($"Add {dimension} Brush", sprite)
		{
			this.dimension = dimension;
			brushComponents.Add(new AddRowOrColumnBrushComponent(dimension));
		}

		public override bool Paint(IntVector2 gridPosition)
		{
			if(base.Paint(gridPosition))
			{
				var sizeDiff = dimension == Dimension.Row ? IntVector2.up : IntVector2.right;
				grid.Initialize(grid.size + sizeDiff);
				viewFactory.CreateBoardView(grid.size, grid);
				return true;
			}
			return false;
		} 
		
		/// <summary>
		/// Left empty because Paint already resized and redrew, so the base extend-and-shrink pass
		/// does not run for this brush.
		/// </summary>
		public override void UpdateGridAndView(List<IntVector2> lastPaintedPositions, bool deleteEmptyRowsAndColumns) { }
	}
}
