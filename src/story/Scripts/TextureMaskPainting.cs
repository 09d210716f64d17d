/*
 * Configure must run first to set the camera and panel. Initialize then takes the panel's world
 * bounds, which ToCell uses to map world points into mask cells, so it must come before any
 * painting. A stroke is StartPaint, any number of Paint calls and then EndPaint; only EndPaint
 * evaluates the mask, so a verdict comes once per finished stroke. The mask is only ever set,
 * never unpainted, until ClearMask, which Initialize and Clear both call.
 */
using System;
using UnityEngine;

namespace alsanor.switchcraft
{
    /// <summary>
    /// The draw-symbol painting: strokes are rasterised into a mask of DrawSymbolAssets.SAMPLE_RESOLUTION squared
    /// cells over the target panel, with the brush's size. After each stroke the mask is compared with the
    /// symbol's validity map: too much paint on invalid cells loses, enough of the valid cells covered wins.
    /// </summary>
    public class TextureMaskPainting : BasePainting
    {
        /// <summary>
        /// The same size serves as width and height; cell (x, y) is stored at index y * SIZE + x.
        /// </summary>
        private const int SIZE = DrawSymbolAssets.SAMPLE_RESOLUTION;
        /// <summary>
        /// Used as the stamp size in cells when no brush prefab was instantiated.
        /// </summary>
        private const int DEFAULT_BRUSH_SIZE = 8;
        private const float GUIDE_ALPHA = 0.3f;

        public MeshRenderer symbolRenderer;
        public MeshRenderer magicRenderer;
        public MeshRenderer invalidAreaRenderer;
        public Color errorColor = Color.red;
        public bool ShowInvalidArea;

        public Action<float> OnWin;
        public Action<float> OnLoose;

        public int Dpi { get; set; }
        public DrawSymbolAssets DrawSymbolAssets { get; set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// One byte per cell: 0 is unpainted and 1 is painted.
        /// </summary>
        private readonly byte[] _mask = new byte[SIZE * SIZE];
        private TextureMaskBrush _brush;
        private Vector3 _min;
        private Vector3 _max;
        /// <summary>
        /// Null means the next Paint starts fresh instead of drawing a line from an earlier point.
        /// </summary>
        private Vector2? _lastScreenPoint;

        public void Configure(Camera camera, RectTransform target)
        {
            uiCamera = camera;
            targetPanel = target;
        }

        public void Initialize()
        {
            GetScreenWorldBounds(out _min, out _max);
            if (DrawSymbolAssets.brushPrefab != null)
            {
                _brush = Instantiate(DrawSymbolAssets.brushPrefab, transform).GetComponent<TextureMaskBrush>();
                // The brush is sized for the mask grid so that its extent matches the stamps.
                _brush.EvalBrushSize(_min, _max, SIZE, SIZE);
            }

            symbolRenderer.material.mainTexture = DrawSymbolAssets.symbol;
            symbolRenderer.material.color = new Color(1f, 1f, 1f, GUIDE_ALPHA);
            magicRenderer.material.mainTexture = DrawSymbolAssets.magicPatern;
            invalidAreaRenderer.material.mainTexture = DrawSymbolAssets.symbolInvalidMask;
            invalidAreaRenderer.enabled = ShowInvalidArea;
            IsInitialized = true;
            // Resets the error colour and drops any strokes from a previous attempt.
            AnimateError(false);
            ClearMask();
        }

        public void Clear()
        {
            if (_brush != null)
            {
                Destroy(_brush.gameObject);
                _brush = null;
            }
            IsInitialized = false;
            invalidAreaRenderer.enabled = false;
            ClearMask();
        }

        public void ClearMask()
        {
            Array.Clear(_mask, 0, _mask.Length);
            _lastScreenPoint = null;
            if (_brush != null)
            {
                _brush.Stop();
            }
        }

        public void StartPaint(Vector2 screenPoint, Color color)
        {
            // Cleared so the new stroke is not joined to where the last one ended.
            _lastScreenPoint = null;
            Paint(screenPoint, color, true);
        }

        /// <summary>Paints the stroke from the last point to this one, one stamp every 1/Dpi inch.</summary>
        public void Paint(Vector2 screenPoint, Color color, bool apply)
        {
            Vector2 from = _lastScreenPoint ?? screenPoint;
            // Max(1, Dpi) keeps an unset Dpi of 0 from dividing by zero. Example: at Screen.dpi
            // 320 and Dpi 40 the step is 8 px, so a 20 px move gives ceil(2.5) = 3 stamps at t =
            // 1/3, 2/3 and 1.
            float step = Screen.dpi / Mathf.Max(1, Dpi);
            int stamps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(from, screenPoint) / step));
            // Starting at i = 1 skips the from point, which the previous call already stamped; a
            // zero-length move still gets one stamp.
            for (int i = 1; i <= stamps; i++)
            {
                Stamp(ScreenToWorld(Vector2.Lerp(from, screenPoint, (float)i / stamps)));
            }
            _lastScreenPoint = screenPoint;

