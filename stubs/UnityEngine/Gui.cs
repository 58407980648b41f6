// Stand-in for Unity's engine (not Unity's code): immediate-mode GUI. Nothing is drawn or laid out;
// each OnGUI pass is recorded control by control (Host.Controls) and answers the host's injected input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, ScrollWheel, Repaint, Layout, Used }
    public enum FontStyle { Bold }
    public enum ScaleMode { ScaleAndCrop }
    public enum TextAnchor { MiddleLeft }
    public enum TextClipping { Clip }

    public sealed class Event
    {
        internal Event() { }
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; internal set; } = EventType.Repaint;
        public Vector2 mousePosition { get; internal set; } = new Vector2(-100000f, -100000f);
        public Vector2 delta { get; internal set; }
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        /// <summary>
        /// This GUIContent carries no text, image or tooltip, unlike Unity's. Box and Button in
        /// this stub record an empty text whatever content they are given.
        /// </summary>
        public static GUIContent none = new GUIContent();
    }

    public class RectOffset
    {
        /// <summary>
        /// The four values are stored but can't be read here, unlike Unity's RectOffset, which
        /// exposes left, right, top and bottom.
        /// </summary>
        readonly int _left, _right, _top, _bottom;
        public RectOffset(int left, int right, int top, int bottom) { _left = left; _right = right; _top = top; _bottom = bottom; }
    }

    public sealed class GUIStyleState
    {
        internal GUIStyleState() { }
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public sealed class GUIStyle
    {
        static readonly GUIStyle s_none = new GUIStyle();
        public static GUIStyle none => s_none;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            border = other.border; padding = other.padding; margin = other.margin;
            fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText; wordWrap = other.wordWrap;
            clipping = other.clipping; alignment = other.alignment;
        }

        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState active { get; } = new GUIStyleState();
        public GUIStyleState focused { get; } = new GUIStyleState();
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        internal GUISkin() { }
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle textField { get; } = new GUIStyle();
    }

    public class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public class GUI
    {
        // the pass: its record, the click and typed texts the host injected for it, the rect allocator
        internal static readonly List<Host.GuiControl> s_rec = new List<Host.GuiControl>();
        internal static int s_click = -1;
        internal static Vector2? s_clickAt;
        internal static bool s_taken;
        internal static readonly Dictionary<int, string> s_types = new Dictionary<int, string>();
        internal static float s_nextY;
        internal static Rect s_last;

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.Identity;

        internal static int Record(string kind, string text, Rect? rect)
        {
            s_rec.Add(new Host.GuiControl { Index = s_rec.Count, Kind = kind, Text = text ?? string.Empty, Rect = rect });
            return s_rec.Count - 1;
        }

        // one button takes the click: the one of that number, or the first whose rect holds the click point
        internal static bool Take(int index, Rect? rect)
        {
            if (s_taken || !(index == s_click || (rect.HasValue && s_clickAt.HasValue && rect.Value.Contains(s_clickAt.Value)))) return false;
            return s_taken = true;
        }

        // rects that never meet one another nor the plugin's own literal rects
        internal static Rect Alloc(float w, float h)
        {
            s_last = new Rect(0f, s_nextY, w, h);
            s_nextY += h + 10f;
            return s_last;
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("box", string.Empty, position);
        public static void Label(Rect position, string text, GUIStyle style) => Record("label", text, position);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Take(Record("button", string.Empty, position), position);
        // a camera's unnamed RenderTexture is recorded as "(preview)", so the host can aim a drag or a scroll at it
        public static void DrawTexture(Rect position, Texture image) => Record("texture", image is RenderTexture && string.IsNullOrEmpty(image.name) ? "(preview)" : image?.name, position);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => DrawTexture(position, image);
    }

    public sealed class GUILayoutOption
    {
        internal readonly char _kind;
        internal readonly float _value;
        internal GUILayoutOption(char kind, float value) { _kind = kind; _value = value; }

        internal static float Get(GUILayoutOption[] options, char kind, float fallback)
        {
            foreach (var o in options ?? new GUILayoutOption[0]) if (o._kind == kind) return o._value;
            return fallback;
        }
    }

    public class GUILayoutUtility
    {
        public static Rect GetLastRect() => GUI.s_last;
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
            => GUI.Alloc(GUILayoutOption.Get(options, 'w', width), GUILayoutOption.Get(options, 'h', height));
    }

    public class GUILayout
    {
        // a layout control: recorded without a rect, but GetLastRect gets a fresh one
        static int Control(string kind, string text, GUILayoutOption[] options)
        {
            GUILayoutUtility.GetRect(100f, 20f, options);
            return GUI.Record(kind, text, null);
        }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// Returns scrollPosition unchanged, unlike Unity, which returns the position after the
        /// user has scrolled.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Control("label", text, options);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Control("box", string.Empty, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Take(Control("button", text, options), null);

        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            if (GUI.s_types.TryGetValue(GUI.s_rec.Count, out var typed))
                text = maxLength >= 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            Control("textfield", text, options);
            return text ?? string.Empty;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption('w', width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption('h', height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption('e', expand ? 1f : 0f);
    }
}
