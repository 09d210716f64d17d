/*
 * Level-editor panel that lets the user choose a brush from a brush group and paint it onto the
 * board grid with touch, mouse, on-screen buttons and keyboard shortcuts. SetBrushGroup is the
 * entry point: it stores the group, runs the one-time setup if needed, refreshes the brush preview
 * and buttons, and shows or hides the whole panel. Each frame Update turns touch and mouse screen
 * points into grid cells. Paint records the cells the brush reports as changed, and FinishPainting
 * hands that list to the brush, clears it, raises a paint-ended event and refocuses the camera.
 * Sorting-layer fading is recomputed after every selection and stroke.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class BrushGroupPanel : MonoBehaviour
    {
        [SerializeField]
        Image brushImage;

        [SerializeField]
        Button previous;

        [SerializeField]
        Button next;

        [SerializeField]
        Button clear;

        [SerializeField]
        Button fillBoard;

        [SerializeField]
        Button clearBoard;

        [SerializeField]
        Toggle fadeOtherSortingLayersToggle;

        [SerializeField]
        Toggle deleteEmptyRowsAndColumnsToggle;

        [SerializeField]
        GameObject brushClearOverlay;

        [SerializeField]
        TextMeshProUGUI brushName;

        [SerializeField]
        BoardView boardView;

        [SerializeField]
        SpriteRenderer brushPreview;

        [SerializeField]
        GameObject brushPreviewClearOverlay;

        [Inject]
        ViewFactory viewFactory;

        [Inject]
        Round round;

        [Inject]
        LevelEditor levelEditor;

        [Inject]
        Events events;

        [Inject]
        Grid grid;

        [Inject]
        Configuration configuration;

        public BrushGroup brushGroup;

        /// <summary>
        /// Init can be reached from Awake or from SetBrushGroup, which may run first, so this flag
        /// stops injection and listener registration from happening twice.
        /// </summary>
        bool initalised;

        void Awake()
        {
            if (!initalised)
            {
                Init();
            }
        }

        void Init()
        {
            // Injection runs before the listeners are added, so the injected fields are set before
            // any handler can fire.
            Injector.Inject(this);

            previous.onClick.AddListener(HandlePreviousButtonClick);
            next.onClick.AddListener(HandleNextButtonClick);
            clear.onClick.AddListener(HandleClearButtonClick);
            fillBoard.onClick.AddListener(HandleFillBoardButtonClick);
            clearBoard.onClick.AddListener(HandleClearBoardButtonClick);

            fadeOtherSortingLayersToggle.onValueChanged.AddListener(
                HandleFadeOtherSortingLayers);

            initalised = true;
        }

        void OnEnable()
        {
            // Reapplies the stored group; with a null group, SetBrushGroup deactivates this object
            // again right away.
            SetBrushGroup(brushGroup);
            // Paired with the removal in OnDisable so the static pool event never calls a disabled
            // panel.
            Obj.onAddedToPool += HandleGameObjectAddedToPool;
        }

        void OnDisable()
        {
            Obj.onAddedToPool -= HandleGameObjectAddedToPool;
        }

        void HandleNextButtonClick()
        {
            if (brushGroup != null)
            {
                brushGroup.MoveNext();
                UpdateBrush();
            }
        }

        void HandlePreviousButtonClick()
        {
            if (brushGroup != null)
            {
                brushGroup.MovePrevious();
                UpdateBrush();
            }
        }

        public void UpdateBrush()
        {
            if (brushGroup != null)
            {
                brushImage.sprite = brushGroup.CurrentBrush.sprite;
                brushName.text = brushGroup.CurrentBrush.name;

                // The preview starts with the brush sprite and all previously parented preview
                // objects hidden; a brush with its own preview object replaces the sprite with
                // that object, moved under the preview with its local transform kept and centred
                // at zero.
                brushPreview.sprite = brushImage.sprite;
                foreach (Transform child in brushPreview.transform)
                {
                    child.gameObject.SetActive(false);
                }

                if (brushGroup.CurrentBrush.previewObject)
                {
                    brushPreview.sprite = null;
                    brushGroup.CurrentBrush.previewObject.transform.SetParent(brushPreview
                                                                               .transform,
                                                                               false);
                    brushGroup.CurrentBrush.previewObject.transform.localPosition =
                        Vector3.zero;
                    brushGroup.CurrentBrush.previewObject.SetActive(true);
                }

                brushPreviewClearOverlay.SetActive(brushGroup.CurrentBrush.isClearBrush);
                brushClearOverlay.SetActive(brushGroup.CurrentBrush.isClearBrush);

                // The clear-board button appears only when the group has a clear brush, which
                // HandleClearBoardButtonClick relies on to find one.
                clearBoard.gameObject.SetActive(brushGroup.brushes.Exists(b => b.isClearBrush));
            }
        }

        void HandleClearButtonClick()
        {
            SetBrushGroup(null);
        }

        void HandleFillBoardButtonClick()
        {
            // Edge rows and columns holding a spawner that faces the matching direction are left
            // unpainted so the fill does not cover them.
            var spawnerTop = grid.fields.SliceRow(0)
                                 .Any(e => e.IsSpawner() &&
                                           e.spawning.direction == Direction.Up);

            var spawnerBot = grid.fields.SliceRow(grid.size.y - 1)
                                 .Any(e => e.IsSpawner() &&
                                           e.spawning.direction == Direction.Down);

            var spawnerLeft = grid.fields.SliceColumn(0)
                                  .Any(e => e.IsSpawner() &&
                                            e.spawning.direction == Direction.Right);

            var spawnerRight = grid.fields.SliceColumn(grid.size.x - 1)
                                   .Any(e => e.IsSpawner() &&
                                             e.spawning.direction == Direction.Left);

            // An empty grid falls back to the editor size minus two; for an editor width of 10
            // this paints columns 0 to 7.
            var width = grid.size.x > 0
                ? grid.size.x
                : configuration.editor.width - 2;

            var height = grid.size.y > 0
                ? grid.size.y
                : configuration.editor.height - 2;

            // Example: a 9-row grid with a Down spawner on its last row and an Up spawner on row 0
            // gets height 8 and y starting at 1, so rows 1 to 7 are painted.
            if (grid.size.x > 0 && spawnerRight)
            {
                width--;
            }

            if (grid.size.y > 0 && spawnerBot)
            {
                height--;
            }

            for (var x = spawnerLeft ? 1 : 0; x < width; x++)
            {
                for (var y = spawnerTop ? 1 : 0; y < height; y++)
                {
                    Paint(new IntVector2(x, y));
                }
            }

            FinishPainting();
        }

        void HandleClearBoardButtonClick()
        {
            // The clear brush is selected only for the paint loop over every grid cell, and the
            // earlier index is restored before FinishPainting runs.
            var clearIndex = brushGroup.brushes.FindIndex(b => b.isClearBrush);
            var currentIndex = brushGroup.index;

            brushGroup.index = clearIndex;

            for (var x = 0; x < grid.size.x; x++)
            {
                for (var y = 0; y < grid.size.y; y++)
                {
                    Paint(new IntVector2(x, y));
                }
            }

            brushGroup.index = currentIndex;
            FinishPainting();
        }

        void HandleFadeOtherSortingLayers(bool value)
        {
            UpdateSortingLayerVisibility();
        }

        void HandleGameObjectAddedToPool(GameObject view)
        {
            viewFactory.UpdateSpriteLayerVisibilityToOriginalValues(view);
        }

        public void SetBrushGroup(BrushGroup selected)
        {
            brushGroup = selected;

            if (!initalised)
            {
                Init();
            }

            if (selected != null)
            {
                // Previous and next are only usable when there is more than one brush to cycle
                // through.
                previous.interactable = selected.brushes.Count > 1;
                next.interactable = selected.brushes.Count > 1;

                UpdateBrush();

                events.LevelEditorBrushGroupSelected(selected);
            }

            HandleFadeOtherSortingLayers(selected != null && fadeOtherSortingLayersToggle.isOn);

            brushImage.gameObject.SetActive(selected != null);
            brushPreview.gameObject.SetActive(selected != null);
            // Deactivating the panel when the group is null also triggers OnDisable, which removes
            // the pool listener.
            gameObject.SetActive(selected != null);

            UpdateSortingLayerVisibility();
        }

        /// <summary>
        /// Cells painted during the current stroke; Update checks it so each cell is painted at
        /// most once per stroke, and FinishPainting empties it.
        /// </summary>
        public List<IntVector2> lastPaintedGridPositions = new List<IntVector2>();

        void Update()
        {
            if (brushGroup == null)
            {
                return;
            }

            HandleKeyboardShortcuts();

            foreach (var touch in TouchInput.touches)
            {
                var gridPos = GridPositionForScreenPoint(touch.position);

                // Began and Moved paint each new valid cell; Ended finishes the stroke only if at
                // least one cell was recorded.
                if (touch.phase == TouchPhase.Began ||
                    touch.phase == TouchPhase.Moved)
                {
                    if (!lastPaintedGridPositions.Contains(gridPos) &&
                        IsValidGridPosition(gridPos))
                    {
                        Paint(gridPos);
                    }
                }

                if (touch.phase == TouchPhase.Ended && lastPaintedGridPositions.Count > 0)
                {
                    FinishPainting();
                }
            }

            if (Input.mousePresent)
            {
                var gridPos = GridPositionForScreenPoint(Input.mousePosition);

                // The preview follows the mouse and is shown only over cells inside the editor
                // bounds.
                brushPreview.gameObject.SetActive(IsValidGridPosition(gridPos));
                brushPreview.transform.localPosition = gridPos;

                // A sprite with its pivot at the origin would sit off-centre, so the preview is
                // shifted back half a cell and the clear overlay is moved to (0.5, 0.5, 0.5) to
                // stay over the cell.
                if (brushPreview.sprite && brushPreview.sprite.pivot == Vector2.zero)
                {
                    var pos = brushPreview.transform.localPosition;
                    pos.x -= 0.5f;
                    pos.y -= 0.5f;
                    brushPreview.transform.localPosition = pos;
                    brushPreviewClearOverlay.transform.localPosition = Vector3.one / 2;
                }
                else
                {
                    brushPreviewClearOverlay.transform.localPosition = Vector3.zero;
                }
            }
        }

        void Paint(IntVector2 pos)
        {
            // Only cells for which the brush's Paint returns true are recorded and later passed to
            // UpdateGridAndView.
            if (brushGroup.CurrentBrush.Paint(pos))
            {
                lastPaintedGridPositions.Add(pos);
            }
        }

        void FinishPainting()
        {
            brushGroup.CurrentBrush
                      .UpdateGridAndView(lastPaintedGridPositions,
                                         deleteEmptyRowsAndColumnsToggle.isOn);

            lastPaintedGridPositions.Clear();

            events.LevelEditorPaintEnded();
            boardView.FocusCameraOnBoard();

            UpdateSortingLayerVisibility();
        }

        void HandleKeyboardShortcuts()
        {
            // Shortcuts are skipped while text is being edited so typed characters do not change
            // the brush.
            if (InputMode.TextEditMode)
            {
                return;
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                brushGroup.MoveToLast();
                UpdateBrush();
            }

            var selectedIndex = TryGetSelectedIndex();

            // A released digit selects that brush index; index 3 needs at least four brushes,
            // otherwise the key is ignored.
            if (selectedIndex >= 0 && selectedIndex < brushGroup.brushes.Count)
            {
                brushGroup.index = selectedIndex;
                UpdateBrush();
            }

            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                HandlePreviousButtonClick();
            }

            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                HandleNextButtonClick();
            }
        }

        int TryGetSelectedIndex()
        {
            // Relies on Alpha0 to Alpha9 and Keypad0 to Keypad9 having consecutive KeyCode values;
            // top-row digits are checked first and the first released key wins, with -1 meaning
            // none.
            for (var i = (int)KeyCode.Alpha0; i <= (int)KeyCode.Alpha9; ++i)
            {
                if (Input.GetKeyUp((KeyCode)i))
                {
                    return i - (int)KeyCode.Alpha0;
                }
            }

            for (var i = (int)KeyCode.Keypad0; i <= (int)KeyCode.Keypad9; ++i)
            {
                if (Input.GetKeyUp((KeyCode)i))
                {
                    return i - (int)KeyCode.Keypad0;
                }
            }

            return -1;
        }

        void UpdateSortingLayerVisibility()
        {
            if (fadeOtherSortingLayersToggle.isOn && brushGroup != null)
            {
                // Only the first brush component decides the layer, so the current brush needs at
                // least one component.
                var brushLayerId = brushGroup.CurrentBrush.brushComponents[0]
                                             .layerIdForFadeSortingLayers;
                var sortingLayerId = GetSortingLayerIdForGridLayer(brushLayerId);
                viewFactory.UpdateSpriteLayerVisibility(sortingLayerId, null);
            }
            else
            {
                viewFactory.UpdateSpriteLayerVisibilityToOriginalValues(null);
            }
        }

        public int GetSortingLayerIdForGridLayer(int layerId)
        {
            // Any layer id not listed maps to the behind-fields sorting layer.
            switch (layerId)
            {
                case (int)Layer.Field:
                    return SortingLayerConstants.PuzzleCore_Fields;
                case (int)Layer.Item:
                    return SortingLayerConstants.PuzzleCore_Items;
                case (int)Layer.Cover:
                    return SortingLayerConstants.PuzzleCore_Covers;
                case (int)Layer.Flying:
                    return SortingLayerConstants.PuzzleCore_Flying;
                default:
                    return SortingLayerConstants.PuzzleCore_BehindFields;
            }
        }

        IntVector2 GridPositionForScreenPoint(Vector2 screenPos)
        {
            // The point goes from screen to world space through the board camera, then into the
            // board's local space, and is rounded to the nearest integer, so (2.4, 3.6) becomes
            // cell (2, 4).
            var screenPoint = boardView.boardCamera.ScreenToWorldPoint(screenPos);
            var point = boardView.transform.InverseTransformPoint(screenPoint);
            return new IntVector2(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y));
        }

        bool IsValidGridPosition(IntVector2 pos)
        {
            // Bounds come from the editor configuration, not the current grid size, so cells
            // outside the present grid can still be painted.
            return pos.x >= 0 && pos.y >= 0 && pos.x < configuration.editor.width
                   && pos.y < configuration.editor.height;
        }
    }
}
