// Stand-in for the game engine (UnityEngine): Input, fed by the host or a test through the Set* members. The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Key state by name ("escape", "space", "a", "up"...), as GetKey(string) names keys.
        class Button { public bool held, pressed, released, down, up; }
        static readonly Dictionary<string, Button> keys = new Dictionary<string, Button>();
        static readonly Button[] mouse = { new Button(), new Button(), new Button() };
        static Vector3 m_mousePosition;
        static Touch[] pendingTouches, m_touches = new Touch[0];

        public static Vector3 mousePosition { get { return m_mousePosition; } }
        /// <summary>
        /// Only buttons 0 to 2 exist here, so a higher index fails with an index error, whereas
        /// Unity also reads mouse buttons above 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return mouse[button].held; }
        public static bool GetMouseButtonDown(int button) { return mouse[button].down; }
        public static bool GetMouseButtonUp(int button) { return mouse[button].up; }
        public static bool GetKey(KeyCode key) { return Key(Name(key)).held; }
        public static bool GetKeyDown(KeyCode key) { return Key(Name(key)).down; }
        public static bool GetKeyUp(KeyCode key) { return Key(Name(key)).up; }
        /// <summary>
        /// Any name is accepted here, and an unseen one adds an entry that reads as not held. Unity
        /// throws an ArgumentException for a key name it does not know.
        /// </summary>
        public static bool GetKey(string name) { return Key(name).held; }
        public static bool GetKeyDown(string name) { return Key(name).down; }
        public static bool GetKeyUp(string name) { return Key(name).up; }
        public static Touch[] touches { get { return (Touch[])m_touches.Clone(); } }
        public static int touchCount { get { return m_touches.Length; } }

        // ---- the driver's side ----
        public static void SetMousePosition(Vector3 position) { m_mousePosition = position; }
        public static void SetMouseButton(int button, bool down) { Set(mouse[button], down); }
        public static void SetKey(KeyCode key, bool down) { Set(Key(Name(key)), down); }
        /// <summary>The touches of the next frame. A Began touch turns Stationary after its frame; Ended/Canceled ones go away.</summary>
        public static void SetTouches(params Touch[] touches) { pendingTouches = touches ?? new Touch[0]; }

        static void Set(Button b, bool down)
        {
            if (down && !b.held) b.pressed = true;
            if (!down && b.held) b.released = true;
            b.held = down;
        }
        static Button Key(string name)
        {
            Button b;
            if (!keys.TryGetValue(name, out b)) keys[name] = b = new Button();
            return b;
        }
        static string Name(KeyCode k)
        {
            switch (k)
            {
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.RightArrow: return "right";
            }
            return k.ToString().ToLowerInvariant();
        }

        internal static void BeginFrame()
        {
            foreach (var b in keys.Values) Latch(b);
            foreach (var b in mouse) Latch(b);
            if (pendingTouches != null) { m_touches = pendingTouches; pendingTouches = null; }
            else
            {
                var next = new List<Touch>();
                foreach (var t in m_touches)
                {
                    if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                    var n = t;
                    if (n.phase == TouchPhase.Began || n.phase == TouchPhase.Moved) n.phase = TouchPhase.Stationary;
                    next.Add(n);
                }
                m_touches = next.ToArray();
            }
        }
        static void Latch(Button b)
        {
            b.down = b.pressed; b.up = b.released;
            b.pressed = b.released = false;
        }
        internal static void ResetState()
        {
            keys.Clear();
            foreach (var b in mouse) { b.held = b.pressed = b.released = b.down = b.up = false; }
            m_mousePosition = Vector3.zero;
            pendingTouches = null; m_touches = new Touch[0];
        }
    }
}
