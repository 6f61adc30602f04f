/*
 * Converts a torque limit between amperes and a percentage of a maximum. Convert has the validator
 * return the target limit, its prefix and a parameter drawn from additionalValue. That parameter
 * is the ampere value matching 100 percent, and it is passed to the matching function in the
 * Conversions table. Same-unit conversions only apply the prefix multiplier. Equality and names
 * depend solely on the wrapped enum value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class TorqueLimit : IUnit
    {
        internal enum Units
        {
            Amperes,
            PercentMax,
        }

        /// <summary>
        /// Each read creates a new instance, so compare with Equals.
        /// </summary>
        public static TorqueLimit Amps => new TorqueLimit(Units.Amperes);

        public static TorqueLimit PercentMax => new TorqueLimit(Units.PercentMax);
        
        private readonly Units m_unit;

        internal TorqueLimit(Units units)
        {
            m_unit = units;
        }

        #region IUnit
        public double Convert(
            IUnit to,
            double value,
            double? additionalValue
        ) {
            // The parameter is obtained before the same-unit shortcut, so the validator sees
            // additionalValue even when no conversion needs it.
            ConverterArgumentValidator.AssertTypeAndParam(
                to,
                additionalValue,
                out TorqueLimit toTorqueLimit,
                out Prefix toPrefix,
                out var param
            );

            var prefixMultiplier = ConverterPrefixAdjuster.Adjust(toPrefix);
            if (m_unit == toTorqueLimit.m_unit)
            {
                return prefixMultiplier * value;
            }

            // Both ordered pairs of the two members are in the table, so after the same-unit check
            // this lookup succeeds for each defined member.
            if (Conversions.TryGetValue((m_unit, toTorqueLimit.m_unit), out var conversion))
            {
                return prefixMultiplier * conversion(value, param);
            }

            throw new NotImplementedException(string.Format("From units: {0}. To units: {1}", m_unit, toTorqueLimit.m_unit));
        }
        #endregion
        
        #region Equality
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Including the enum type keeps these hashes apart from other units' enum values that
            // have the same number.
            return HashCode.Combine(typeof(Units), m_unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is TorqueLimit toTorqueLimit))
            {
                return false;
            }

            return m_unit == toTorqueLimit.m_unit;
        }
        #endregion

        #region Display Names
        private static readonly IReadOnlyDictionary<Units, string> ShortName =
            new Dictionary<Units, string>
            {
            { Units.Amperes, "A" },
            { Units.PercentMax, "% of max" },
            };


        private static readonly IReadOnlyDictionary<Units, string> LongName =
            new Dictionary<Units, string>
            {
                { Units.Amperes, "Amperes" },
                { Units.PercentMax, "Percent of Max" },
            };
        
        public string ToString(IUnit.NameFormat nameFormat)
        {
            return nameFormat switch
            {
                IUnit.NameFormat.Long => LongName[m_unit],
                IUnit.NameFormat.Short => ShortName[m_unit],
                _ => throw new NotImplementedException()
            };
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
        #endregion
        
        #region Conversions
        private static readonly IReadOnlyDictionary<(Units, Units), Func<double, double, double>> Conversions =
            new Dictionary<(Units, Units), Func<double, double, double>>
            {
                {
                    (Units.PercentMax, Units.Amperes),
                    ((value, max) => PercentToAmp(value, max ))
                },
                {
                    (Units.Amperes, Units.PercentMax),
                    ((value, max) => AmpToPercent(value, max))
                }
            };

        /// <summary>
        /// Example: 50 percent with a max of 20 A gives 20 × 50 / 100 = 10 A.
        /// </summary>
        private static double PercentToAmp(double percent, double max)
        {
            return max * percent / 100;
        }

        /// <summary>
        /// This is the inverse of PercentToAmp: 10 A with a max of 20 A gives 10 / 20 × 100 = 50
        /// percent. A max of 0 yields infinity or NaN under double division.
        /// </summary>
        private static double AmpToPercent(double value, double max)
        {
            return value / max * 100;
        }
        #endregion

        public ITree GenerateTree()
        {
            return new UnitLeaf(this);
        }
    }
}
