/*
 * In edit mode the board bounds span the whole grid, grown to at least the minimum zoom size;
 * otherwise they come from the base view. Both cases get half a cell of padding on every side.
 */
using UnityEngine;

namespace PuzzleCore
{
    [RegisterAs(typeof(BoardView))]
    public class LevelEditorBoardView : BoardView
    {
        [Inject]
        LevelEditor levelEditor;

        public bool HasScheduledAction;
        public bool HasMovingEntities;
        public bool didOrWillRemoveEntities;
        public bool HasArrivingEntities;
        public bool entitiesSettled;

        protected override Bounds BoardBounds
        {
            get
            {
                // For example, a 3x2 grid with a smaller minimumZoomIn gives min (-1,-1) and max
                // (3,2). After padding, the bounds run from (-1.5,-1.5) to (3.5,2.5).
                var bounds = levelEditor.inEditMode
                    ? new Bounds
                    {
                        max = Vector2
                            .Max(minimumZoomIn,
                                 new Vector2(grid.size.x,
                                             grid.size.y)),
                        min = -Vector2.one
                    }
                    : base.BoardBounds;
                var offset = new Vector3(0.5f, 0.5f);
                bounds.min -= offset;
                bounds.max += offset;

                return bounds;
            }
        }
    }
}
