using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>The touches of the current engine frame: read from the device (the mouse counting as finger 0 when
    /// there are no touches) or replayed from the event stream by <see cref="Engine"/>.</summary>
    public static class TouchInput
    {
        public static List<TouchItem> touches = new List<TouchItem>();

        static Vector2 lastMousePosition;

        public static void ReadDevice()
        {
            touches.Clear();
            if (Input.touchCount > 0)
            {
                for (var i = 0; i < Input.touchCount; i++)
                {
                    var touch = Input.GetTouch(i);
                    touches.Add(new TouchItem { id = touch.fingerId, position = touch.position, phase = touch.phase });
                }
                return;
            }

            if (!Input.mousePresent)
            {
                return;
            }

            Vector2 mousePosition = Input.mousePosition;
            TouchPhase phase;
            if (Input.GetMouseButtonDown(0)) phase = TouchPhase.Began;
            else if (Input.GetMouseButtonUp(0)) phase = TouchPhase.Ended;
            else if (Input.GetMouseButton(0)) phase = mousePosition != lastMousePosition ? TouchPhase.Moved : TouchPhase.Stationary;
            else if (Input.mouseScrollDelta != Vector2.zero) phase = TouchPhase.Stationary;
            else return;

            lastMousePosition = mousePosition;
            touches.Add(new TouchItem { id = 0, position = mousePosition, scrollDelta = Input.mouseScrollDelta, phase = phase });
        }
    }
}
