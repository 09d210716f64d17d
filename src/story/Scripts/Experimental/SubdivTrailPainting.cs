/*
 * Records a painted stroke as a polyline on a LineRenderer, accepting a touch point only when it
 * falls inside a grid of world-space cells that covers the screen. Initialize must run first: it
 * builds the grid and fixes the renderer's point count. Each Paint marks the cell it hits, appends
 * the point and, when asked, pushes all points to the renderer through ApplyColors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PuzzleCore;

namespace alsanor.switchcraft.experimental
{
    public class SubdivTrailPainting : BasePainting, IPaintable
    {
        public LineRenderer lineRenderer;
        private List<Vector3> _positions = new List<Vector3>();
        private Vector2 _cellSize;
        private const int MAX_POINTS = 10000;
        public int Dpi { get; set; }

        public Color StartColor { get; set; }

        public bool BleedEdges { get; set; }

        public void SetImage(Sprite image)
        {
        }

        public void Clear()
        {
            // The renderer stays hidden until the next Paint enables it, so an empty trail is
            // never drawn.
            lineRenderer.enabled = false;
            _positions.Clear();
            _screenCells.Clear();

            ApplyColors();
        }

        public void Initialize()
        {
            lineRenderer.positionCount = MAX_POINTS;
            var countX = GetScreenSubdivX(Dpi);
            var countY = GetScreenSubdivY(Dpi);

            Vector3 min, max;
            GetScreenWorldBounds(out min, out max);

            var width = max.x - min.x;
            var height = max.y - min.y;
            var w2 = 0.5f * width;
            var h2 = 0.5f * height;
            // Cells split the screen bounds evenly. For example, a width of 10 with countX 5 gives
            // cells 2 wide, and the first cell is centred at min.x + 1.
            _cellSize = new Vector2(width / countX, height / countY);
            for (var y = 0; y < countY; y++)
            {
                for (var x = 0; x < countX; x++)
                {
                    var pos = new Vector3(min.x + x * _cellSize.x + 0.5f * _cellSize.x,
                        min.y + y * _cellSize.y + 0.5f * _cellSize.y, 0f);
                    var screenCell = new ScreenCell() {bounds = new Bounds(pos, _cellSize)};
                    _screenCells.Add(screenCell);
                }
            }
            
            lineRenderer.enabled = false;
        }

        public float GetMinCellSize()
        {
            return Mathf.Min(_cellSize.x, _cellSize.y);
        }

        public void StartPaint(Vector2 screenPoint, Color color)
        {
            Paint(screenPoint, color, true);
        }

        public void Paint(Vector2 screenPoint, Color color, bool apply)
        {
            if (!lineRenderer.enabled)
            {
                lineRenderer.enabled = true;
            }
            var worldPoint = ScreenToWorld(screenPoint);
            foreach (var screenCell in _screenCells)
            {
                // A point outside every cell is dropped. On a shared edge, only the first matching
                // cell is marked.
                if (!screenCell.bounds.Contains(worldPoint)) continue;
                screenCell.marked = true;
                _positions.Add(worldPoint);
                break;
            }

            if (apply)
            {
                ApplyColors();
            }
        }

        public void EndPaint(Vector2 screenPoint, Color color)
        {
            Paint(screenPoint, color, true);
        }

        public void ApplyColors()
        {
            // Unused slots repeat the last point, so the surplus collapses onto the stroke's end.
            // With no points, LastOrDefault yields Vector3.zero.
            for (var index = 0; index < lineRenderer.positionCount; index++)
            {
                Vector3 position;
                if (index < _positions.Count)
                {
                    position = _positions[index];
                }
                else
                {
                    position = _positions.LastOrDefault();
                }
                lineRenderer.SetPosition(index, position);
            }
        }
    }
}
