// Stand-in for the Unity engine (UnityEngine.GUI, GUILayout, GUISkin, GUIStyle): immediate-mode
// buttons drawn in OnGUI. Nothing is drawn; the player presses a button by its label:
//   GUI.Press(label)  queues a press; in the next OnGUI pass the first GUI.Button / GUILayout.Button drawn with that
//                     label returns true and takes the press. A press no button took stays queued for the next pass.
//   GUI.EndPass()     the engine calls it after each OnGUI pass: keeps the pass's button labels in
//                     GUI.LastPassButtons (for the player's `show`).
// Engine.Reset drops queued presses.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static readonly List<string> pressed = new List<string>();
        private static List<string> drawn = new List<string>();
        private static List<string> lastDrawn = new List<string>();

        static GUI()
        {
            Engine.Resetting += () => { pressed.Clear(); drawn.Clear(); lastDrawn.Clear(); skin = new GUISkin(); };
        }

        public static GUISkin skin { get; private set; } = new GUISkin();

        public static bool Button(Rect position, string text) => Pressed(text);

        /// Stand-in hook: queue a press of the OnGUI button labelled label.
        public static void Press(string label) { pressed.Add(label); }

        /// Stand-in hook (the engine calls it after the OnGUI pass).
        public static void EndPass()
        {
            lastDrawn = drawn;
            drawn = new List<string>();
        }

        /// The labels of the buttons drawn in the last OnGUI pass, in order.
        public static IReadOnlyList<string> LastPassButtons => lastDrawn;

        internal static bool Pressed(string text)
        {
            drawn.Add(text);
            int i = pressed.IndexOf(text);
            if (i < 0) return false;
            pressed.RemoveAt(i);
            return true;
        }
    }

    public static class GUILayout
    {
        public static bool Button(string text, GUIStyle style) => GUI.Pressed(text);
    }

    public class GUISkin
    {
        public GUIStyle button { get; } = new GUIStyle();
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) fontSize = other.fontSize; }

        public int fontSize { get; set; }
    }
}
