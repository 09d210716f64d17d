/*
 * Reads pixels from a render texture that rtCamera draws into. GrabFrame only stores the callback;
 * the next OnPostRender reads the region between _uvMin and _uvMax, passes its width, height and
 * pixels to the callback, and destroys the temporary texture. InitializeFrameWithUVOffset sets
 * that region and records its pixel size as OutputSize. StartRT and StopRT attach and detach the
 * render camera. ReleaseRT fills the texture with one color using the material copy made in Awake.
 */
using UnityEngine;

namespace alsanor.switchcraft
{
    [RequireComponent(typeof(Camera))]
    public class PaintableCameraFrameGrab : MonoBehaviour
    {
        public RenderTexture renderTexture;
        public Camera paintableCamera;
        public Camera rtCamera;
        public Material clearMaterial;
        private bool _frameGrab;
        private System.Action<int, int, Color[]> _onGrab;
        private Vector2 _uvMin;
        private Vector2 _uvMax;

        private Material _clearMaterial;

        public Vector2 OutputSize { get; private set; }

        public void Configure(Camera camera)
        {
            // Copying the projection makes the paintable camera frame the scene the same way as
            // the given camera.
            paintableCamera.projectionMatrix = camera.projectionMatrix;
        }
    
        public void InitializeFrameWithUVOffset(Vector2 uvMin, Vector2 uvMax, System.Action onframeGrabed)
        {
            _uvMin = uvMin;
            _uvMax = uvMax;
            GrabFrame((x, y, pixels) =>
            {
                OutputSize = new Vector2(x, y);
                onframeGrabed();
            });
        }

        public void ReleaseRT(Color blitColor)
        {
            rtCamera.targetTexture = null;
            renderTexture.DiscardContents();
            _clearMaterial.color = blitColor;
            Graphics.Blit(null, renderTexture, _clearMaterial, -1);
        }

        public void StartRT()
        {
            rtCamera.targetTexture = renderTexture;
            rtCamera.enabled = true;
        }

        public void StopRT()
        {
            rtCamera.targetTexture = null;
            rtCamera.enabled = false;
        }

        public void GrabFrame(System.Action<int, int, Color[]> onGrab)
        {
            _frameGrab = true;
            _onGrab = onGrab;
        }

        protected void Awake()
        {
            _clearMaterial = new Material(clearMaterial);
        }

        protected void OnDestroy()
        {
            RenderTexture.active = null;
            _onGrab = null;
            if (_clearMaterial != null)
            {
                Destroy(_clearMaterial);
            }
        }

        protected void OnPostRender()
        {
            if (_frameGrab == true)
            {
                _frameGrab = false;
                RenderTexture.active = renderTexture;
                // Region size in pixels: a texture 1024 wide with U from 0.25 to 0.75 gives a
                // width of 512.
                var x = Mathf.FloorToInt(renderTexture.width * (_uvMax.x - _uvMin.x));
                var y = Mathf.FloorToInt(renderTexture.height * (_uvMax.y - _uvMin.y));
                // ReadPixels reads from RenderTexture.active, which is set just above and cleared
                // after the copy.
                var frame = new Texture2D(x, y);
                frame.ReadPixels(
                    new Rect(
                        _uvMin.x * renderTexture.width,
                        _uvMin.y * renderTexture.height,
                        x,
                        y),
                    0, 0);
                frame.Apply();
                RenderTexture.active = null;
                _onGrab(x, y, frame.GetPixels());
                Destroy(frame);
            }
        }
    }
}
