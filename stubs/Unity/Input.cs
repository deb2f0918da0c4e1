// Stand-in for UnityEngine.Input and GUI.Button: they read only what the start program feeds through Engine, one frame at a time.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // Unity's key numbers for the keys the start program may press.
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.s_KeysDown.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return Engine.s_MouseDown.Contains(button); }
        public static bool GetMouseButton(int button) { return Engine.s_MouseHeld.Contains(button); }

        public static Vector3 mousePosition { get { return Engine.s_MousePosition; } }

        public static float GetAxis(string axisName)
        {
            return Engine.s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        // No touch screen is fed.
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }
    }

    public static class GUI
    {
        // True during the OnGUI pass when the start program clicked the button with this label.
        public static bool Button(Rect position, string text)
        {
            if (!Engine.s_InGui) return false;
            Engine.s_GuiButtonsDrawing.Add(text);
            return Engine.s_GuiClicks.Contains(text);
        }
    }
}

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<int> s_MouseDown = new HashSet<int>();
        internal static readonly HashSet<int> s_MouseHeld = new HashSet<int>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> s_GuiClicks = new HashSet<string>();
        internal static readonly List<string> s_GuiButtonsDrawing = new List<string>();
        internal static Vector3 s_MousePosition;
        internal static bool s_InGui;

        static readonly HashSet<KeyCode> s_QueuedKeys = new HashSet<KeyCode>();
        static readonly HashSet<int> s_QueuedMouse = new HashSet<int>();
        static readonly Dictionary<string, float> s_QueuedAxes = new Dictionary<string, float>();
        static readonly HashSet<string> s_QueuedGuiClicks = new HashSet<string>();
        static Vector3? s_QueuedMousePosition;

        // Labels GUI.Button drew in the last OnGUI pass.
        public static List<string> GuiButtonsDrawn = new List<string>();

        // Each takes effect for the next frame only: down (and a mouse button held) that frame.
        public static void PressKey(KeyCode key) { s_QueuedKeys.Add(key); }

        public static void PressMouseButton(int button, Vector2 position)
        {
            s_QueuedMouse.Add(button);
            s_QueuedMousePosition = new Vector3(position.x, position.y, 0f);
        }

        public static void SetAxis(string name, float value) { s_QueuedAxes[name] = value; }
        public static void ClickGuiButton(string label) { s_QueuedGuiClicks.Add(label); }

        static void BeginInputFrame()
        {
            s_KeysDown.Clear();
            s_KeysDown.UnionWith(s_QueuedKeys);
            s_QueuedKeys.Clear();

            s_MouseHeld.Clear();
            s_MouseDown.Clear();
            s_MouseDown.UnionWith(s_QueuedMouse);
            s_MouseHeld.UnionWith(s_QueuedMouse);
            s_QueuedMouse.Clear();
            if (s_QueuedMousePosition.HasValue) s_MousePosition = s_QueuedMousePosition.Value;
            s_QueuedMousePosition = null;

            s_Axes.Clear();
            foreach (KeyValuePair<string, float> a in s_QueuedAxes) s_Axes[a.Key] = a.Value;
            s_QueuedAxes.Clear();

            s_GuiClicks.Clear();
            s_GuiClicks.UnionWith(s_QueuedGuiClicks);
            s_QueuedGuiClicks.Clear();
        }

        // One-frame input is cleared; a held mouse button is let go at the next frame's start.
        static void EndInputFrame()
        {
            s_KeysDown.Clear();
            s_MouseDown.Clear();
            s_Axes.Clear();
            s_GuiClicks.Clear();
        }
    }
}
