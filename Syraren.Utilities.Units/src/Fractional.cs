/*
 * Dimensionless ratio unit whose members each carry a scale relative to a plain fraction.
 * Conversion may first divide the value by an extra number. It then rescales from the source
 * member to the target member through the Scale table and applies the target prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Fractional : IUnit
    {
        private readonly Units m_unit;

        internal enum Units { Percent, Permille, Decimal, TrqLim, PercentShutdown }
        static readonly IReadOnlyDictionary<Units, string> ShortName = new Dictionary<Units, string>
        {
            { Units.Percent, "%" },
            { Units.Permille, "‰" },
            { Units.Decimal, "" },
            { Units.TrqLim, "% of Trq Limit"},
            { Units.PercentShutdown, "% to Shutdown"},
        };
        static readonly IReadOnlyDictionary<Units, string> LongName = new Dictionary<Units, string>
        {
            { Units.Percent, "%" },
            { Units.Permille, "‰" },
            { Units.Decimal, "" },
            { Units.TrqLim, "Percent of Trq Limit"},
            { Units.PercentShutdown, "Percent to Shutdown"},
        };
        /// <summary>
        /// Factor that turns one of each member into a plain fraction. TrqLim and PercentShutdown
        /// share the percent factor, so converting among the three percent-based members leaves the
        /// number unchanged.
        /// </summary>
        static readonly Dictionary<Units, double> Scale = new Dictionary<Units, double>
        {
            { Units.Percent, 1.0 / 100.0 },
            { Units.Permille, 1.0 / 1000.0 },
            { Units.Decimal, 1.0 },
            { Units.TrqLim, 1.0 / 100.0 },
            { Units.PercentShutdown, 1.0 / 100.0 },
        };
        public static Fractional Decimal => new Fractional(Units.Decimal);
        public static Fractional Percent => new Fractional(Units.Percent);
        public static Fractional TrqLim => new Fractional(Units.TrqLim);
        public static Fractional PercentShutdown => new Fractional(Units.PercentShutdown);

        /// <summary>
        /// Permille has no static property, so it is reachable only through this internal
        /// constructor.
        /// </summary>
        internal Fractional(Units units)
        {
            m_unit = units;
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<Fractional>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            // When present, the extra value acts as a denominator: 50 with extra value 200 becomes
            // 0.25 before scaling. An extra value of 0 produces an infinite or NaN double rather
            // than an exception.
            if(additionalValue != null)
            {
                value /= (double)additionalValue;
            }

            // Example: 25 Percent to Permille gives 25 × 0.01 / 0.001 = 250.
            return prefixConversion * value * Scale[m_unit] / Scale[toUnit.m_unit];
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(typeof(Units), m_unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Fractional unit)) return false;
            return m_unit == unit.m_unit;
        }

        public string ToString(IUnit.NameFormat nameFormat)
        {
            switch (nameFormat)
            {
                case IUnit.NameFormat.Long:
                    return LongName[m_unit];
                case IUnit.NameFormat.Short:
                    return ShortName[m_unit];
                default:
                    throw new NotImplementedException();
            }
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }

        public ITree GenerateTree()
        {
            return new UnitLeaf(this);
        }
    }
}
