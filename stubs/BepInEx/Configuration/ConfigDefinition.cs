// Stand-in for BepInEx's config key (section + key), description and acceptable value range.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        /// <summary>
        /// Unlike BepInEx, whose constructor throws ArgumentException for a section or key holding
        /// characters such as '=' or a newline, this stub accepts any text.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        internal string Section { get; }
        internal string Key { get; }

        // Equal by section and key, as the file's dictionaries need.
        public override bool Equals(object obj)
        {
            return obj is ConfigDefinition other && Section == other.Section && Key == other.Key;
        }

        public override int GetHashCode()
        {
            return (Section, Key).GetHashCode();
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }
        internal AcceptableValueBase AcceptableValues { get; }
    }

    // Lets ConfigDescription hold a range of any value type.
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min;
        private readonly T max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        internal override object Clamp(object value)
        {
            T v = (T)value;
            if (v.CompareTo(min) < 0)
            {
                return min;
            }
            return v.CompareTo(max) > 0 ? max : v;
        }
    }
}
