/*
 * Remembers a fluid path and draws it in the scene view as joined segments, mapping each point
 * from board-local to world space through the board view's transform.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class FluidPathGizmo : View
    {
        const float CELL_SIZE = 0.5f;

        [Inject]
        BoardView boardView;

        FluidPath path;

        public void ShowPath(FluidPath path, Color color)
        {
            this.path = path;
            path.Color = color;
        }

        protected void OnDrawGizmos()
        {
            Gizmos.color = path.Color;

            // A path with fewer than two points draws nothing.
            for (var i = 0; i < path.points.Count - 1; i++)
            {
                var p1 = boardView.transform.TransformPoint(path.points[i]);
                var p2 = boardView.transform.TransformPoint(path.points[i + 1]);
                Gizmos.DrawLine(p1, p2);
            }
        }
    }
}
