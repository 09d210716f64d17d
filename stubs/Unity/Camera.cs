// Stand-in for UnityEngine.Camera, Canvas, CanvasGroup, RectTransformUtility and Matrix4x4 (kept, not computed):
// an orthographic camera that converts between screen, viewport and world points as Unity's does; canvases and
// canvas groups keep their values. Nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Matrix4x4 holds no numbers here, unlike Unity's 4x4 matrix, so projectionMatrix is only
    /// stored. Every Camera converts points as an orthographic one, whereas Unity's Camera is
    /// perspective unless orthographic is set.
    /// </summary>
    public struct Matrix4x4 { }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public Matrix4x4 projectionMatrix { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => Mathf.RoundToInt(TargetWidth * rect.width);
        public int pixelHeight => Mathf.RoundToInt(TargetHeight * rect.height);
        float HalfWidth => orthographicSize * pixelWidth / Math.Max(1, pixelHeight);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / HalfWidth * 0.5f + 0.5f, local.y / orthographicSize * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v) =>
            transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * HalfWidth, (v.y * 2 - 1) * orthographicSize, v.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(rect.x * TargetWidth + v.x * pixelWidth, rect.y * TargetHeight + v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(
            (position.x - rect.x * TargetWidth) / pixelWidth, (position.y - rect.y * TargetHeight) / pixelHeight, position.z));
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
            if (cam != null) worldPoint.z = rect.position.z;
            // Unity returns false when the screen ray misses the rectangle's plane; this stub
            // always returns true.
            return true;
        }
    }
}
