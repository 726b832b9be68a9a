// Stand-in for the Unity engine's IMGUI look (GUIStyle, GUIStyleState, GUISkin, GUISettings):
// plain holders of the values the layout reads (padding, font size, fixed sizes, word wrap).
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

        private static RectOffset Copy(RectOffset o) => o == null ? null : new RectOffset(o.left, o.right, o.top, o.bottom);
    }

    public class GUISettings
    {
        public Color cursorColor = Color.white;
        public Color selectionColor = new Color(0.5f, 0.5f, 1f, 0.5f);
    }

    // A new skin holds plain default styles; it is the skin every OnGUI call starts with.
    public class GUISkin : Object
    {
        public GUIStyle window = new GUIStyle { padding = new RectOffset(8, 8, 20, 8), normal = { textColor = Color.white } };
        public GUIStyle label = new GUIStyle { wordWrap = true, padding = new RectOffset(2, 2, 2, 2), normal = { textColor = Color.white } };
        public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3), normal = { textColor = Color.white } };
        public GUIStyle box = new GUIStyle { padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle verticalScrollbar = new GUIStyle { fixedWidth = 15 };
        public GUIStyle verticalScrollbarThumb = new GUIStyle { fixedWidth = 15 };
        public GUIStyle verticalScrollbarUpButton = new GUIStyle();
        public GUIStyle verticalScrollbarDownButton = new GUIStyle();
        public GUIStyle horizontalScrollbar = new GUIStyle { fixedHeight = 15 };
        public GUIStyle horizontalScrollbarThumb = new GUIStyle { fixedHeight = 15 };
        public GUIStyle horizontalScrollbarLeftButton = new GUIStyle();
        public GUIStyle horizontalScrollbarRightButton = new GUIStyle();
        public GUIStyle scrollView = new GUIStyle();
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUISettings settings { get; } = new GUISettings();
    }
}
