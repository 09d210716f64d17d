/*
 * Paints a panel by recoloring the vertices of a grid mesh laid over it. Initialize builds one
 * quad per cell, with the grid size taken from the screen's physical size and dpi. Each quad gets
 * its own four vertices, so cells change color independently, and each cell's bounds and vertex
 * indices are recorded. Paint finds the first cell that contains the touched world point and sets
 * its vertex colors, pushing them to the mesh when anything changed. With bleedEdges on, a cell
 * also recolors every neighbouring vertex that sits at one of its corners, up to twelve.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.experimental
{
    public class ScreenMeshPainting : BasePainting, IPaintable
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public Color startColor;
        public bool bleedEdges;
        private int _xCount;
        private int _yCount;
        private Vector3 _screenMin;
        private Vector3 _screenMax;
        private Vector2 _cellSize;
        private Mesh _screenMesh;
        private Color[] _colors;

        public int dpi = 10;

        public int Dpi
        {
            get { return dpi; }
            set { dpi = value; }
        }

        public Color StartColor
        {
            set { startColor = value; }
        }

        public bool BleedEdges
        {
            set { bleedEdges = value; }
        }

        public void SetImage(Sprite image)
        {
            // Shows the sprite's texture on the mesh and makes the panel's own Image transparent.
            meshRenderer.material.mainTexture = image.texture;
            var img = targetPanel.GetComponent<Image>();
            img.color = Color.clear;
        }

        public void Clear()
        {
            if (_screenMesh != null)
            {
                Destroy(_screenMesh);
            }

            _screenCells.Clear();
            _colors = null;
            // Mesh, cells and colors are all dropped here, and Initialize rebuilds them.
            Resources.UnloadUnusedAssets();
        }

        public float GetMinCellSize()
        {
            return Mathf.Min(_cellSize.x, _cellSize.y);
        }

        public void Initialize()
        {
            _screenMesh = new Mesh();
            _screenMesh.name = "_screenMesh";
            _screenCells.Clear();
            _xCount = GetScreenSubdivX(dpi);
            _yCount = GetScreenSubdivY(dpi);
            GetScreenWorldBounds(out _screenMin, out _screenMax);

            var width = _screenMax.x - _screenMin.x;
            var height = _screenMax.y - _screenMin.y;
            var w2 = 0.5f * width;
            var h2 = 0.5f * height;
            // cx and cy are the panel center. Each vertex is placed as an offset from it, which
            // works out to min plus fraction times size.
            var cx = w2 + _screenMin.x;
            var cy = h2 + _screenMin.y;

            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            var colors = new List<Color>();

            for (var y = 0; y < _yCount; y++)
            {
                for (var x = 0; x < _xCount; x++)
                {
                    // The cell fractions also serve as UVs; for example, cell x=2 of 10 spans 0.2
                    // to 0.3 of the width and texture.
                    var sx0 = (float) x / (float) _xCount;
                    var sx1 = (float) (x + 1) / (float) _xCount;
                    var sy0 = (float) y / (float) _yCount;
                    var sy1 = (float) (y + 1) / (float) _yCount;
                    // Each quad stores its vertices as bottom-left, top-left, top-right,
                    // bottom-right, and vc is the index of the first.
                    var vc = vertices.Count;
                    vertices.Add(new Vector3(sx0 * width - w2 + cx, sy0 * height - h2 + cy, 0f));
                    vertices.Add(new Vector3(sx0 * width - w2 + cx, sy1 * height - h2 + cy, 0f));
                    vertices.Add(new Vector3(sx1 * width - w2 + cx, sy1 * height - h2 + cy, 0f));
                    vertices.Add(new Vector3(sx1 * width - w2 + cx, sy0 * height - h2 + cy, 0f));
                    uv.Add(new Vector2(sx0, sy0));
                    uv.Add(new Vector2(sx0, sy1));
                    uv.Add(new Vector2(sx1, sy1));
                    uv.Add(new Vector2(sx1, sy0));
                    // The diagonal alternates in a checkerboard: cells whose x and y are both even
                    // or both odd split one way, and the other cells split the other way.
                    if (x % 2 == 0)
                    {
                        if (y % 2 == 0)
                        {
                            TriangulateRight(triangles, vc);
                        }
                        else
                        {
                            TriangulateLeft(triangles, vc);
                        }
                    }
                    else
                    {
                        if (y % 2 == 0)
                        {
                            TriangulateLeft(triangles, vc);
                        }
                        else
                        {
                            TriangulateRight(triangles, vc);
                        }
                    }

                    colors.Add(startColor);
                    colors.Add(startColor);
                    colors.Add(startColor);
                    colors.Add(startColor);
                    // Top-right minus bottom-left gives the cell size. All cells are the same
                    // size, so _cellSize ends up holding that value.
                    var cellSize = vertices[vc + 2] - vertices[vc];
                    var center = vertices[vc] + 0.5f * cellSize;
                    _cellSize = new Vector2(Mathf.Abs(cellSize.x), Mathf.Abs(cellSize.y));
                    var screenCell = new ScreenCell()
                    {
                        bounds = new Bounds(center, _cellSize),
                        vertexColorIndices = new List<int> {vc, vc + 1, vc + 2, vc + 3}
                    };
                    AddBleedingEdges(screenCell, x, y, vc);
                    _screenCells.Add(screenCell);
                }
            }

            _screenMesh.vertices = vertices.ToArray();
            _screenMesh.uv = uv.ToArray();
            _screenMesh.triangles = triangles.ToArray();
            _colors = colors.ToArray();
            _screenMesh.colors = _colors;
            _screenMesh.RecalculateNormals();
            _screenMesh.UploadMeshData(false);
            meshFilter.sharedMesh = _screenMesh;
        }

        /// <summary>
        /// Splits the quad along the diagonal from bottom-left to top-right.
        /// </summary>
        private void TriangulateRight(List<int> triangles, int t0)
        {
            triangles.Add(t0);
            triangles.Add(t0 + 1);
            triangles.Add(t0 + 2);
            triangles.Add(t0 + 2);
            triangles.Add(t0 + 3);
            triangles.Add(t0);
        }

        /// <summary>
        /// Splits the quad along the diagonal from top-left to bottom-right.
        /// </summary>
        private void TriangulateLeft(List<int> triangles, int t0)
        {
            triangles.Add(t0);
            triangles.Add(t0 + 1);
            triangles.Add(t0 + 3);
            triangles.Add(t0 + 1);
            triangles.Add(t0 + 2);
            triangles.Add(t0 + 3);
        }

        public void StartPaint(Vector2 screenPoint, Color color)
        {
            Paint(screenPoint, color, true);
        }

        public void Paint(Vector2 screenPoint, Color color, bool apply)
        {
            var worldPoint = ScreenToWorld(screenPoint);
            var modified = false;
            // The scan stops at the first cell that contains the point, so a point on a shared
            // border paints only one cell. A point outside every cell changes nothing.
            foreach (var screenCell in _screenCells)
            {
                if (!screenCell.bounds.Contains(worldPoint)) continue;
                foreach (var t in screenCell.vertexColorIndices)
                {
                    // A change counts only when a color differs, so painting an already painted
                    // cell skips the mesh update.
                    if (_colors[t] == color) continue;
                    _colors[t] = color;
                    modified = true;
                }

                break;
            }

            // With apply false, new colors stay in _colors until ApplyColors runs.
            if (modified && apply)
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
            _screenMesh.colors = _colors;
        }
        
        private void AddBleedingEdges(ScreenCell screenCell, int x, int y, int t0)
        {
            if (!bleedEdges) return;
            // Quads are stored row by row at 4 vertices each, so the left neighbour starts at t0-4
            // and the cell below at t0-4*_xCount. With _xCount 10, cell (3,2) starts at 92, and
            // its left neighbour's vertices 2 and 3 are 90 and 91.
            if (x > 0)
            {
                screenCell.vertexColorIndices.Add(t0 - 0 - 4 + 2);
                screenCell.vertexColorIndices.Add(t0 - 0 - 4 + 3);
                if (y > 0)
                {
                    screenCell.vertexColorIndices.Add(t0 - 4 * _xCount - 4 + 2);
                }
                if(y < _yCount - 1)
                {
                    screenCell.vertexColorIndices.Add(t0 + 4 * _xCount - 4 + 3);
                }
            }
            if (x < _xCount - 1)
            {
                screenCell.vertexColorIndices.Add(t0 + 4 + 1);
                screenCell.vertexColorIndices.Add(t0 + 4 + 0);
                if (y > 0)
                {
                    screenCell.vertexColorIndices.Add(t0 - 4 * _xCount + 4 + 1);
                }
                if(y < _yCount - 1)
                {
                    screenCell.vertexColorIndices.Add(t0 + 4 * _xCount + 4);
                }
            }
            if (y > 0)
            {
                screenCell.vertexColorIndices.Add(t0 - 4 * _xCount + 1);
                screenCell.vertexColorIndices.Add(t0 - 4 * _xCount + 2);
            }
            if (y < _yCount - 1)
            {
                screenCell.vertexColorIndices.Add(t0 + 4 * _xCount + 0);
                screenCell.vertexColorIndices.Add(t0 + 4 * _xCount + 3);
            }
        }
    }
}
