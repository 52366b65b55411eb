// Stands in for the Unity engine: the immediate-mode GUI (GUI, styles, skin, content, events). Nothing is drawn: each Repaint pass records what it would draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, Repaint = 7 }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public enum FontStyle { Bold = 1 }

    public enum TextClipping { Clip = 1 }

    public enum ScaleMode { StretchToFill = 0, ScaleToFit = 2 }

    public sealed class Event
    {
        // The pass after a click's MouseDown, and an event some control has taken.
        internal const EventType MouseUp = (EventType)1, Used = (EventType)12;
        internal static Event pass;

        internal Event(EventType type) { this.type = type; }

        public static Event current => pass ?? new Event(EventType.Repaint);

        public EventType type { get; private set; }

        // The pointer in the coordinates of the current GUI.matrix.
        public Vector2 mousePosition => GUI.matrix.InversePoint(GUI.Pointer);

        public void Use() { type = Used; }
    }

    public sealed class GUIContent
    {
        internal readonly string text;

        public GUIContent(string text) { this.text = text ?? ""; }

        public static GUIContent none { get; } = new GUIContent("");
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;

        public Texture2D background { get; set; }

        internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState(); hover = new GUIStyleState(); active = new GUIStyleState(); focused = new GUIStyleState();
            onNormal = new GUIStyleState(); onHover = new GUIStyleState(); onActive = new GUIStyleState(); onFocused = new GUIStyleState();
            border = new RectOffset(); padding = new RectOffset();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); padding = other.padding.Copy();
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; clipping = other.clipping;
            wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyleState normal { get; }
        public GUIStyleState hover { get; }
        public GUIStyleState active { get; }
        public GUIStyleState focused { get; }
        public GUIStyleState onNormal { get; }
        public GUIStyleState onHover { get; }
        public GUIStyleState onActive { get; }
        public GUIStyleState onFocused { get; }
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        // Estimates: about 0.6 of the font size per character, 1 for Korean and other wide characters.
        float Size => fontSize > 0 ? fontSize : 14;

        float LineHeight => Size * 1.2f;

        float Width(string s)
        {
            float w = 0;
            foreach (char c in s) w += Wide(c) ? Size : Size * 0.6f;
            return w;
        }

        static bool Wide(char c)
        {
            return (c >= 0x1100 && c <= 0x11FF) || (c >= 0x2E80 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFF00 && c <= 0xFFEF);
        }

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = content.text.Split('\n');
            float w = 0;
            foreach (string line in lines) w = Math.Max(w, Width(line));
            float width = fixedWidth > 0 ? fixedWidth : w + padding.left + padding.right;
            float height = fixedHeight > 0 ? fixedHeight : lines.Length * LineHeight + padding.top + padding.bottom;
            return new Vector2(width, height);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            float room = width - padding.left - padding.right;
            int count = 0;
            foreach (string line in content.text.Split('\n')) count += wordWrap ? Wrapped(line, room) : 1;
            return count * LineHeight + padding.top + padding.bottom;
        }

        // Lines a paragraph takes when words are wrapped at the given width.
        int Wrapped(string paragraph, float room)
        {
            int lines = 1;
            float used = 0, space = Width(" ");
            foreach (string word in paragraph.Split(' '))
            {
                float w = Width(word);
                float needed = used > 0 ? used + space + w : w;
                if (needed <= room) { used = needed; continue; }
                if (used > 0) { lines++; used = 0; }
                // A word wider than the line breaks between characters.
                foreach (char c in word)
                {
                    float cw = Width(c.ToString());
                    if (used + cw > room && used > 0) { lines++; used = 0; }
                    used += cw;
                }
            }
            return lines;
        }

        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("texture", null, position);
        }
    }

    public sealed class GUISkin : Object
    {
        internal GUISkin()
        {
            label = new GUIStyle { wordWrap = true };
            label.normal.textColor = Color.white;
            button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
            button.normal.textColor = Color.white;
            textField = new GUIStyle();
            textField.normal.textColor = Color.white;
            horizontalSlider = new GUIStyle();
            horizontalSliderThumb = new GUIStyle();
        }

        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        // Per pass: draw-order counters. Across passes: the button pressed on MouseDown, the
        // focused text field, text typed by the host, and what the Repaint pass drew.
        internal static int buttons, fields;
        internal static int pressedButton = -1, focusedField = -1;
        internal static Rect pressedRect, focusedRect;
        internal static string typed;
        internal static List<Drawn> drawn;
        internal static bool leftClick;

        public static Color color { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin { get; set; } = new GUISkin();

        internal static void Reset()
        {
            pressedButton = focusedField = -1;
            typed = null;
            drawn = null;
            skin = new GUISkin();
            Event.pass = null;
        }

        // The pointer in screen pixels, origin top left.
        internal static Vector2 Pointer
        {
            get
            {
                Vector2 p = Mouse.current.position.ReadValue();
                return new Vector2(p.x, Screen.height - p.y);
            }
        }

        static Rect ToScreen(Rect r)
        {
            Vector2 a = matrix.MultiplyPoint(new Vector2(r.x, r.y)), b = matrix.MultiplyPoint(new Vector2(r.xMax, r.y));
            Vector2 c = matrix.MultiplyPoint(new Vector2(r.x, r.yMax)), d = matrix.MultiplyPoint(new Vector2(r.xMax, r.yMax));
            float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
            float y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }

        internal static void Record(string kind, string text, Rect position)
        {
            if (Event.current.type != EventType.Repaint || drawn == null) return;
            drawn.Add(new Drawn { Kind = kind, Text = text, Rect = ToScreen(position), Enabled = enabled });
        }

        static bool Clicked(Event e, Rect screen)
        {
            return e.type == EventType.MouseDown && enabled && leftClick && screen.Contains(Pointer);
        }

        public static void Label(Rect position, string text, GUIStyle style) { Record("label", text ?? "", position); }

        public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(position, text ?? ""); }

        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(position, content == null ? "" : content.text); }

        // The first enabled button drawn under the pointer on MouseDown takes the click; it answers
        // true on MouseUp if it is still there, enabled, and under the pointer.
        static bool DoButton(Rect position, string text)
        {
            int id = buttons++;
            Event e = Event.current;
            Rect screen = ToScreen(position);
            if (e.type == EventType.Repaint) Record("button", text, position);
            else if (Clicked(e, screen)) { pressedButton = id; pressedRect = screen; e.Use(); }
            else if (e.type == Event.MouseUp && pressedButton == id && pressedRect.Same(screen))
            {
                pressedButton = -1;
                e.Use();
                return enabled && screen.Contains(Pointer);
            }
            return false;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return DoField(position, text, maxLength, null); }

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) { return DoField(position, password, maxLength, maskChar); }

        // A click gives the field keyboard focus; typed text lands in the focused field in the frame's
        // Repaint pass, after any click has moved the focus.
        static string DoField(Rect position, string text, int maxLength, char? mask)
        {
            int id = fields++;
            Event e = Event.current;
            Rect screen = ToScreen(position);
            text = text ?? "";
            if (Clicked(e, screen)) { focusedField = id; focusedRect = screen; e.Use(); }
            if (typed != null && e.type == EventType.Repaint && focusedField == id && focusedRect.Same(screen) && enabled)
            {
                var s = new StringBuilder(text);
                foreach (char c in typed)
                {
                    if (c == '\b') { if (s.Length > 0) s.Length--; }
                    else if (maxLength <= 0 || s.Length < maxLength) s.Append(c);
                }
                text = s.ToString();
                typed = null;
            }
            Record("field", mask == null ? text : new string(mask.Value, text.Length), position);
            return text;
        }

        // A click inside sets the value from the pointer's x.
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            Event e = Event.current;
            Rect screen = ToScreen(position);
            if (Clicked(e, screen))
            {
                value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((Pointer.x - screen.x) / screen.width);
                e.Use();
            }
            Record("slider", value.ToString("0.###", CultureInfo.InvariantCulture), position);
            return value;
        }

        public static void DrawTexture(Rect position, Texture image) { if (image != null) Record("texture", null, position); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { DrawTexture(position, image); }
    }
}
