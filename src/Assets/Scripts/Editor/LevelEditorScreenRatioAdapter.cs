/*
 * Keeps the brush panels fitted to the screen's shape. It starts from the canvas scaler's
 * reference ratio of width to height and checks the actual ratio every frame. When the ratio
 * changes, it moves the brush group panel vertically and resizes the brush list by the same height
 * difference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class LevelEditorScreenRatioAdapter : View
    {
        [Inject]
        Round round;

        [SerializeField]
        RectTransform brushGroupPanel;

        [SerializeField]
        RectTransform brushes;

        [SerializeField]
        BoardView boardView;

        [SerializeField]
        CanvasScaler canvasScaler;

        RectTransform canvasRect;
        float ratio;

        void Start()
        {
            ratio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
            canvasRect = canvasScaler.GetComponent<RectTransform>();
        }

        void Update()
        {
            var actualRatio = (float)Screen.width / Screen.height;
            if (ratio != actualRatio)
            {
                // This is the canvas height minus that height scaled by new ratio over old. For
                // example, height 1920 going from ratio 0.5625 to 0.75 gives 1920 - 2560 = -640.
                var heightDifference = canvasRect.sizeDelta.y -
                                       canvasRect.sizeDelta.y * (actualRatio / ratio);
                MoveAnchoredPositionVertically(brushGroupPanel, heightDifference);
                brushes.sizeDelta =
                    new Vector2(brushes.sizeDelta.x, brushes.sizeDelta.y + heightDifference);

                // Storing the new ratio applies each change once instead of every frame.
                ratio = actualRatio;
            }
        }

        void MoveAnchoredPositionVertically(RectTransform rectTransform, float gainedPoints)
        {
            var pos = rectTransform.anchoredPosition;
            pos.y += gainedPoints;
            rectTransform.anchoredPosition = pos;
        }
    }
}
