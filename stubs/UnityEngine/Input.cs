// Stand-in for the Unity engine: Input, fed by the player loop's typed commands.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's key codes are kept, at Unity's values. Keys such as Home, End or the
    /// keypad are absent.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> downNext = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> upNext = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static float scroll;
        static Vector2 mouseDelta, moveNext;

        public static Vector3 mousePosition { get; private set; }

        internal static void Press(KeyCode key, bool down)
        {
            (down ? downNext : upNext).Add(key);
        }

        internal static void MoveMouse(float x, float y)
        {
            moveNext += new Vector2(x - mousePosition.x, y - mousePosition.y);
            mousePosition = new Vector3(x, y, 0);
        }

        // The changes typed since the last frame become this frame's downs and ups.
        internal static void BeginFrame()
        {
            pressed.Clear();
            released.Clear();
            foreach (var k in downNext) { pressed.Add(k); held.Add(k); }
            foreach (var k in upNext) { released.Add(k); held.Remove(k); }
            downNext.Clear();
            upNext.Clear();
            mouseDelta = moveNext;
            moveNext = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // The project's input axes: WASD and the arrows, the mouse's movement and wheel; `axis` overrides.
        public static float GetAxisRaw(string axisName)
        {
            float v;
            if (axes.TryGetValue(axisName, out v) && v != 0) return v;
            switch (axisName)
            {
                case "Horizontal":
                case "Horizontalwasd":
                    return Pair(KeyCode.D, KeyCode.A) + Pair(KeyCode.RightArrow, KeyCode.LeftArrow);
                case "Vertical":
                case "Verticalwasd":
                    return Pair(KeyCode.W, KeyCode.S) + Pair(KeyCode.UpArrow, KeyCode.DownArrow);
                case "Mouse X":
                    return mouseDelta.x * 0.1f;
                case "Mouse Y":
                    return mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel":
                    return scroll;
            }
            // An axis name not listed here gives 0, while Unity throws an ArgumentException for an
            // axis that is not set up.
            return 0;
        }

        /// <summary>
        /// Unity smooths keyboard axes in GetAxis by the axis's sensitivity and gravity. Here
        /// GetAxis returns the raw value at once.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        static float Pair(KeyCode positive, KeyCode negative) { return (GetKey(positive) ? 1 : 0) - (GetKey(negative) ? 1 : 0); }
    }
}
