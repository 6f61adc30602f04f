/*
 * Leaf unit for voltage with two members, Voltage and Vpeak, each with its own short and long
 * names. Convert validates the target class and applies the prefix factor. Equality, hashing and
 * the leaf tree follow the same pattern as the other single-enum units.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class ElectricalPotential : IUnit
    {
        /// <summary>
        /// Selects which of the two names is shown, and is the only thing Equals compares.
        /// </summary>
        private readonly Units m_unit;

        internal enum Units { Voltage, Vpeak }
        static readonly IReadOnlyDictionary<Units, string> ShortName = new Dictionary<Units, string>
        {
            { Units.Voltage, "V" },
            { Units.Vpeak, "Vpeak" },
        };
        static readonly IReadOnlyDictionary<Units, string> LongName = new Dictionary<Units, string>
        {
            { Units.Voltage, "Volts DC" },
            { Units.Vpeak, "Peak Voltage" },
        };
        public static ElectricalPotential Voltage => new ElectricalPotential(Units.Voltage);
        public static ElectricalPotential Vpeak => new ElectricalPotential(Units.Vpeak);

        internal ElectricalPotential(Units units)
        {
            m_unit = units;
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<ElectricalPotential>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            // No factor depends on m_unit or toUnit, so Voltage to Vpeak returns the same number
            // as Voltage to Voltage. Only a prefix on the target changes the value.
            return prefixConversion * value;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // Combining the enum type with the value keeps hashes tied to this class and
            // consistent with Equals.
            return HashCode.Combine(typeof(Units), m_unit);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is ElectricalPotential unit)) return false;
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
