/*
 * Converts and names units of time, plus a sample-time unit that can only be converted to itself.
 * Convert asks the validator for the target Time and prefix and applies the prefix multiplier. For
 * distinct units it multiplies by the source's length in seconds and divides by the target's, both
 * taken from UnitBase. Equality and hashing use only the wrapped enum value, and names come from
 * the two lookup tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Time : IUnit
    {
        #region Internal
        internal enum Units
        {
            MicroSeconds,
            MilliSeconds,
            Seconds,
            Minutes,
            Hours,
            Days,
            SampleTime
        }
        #endregion
        
        #region Instances
        /// <summary>
        /// Each read builds a new instance, so compare with Equals.
        /// </summary>
        public static Time MicroSeconds => new Time(Units.MicroSeconds);
        public static Time MilliSeconds => new Time(Units.MilliSeconds);
        public static Time Seconds => new Time(Units.Seconds);
        public static Time Minutes => new Time(Units.Minutes);
        public static Time Hours => new Time(Units.Hours);
        public static Time Days => new Time(Units.Days);
        public static Time SampleTime => new Time(Units.SampleTime);
        #endregion
        
        private readonly Units m_unit;

        internal Time(Units unit)
        {
            m_unit = unit;
        }
        
        #region IUnit
        public double Convert(
            IUnit to,
            double value,
            double? additionalValue = null
        ) {
            ConverterArgumentValidator.AssertType(to, out Time toTime, out Prefix toPrefix);

            var prefixMultiplier = ConverterPrefixAdjuster.Adjust(toPrefix);
            // This check comes before the sample-time guard, so SampleTime to SampleTime still
            // succeeds and returns the prefixed value.
            if (m_unit == toTime.m_unit)
            {
                return prefixMultiplier * value;
            }

            // UnitBase has no SampleTime entry, so this guard raises an ArgumentException instead
            // of letting the lookup below throw KeyNotFoundException.
            if (m_unit == Units.SampleTime || toTime.m_unit == Units.SampleTime)
            {
                throw new ArgumentException("Sample time conversion is not supported.");
            }

            // Example: 2 hours to minutes gives 2 × 3600 / 60 = 120, then times the prefix
            // multiplier.
            return prefixMultiplier * value * UnitBase[m_unit] / UnitBase[toTime.m_unit];
        }
        #endregion
        
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Mixing in the nested enum's type keeps these hashes apart from other unit classes
            // whose enums share numbers.
            return HashCode.Combine(typeof(Units), m_unit);
        }
        
        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Time toTime))
            {
                return false;
            }

            return m_unit == toTime.m_unit;
        }
        
        #region Display Names
        /// <summary>
        /// Names exist for every member, including SampleTime, so ToString never misses a key.
        /// </summary>
        private static readonly IReadOnlyDictionary<Units, string> ShortName =
            new Dictionary<Units, string>
        {
            { Units.MicroSeconds, "μs" },
            { Units.MilliSeconds, "ms" },
            { Units.Seconds, "sec" },
            { Units.Minutes, "min" },
            { Units.Hours, "hr" },
            { Units.Days, "d" },
            { Units.SampleTime, "samples" }
        };

        private static readonly IReadOnlyDictionary<Units, string> LongName =
            new Dictionary<Units, string>
            {
                { Units.MicroSeconds, "microseconds" },
                { Units.MilliSeconds, "milliseconds" },
                { Units.Seconds, "seconds" },
                { Units.Minutes, "minutes" },
                { Units.Hours, "hours" },
                { Units.Days, "days" },
                { Units.SampleTime, "sample-time" },
            };

        public string ToString(IUnit.NameFormat nameFormat)
        {
            return nameFormat switch
            {
                IUnit.NameFormat.Long => LongName[m_unit],
                IUnit.NameFormat.Short => ShortName[m_unit],
                _ => throw new NotImplementedException(),
            };
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
        #endregion


        #region Conversions
        /// <summary>
        /// Holds the length of each unit in seconds. SampleTime has no entry, and Convert rejects
        /// it before any lookup.
        /// </summary>
        private static readonly Dictionary<Units, double> UnitBase =
            new Dictionary<Units, double>()
            {
                { Units.MicroSeconds, 1e-6 },
                { Units.MilliSeconds, 1e-3 },
                { Units.Seconds, 1 },
                { Units.Minutes, 60 },
                { Units.Hours, 3600 },
                { Units.Days, 86400 }
            };
        #endregion

        public ITree GenerateTree()
        {
            return new UnitLeaf(this);
        }
    }
}
