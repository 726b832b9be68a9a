/*
 * Builds a dark IMGUI skin and a set of named styles once, and draws rounded shapes from textures
 * generated in code. Init copies the current GUI skin and restyles its window, label, button, box
 * and scrollbars. It then derives the public styles from them and bakes a circle texture, and the
 * rest of the class expects Init to have run. Every rounded texture comes from Generate, which
 * shades each pixel by its signed distance to a rounded square. Fill, Ring and Mask draw white
 * nine-sliced textures tinted by GUI.color, caching one style per shape kind and radius.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FakeFriend
{
    /// <summary>
    /// Modern look for the IMGUI panel: deep navy surfaces, soft accent, rounded corners.
    /// All textures are generated in code. The skin is copied from the live game skin on first use.
    /// </summary>
    internal static class Styles
    {
        public static readonly Color Accent = new Color32(110, 200, 245, 255);
        public static readonly Color AccentSoft = new Color32(110, 200, 245, 46);
        public static readonly Color Orange = new Color32(242, 163, 58, 255);
        public static readonly Color Text = new Color32(234, 238, 244, 255);
        public static readonly Color TextDim = new Color32(138, 148, 166, 255);
        public static readonly Color TextDark = new Color32(12, 18, 26, 255);
        public static readonly Color WindowBg = new Color32(13, 16, 22, 248);
        public static readonly Color CardBg = new Color32(21, 26, 35, 255);
        public static readonly Color CardBorder = new Color32(36, 43, 57, 255);
        public static readonly Color CellBg = new Color32(30, 36, 48, 255);
        public static readonly Color CellHover = new Color32(42, 50, 66, 255);
        public static readonly Color Green = new Color32(96, 210, 128, 255);
        public static readonly Color Red = new Color32(232, 96, 88, 255);
        public static readonly Color Gold = new Color32(240, 200, 90, 255);

        /// <summary>
        /// Cache for GetShape, keyed by kind * 1000 + radius.
        /// </summary>
        private static readonly Dictionary<int, GUIStyle> shapes = new Dictionary<int, GUIStyle>();
        /// <summary>
        /// Built by Init; Circle relies on Init having run first.
        /// </summary>
        private static Texture2D circle;

        public static GUISkin Skin { get; private set; }

        public static GUIStyle Title, Subtitle, Section, Label, Dim, Small, Card, HeroName;
        public static GUIStyle Button, DangerButton, Segment, Chip, TabName, TabSub;
        public static GUIStyle Close, Banner, Center, DimCenter;

        /// <summary>
        /// Only the first call does any work; later calls return as soon as Skin exists. GUI.skin
        /// is read here, which Unity allows only inside OnGUI.
        /// </summary>
        public static void Init()
        {
            if (Skin) return;

            Skin = UnityEngine.Object.Instantiate(GUI.skin);
            // Keeps the copied skin out of the hierarchy, unsaved and loaded across scene changes.
            Skin.hideFlags = HideFlags.HideAndDontSave;
            // Drops custom styles carried over from the game skin, so no inherited named style can
            // be looked up.
            Skin.customStyles = new GUIStyle[0];
            Skin.settings.cursorColor = Accent;
            Skin.settings.selectionColor = AccentSoft;

            Skin.window = Box(12, WindowBg, new Color32(44, 52, 68, 255), new RectOffset(14, 14, 12, 14));
            // A focused window is drawn with onNormal, so giving it the same texture keeps the
            // window's look unchanged when it gains focus.
            Skin.window.onNormal.background = Skin.window.normal.background;
            Skin.label = new GUIStyle
            {
                fontSize = 14, alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(2, 2, 2, 2), margin = new RectOffset(2, 2, 2, 2),
                richText = true, wordWrap = true,
                normal = { textColor = Text },
            };

            // Box sets the nine-slice border to radius + 2 to match the texture Rounded makes.
            // Radius 6 gives an 18 px texture with 8 px borders on each side, leaving a 2 px
            // middle that stretches.
            Skin.button = Box(6, new Color32(36, 42, 56, 255), new Color32(52, 60, 78, 255), new RectOffset(12, 12, 6, 6));
            Skin.button.fontSize = 13;
            Skin.button.fontStyle = FontStyle.Bold;
            Skin.button.alignment = TextAnchor.MiddleCenter;
            Skin.button.margin = new RectOffset(2, 2, 2, 2);
            Skin.button.clipping = TextClipping.Clip;
            Skin.button.normal.textColor = Text;
            Skin.button.hover.background = Rounded(6, new Color32(48, 56, 74, 255), new Color32(78, 90, 114, 255), 1f);
            Skin.button.hover.textColor = Color.white;
            Skin.button.active.background = Rounded(6, Accent, Accent, 0f);
            Skin.button.active.textColor = TextDark;

            Skin.box = Box(10, CardBg, CardBorder, new RectOffset(12, 12, 10, 12));
            Skin.box.margin = new RectOffset(0, 0, 4, 4);

            // Scrollbars in the panel's own colors; horizontal ones and arrow buttons are hidden.
            var track = Rounded(4, new Color32(10, 12, 16, 200), new Color32(10, 12, 16, 200), 0f);
            var thumb = Rounded(4, new Color32(70, 80, 100, 255), new Color32(70, 80, 100, 255), 0f);
            Skin.verticalScrollbar = new GUIStyle
            {
                fixedWidth = 8, border = new RectOffset(5, 5, 5, 5), margin = new RectOffset(4, 0, 0, 0),
                normal = { background = track },
            };
            Skin.verticalScrollbarThumb = new GUIStyle
            {
                fixedWidth = 8, border = new RectOffset(5, 5, 5, 5),
                normal = { background = thumb },
                hover = { background = Rounded(4, Accent, Accent, 0f) },
                active = { background = Rounded(4, Accent, Accent, 0f) },
            };
            Skin.verticalScrollbarUpButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
            Skin.verticalScrollbarDownButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
            Skin.horizontalScrollbar = new GUIStyle { fixedHeight = 0 };
            Skin.horizontalScrollbarThumb = new GUIStyle { fixedHeight = 0 };
            Skin.horizontalScrollbarLeftButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
            Skin.horizontalScrollbarRightButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
            Skin.scrollView = new GUIStyle();

            // Each derived style copies Skin.label as it is at this point, so later edits to
            // Skin.label do not reach it. Label, Card and Button, by contrast, are the skin's own
            // objects, and changing them changes the skin.
            Title = new GUIStyle(Skin.label) { fontSize = 21, fontStyle = FontStyle.Bold, wordWrap = false, padding = new RectOffset(0, 0, 0, 0), normal = { textColor = Color.white } };
            Subtitle = new GUIStyle(Skin.label) { fontSize = 12, wordWrap = false, padding = new RectOffset(0, 0, 0, 0), normal = { textColor = TextDim } };
            Section = new GUIStyle(Skin.label) { fontSize = 11, fontStyle = FontStyle.Bold, wordWrap = false, margin = new RectOffset(2, 2, 8, 3), normal = { textColor = TextDim } };
            Label = Skin.label;
            Dim = new GUIStyle(Skin.label) { fontSize = 12, normal = { textColor = TextDim } };
            Small = new GUIStyle(Skin.label) { fontSize = 12, wordWrap = false };
            Center = new GUIStyle(Skin.label) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            Card = Skin.box;
            HeroName = new GUIStyle(Skin.label) { fontSize = 20, fontStyle = FontStyle.Bold, wordWrap = false, padding = new RectOffset(0, 0, 0, 0), normal = { textColor = Color.white } };

            Button = Skin.button;
            DangerButton = new GUIStyle(Skin.button)
            {
                normal = { background = Rounded(6, new Color32(58, 28, 30, 255), new Color32(110, 48, 46, 255), 1f), textColor = new Color32(255, 170, 160, 255) },
                hover = { background = Rounded(6, Red, Red, 0f), textColor = Color.white },
                active = { background = Rounded(6, new Color32(200, 70, 62, 255), Red, 0f), textColor = Color.white },
            };
            // The on* states apply while the control is on, such as the selected entry of a
            // toolbar or toggle, which turns the chosen segment accent-colored with dark text.
            Segment = new GUIStyle(Skin.button)
            {
                fontSize = 12, fixedHeight = 30, margin = new RectOffset(2, 2, 0, 0),
                normal = { background = Rounded(6, CellBg, CellBg, 0f), textColor = TextDim },
                hover = { background = Rounded(6, CellHover, CellHover, 0f), textColor = Text },
                onNormal = { background = Rounded(6, Accent, Accent, 0f), textColor = TextDark },
                onHover = { background = Rounded(6, new Color32(150, 220, 255, 255), Accent, 0f), textColor = TextDark },
                onActive = { background = Rounded(6, Accent, Accent, 0f), textColor = TextDark },
            };
            // White background with a border of 9, which is radius 7 + 2, the same nine-slice rule
            // Box uses.
            Chip = new GUIStyle(Skin.label)
            {
                fontSize = 11, fontStyle = FontStyle.Bold, wordWrap = false, alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(8, 8, 2, 2), border = new RectOffset(9, 9, 9, 9),
                normal = { background = Rounded(7, Color.white, Color.white, 0f), textColor = TextDark },
            };
            TabName = new GUIStyle(Skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, wordWrap = false, clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset() };
            TabSub = new GUIStyle(TabName) { fontSize = 11, fontStyle = FontStyle.Normal, normal = { textColor = TextDim } };
            // Radius 11 gives a 28 px texture, and a border of 13 on each side leaves a 2 px strip
            // to stretch.
            Close = new GUIStyle(Skin.button)
            {
                fontSize = 20, fontStyle = FontStyle.Normal, padding = new RectOffset(0, 0, 0, 2), border = new RectOffset(13, 13, 13, 13),
                normal = { background = Rounded(11, new Color32(30, 36, 48, 255), new Color32(30, 36, 48, 255), 0f), textColor = TextDim },
                hover = { background = Rounded(11, Red, Red, 0f), textColor = Color.white },
                active = { background = Rounded(11, Red, Red, 0f), textColor = Color.white },
            };
            DimCenter = new GUIStyle(Dim) { alignment = TextAnchor.MiddleCenter };

            Banner = Box(8, new Color32(18, 46, 60, 255), new Color32(40, 96, 122, 255), new RectOffset(10, 10, 6, 6));
            Banner.fontSize = 12;
            Banner.wordWrap = true;
            Banner.richText = true;
            Banner.normal.textColor = new Color32(190, 232, 255, 255);

            // Size 32 with radius 16 makes center - radius zero, so the rounded square becomes a
            // disc that fills the texture. Coverage becomes alpha on white, ready to be tinted in
            // Circle.
            circle = Generate(32, 16, (outside, coverage) => new Color(1, 1, 1, coverage));
        }

        /// <summary>Draws a filled rounded rect. The style is cached per radius.</summary>
        public static void Fill(Rect rect, int radius, Color color)
        {
            Draw(rect, GetShape(0, radius), color);
        }

        /// <summary>Draws a rounded border ring (2px wide) in <paramref name="color"/>.</summary>
        public static void Ring(Rect rect, int radius, Color color)
        {
            Draw(rect, GetShape(1, radius), color);
        }

        /// <summary>Paints the rounded corners of an area with the given background color.</summary>
        public static void Mask(Rect rect, int radius, Color background)
        {
            Draw(rect, GetShape(2, radius), background);
        }

        public static void Circle(Rect rect, Color color)
        {
            // Draws only during Repaint and restores GUI.color afterwards, so the tint does not
            // carry into controls drawn later.
            if (Event.current.type != EventType.Repaint) return;
            var before = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, circle);
            GUI.color = before;
        }

        private static GUIStyle GetShape(int kind, int radius)
        {
            // Kinds 0, 1 and 2 are fill, ring and mask. Keys stay distinct while radius is below
            // 1000; for example, a ring of radius 8 has key 1008.
            int key = kind * 1000 + radius;
            if (!shapes.TryGetValue(key, out var style))
            {
                Texture2D texture;
                switch (kind)
                {
                    case 0: texture = Rounded(radius, Color.white, Color.white, 0f); break;
                    // A clear fill with a 2 px white border gives a hollow ring. Traced through
                    // Rounded, pixels are white up to 1.5 px inside the edge and fade to clear by
                    // 2.5 px inside.
                    case 1: texture = Rounded(radius, Color.clear, Color.white, 2f); break;
                    default: texture = Mask(radius); break;
                }
                // A border of radius + 2 keeps the corners at their texture size, whatever the
                // size of the drawn rect.
                style = new GUIStyle { border = new RectOffset(radius + 2, radius + 2, radius + 2, radius + 2), normal = { background = texture } };
                shapes[key] = style;
            }
            return style;
        }

        private static void Draw(Rect rect, GUIStyle style, Color color)
        {
            // Same Repaint-only rule and GUI.color save and restore as Circle.
            if (Event.current.type != EventType.Repaint) return;
            var before = GUI.color;
            GUI.color = color;
            style.Draw(rect, GUIContent.none, false, false, false, false);
            GUI.color = before;
        }

        static GUIStyle Box(int radius, Color fill, Color border, RectOffset padding)
        {
            return new GUIStyle
            {
                border = new RectOffset(radius + 2, radius + 2, radius + 2, radius + 2),
                padding = padding,
                normal = { background = Rounded(radius, fill, border, 1f) },
            };
        }

        /// <summary>
        /// With a border, each pixel lerps from border to fill by clamp01(0.5 - (outside +
        /// borderWidth)). For a width of 1 that is pure border out from 0.5 px inside the edge,
        /// half and half at 1 px in, and pure fill from 1.5 px in. Alpha is then scaled by coverage
        /// to soften the outer edge.
        /// </summary>
        static Texture2D Rounded(int radius, Color fill, Color border, float borderWidth)
        {
            return Generate(radius * 2 + 6, radius, (outside, coverage) =>
            {
                var color = borderWidth > 0f
                    ? Color.Lerp(border, fill, Mathf.Clamp01(0.5f - (outside + borderWidth)))
                    : fill;
                color.a *= coverage;
                return color;
            });
        }

        /// <summary>
        /// Inverse coverage makes it opaque outside the rounded edge and clear inside. Drawn in the
        /// background color, it covers the square corners of whatever lies under the rect.
        /// </summary>
        static Texture2D Mask(int radius)
        {
            return Generate(radius * 2 + 6, radius, (outside, coverage) => new Color(1, 1, 1, 1f - coverage));
        }

        /// <summary>Builds a rounded square texture: <paramref name="shade"/> gets each pixel's
        /// distance outside the rounded edge and its antialiased coverage.</summary>
        static Texture2D Generate(int size, int radius, Func<float, float, Color> shade)
        {
            // Worked example: for size 30 and radius 12, center is 15, and the straight part of
            // each side spans 3 px either side of the middle.
            float center = size / 2f;
            // No mipmaps, with bilinear filtering and clamped wrapping, so stretched nine-slice
            // edges never sample the opposite side of the texture.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Signed distance to the rounded square: negative inside, zero on the edge,
                    // positive outside.
                    float dx = Mathf.Abs(x + 0.5f - center) - (center - radius);
                    float dy = Mathf.Abs(y + 0.5f - center) - (center - radius);
                    // Worked example: at the left middle pixel (x 0, y 15), dx is 11.5 and dy is
                    // negative, so distance is 11.5 - 12 = -0.5 and coverage is 1. The corner
                    // pixel (0, 0) gives about 16.26 - 12 = 4.26, which is fully outside.
                    float distance = new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0) - radius;
                    // Coverage is 1 at distance -0.5 or less and 0 at 0.5 or more, giving a 1 px
                    // soft edge.
                    pixels[y * size + x] = shade(distance, Mathf.Clamp01(0.5f - distance));
                }
            }
            tex.SetPixels(pixels);
            // Uploads the pixel array to the GPU; until then, the SetPixels data does not appear
            // when the texture is drawn.
            tex.Apply();
            return tex;
        }
    }
}
