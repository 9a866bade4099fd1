// Stand-in for Unity's UnityEngine.Input: no devices; the player or a test presses keys and the mouse with Press/SetMousePosition (not Unity API), for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        // Not Unity API: a key (or KeyCode.Mouse0..2) goes down and up during the next frame's Update; cleared after it.
        public static void Press(KeyCode key)
        {
            down.Add(key);
            up.Add(key);
            EngineLoop.Frame -= Clear;
            EngineLoop.Frame += Clear;
        }

        // Not Unity API: moves the pointer (screen pixels from the bottom-left corner).
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        // For EngineLoop.Reset.
        internal static void ResetState() { Clear(); mousePosition = Vector3.zero; }

        static void Clear() { down.Clear(); up.Clear(); EngineLoop.Frame -= Clear; }
    }
}
