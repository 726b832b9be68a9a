// Stand-in for the state behind the Unity engine's immediate-mode GUI: the per-call reset the
// frame loop does before each OnGUI, an immediate layout engine (groups, windows, scroll views),
// the mouse and clip transforms, and the screen record that takes the place of a renderer.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // Host: what the last Repaint pass drew, in screen pixels (top-left origin), in draw order.
    public static class ScreenRecord
    {
        internal static readonly List<Item> items = new List<Item>();

        // Host: the drawn items of the last Repaint pass.
        public static IReadOnlyList<Item> Items => items;

        // Host: one drawn thing. Kind is "Label", "Button", "Toolbar", "Texture" or "Style";
        // Text is the text as shown (rich-text tags removed where the style renders them), null
        // for textures and styles.
        public sealed class Item
        {
            internal Item(string kind, string text, Rect rect)
            {
                Kind = kind;
                Text = text;
                Rect = rect;
            }

            public string Kind { get; }
            public string Text { get; }
            public Rect Rect { get; }
        }
    }

    internal static class GUIState
    {
        // A layout group: controls stack down a vertical one and go left to right in a
        // horizontal one. A scroll view is a vertical group in its own content coordinates.
        internal sealed class Group
        {
            internal bool horizontal;
            // Width follows the content: a group with no Width beside other controls.
            internal bool autoWidth;
            // The group's own rect in its parent's coordinates; height < 0 until it is measured.
            internal Rect outer;
            // The content area's left, top and width, and the next free x (horizontal) or y.
            internal float x;
            internal float y;
            internal float width;
            internal float cursor;
            // The largest child size across the group's direction.
            internal float cross;
            internal GUIStyle style;
            internal int recordIndex;
            internal Vector2 savedOrigin;
            internal Rect savedClip;
        }

        private static readonly Regex RichTextTags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        private static readonly Rect Everything = new Rect(-1e7f, -1e7f, 2e7f, 2e7f);
        private static GUISkin defaultSkin;
        private static List<Group> groups = new List<Group>();
        // Where local (0, 0) lies in GUI coordinates (before GUI.matrix), and the GUI-space rect
        // that input and drawing are clipped to.
        private static Vector2 origin;
        private static Rect clip = Everything;

        // Called by the frame loop before each OnGUI call. The caller puts back the GUI state it
        // changes, so only the skin is set here.
        internal static void BeginOnGUI(EventType type, Vector2 screenMouse)
        {
            if (!defaultSkin)
            {
                defaultSkin = new GUISkin();
            }
            GUI.skin = defaultSkin;
            origin = Vector2.zero;
            clip = Everything;
            groups = new List<Group> { NewRoot(0f, 0f, Screen.width) };
            Event.current = new Event(type, screenMouse);
        }

        // Called by the frame loop at the start of each Repaint pass.
        internal static void ClearRecord()
        {
            ScreenRecord.items.Clear();
        }

        private static Group Top => groups[groups.Count - 1];

        private static Group NewRoot(float x, float y, float width)
        {
            return new Group { x = x, y = y, width = width, cursor = y };
        }

        // The host's screen point in the current local coordinates.
        internal static Vector2 ToLocal(Vector2 screen)
        {
            Vector2 gui = ToGui(screen);
            return new Vector2(gui.x - origin.x, gui.y - origin.y);
        }

        private static Vector2 ToGui(Vector2 screen) => GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));

        // A left mouse-down on this local rect, not clipped away, while GUI.enabled.
        internal static bool Hit(Rect rect)
        {
            Event e = Event.current;
            return e.type == EventType.MouseDown && e.button == 0 && GUI.enabled
                && rect.Contains(e.mousePosition) && clip.Contains(ToGui(e.screenMouse));
        }

        // In a Repaint pass, records a drawn local rect in screen pixels, cut to the clip.
        internal static void Record(string kind, string text, Rect rect, int index = -1)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            var gui = new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height);
            float xMin = Math.Max(gui.x, clip.x), yMin = Math.Max(gui.y, clip.y);
            float xMax = Math.Min(gui.xMax, clip.xMax), yMax = Math.Min(gui.yMax, clip.yMax);
            if (xMax < xMin || yMax < yMin)
            {
                return;
            }
            Vector3 a = GUI.matrix.MultiplyPoint3x4(new Vector3(xMin, yMin, 0f));
            Vector3 b = GUI.matrix.MultiplyPoint3x4(new Vector3(xMax, yMax, 0f));
            var item = new ScreenRecord.Item(kind, text, new Rect(a.x, a.y, b.x - a.x, b.y - a.y));
            if (index < 0)
            {
                ScreenRecord.items.Add(item);
            }
            else
            {
                ScreenRecord.items.Insert(index, item);
            }
        }

        internal static string Shown(string text, GUIStyle style)
        {
            return style.richText ? RichTextTags.Replace(text, "") : text;
        }

        // About 7 px a character and fontSize + 6 a line; word-wrapped text takes more lines
        // when it is wider than maxWidth.
        internal static Vector2 TextSize(string text, GUIStyle style, float maxWidth)
        {
            float inner = maxWidth - style.padding.horizontal;
            float widest = 0f;
            int lines = 0;
            foreach (string line in Shown(text, style).Split('\n'))
            {
                float w = line.Length * 7f;
                int n = style.wordWrap && w > inner ? (int)Math.Ceiling(w / inner) : 1;
                lines += n;
                widest = Math.Max(widest, n > 1 ? inner : w);
            }
            return new Vector2(widest + style.padding.horizontal, lines * (style.fontSize + 6f));
        }

        // Room left along a horizontal group, or the width of a vertical one.
        internal static float Remaining()
        {
            Group g = Top;
            return g.horizontal ? g.x + g.width - g.cursor : g.width;
        }

        // Whether a control without a Width takes the whole width (a vertical group of known width).
        internal static bool FillsWidth() => !Top.horizontal && !Top.autoWidth;

        // The next rect of the current group, which then moves on past it.
        internal static Rect Place(float width, float height)
        {
            Group g = Top;
            Rect rect;
            if (g.horizontal)
            {
                rect = new Rect(g.cursor, g.y, width, height);
                g.cursor += width;
                g.cross = Math.Max(g.cross, height);
            }
            else
            {
                rect = new Rect(g.x, g.cursor, width, height);
                g.cursor += height;
                g.cross = Math.Max(g.cross, width);
            }
            return rect;
        }

        internal static void Space(float pixels)
        {
            Top.cursor += pixels;
        }

        // A text control's rect: options first, then the text.
        internal static Rect PlaceText(string text, GUIStyle style, GUILayoutOption[] options)
        {
            float room = Remaining();
            float w = GUILayoutOption.Find(options, GUILayoutOption.Kind.Width) ?? (FillsWidth() ? room : TextSize(text, style, room).x);
            float h = GUILayoutOption.Find(options, GUILayoutOption.Kind.Height) ?? TextSize(text, style, w).y;
            return Place(w, h);
        }

        internal static void BeginGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            Group parent = Top;
            RectOffset padding = style?.padding ?? new RectOffset();
            float? width = GUILayoutOption.Find(options, GUILayoutOption.Kind.Width);
            float? height = GUILayoutOption.Find(options, GUILayoutOption.Kind.Height);
            bool auto = width == null && !FillsWidth();
            float w = width ?? Remaining();
            float x = parent.horizontal ? parent.cursor : parent.x;
            float y = parent.horizontal ? parent.y : parent.cursor;
            var group = new Group
            {
                horizontal = horizontal,
                autoWidth = auto,
                outer = new Rect(x, y, w, height ?? -1f),
                x = x + padding.left,
                y = y + padding.top,
                width = w - padding.horizontal,
                style = style,
                recordIndex = ScreenRecord.items.Count,
            };
            group.cursor = horizontal ? group.x : group.y;
            groups.Add(group);
        }

        internal static void EndGroup(bool horizontal)
        {
            Group g = Pop();
            RectOffset padding = g.style?.padding ?? new RectOffset();
            float main = g.cursor - (horizontal ? g.x : g.y);
            float w = g.autoWidth ? (horizontal ? main : g.cross) + padding.horizontal : g.outer.width;
            float h = g.outer.height >= 0f ? g.outer.height : (horizontal ? g.cross : main) + padding.vertical;
            if (g.style != null)
            {
                Record("Style", null, new Rect(g.outer.x, g.outer.y, w, h), g.recordIndex);
            }
            Place(w, h);
        }

        internal static Vector2 BeginScrollView(Vector2 scroll, GUILayoutOption[] options)
        {
            Group parent = Top;
            float w = GUILayoutOption.Find(options, GUILayoutOption.Kind.Width).Value;
            float h = GUILayoutOption.Find(options, GUILayoutOption.Kind.Height).Value;
            float x = parent.horizontal ? parent.cursor : parent.x;
            float y = parent.horizontal ? parent.y : parent.cursor;
            var view = new Group
            {
                outer = new Rect(x, y, w, h),
                width = w,
                savedOrigin = origin,
                savedClip = clip,
            };
            groups.Add(view);
            // The content is laid out from (0, 0), shown at the view's corner less the scroll.
            var shown = new Rect(origin.x + x, origin.y + y, w, h);
            float xMin = Math.Max(shown.x, clip.x), yMin = Math.Max(shown.y, clip.y);
            clip = new Rect(xMin, yMin, Math.Min(shown.xMax, clip.xMax) - xMin, Math.Min(shown.yMax, clip.yMax) - yMin);
            origin = new Vector2(origin.x + x - scroll.x, origin.y + y - scroll.y);
            return scroll;
        }

        internal static void EndScrollView()
        {
            Group view = Pop();
            origin = view.savedOrigin;
            clip = view.savedClip;
            Place(view.outer.width, view.outer.height);
        }

        private static Group Pop()
        {
            Group g = Top;
            groups.RemoveAt(groups.Count - 1);
            return g;
        }

        // Runs a window's function in window coordinates: its own layout from the style's
        // padding, clipped to the window's Width option; its height is measured.
        internal static Rect Window(int id, Rect rect, GUI.WindowFunction func, GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.window;
            float w = GUILayoutOption.Find(options, GUILayoutOption.Kind.Width).Value;
            List<Group> savedGroups = groups;
            Vector2 savedOrigin = origin;
            Rect savedClip = clip;
            int recordIndex = ScreenRecord.items.Count;

            origin = new Vector2(origin.x + rect.x, origin.y + rect.y);
            clip = new Rect(origin.x, origin.y, w, 2e7f);
            Group root = NewRoot(style.padding.left, style.padding.top, w - style.padding.horizontal);
            groups = new List<Group> { root };
            func(id);

            groups = savedGroups;
            origin = savedOrigin;
            clip = savedClip;
            var result = new Rect(rect.x, rect.y, w, root.cursor + style.padding.bottom);
            Record("Style", null, result, recordIndex);
            return result;
        }
    }
}
