// Stand-in for BepInEx's acceptable-value checks: AcceptableValueBase, AcceptableValueRange<T>, AcceptableValueList<T>.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        /// <summary>Returns the value itself when acceptable, else the nearest acceptable one.</summary>
        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        /// <summary>The "# Acceptable ..." comment line written above the setting in the file.</summary>
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null)
            {
                throw new ArgumentNullException(nameof(minValue));
            }

            if (maxValue == null)
            {
                throw new ArgumentNullException(nameof(maxValue));
            }

            // In this stub equal bounds are accepted and give a range of one value; BepInEx throws
            // here unless minValue is strictly lower than maxValue.
            if (minValue.CompareTo(maxValue) > 0)
            {
                throw new ArgumentException("minValue has to be lower than maxValue");
            }

            MinValue = minValue;
            MaxValue = maxValue;
        }

        public virtual T MinValue { get; }
        public virtual T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            if (MaxValue.CompareTo(value) < 0)
            {
                return MaxValue;
            }

            return value;
        }

        public override bool IsValid(object value)
        {
            return MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T))
                + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null)
            {
                throw new ArgumentNullException(nameof(acceptableValues));
            }

            if (acceptableValues.Length == 0)
            {
                throw new ArgumentException("At least one acceptable value is needed", nameof(acceptableValues));
            }

            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        /// <summary>An unacceptable value becomes the first acceptable value.</summary>
        public override object Clamp(object value)
        {
            return IsValid(value) ? value : AcceptableValues[0];
        }

        public override bool IsValid(object value)
        {
            if (value is not T typed)
            {
                return false;
            }

            foreach (T acceptable in AcceptableValues)
            {
                if (EqualityComparer<T>.Default.Equals(acceptable, typed))
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToDescriptionString()
        {
            var parts = new string[AcceptableValues.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = TomlTypeConverter.ConvertToString(AcceptableValues[i], typeof(T));
            }

            return "# Acceptable values: " + string.Join(", ", parts);
        }
    }
}
