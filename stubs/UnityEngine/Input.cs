// Stand-in for UnityEngine.Input. There is no keyboard, mouse or pad: the runner (or a test) sets their state
// with SetKey, SetMouseButton, mousePosition, SetAxis and inputString, and the frame loop makes the down/up edges.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>(), went_down = new HashSet<KeyCode>(), went_up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string typed = "", typed_now = "";
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent { get { return true; } }
        public static bool simulateMouseWithTouches { get; set; }
        public static int touchCount { get { return 0; } }
        public static string inputString { get { return typed_now; } }
        public static string[] joystick_names = new string[0];

        public static void SetKey(KeyCode k, bool down) { if (down) held.Add(k); else held.Remove(k); }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetAxis(string name, float v) { axes[name] = v; }
        public static void Type(string s) { typed += s; }

        internal static void BeginFrame()
        {
            went_down.Clear(); went_up.Clear();
            foreach (var k in held) if (!prev.Contains(k)) went_down.Add(k);
            foreach (var k in prev) if (!held.Contains(k)) went_up.Add(k);
            prev.Clear(); prev.UnionWith(held);
            typed_now = typed; typed = "";
        }
        internal static void EndFrame() { mouseScrollDelta = Vector2.zero; }
        internal static void Reset() { held.Clear(); prev.Clear(); went_down.Clear(); went_up.Clear(); axes.Clear(); typed = typed_now = ""; mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; }

        public static bool GetKey(KeyCode k) { return prev.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return went_down.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return went_up.Contains(k); }
        public static bool GetKey(string name) { return GetKey(Parse(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }
        static KeyCode Parse(string name)
        {
            switch (name) { case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow; case "space": return KeyCode.Space; case "return": case "enter": return KeyCode.Return; case "escape": return KeyCode.Escape; }
            // Names are matched against KeyCode member names and numbers, so Unity key names such
            // as "left shift" throw here, and "1" gives KeyCode value 1 rather than Unity's
            // Alpha1.
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }
        public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b); }
        public static bool anyKey { get { return prev.Count > 0; } }
        public static bool anyKeyDown { get { return went_down.Count > 0; } }

        // Axes: a value the runner set, else Horizontal/Vertical from the arrows, else 0.
        public static float GetAxisRaw(string name)
        {
            if (axes.TryGetValue(name, out var v)) return v;
            if (name == "Horizontal") return (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0);
            if (name == "Vertical") return (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0);
            if (name == "Mouse ScrollWheel") return mouseScrollDelta.y;
            return 0;
        }
        /// <summary>
        /// No smoothing here: Unity's GetAxis eases keyboard axes toward their target, while this
        /// returns the raw value.
        /// </summary>
        public static float GetAxis(string name) { return GetAxisRaw(name); }
        public static bool GetButton(string name) { return GetAxisRaw(name) != 0; }
        /// <summary>
        /// Always false here, as is GetButtonUp; Unity reports the frame a button was pressed or
        /// released.
        /// </summary>
        public static bool GetButtonDown(string name) { return false; }
        public static bool GetButtonUp(string name) { return false; }
        public static string[] GetJoystickNames() { return joystick_names.ToArray(); }
        public static void ResetInputAxes() { held.Clear(); axes.Clear(); }
    }
}
