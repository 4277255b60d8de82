// Stand-in for UnityEngine.Input and KeyCode: key, mouse-button, pointer-position and touch-count state that
// the host sets (Input.SetKey, SetMouseButton, mousePosition, touchCount). A press or release counts as
// "Down"/"Up" for the one frame it happened in: the flags are cleared after each frame's LateUpdate (the
// host may also call Input.EndFrame itself).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        E = 101,
        M = 109,
        R = 114,
        S = 115,
        T = 116,
        UpArrow = 273,
        DownArrow = 274,
        PageUp = 280
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Released = new HashSet<KeyCode>();
        private static readonly bool[] MouseHeld = new bool[3];
        private static readonly bool[] MousePressed = new bool[3];

        static Input()
        {
            PlayerLoop.LateTick += EndFrame;
        }

        /// <summary>Screen pixels, origin bottom-left; set by the host.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Fingers on the screen; set by the host.</summary>
        public static int touchCount { get; set; }

        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>True while any key or mouse button is held.</summary>
        public static bool anyKey => Held.Count > 0 || Array.IndexOf(MouseHeld, true) >= 0;

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        public static bool GetKeyUp(KeyCode key) => Released.Contains(key);

        /// <summary>By the key's name: "a", "1", "space", "escape", "up", "down", "page up", or a KeyCode name.</summary>
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));

        public static bool GetMouseButton(int button) => MouseHeld[button];

        public static bool GetMouseButtonDown(int button) => MousePressed[button];

        /// <summary>The host's hook: a key goes down or up.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && Held.Add(key))
            {
                Pressed.Add(key);
            }
            else if (!down && Held.Remove(key))
            {
                Released.Add(key);
            }
        }

        /// <summary>The host's hook: a mouse button (0 left, 1 right, 2 middle) goes down or up.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (MouseHeld[button] == down)
            {
                return;
            }
            MouseHeld[button] = down;
            MousePressed[button] |= down;
        }

        /// <summary>Ends the frame's presses and releases.</summary>
        public static void EndFrame()
        {
            Pressed.Clear();
            Released.Clear();
            Array.Clear(MousePressed, 0, MousePressed.Length);
        }

        private static KeyCode KeyFromName(string name)
        {
            var key = (name ?? string.Empty).Trim().ToLowerInvariant();
            if (key.Length == 1 && key[0] >= '0' && key[0] <= '9')
            {
                return KeyCode.Alpha0 + (key[0] - '0');
            }
            switch (key)
            {
                case "space":
                    return KeyCode.Space;
                case "escape":
                    return KeyCode.Escape;
                case "up":
                    return KeyCode.UpArrow;
                case "down":
                    return KeyCode.DownArrow;
                case "page up":
                    return KeyCode.PageUp;
            }
            if (Enum.TryParse<KeyCode>(key, true, out var code))
            {
                return code;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
