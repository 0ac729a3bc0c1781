// Stands in for Unity's immediate-mode GUI and input events. Nothing is drawn: a repaint records its labels,
// buttons and sliders in StandIn.Drawn; a button fires on a mouse-up inside it while GUI.enabled.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }
    /// <summary>
    /// Only these keys exist, numbered 0 to 12, unlike Unity, where Escape is 27, Space 32 and each
    /// letter its lowercase character code; only the names match.
    /// </summary>
    public enum KeyCode { None, Escape, Space, LeftArrow, RightArrow, UpArrow, DownArrow, A, D, R, S, W, Z }
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum ScaleMode { StretchToFill }

    public sealed class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type;
        public KeyCode keyCode;
        public Vector2 mousePosition, delta;
        public int button;
        public void Use() { type = EventType.Used; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1600 x 900, where Unity reports the real window size.
        /// </summary>
        public static int width { get; } = 1600;
        public static int height { get; } = 900;
        public static bool fullScreen { get; set; } = true;
    }

    public sealed class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
    }

    public sealed class GUIStyleState { public Color textColor; }

    public sealed class GUIStyle
    {
        public Font font;
        public int fontSize = 13;
        public TextAnchor alignment = TextAnchor.MiddleLeft;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        { font = other.font; fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; normal = new GUIStyleState { textColor = other.normal.textColor }; }
        public static GUIStyle none => new GUIStyle();
        // No font is rasterised: a character is taken to be a little over half the font size wide.
        public Vector2 CalcSize(GUIContent content) { return new Vector2(content.text.Length * fontSize * .55f, fontSize * 1.3f); }
    }

    public sealed class GUISkin { public GUIStyle label = new GUIStyle(); }

    public static class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 p) { return GUI.matrix.MultiplyPoint(p + GUI.Offset); }
    }

    public static class GUI
    {
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        public static bool enabled = true;
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static int depth;
        public static GUISkin skin { get; } = new GUISkin();
        internal static Vector2 Offset { get { Vector2 sum = Vector2.zero; foreach (Vector2 g in groups) sum += g; return sum; } }
        internal static void Begin() { enabled = true; color = Color.white; matrix = Matrix4x4.identity; groups.Clear(); }

        static void Record(string kind, Rect r, string text)
        {
            if (Event.current.type != EventType.Repaint) return;
            Vector2 at = r.position + Offset;
            StandIn.Drawn.Add(new StandIn.Drawing { kind = kind, text = text, rect = new Rect(at.x, at.y, r.width, r.height), enabled = enabled });
        }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text); }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color tint, float borderWidth, float borderRadius) { }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Record("button", position, content.text);
            Event e = Event.current;
            // A mouse-up inside fires the button even with no mouse-down on it, whereas Unity's
            // button only fires for a press that started on it.
            if (!enabled || !position.Contains(e.mousePosition) || (e.type != EventType.MouseDown && e.type != EventType.MouseUp)) return false;
            bool released = e.type == EventType.MouseUp;
            e.Use();
            return released;
        }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Record("slider", position, value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            Event e = Event.current;
            if (!enabled || !position.Contains(e.mousePosition) || (e.type != EventType.MouseDown && e.type != EventType.MouseDrag)) return value;
            e.Use();
            return Mathf.Lerp(leftValue, rightValue, (e.mousePosition.x - position.x) / position.width);
        }
        public static void BeginGroup(Rect position) { groups.Push(position.position); Event.current.mousePosition -= position.position; }
        public static void EndGroup() { Event.current.mousePosition += groups.Pop(); }
    }
}