            if (apply && _brush != null)
            {
                Vector3 world = ScreenToWorld(screenPoint);
                // The brush moves to the point in local space and is told whether that cell is not
                // invalid; a point off the mask counts as invalid.
                _brush.Move(transform.InverseTransformPoint(world), GetValidity(world) != DrawSymbolAssets.INVALID);
            }
        }

        public void EndPaint(Vector2 screenPoint, Color color)
        {
            Paint(screenPoint, color, true);
            _lastScreenPoint = null;
            if (_brush != null)
            {
                _brush.Stop();
            }
            Evaluate();
        }

        public void AnimateError(bool isError)
        {
            magicRenderer.material.color = isError ? errorColor : Color.white;
        }

        public void ShowComplete()
        {
            symbolRenderer.material.color = Color.white;
            if (_brush != null)
            {
                _brush.Stop();
            }
        }

        private void Evaluate()
        {
            int painted = 0, paintedValid = 0, paintedInvalid = 0, valid = 0;
            for (int i = 0; i < _mask.Length; i++)
            {
                byte validity = DrawSymbolAssets.validityMap[i];
                if (validity == DrawSymbolAssets.VALID) valid++;
                if (_mask[i] == 0) continue;
                painted++;
                if (validity == DrawSymbolAssets.VALID) paintedValid++;
                if (validity == DrawSymbolAssets.INVALID) paintedInvalid++;
            }
            // With nothing painted, neither callback fires.
            if (painted == 0) return;

            float validRatio = valid > 0 ? (float)paintedValid / valid : 0f;
            // The losing test comes first, so overpainting loses even when coverage is high.
            // Example: 100 painted cells, 30 of them invalid, with looseAboveRatio 0.25 gives 0.3
            // and loses. Both callbacks receive the valid coverage ratio.
            if ((float)paintedInvalid / painted > DrawSymbolAssets.looseAboveRatio)
            {
                OnLoose?.Invoke(validRatio);
            }
            else if (validRatio > DrawSymbolAssets.winAboveRatio)
            {
                OnWin?.Invoke(validRatio);
            }
        }

        private void Stamp(Vector3 world)
        {
            Vector2 cell = ToCell(world);
            // The stamp radius is half the brush size and at least 1; a size of 8 gives radius 4,
            // which covers cells cx-4 to cx+4.
            int rx = Mathf.Max(1, (_brush != null ? _brush.x : DEFAULT_BRUSH_SIZE) / 2);
            int ry = Mathf.Max(1, (_brush != null ? _brush.y : DEFAULT_BRUSH_SIZE) / 2);
            int cx = Mathf.FloorToInt(cell.x), cy = Mathf.FloorToInt(cell.y);
            // The loops are clamped to the mask edges, so stamps near or past the panel border are
            // cut off.
            for (int y = Mathf.Max(0, cy - ry); y <= Mathf.Min(SIZE - 1, cy + ry); y++)
            {
                for (int x = Mathf.Max(0, cx - rx); x <= Mathf.Min(SIZE - 1, cx + rx); x++)
                {
                    // Offsets are scaled by the radii, so the test fills an ellipse when rx and ry
                    // differ.
                    float dx = (float)(x - cx) / rx, dy = (float)(y - cy) / ry;
                    if (dx * dx + dy * dy <= 1f) _mask[y * SIZE + x] = 1;
                }
            }
        }

        private byte GetValidity(Vector3 world)
        {
            Vector2 cell = ToCell(world);
            int x = Mathf.FloorToInt(cell.x), y = Mathf.FloorToInt(cell.y);
            // Cells outside the mask count as INVALID.
            return x < 0 || y < 0 || x >= SIZE || y >= SIZE ? DrawSymbolAssets.INVALID : DrawSymbolAssets.validityMap[y * SIZE + x];
        }

        /// <summary>The mask cell under a world point, row 0 at the bottom as in a texture.</summary>
        private Vector2 ToCell(Vector3 world)
        {
            // Example: a world x halfway between _min.x and _max.x maps to SIZE / 2.
            return new Vector2((world.x - _min.x) / (_max.x - _min.x) * SIZE, (world.y - _min.y) / (_max.y - _min.y) * SIZE);
        }
    }
}
