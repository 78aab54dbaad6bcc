// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI. Nothing is drawn; each control
// drawn during OnGUI is listed for the host, and a button answers a tap released inside it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState { public Color textColor { get; set; } = Color.white; public Texture2D background { get; set; } }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string t) { text = t; }
    }

    public static class GUI
    {
        /// <summary>A control drawn this frame: its kind, screen rectangle (GUI coordinates, y down) and text.</summary>
        public struct Control
        {
            public string kind;
            public Rect rect;
            public string text;
        }

        static readonly List<Control> sDrawing = new List<Control>();
        static List<Control> sDrawn = new List<Control>();
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>The controls of the last OnGUI pass.</summary>
        public static IReadOnlyList<Control> drawn => sDrawn;

        internal static void BeginFrame() => sDrawing.Clear();
        internal static void EndFrame() => sDrawn = new List<Control>(sDrawing);

        static void Add(string kind, Rect r, string text) => sDrawing.Add(new Control { kind = kind, rect = r, text = text });

        /// <summary>
        /// Nothing is rendered and any GUIStyle argument is ignored, unlike Unity, which draws the
        /// control with its style. A click is read from the first finger's release this frame, and
        /// y is flipped because Input.mousePosition counts up from the bottom while GUI rectangles
        /// count down from the top.
        /// </summary>
        public static bool Button(Rect r, string text)
        {
            Add("button", r, text);
            if (!enabled || !Input.GetMouseButtonUp(0)) return false;
            Vector3 m = Input.mousePosition;
            return r.Contains(new Vector2(m.x, Screen.height - m.y));
        }
        public static bool Button(Rect r, GUIContent c) => Button(r, c.text);
        public static bool Button(Rect r, string text, GUIStyle s) => Button(r, text);
        public static void Box(Rect r, string text) => Add("box", r, text);
        public static void Box(Rect r, string text, GUIStyle s) => Add("box", r, text);
        public static void Label(Rect r, string text) => Add("label", r, text);
        public static void Label(Rect r, string text, GUIStyle s) => Add("label", r, text);
    }
}
