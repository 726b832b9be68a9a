// Stand-in for BepInEx's config key (section + key), description and acceptable value range.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        internal string Section { get; }
        internal string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return !ReferenceEquals(other, null) && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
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
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }
        internal AcceptableValueBase AcceptableValues { get; }
    }

    // Lets ConfigDescription hold a range of any value type.
    public abstract class AcceptableValueBase
    {
        internal AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        internal Type ValueType { get; }

        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min;
        private readonly T max;

        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue.CompareTo(maxValue) > 0)
            {
                throw new ArgumentException("minValue must not be greater than maxValue.");
            }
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
