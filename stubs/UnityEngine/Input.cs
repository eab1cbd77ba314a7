// Part of the stand-in for the Unity engine: Input (state set by the Host, Down/Up lasting one frame), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), releaseNext = new HashSet<KeyCode>();
        internal static Vector3 mouse;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => mouse;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// Always zero and GetTouch ignores its index, whereas Unity counts real touches and throws
        /// on an index outside them.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => new Touch { phase = TouchPhase.Began, position = mouse };
        /// <summary>
        /// Always 0 for any name, whereas Unity reads configured axes and throws on an undefined
        /// axis name.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        /// <summary>
        /// Always Portrait, unlike Unity, which reports the device's actual orientation.
        /// </summary>
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Portrait;

        internal static void Set(KeyCode key, bool isDown)
        {
            if (isDown) { if (held.Add(key)) down.Add(key); releaseNext.Remove(key); }
            else if (held.Remove(key)) up.Add(key);
        }
        internal static void Press(KeyCode key) { Set(key, true); releaseNext.Add(key); }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in releaseNext) Set(k, false);
            releaseNext.Clear();
        }

        internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); releaseNext.Clear(); mouse = default; }
    }
}
