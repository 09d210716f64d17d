/*
 * Provides a test bench for painting techniques. UI controls for technique, dpi, edge bleed, mesh
 * color, paint color, image and rebuild each adjust the active painter, and pointer drags paint on
 * it. SwitchPaintingTechnique picks the painter, resets its settings to the defaults, then clears
 * and rebuilds it. BuildScreenMesh initializes the painter and caches its smallest cell size as
 * the sampling step for drags.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace alsanor.switchcraft.experimental
{
    public class DrawSymbolTestScene : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [System.Serializable]
        public enum PaintingChoice
        {
            screenMesh,
            subdivTrails,
            textureMask
        }

        public PaintingChoice paintingChoice;
        public ScreenMeshPainting screenMeshPainting;
        public SubdivTrailPainting subdivTrailPainting;

        public Color painColor;

        public TMP_Dropdown paintingTechDropdown;
        public Slider dpiSlider;
        public TextMeshProUGUI dpiValue;
        public Toggle bleedToggle;
        public TMP_Dropdown meshColorDropdown;
        public Button rebuildButton;
        public TMP_Dropdown paintColorDropdown;
        public TMP_Dropdown imagesDropdown;

        public PaintColor[] colors;
        public Sprite[] Images;

        /// <summary>
        /// The upper end of the slider-to-dpi mapping; the slider's 0 to 1 range becomes 1 to
        /// MAX_DPI.
        /// </summary>
        private float MAX_DPI = 12;
        private IPaintable _paintable;
        private Vector2 _lastDragPosition;
        /// <summary>
        /// Refreshed on every rebuild; OnDrag uses it as the spacing for filling in long pointer
        /// moves.
        /// </summary>
        private float _stepSize;

        protected void Start()
        {
            // Runs first so _paintable is assigned before any control listener below can write to
            // it.
            SwitchPaintingTechnique();

            var choices = EnumUtils.GetNames<PaintingChoice>();
            paintingTechDropdown.value = (int) paintingChoice;

            paintingTechDropdown.options = choices.Select(choice => new TMP_Dropdown.OptionData(choice)).ToList();
            paintingTechDropdown.onValueChanged.AddListener((int value) =>
            {
                paintingChoice = (PaintingChoice) value;
                SwitchPaintingTechnique();
            });

            dpiSlider.value = 0;
            dpiValue.text = "1";
            dpiSlider.onValueChanged.AddListener(value =>
            {
                // The slider value is lerped from 1 to MAX_DPI and rounded: 0.25 gives 1 + 11 ×
                // 0.25 = 3.75, which rounds to 4.
                _paintable.Dpi = Mathf.RoundToInt(Mathf.Lerp(1, MAX_DPI, value));
                dpiValue.text = _paintable.Dpi.ToString();
            });

            bleedToggle.onValueChanged.AddListener((value) => { _paintable.BleedEdges = value; });

            CreateColorPicker(meshColorDropdown, 0, value => { _paintable.StartColor = colors[value].color; });
            // Paint color starts at index 1 to match the paint dropdown's default. Mesh color
            // index 0 matches the StartColor set by SwitchPaintingTechnique, so colors needs at
            // least two entries.
            painColor = colors[1].color;
            CreateColorPicker(paintColorDropdown, 1, value => { painColor = colors[value].color; });

            // The image options carry only the sprite, with empty text.
            imagesDropdown.options = Images.Select(image => new TMP_Dropdown.OptionData(string.Empty, image)).ToList();
            imagesDropdown.onValueChanged.AddListener(value => { _paintable.SetImage(Images[value]); });

            imagesDropdown.value = 0;

            rebuildButton.onClick.AddListener(() =>
            {
                // Rebuild clears existing paint, then re-initializes the painter and recomputes
                // the step size.
                _paintable.Clear();
                BuildScreenMesh();
            });
        }

        private void SwitchPaintingTechnique()
        {
            switch (paintingChoice)
            {
                case PaintingChoice.screenMesh:
                    _paintable = screenMeshPainting;
                    screenMeshPainting.gameObject.SetActive(true);
                    subdivTrailPainting.gameObject.SetActive(false);
                    break;
                case PaintingChoice.subdivTrails:
                    _paintable = subdivTrailPainting;
                    screenMeshPainting.gameObject.SetActive(false);
                    subdivTrailPainting.gameObject.SetActive(true);
                    break;
            }

            // Resets the chosen painter to the scene defaults (dpi 1, first color, first image)
            // before clearing and rebuilding it.
            _paintable.Dpi = 1;
            _paintable.StartColor = colors[0].color;
            _paintable.SetImage(Images[0]);
            _paintable.Clear();
            BuildScreenMesh();
        }

        protected void OnDestroy()
        {
            // _paintable is first assigned in Start, so it can still be null if the object is
            // destroyed before Start runs.
            if (_paintable != null)
            {
                _paintable.Clear();
            }
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // Records the start point so the first OnDrag measures its delta from where the drag
            // began.
            _lastDragPosition = eventData.position;
            _paintable.StartPaint(eventData.position, painColor);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            //trying out another point interpolation for drawing, not sure if this produces better result
            Vector2 delta = eventData.position - _lastDragPosition;
            float deltaLength = delta.magnitude;
            // A move longer than one cell is filled with evenly spaced samples from the previous
            // position. With step 4 and a move of length 10, ceil(2.5) = 3 samples land at 0, 4
            // and 8 along the segment. Each sample is painted with the third argument false, and
            // ApplyColors is called once after the loop.
            if (deltaLength > _stepSize)
            {
                var sampleCount = Mathf.CeilToInt(deltaLength / _stepSize);
                var deltaNorm = delta.normalized;
                for (int i = 0; i < sampleCount; ++i)
                {
                    _paintable.Paint(deltaNorm * i * _stepSize + _lastDragPosition, painColor, false);
                }

                _paintable.ApplyColors();
            }
            else
            {
                // A move of at most one cell paints just the current pointer position.
                _paintable.Paint(eventData.position, painColor);
            }

            // Updated on every event so the next delta is measured from this one.
            _lastDragPosition = eventData.position;
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            _paintable.EndPaint(eventData.position, painColor);
        }

        private void BuildScreenMesh()
        {
            // The step size is read after Initialize, so drags are sampled with the cell size of
            // the rebuilt surface.
            _paintable.Initialize();
            _stepSize = _paintable.GetMinCellSize();
        }

        private void CreateColorPicker(TMP_Dropdown dropDown, int defaultSelect,
            UnityAction<int> onSelectColor)
        {
            // The color entries show only the swatch sprite. The listener is added before the
            // value is set, so selecting the default runs the callback whenever that changes the
            // dropdown's value.
            dropDown.options = colors.Select(color => new TMP_Dropdown.OptionData(string.Empty, color.colorSprite))
                .ToList();
            dropDown.onValueChanged.AddListener(onSelectColor);
            dropDown.value = defaultSelect;
        }
    }
}
