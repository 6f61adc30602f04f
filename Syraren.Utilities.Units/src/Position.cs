/*
 * Position leaf unit with counts and revolutions as its members. Unlike the other leaf units,
 * Convert insists on an extra parameter, used as the number of counts in one revolution, to move
 * between the two members. The composite rate units forward that parameter so their Position parts
 * can use it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Position : IUnit
    {
        private readonly Units m_unit;
        internal enum Units { Counts, Revolutions }

        static readonly IReadOnlyDictionary<Units, string> ShortName = new Dictionary<Units, string>
        {
            { Units.Counts, "cnts" },
            { Units.Revolutions, "rev" },
        };

        static readonly IReadOnlyDictionary<Units, string> LongName = new Dictionary<Units, string>
        {
            { Units.Counts, "counts" },
            { Units.Revolutions, "revolution" },
        };

        public static Position Counts => new Position(Units.Counts);
        public static Position Revolutions => new Position(Units.Revolutions);

        internal Position(Units units)
        {
            m_unit = units;
        }

        /// <summary>
        /// additionalValue has no default here, and AssertTypeAndParam throws ArgumentException
        /// when it is null, even for a same-unit conversion.
        /// </summary>
        public double Convert(IUnit to, double value, double? additionalValue)
        {
            ConverterArgumentValidator.AssertTypeAndParam<Position>(to, additionalValue, out var toUnit, out var prefix, out var parameter);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            if (m_unit == toUnit.m_unit)
            {
                return prefixConversion * value;
            }
            else if (m_unit == Units.Counts && toUnit.m_unit == Units.Revolutions)
            {
                // Example: 8192 counts with parameter 4096 becomes 2 revolutions, and the reverse
                // branch multiplies, so 2 revolutions becomes 8192 counts. A parameter of 0 yields
                // an infinite or NaN double, not an exception.
                return prefixConversion * value / parameter;
            }
            else if (m_unit == Units.Revolutions && toUnit.m_unit == Units.Counts)
            {
                return prefixConversion * value * parameter;
            }
            else
            {
                // With two members every pair is handled above, so this is reached only if Units
                // gains a member without its own branch.
                throw new NotImplementedException($"From units: {m_unit}. To units: {toUnit.m_unit}");
            }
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
            if (!(other is Position unit)) return false;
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
