/*
 * A single-member leaf unit for electrical degrees. Conversion only validates the target class and
 * applies any prefix, names come from two lookup tables, and GenerateTree wraps the unit in a leaf
 * so composite units can render it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class ElectricalAngle : IUnit
    {
        /// <summary>
        /// This is the only state; equality and hashing depend solely on this enum value.
        /// </summary>
        private readonly Units m_unit;

        internal enum Units { Degrees, }
        static readonly IReadOnlyDictionary<Units, string> ShortName = new Dictionary<Units, string>
        {
            { Units.Degrees, "elec. deg." },
        };
        static readonly IReadOnlyDictionary<Units, string> LongName = new Dictionary<Units, string>
        {
            { Units.Degrees, "electrical degrees" },
        };
        public static ElectricalAngle Degrees => new ElectricalAngle(Units.Degrees);

        internal ElectricalAngle(Units units)
        {
            m_unit = units;
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<ElectricalAngle>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            // With one member there is nothing to rescale, so a bare target returns the value
            // unchanged and additionalValue is ignored.
            return prefixConversion * value;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Mixing in the nested enum type makes the hash depend on the unit class as well as on
            // the ordinal.
            return HashCode.Combine(typeof(Units), m_unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is ElectricalAngle unit)) return false;
            return m_unit == unit.m_unit;
        }

        /// <summary>
        /// Any format other than Long or Short reaches the NotImplementedException below. Unlike
        /// the composite units, this overload has no default argument.
        /// </summary>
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
