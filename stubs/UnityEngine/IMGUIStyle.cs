// Stand-in for the Unity engine's IMGUI look (GUIStyle, GUIStyleState, GUISkin, GUISettings):
// plain holders of the values the layout reads (padding, margin, font size, fixed height, word wrap).
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;

        internal void CopyFrom(GUIStyleState other)
        {
            background = other.background;
            textColor = other.textColor;
        }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        // A deep copy: changing the copy's offsets or states leaves the original alone.
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            padding = Copy(other.padding);
            margin = Copy(other.margin);
            border = Copy(other.border);
            richText = other.richText;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            normal.CopyFrom(other.normal);
            hover.CopyFrom(other.hover);
            active.CopyFrom(other.active);
            onNormal.CopyFrom(other.onNormal);
            onHover.CopyFrom(other.onHover);
            onActive.CopyFrom(other.onActive);
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState active { get; } = new GUIStyleState();
        public GUIStyleState onNormal { get; } = new GUIStyleState();
        public GUIStyleState onHover { get; } = new GUIStyleState();
        public GUIStyleState onActive { get; } = new GUIStyleState();

        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUIState.Record("Style", null, position);
        }

        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);
    }

    public class GUISettings
    {
        public Color cursorColor;
        public Color selectionColor;
    }

    // The skin every OnGUI call starts with. Its styles are left empty: the plug-in copies the
    // skin and sets every style of the copy before it lays anything out.
    public class GUISkin : Object
    {
        public GUIStyle window;
        public GUIStyle label;
        public GUIStyle button;
        public GUIStyle box;
        public GUIStyle verticalScrollbar;
        public GUIStyle verticalScrollbarThumb;
        public GUIStyle verticalScrollbarUpButton;
        public GUIStyle verticalScrollbarDownButton;
        public GUIStyle horizontalScrollbar;
        public GUIStyle horizontalScrollbarThumb;
        public GUIStyle horizontalScrollbarLeftButton;
        public GUIStyle horizontalScrollbarRightButton;
        public GUIStyle scrollView;
        public GUIStyle[] customStyles;

        public GUISettings settings { get; } = new GUISettings();
    }
}
