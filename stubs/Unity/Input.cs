// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase: the keys and mouse of the frame, fed by a host or a
// test through UnityEngine.StandIn.Inputs; no finger touches the screen. A press or release seen between two frames
// is the next frame's GetKeyDown/GetKeyUp, for that frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Touch[] frameTouches = new Touch[0];

        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>Whether a mouse is there: once the host or a test has used one.</summary>
        public static bool mousePresent { get; internal set; }

        public static int touchCount => frameTouches.Length;
        public static Touch GetTouch(int index) => frameTouches[index];

        /// <summary>At the start of a frame: what was pressed and released since the last one.</summary>
        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(pressed);
            up = new HashSet<KeyCode>(released);
            pressed.Clear();
            released.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
            released.Clear();
            NextFrame();
            mousePosition = Vector3.zero;
            mousePresent = false;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The devices of the player: a host or a test presses keys and moves and presses the mouse between
    /// frames; the game reads them through Input in the next frame.</summary>
    public static class Inputs
    {
        public static void PressKey(KeyCode key)
        {
            if (Input.held.Add(key)) Input.pressed.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            if (Input.held.Remove(key)) Input.released.Add(key);
        }

        public static void MoveMouse(Vector2 position)
        {
            Input.mousePosition = position;
            Input.mousePresent = true;
        }

        public static void PressMouse(int button = 0)
        {
            Input.mousePresent = true;
            PressKey(KeyCode.Mouse0 + button);
        }

        public static void ReleaseMouse(int button = 0) => ReleaseKey(KeyCode.Mouse0 + button);
    }
}
