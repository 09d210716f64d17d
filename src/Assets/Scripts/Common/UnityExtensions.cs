/*
 * Extension helpers for Unity objects: applying one layer to a whole transform hierarchy, mapping
 * a world position through a camera's viewport onto a canvas's world-space rectangle, locating
 * points and corners of a RectTransform in world or screen space, and building a slash-separated
 * hierarchy path. The GameObject layer overload forwards to the Transform one, and the canvas
 * mapping reuses GetViewportPosition.
 */
using UnityEngine;

namespace PuzzleCore
{

	public static class UnityExtensions
	{
		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			SetLayerRecursively(gameObject.transform, layer);
		}

		public static void SetLayerRecursively(this Transform transform, int layer)
		{
			transform.gameObject.layer = layer;
			for(int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i);
				child.gameObject.layer = layer;
				SetLayerRecursively(child, layer);
			}
		}

		/// <summary>
		/// The viewport point is first scaled into the camera's own sub-rect, then spread across
		/// the canvas's world size around the canvas position. For example, viewport (0.5, 0.5)
		/// with a full-screen camera gives x = 0.5w - w/2 + pos.x, which is the canvas position.
		/// The result's z is always the canvas's z.
		/// </summary>
		public static Vector3 WorldToCanvasWorldSpace(this Canvas canvas, Vector3 worldPos, Camera camera)
		{
			if(camera == null) camera = Camera.main;
			var viewportPosition = GetViewportPosition(camera, worldPos);
			var canvasRect = canvas.GetComponent<RectTransform>();
			var worldCorners = new Vector3[4];
			canvasRect.GetWorldCorners(worldCorners);
			// Corner 0 is bottom-left and corner 2 is top-right, so their difference is the
			// canvas's world width and height.
			var canvasRectSize = worldCorners[2] - worldCorners[0];
			var cameraRectSize = camera.rect.max - camera.rect.min;
			viewportPosition = camera.rect.min + new Vector2(viewportPosition.x * cameraRectSize.x, viewportPosition.y * cameraRectSize.y);
			float x = viewportPosition.x * canvasRectSize.x - canvasRectSize.x / 2f + canvas.transform.position.x;
			float y = viewportPosition.y * canvasRectSize.y - canvasRectSize.y / 2f + canvas.transform.position.y;
			float z = canvas.transform.position.z;
			return new Vector3(x, y, z);
		}

		public static Vector3 GetViewportPosition(this Camera camera, Vector3 worldPos)
		{
			if(camera == null) camera = Camera.main;
			return camera.WorldToViewportPoint(worldPos);
		}

		public static Vector3 PositionToWorldSpace(this RectTransform rectTransform, Vector3[] corners = null)
		{
			return PositionToWorldSpace(rectTransform, Vector3.one / 2f, corners);
		}

		/// <summary>
		/// pivot is a per-axis fraction measured from the bottom-left corner, so the (0.5, 0.5,
		/// 0.5) passed by the other overload gives the center. Passing corners lets a caller reuse
		/// an array of at least four elements.
		/// </summary>
		public static Vector3 PositionToWorldSpace(this RectTransform rectTransform, Vector3 pivot, Vector3[] corners = null)
		{
			corners = corners ?? new Vector3[4];
			rectTransform.GetWorldCorners(corners);

			var size = corners[2] - corners[0];
			return corners[0] + new Vector3(size.x * pivot.x, size.y * pivot.y, size.z * pivot.z);
		}

		public static Vector3[] GetWorldToUIScreenCorners(RectTransform target, Camera camera, Vector3[] result = null)
		{
			result = result ?? new Vector3[4];
			target.GetWorldCorners(result);

			for(int i = 0; i < 4; i++)
			{
				// Each world corner is replaced in place by its screen-pixel position as seen
				// through the given camera.
				result[i] = RectTransformUtility.WorldToScreenPoint(camera, result[i]);
			}
			return result;
		}

		public static string GetPath(this Transform transform)
		{
			if(transform == null)
			{
				return null;
			}
			// The path is built recursively from the root down, so a root named Root gives "/Root"
			// and its child gives "/Root/Child". The leading slash comes from the empty parent
			// path.
			var parentPath = transform.parent != null ? GetPath(transform.parent) : string.Empty;
			return parentPath + "/" + transform.name;
		}
	}
}
