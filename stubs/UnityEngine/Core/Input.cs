// Stand-in for Unity's Input and KeyCode: keys, axes and the mouse, fed by the host through StandIn.Feed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Space = 32, Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, D = 100, E = 101, S = 115, W = 119, Escape = 27, Return = 13, LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in StandIn.Feed.s_Tapped) { s_Held.Remove(k); s_Up.Add(k); }
            StandIn.Feed.s_Tapped.Clear();
        }

        internal static void Reset() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); StandIn.Feed.s_Tapped.Clear(); mousePosition = Vector3.zero; }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>The host's input feed: what the player presses.</summary>
    public static class Feed
    {
        internal static readonly HashSet<KeyCode> s_Tapped = new HashSet<KeyCode>();

        /// <summary>Presses a key for one frame: down in the next frame, up in the one after.</summary>
        public static void Tap(KeyCode key) { KeyDown(key); s_Tapped.Add(key); }
        public static void KeyDown(KeyCode key) { if (Input.s_Held.Add(key)) Input.s_Down.Add(key); }
        public static void KeyUp(KeyCode key) { if (Input.s_Held.Remove(key)) Input.s_Up.Add(key); }
        public static void Axis(string name, float value) { Input.s_Axes[name] = value; }
        public static void Mouse(Vector3 position) { Input.mousePosition = position; }
    }
}
