/*
 * Sets a camera's viewport to the area a UI panel covers, once at Start. The panel's world corners
 * are measured against the view of the fullscreen orthographic camera, taken as centered on the
 * origin, and turned into viewport fractions from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.experimental
{
    [RequireComponent(typeof(Camera))]
    public class AdjustCameraToPanel : MonoBehaviour
    {
        public Camera fullscreenCamera;
        public Camera cameraToAdjust;
        public RectTransform targetPanel;

        protected void Start()
        {
            var corners = new Vector3[4];
            targetPanel.GetWorldCorners(corners);
            var min = corners[0];
            var max = corners[2];
            var screenAspect = (float) Screen.width / (float) Screen.height;
            var fullscreenHeight = (fullscreenCamera.orthographicSize * 2f);
            var fullscreenWidth = fullscreenHeight * screenAspect;
            var centerBL = new Vector2(-0.5f * fullscreenWidth, -0.5f * fullscreenHeight);
            // For example, a view 10 units wide and a panel from x -2.5 to 2.5 give a start of
            // (-2.5+5)/10 = 0.25 and a width of 0.5.
            var start = new Vector2(
                (min.x - centerBL.x) / fullscreenWidth,
                (min.y - centerBL.y) / fullscreenHeight);
            var size = new Vector2(
                (max.x - min.x) / fullscreenWidth,
                (max.y - min.y) / fullscreenHeight);
            
            cameraToAdjust.rect = new Rect(start, size);
        }
    }
}
