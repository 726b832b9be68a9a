/*
 * Small shared utilities: localized text with a fallback, removal of rich-text tags, a sprite's UV
 * rect within its texture, and IMGUI rectangle helpers for insetting and drawing borders.
 */
using System;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;

namespace FakeFriend
{
    internal static class Helpers
    {
        /// <summary>
        /// The localized name of a token, or the fallback when the token is
        /// missing or untranslated.
        /// </summary>
        public static string Lang(string token, string fallback)
        {
            if (string.IsNullOrEmpty(token))
            {
                return fallback;
            }
            string value = Language.GetString(token);
            // A lookup that returns the token itself is treated as untranslated and falls back.
            return string.IsNullOrEmpty(value) || value == token ? fallback : value;
        }

        /// <summary>
        /// Removes anything from "&lt;" to the next "&gt;", so
        /// "&lt;style=cIsDamage&gt;Bot&lt;/style&gt;" becomes "Bot".
        /// </summary>
        private static readonly Regex TagRegex = new Regex("<[^>]*>", RegexOptions.Compiled);

        public static string StripTags(string text)
        {
            return string.IsNullOrEmpty(text) ? text : TagRegex.Replace(text, "");
        }

        /// <summary>
        /// The uv rect of a sprite inside its atlas.
        /// </summary>
        public static Rect SpriteUv(Sprite sprite)
        {
            Texture texture = sprite.texture;
            try
            {
                Rect textureRect = sprite.textureRect;
                return new Rect(textureRect.x / texture.width, textureRect.y / texture.height,
                                textureRect.width / texture.width, textureRect.height / texture.height);
            }
            catch (Exception)
            {
                return new Rect(0f, 0f, 1f, 1f);
            }
        }

        public static Rect Inset(Rect rect, float amount)
        {
            // Shrinks every side by amount: (0,0,100,50) inset 5 becomes (5,5,90,40).
            return new Rect(rect.x + amount, rect.y + amount, rect.width - amount * 2f, rect.height - amount * 2f);
        }

        /// <summary>
        /// Draws four strips inside the rect's edges and leaves GUI.color set to color, so the
        /// caller restores it.
        /// </summary>
        public static void DrawBorder(Rect rect, Color color, float thickness)
        {
            Texture2D pixel = Texture2D.whiteTexture;
            GUI.color = color;
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, thickness), pixel);
            GUI.DrawTexture(new Rect(rect.x, rect.yMax - thickness, rect.width, thickness), pixel);
            GUI.DrawTexture(new Rect(rect.x, rect.y, thickness, rect.height), pixel);
            GUI.DrawTexture(new Rect(rect.xMax - thickness, rect.y, thickness, rect.height), pixel);
        }
    }
}
