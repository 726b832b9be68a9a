// Stand-in for BepInEx's config entry: a typed value that clamps to its range and saves its file
// when it changes; plus the text form each supported type has in the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    // What ConfigFile needs of an entry of any type.
    internal interface IConfigEntry
    {
        string Description { get; }
        string Text { get; }
    }

    public sealed class ConfigEntry<T> : IConfigEntry
    {
        private readonly ConfigFile file;
        private readonly AcceptableValueBase range;
        private T value;

        internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            Description = description?.Description ?? "";
            range = description?.AcceptableValues;
            if (range != null && range.ValueType != typeof(T))
            {
                throw new ArgumentException($"A range of {range.ValueType} does not fit a setting of {typeof(T)}.");
            }
            value = Clamp(defaultValue);
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, clamped))
                {
                    return;
                }
                this.value = clamped;
                file.EntryChanged();
            }
        }

        public string Description { get; }

        string IConfigEntry.Text => ConfigText.Write(value);

        // Takes the file's text for this key; text that does not parse leaves the default.
        internal void Read(string text)
        {
            if (ConfigText.TryRead(text, typeof(T), out object read))
            {
                value = Clamp((T)read);
            }
        }

        private T Clamp(T v)
        {
            return range == null ? v : (T)range.Clamp(v);
        }
    }

    internal static class ConfigText
    {
        internal static bool Supports(Type type)
        {
            return type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string)
                || type.IsEnum || type == typeof(KeyboardShortcut);
        }

        internal static string Write(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case string s:
                    // One line per setting, so line breaks and backslashes are escaped.
                    return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
                case IFormattable formattable:
                    // int, float and enums, always with the invariant culture.
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value?.ToString() ?? "";
            }
        }

        internal static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = Unescape(text);
            }
            else if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
            }
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
            }
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object e))
            {
                value = e;
            }
            else if (type == typeof(KeyboardShortcut) && KeyboardShortcut.TryParse(text, out KeyboardShortcut k))
            {
                value = k;
            }
            return value != null;
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    c = next == 'n' ? '\n' : next == 'r' ? '\r' : next;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }
}
