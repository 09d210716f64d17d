/*
 * Paints onto a UI panel that is split into cells. It maps screen points to world points on the
 * panel plane through uiCamera, works out how many cells fit across and down the screen from a
 * dots-per-inch value, and reads the panel's world-space corners. Subclasses fill _screenCells,
 * and the editor draws their bounds as green wire boxes while ShowGizmos is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft
{
    
    public class BasePainting : MonoBehaviour
    {
        public Camera uiCamera;
        public RectTransform targetPanel;

        public bool ShowGizmos { get; set; }
        protected List<ScreenCell> _screenCells = new List<ScreenCell>();
        
        protected Vector3 ScreenToWorld(Vector2 pos)
        {
            Vector3 worldPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(targetPanel, pos, uiCamera, out worldPoint);
            return worldPoint;
        }
        
        /// <summary>
        /// The cell count is the physical screen size in inches times dpi, floored. For example,
        /// 1080 px at a screen dpi of 432 is 2.5 inches, so dpi 10 gives 25 cells.
        /// </summary>
        protected int GetScreenSubdivX(int dpi)
        {
            var inches = Screen.width / Screen.dpi;
            return Mathf.FloorToInt(dpi * inches);
        }

        protected int GetScreenSubdivY(int dpi)
        {
            var inches = Screen.height / Screen.dpi;
            return Mathf.FloorToInt(dpi * inches);
        }

        protected void GetScreenWorldBounds(out Vector3 min, out Vector3 max)
        {
            var corners = new Vector3[4];
            targetPanel.GetWorldCorners(corners);
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 span the panel.
            min = corners[0];
            max = corners[2];
        }

        private void OnDrawGizmos()
        {
            if (ShowGizmos)
            {
                foreach (var screenCell in _screenCells)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawWireCube(screenCell.bounds.center, screenCell.bounds.size);
                }
            }
        }

        /// <summary>
        /// One grid cell: its world bounds and the vertex color indices that change when the cell
        /// is painted.
        /// </summary>
        protected class ScreenCell
        {
            public Bounds bounds;
            public bool marked;
            public List<int> vertexColorIndices;
        }
    }
}
