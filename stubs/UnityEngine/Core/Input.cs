// Stand-in for Unity's Input: keys, mouse, axes and buttons as held by the host (EngineHost.Set*); down/up edges are computed once per frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Input
    {
        // "Held" is what the host set; "now"/"prev" are the snapshots of this frame and the last one.
        static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>(), s_KeysNow = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>();
        static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>(), s_ButtonsNow = new HashSet<string>(), s_ButtonsPrev = new HashSet<string>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Vector3 s_MouseHeld, s_MouseNow, s_MousePrev;
        static bool s_MouseKnown;
        static Vector2 s_ScrollPending, s_Scroll;

        internal static void SetKey(KeyCode key, bool held) { if (held) s_KeysHeld.Add(key); else s_KeysHeld.Remove(key); }
        internal static void SetButton(string name, bool held) { if (held) s_ButtonsHeld.Add(name); else s_ButtonsHeld.Remove(name); }
        internal static void SetAxis(string name, float value) => s_Axes[name] = value;
        internal static void AddScroll(Vector2 delta) => s_ScrollPending += delta;

        internal static void SetMousePosition(Vector3 p)
        {
            s_MouseHeld = p;
            if (!s_MouseKnown) { s_MouseKnown = true; s_MouseNow = s_MousePrev = p; }
        }

        internal static void BeginFrame()
        {
            s_KeysPrev.Clear(); s_KeysPrev.UnionWith(s_KeysNow);
            s_KeysNow.Clear(); s_KeysNow.UnionWith(s_KeysHeld);
            s_ButtonsPrev.Clear(); s_ButtonsPrev.UnionWith(s_ButtonsNow);
            s_ButtonsNow.Clear(); s_ButtonsNow.UnionWith(s_ButtonsHeld);
            s_MousePrev = s_MouseNow;
            s_MouseNow = s_MouseHeld;
            s_Scroll = s_ScrollPending;
            s_ScrollPending = Vector2.zero;
        }

        internal static void ResetInput()
        {
            s_KeysHeld.Clear(); s_KeysNow.Clear(); s_KeysPrev.Clear();
            s_ButtonsHeld.Clear(); s_ButtonsNow.Clear(); s_ButtonsPrev.Clear();
            s_Axes.Clear();
            s_MouseHeld = s_MouseNow = s_MousePrev = Vector3.zero;
            s_MouseKnown = false;
            s_Scroll = s_ScrollPending = Vector2.zero;
        }

        // ---- keys
        public static bool GetKey(KeyCode key) => s_KeysNow.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_KeysNow.Contains(key) && !s_KeysPrev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_KeysNow.Contains(key) && s_KeysPrev.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool anyKey => s_KeysNow.Count > 0;
        public static bool anyKeyDown
        {
            get { foreach (var k in s_KeysNow) if (!s_KeysPrev.Contains(k)) return true; return false; }
        }

        // ---- mouse
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => s_MouseNow;
        public static Vector2 mouseScrollDelta => s_Scroll;
        /// <summary>
        /// Always true here, while Unity reports whether a mouse is actually present.
        /// </summary>
        public static bool mousePresent => true;

        // ---- axes: a value the host set wins; otherwise Unity's default Input Manager axes from keys and mouse.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out var v) && v != 0f) return v;
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return (s_MouseNow.x - s_MousePrev.x) * 0.1f;
                case "Mouse Y": return (s_MouseNow.y - s_MousePrev.y) * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
            }
            return 0f;
        }

        static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        // ---- buttons: a button the host holds, or Unity's default keys for it.
        public static bool GetButton(string buttonName) => ButtonHeld(buttonName, true);
        public static bool GetButtonDown(string buttonName) => ButtonHeld(buttonName, true) && !ButtonHeld(buttonName, false);
        public static bool GetButtonUp(string buttonName) => !ButtonHeld(buttonName, true) && ButtonHeld(buttonName, false);

        static bool ButtonHeld(string name, bool now)
        {
            var keys = now ? s_KeysNow : s_KeysPrev;
            if ((now ? s_ButtonsNow : s_ButtonsPrev).Contains(name)) return true;
            switch (name)
            {
                case "Fire1": return keys.Contains(KeyCode.LeftControl) || keys.Contains(KeyCode.Mouse0);
                case "Fire2": return keys.Contains(KeyCode.LeftAlt) || keys.Contains(KeyCode.Mouse1);
                case "Fire3": return keys.Contains(KeyCode.LeftShift) || keys.Contains(KeyCode.Mouse2);
                case "Jump": return keys.Contains(KeyCode.Space);
                case "Submit": return keys.Contains(KeyCode.Return) || keys.Contains(KeyCode.KeypadEnter) || keys.Contains(KeyCode.Space);
                case "Cancel": return keys.Contains(KeyCode.Escape);
                // Unity's default axes are buttons too: held while any of their keys is.
                case "Horizontal": return keys.Contains(KeyCode.A) || keys.Contains(KeyCode.D) || keys.Contains(KeyCode.LeftArrow) || keys.Contains(KeyCode.RightArrow);
                case "Vertical": return keys.Contains(KeyCode.W) || keys.Contains(KeyCode.S) || keys.Contains(KeyCode.UpArrow) || keys.Contains(KeyCode.DownArrow);
            }
            return false;
        }

        // Unity's key names ("a", "space", "left shift", "[1]", "mouse 0", "f1", ...).
        static KeyCode KeyFromName(string name)
        {
            var n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1)
            {
                char c = n[0];
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
                if (Enum.IsDefined(typeof(KeyCode), (int)c)) return (KeyCode)c;
            }
            if (n.Length == 3 && n[0] == '[' && n[2] == ']')
            {
                char c = n[1];
                if (c >= '0' && c <= '9') return KeyCode.Keypad0 + (c - '0');
                switch (c) { case '.': return KeyCode.KeypadPeriod; case '/': return KeyCode.KeypadDivide; case '*': return KeyCode.KeypadMultiply; case '-': return KeyCode.KeypadMinus; case '+': return KeyCode.KeypadPlus; }
            }
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "equals": return KeyCode.KeypadEquals;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "numlock": return KeyCode.Numlock;
                case "caps lock": return KeyCode.CapsLock;
                case "scroll lock": return KeyCode.ScrollLock;
            }
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int mb)) return KeyCode.Mouse0 + mb;
            if (n.StartsWith("joystick button ") && int.TryParse(n.Substring(16), out int jb)) return KeyCode.JoystickButton0 + jb;
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
