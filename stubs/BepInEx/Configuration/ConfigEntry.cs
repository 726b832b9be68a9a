// Stand-in for BepInEx's config entry: a typed value that clamps to its range and saves its file
// when it is set; plus the text form each type the plug-in binds has in the file.
using System;
using System.Globalization;
using UnityEngine;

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
            Description = description?.Description;
            range = description?.AcceptableValues;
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
                this.value = Clamp(value);
                file.EntryChanged();
            }
        }

        public string Description { get; }

        string IConfigEntry.Text => ConfigText.Write(value);

        // Takes the file's text for this key.
        internal void Read(string text)
        {
            value = Clamp((T)ConfigText.Read(text, typeof(T)));
        }

        private T Clamp(T v)
        {
            return range == null ? v : (T)range.Clamp(v);
        }
    }

    // bool, int, float, string, enums and KeyboardShortcut: the types the plug-in binds.
    internal static class ConfigText
    {
        internal static string Write(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case IFormattable formattable:
                    // int, float and enums, always with the invariant culture.
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        internal static object Read(string text, Type type)
        {
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(int))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return float.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(KeyboardShortcut))
            {
                return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text));
            }
            return type.IsEnum ? Enum.Parse(type, text) : text;
        }
    }
}
