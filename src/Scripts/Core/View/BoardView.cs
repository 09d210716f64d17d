/*
 * Frames the board with an orthographic camera and manages the container that board entities live
 * under. It also dims sprites by sorting layer, maps screen points to grid cells, passes named
 * effects to child spawners and ticks registered views every frame. FocusCameraOnBoard reads
 * BoardBounds, widens it by inspector and event padding, then sizes and shifts the camera. Both
 * visibility methods share one cache of first-seen sprite alphas, which Clear empties along with
 * the entities and the focus flag.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace PuzzleCore
{
    public class BoardView : View
    {
        public static BoardView Instance { get; private set; }

        public enum BoardAnchor
        {
            Middle,
            Left,
            Right
        }

        // Constants
        const float CAMERA_DEPTH = -10.0f;
        const float FALLBACK_BOARD_SIZE = 8f;
        const float BOARD_PADDNING = 0.5f;

        [Inject]
        protected Round round;
        [Inject]
        protected Grid grid;
        [Inject]
        Events events;
        [Inject]
        CanvasView canvasView;

        // Outlets
        public Camera boardCamera;
        public GameObject entitiesContainer;
        public MeshFilter borderMeshFilter;
        public MeshFilter boardMeshFilter;
        [Tooltip("Focusing padding to not overlap with UI (in percent)")]
        public RectOffset viewPadding;
        [Tooltip("Minumum board size to zoom in on")]
        public Vector2 minimumZoomIn = new Vector2(4, 4);
        public BoardAnchor boardAnchor;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        protected virtual Bounds BoardBounds
        {
            get
            {
                // Without a mesh, setting max on an empty Bounds gives a box from the origin to
                // (8, 8).
                var bounds = boardMeshFilter.sharedMesh ? boardMeshFilter.sharedMesh.bounds : new Bounds { max = new Vector2(FALLBACK_BOARD_SIZE, FALLBACK_BOARD_SIZE) };
                // Half the shortfall per axis below minimumZoomIn, clamped at zero. A 2×6 mesh
                // with a 4×4 minimum gives (1, 0).
                var minimumBufferToZoomIn = new Vector3(
                    Mathf.Clamp(minimumZoomIn.x - bounds.size.x, 0, float.MaxValue), 
                    Mathf.Clamp(minimumZoomIn.y - bounds.size.y, 0, float.MaxValue)) * 0.5f;
                // Grows the box by half a unit on every side, one unit per axis in total.
                bounds.max += Vector3.one * 0.5f;
                bounds.min -= Vector3.one * 0.5f;
                // Middle splits the buffer over both sides. Left puts the whole shortfall past
                // max, so the board keeps its left edge, and Right puts it before min.
                switch (boardAnchor)
                {
                    case BoardAnchor.Middle:
                        bounds.max += minimumBufferToZoomIn;
                        bounds.min -= minimumBufferToZoomIn;
                        break;
                    case BoardAnchor.Left:
                        bounds.max += minimumBufferToZoomIn * 2;
                        break;
                    case BoardAnchor.Right:
                        bounds.min -= minimumBufferToZoomIn * 2;
                        break;
                }
                return bounds;
            }
        }

        /// <summary>
        /// Lets a BoardView stand wherever a GameObject is expected, yielding entitiesContainer
        /// rather than its own gameObject.
        /// </summary>
        public static implicit operator GameObject(BoardView boardView)
        {
            return boardView.entitiesContainer;
        }


        private EffectSpawner[] effectSpawners;

        void Start()
        {
            effectSpawners = GetComponentsInChildren<EffectSpawner>();
        }

        public bool isAnimatingIn { get; private set; }

        /// <summary>
        /// isAnimatingIn stays true from this call until the 0.5 s tween, started after a 0.2 s
        /// delay, completes.
        /// </summary>
        public void AnimateToCenter()
        {
            isAnimatingIn = true;
            transform.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.OutCubic).SetDelay(0.2f).OnComplete(() =>
            {
                isAnimatingIn = false;
            });
        }

        public void Clear()
        {
            originalSpriteAlphaValues.Clear();
            Obj.DestroyChildren(entitiesContainer);
            boardCameraHasFocused = false;
        }

        public bool boardCameraHasFocused { get; private set; }

        public void FocusCameraOnBoard()
        {
            var bounds = BoardBounds;

            // Padding is in percent of the bounds. With a width of 10 and a left padding of 5,
            // min.x moves by 0.5.
            var paddingPercentage = bounds.size / 100f;

            var eventsPadding = new RectOffset();
            events.AppendBoardPadding(eventsPadding);
            bounds.min -= Vector3.Scale(paddingPercentage,
                new Vector2(viewPadding.left + eventsPadding.left, viewPadding.bottom + eventsPadding.bottom));
            
            bounds.max += Vector3.Scale(paddingPercentage,
                new Vector2(viewPadding.right + eventsPadding.right, viewPadding.top + eventsPadding.top));

            // Turns the horizontal half extent into an orthographic size by dividing by the aspect
            // ratio. 8 units on a 1600×900 screen gives 4.5, and taking the larger value keeps
            // both axes in view.
            var halfWidth = bounds.extents.x / boardCamera.pixelWidth * boardCamera.pixelHeight;
            var halfHeight = bounds.extents.y;
            boardCamera.transform.localPosition = new Vector3(bounds.center.x, bounds.center.y, CAMERA_DEPTH);
            boardCamera.orthographicSize = Mathf.Max(halfHeight, halfWidth);
            // A world-space canvas camera gets the same size, so UI scale follows the board.
            if (canvasView.canvas.worldCamera != null)
            {
                canvasView.canvas.worldCamera.orthographicSize = boardCamera.orthographicSize;
            }

            // Spare horizontal half-width in world units once the height decides the size. A size
            // of 6, a halfWidth of 4.5 and a 16:9 aspect give 1.5 × 1.78 ≈ 2.67.
            var cutOff = (boardCamera.orthographicSize - halfWidth) * boardCamera.pixelWidth / boardCamera.pixelHeight;
            switch (boardAnchor)
            {
                case BoardAnchor.Left:
                    // Subtracting Vector3.left moves the camera right by cutOff, putting the board
                    // against the left screen edge. Right does the mirror.
                    boardCamera.transform.localPosition -= Vector3.left * cutOff;
                    break;
                case BoardAnchor.Right:
                    boardCamera.transform.localPosition -= Vector3.right * cutOff;
                    break;
            }

            events.FocusedCameraOnBoard();
            boardCameraHasFocused = true;
        }

        /// <summary>
        /// Maps renderer instance IDs to the alpha first seen. Entries only go away in Clear.
        /// </summary>
        private Dictionary<int, float> originalSpriteAlphaValues = new Dictionary<int, float>();

        /// <summary>
        /// Each renderer gets its cached alpha back. One not seen before caches its current alpha,
        /// so it stays unchanged.
        /// </summary>
        public void UpdateSortingLayerVisibilityToOriginalValues(GameObject root = null)
        {
            var spriteRenderers = (root ?? entitiesContainer).GetComponentsInChildren<SpriteRenderer>(true);
            for (var i = 0; i < spriteRenderers.Length; i++)
            {
                ReplaceColor(spriteRenderers[i], GetOriginalSpriteAlphaValue(spriteRenderers[i])); 
            }
        }

        /// <summary>
        /// showLayer is compared against sortingLayerID. Other sprites get half their cached alpha,
        /// so repeated calls never compound the dimming.
        /// </summary>
        public void UpdateSpriteLayerVisibility(int showLayer, GameObject root = null)
        {
            foreach (var element in (root ?? entitiesContainer).GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (element.sortingLayerID == showLayer)
                {
                    ReplaceColor(element, GetOriginalSpriteAlphaValue(element)); 
                }
                else
                {
                    ReplaceColor(element, GetOriginalSpriteAlphaValue(element) * 0.5f); 
                }
            }
        }

        public IntVector2 GridPositionForScreenPoint(Vector2 screenPos)
        {
            var worldPos = boardCamera.ScreenToWorldPoint(screenPos);
            var localPos = transform.InverseTransformPoint(worldPos);
            // Rounds the board-local point to the nearest integer cell, so (2.4, 3.6) gives (2,
            // 4).
            return new IntVector2(Mathf.RoundToInt(localPos.x), Mathf.RoundToInt(localPos.y));
        }

        private void ReplaceColor(SpriteRenderer spriteRenderer, float alpha)
        {
            var color = spriteRenderer.color;
            color.a = alpha;
            spriteRenderer.color = color;
        }

        private float GetOriginalSpriteAlphaValue(SpriteRenderer spriteRenderer)
        {
            var instanceID = spriteRenderer.GetInstanceID();
            if (!originalSpriteAlphaValues.ContainsKey(instanceID))
            {
                // Stores the alpha only on the first lookup. Later dimming reads this value, not
                // the current color.
                originalSpriteAlphaValues[instanceID] = spriteRenderer.color.a;
            }
            return originalSpriteAlphaValues[instanceID];
        }

        /// <summary>
        /// Every spawner gathered in Start whose effect string matches gets the call. If none
        /// matches, nothing happens.
        /// </summary>
        public void AddEffect(string effect, Vector3 position, Color color)
        {
            foreach (var effectSpawner in effectSpawners)
            {
                if (effectSpawner.effect == effect)
                {
                    effectSpawner.AddEffectAtPos(position, color);
                }
            }
        }


        /// <summary>
        /// The list is enumerated in Update, so adding or removing from inside OnUpdate makes that
        /// foreach throw.
        /// </summary>
        public void AddUpdatableView(IUpdatableView view)
        {
            updatableViews.Add(view);
        }

        public void RemoveUpdatableView(IUpdatableView view)
        {
            updatableViews.Remove(view);
        }

        private List<IUpdatableView> updatableViews = new List<IUpdatableView>();

        void Update()
        {
            // Views are ticked in registration order, once per frame.
            foreach (var updatableView in updatableViews)
            {
                updatableView.OnUpdate();
            }
        }
    }
}
