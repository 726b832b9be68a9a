// Stand-in for the Unity engine's automatic IMGUI layout (GUILayout, GUILayoutOption,
// GUILayoutUtility): each control gets its rect at once, in call order (see IMGUIState.cs).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Kind
        {
            Width,
            Height,
            ExpandWidth,
        }

        private readonly Kind kind;
        private readonly float value;

        internal GUILayoutOption(Kind kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }

        // The option of that kind, if any (callers give each kind once).
        internal static float? Find(GUILayoutOption[] options, Kind kind)
        {
            foreach (GUILayoutOption option in options)
            {
                if (option.kind == kind)
                {
                    return option.value;
                }
            }
            return null;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);

        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);

        // Only ExpandWidth(false) is asked for, which leaves a rect its asked width.
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, 0f);

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options)
        {
            return GUIState.Window(id, screenRect, func, options);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = GUIState.PlaceText(text, style, options);
            GUIState.Record("Label", GUIState.Shown(text, style), rect);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return Button(text, GUI.skin.button, options);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = GUIState.PlaceText(text, style, options);
            bool clicked = GUIState.Hit(rect);
            if (clicked)
            {
                Event.current.Use();
            }
            // Drawn (and recorded) while disabled as well.
            GUIState.Record("Button", GUIState.Shown(text, style), rect);
            return clicked;
        }

        // Cells of equal width across the room left, spaced by the style's margin, as high as the
        // style's fixed height.
        public static int Toolbar(int selected, string[] texts, GUIStyle style)
        {
            float height = style.fixedHeight;
            Rect area = GUIState.Place(GUIState.Remaining(), height);
            float gap = Mathf.Max(style.margin.left, style.margin.right);
            float cell = (area.width - gap * (texts.Length - 1)) / texts.Length;
            for (int i = 0; i < texts.Length; i++)
            {
                var rect = new Rect(area.x + i * (cell + gap), area.y, cell, height);
                if (GUIState.Hit(rect))
                {
                    Event.current.Use();
                    selected = i;
                }
                GUIState.Record("Toolbar", GUIState.Shown(texts[i], style), rect);
            }
            return selected;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GUIState.BeginGroup(true, null, options);
        }

        public static void EndHorizontal()
        {
            GUIState.EndGroup(true);
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            GUIState.BeginGroup(false, null, options);
        }

        // The style's padding insets the content and its box is drawn behind it.
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.BeginGroup(false, style, options);
        }

        public static void EndVertical()
        {
            GUIState.EndGroup(false);
        }

        // Takes that much room along the group's direction.
        public static void Space(float pixels)
        {
            GUIState.Space(pixels);
        }

        // Takes no room: the layout is made in one pass, so there is no leftover to share.
        public static void FlexibleSpace()
        {
        }

        // The view's size comes from its Width and Height options; the content is offset by the
        // scroll position, and input is clipped to the view.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            return GUIState.BeginScrollView(scrollPosition, options);
        }

        public static void EndScrollView()
        {
            GUIState.EndScrollView();
        }
    }

    public static class GUILayoutUtility
    {
        // The asked size unless an option says otherwise.
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            float? w = GUILayoutOption.Find(options, GUILayoutOption.Kind.Width);
            float? h = GUILayoutOption.Find(options, GUILayoutOption.Kind.Height);
            return GUIState.Place(w ?? width, h ?? height);
        }
    }
}
