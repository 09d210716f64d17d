/*
 * Base class for level-editor brushes. Painting a cell is handed to every attached component, and
 * the brush reports whether any of them made a change. Afterwards UpdateGridAndView grows the grid
 * to reach entities placed outside it and, optionally, removes a row or column left empty at a
 * painted cell. It then rebuilds the board view. Dependencies are injected in the constructor.
 * UpdateEntityPosition keeps an entity's move target, float position and view in step and raises
 * an editor event with the old cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace PuzzleCore
{
	public abstract class ABrush
	{
		public string name;
		public Sprite sprite;
		public Color color;
		public GameObject previewObject;
		public List<ABrushComponent> brushComponents = new List<ABrushComponent>();
		public bool isClearBrush;

		[Inject] protected Grid grid;
		[Inject] protected Events events;
		[Inject] protected Round round;
		[Inject] protected ViewFactory viewFactory;
		[Inject] protected Pool pool;

		public ABrush(string name, Sprite sprite)
		{
			// Injection runs before any subclass constructor body, so the injected grid, round,
			// view factory and pool are already set when subclasses use them.
			Injector.Inject(this);
			this.name = name;
			this.sprite = sprite;
		}

		public void AddBrushComponents(params ABrushComponent[] brushComponents)
		{
			foreach(var component in brushComponents)
			{
				this.brushComponents.Add(component);
			}
		}

		public virtual bool Paint(IntVector2 gridPosition)
		{
			var firedChange = false;
			foreach(var brushComponent in brushComponents)
			{
				// The non-short-circuiting |= lets every component paint even after one reports a
				// change. The result is true if at least one did.
				firedChange |= brushComponent.Paint(gridPosition);
			}
			return firedChange;
		}

		public virtual void UpdateGridAndView(List<IntVector2> lastPaintedPositions, bool deleteEmptyRowsAndColumns)
		{
			grid.Update();
			
			var gridAdjusted = false;
			foreach(var gridPosition in lastPaintedPositions)
			{
				gridAdjusted |= ExtendGridIfNecessary(gridPosition);
				if(deleteEmptyRowsAndColumns)
				{
					gridAdjusted |= ShrinkGridIfNecessary(gridPosition);
				}
			}
			// The board view is rebuilt once, after all painted positions are handled, using the
			// grid's possibly changed size.
			viewFactory.CreateBoardView(grid.size, grid);
		}

		/// <summary>
		/// Grows only when the cell is outside the grid and a pool entity sits there. For example,
		/// on a 5x4 level an entity at (6,2) gives width max(5,7)=7 while height stays 4. The grid
		/// is then reinitialized at the level size.
		/// </summary>
		private bool ExtendGridIfNecessary(IntVector2 gridPosition)
		{
			if(!grid.IsValidPosition(gridPosition) && pool.entities.Find(e => e.gridPosition == gridPosition) != null)
			{
				round.currentLevel.width = Mathf.Max(round.currentLevel.width, gridPosition.x + 1);
				round.currentLevel.height = Mathf.Max(round.currentLevel.height, gridPosition.y + 1);
				grid.Initialize(round.currentLevel.size);
				return true;
			}
			return false;
		}

		private bool ShrinkGridIfNecessary(IntVector2 gridPosition)
		{
			// A column can be removed only when x lies inside the grid and its fields, items and
			// covers are all null. Rows follow the same rule for y, and one call may remove both.
			var shrinkHorizontal = gridPosition.x >= 0 && gridPosition.x < grid.size.x
				&& Enumerable.All(grid.fields.SliceColumn(gridPosition.x), e => e == null)
				&& Enumerable.All(grid.items.SliceColumn(gridPosition.x), e => e == null)
				&& Enumerable.All(grid.covers.SliceColumn(gridPosition.x), e => e == null);
			
			var shrinkVertical = gridPosition.y >= 0 && gridPosition.y < grid.size.y 
				&& Enumerable.All(grid.fields.SliceRow(gridPosition.y), e => e == null)
				&& Enumerable.All(grid.items.SliceRow(gridPosition.y), e => e == null)
				&& Enumerable.All(grid.covers.SliceRow(gridPosition.y), e => e == null);
			
			if(shrinkVertical || shrinkHorizontal)
			{
				var shrinkSizeDiff = IntVector2.zero;
				if(shrinkHorizontal)
				{
					shrinkSizeDiff.x = 1;
					foreach(var e in pool.entities)
					{
						// Entities past the removed column shift left by one to stay aligned with
						// the smaller grid. For example, with column 2 removed, an entity at x=4
						// moves to x=3.
						if(e.move.target.x > gridPosition.x)
						{
							UpdateEntityPosition(e, new IntVector2(e.move.target.x - 1, e.move.target.y), events);
						}
					}
				}
				if(shrinkVertical)
				{
					shrinkSizeDiff.y = 1;
					foreach(var e in pool.entities)
					{
						if(e.move.target.y > gridPosition.y)
						{
							UpdateEntityPosition(e, new IntVector2(e.move.target.x, e.move.target.y - 1), events);
						}
					}
				}
				if(shrinkSizeDiff != IntVector2.zero)
				{
					// Each dimension drops by at most one, so a 6x5 grid losing a column and a row
					// becomes 5x4.
					grid.Initialize(grid.size - shrinkSizeDiff);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Target and float position are set to the same cell. The view is refreshed only if one
		/// exists, and the event receives the previous target.
		/// </summary>
		public static void UpdateEntityPosition(Entity entity, IntVector2 pos, Events events)
		{
			var oldPosition = entity.move.target;
			entity.move.target = pos;
			entity.position = (Vector2)pos;
			if(entity.view)
			{
				entity.view.UpdateView();
			}
			events.LevelEditorUpdateEntityPosition(entity, oldPosition);
		}
	}
}
