// Stand-in for Unity's Input and KeyCode: keys, named buttons, axes and the mouse, fed by the host through StandIn.Feed.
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
        // keys are kept under their KeyCode names, beside the named buttons ("Jump", "Fire1" …)
        internal static readonly HashSet<string> s_Held = new HashSet<string>(), s_Down = new HashSet<string>(), s_Up = new HashSet<string>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key.ToString()); }
        public static bool GetButton(string buttonName) { return s_Held.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return s_Down.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return s_Up.Contains(buttonName); }
        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (string k in StandIn.Feed.s_Tapped) { s_Held.Remove(k); s_Up.Add(k); }
            StandIn.Feed.s_Tapped.Clear();
        }

        internal static void Reset() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); StandIn.Feed.s_Tapped.Clear(); mousePosition = Vector3.zero; }
    }
}

namespace StandIn
{
    using System;
    using UnityEngine;

    /// <summary>The host's input feed: what the player presses. A name is a KeyCode name or a named button ("Jump").</summary>
    public static class Feed
    {
        internal static readonly HashSet<string> s_Tapped = new HashSet<string>();

        static string Name(string name) { return Enum.TryParse(name, true, out KeyCode k) ? k.ToString() : name; }

        /// <summary>Presses a key or button for one frame: down in the next frame, up in the one after.</summary>
        public static void Tap(string name) { KeyDown(name); s_Tapped.Add(Name(name)); }
        public static void KeyDown(string name) { if (Input.s_Held.Add(Name(name))) Input.s_Down.Add(Name(name)); }
        public static void KeyUp(string name) { if (Input.s_Held.Remove(Name(name))) Input.s_Up.Add(Name(name)); }
        public static void Axis(string name, float value) { Input.s_Axes[name] = value; }
        public static void Mouse(Vector3 position) { Input.mousePosition = position; }
    }
}
