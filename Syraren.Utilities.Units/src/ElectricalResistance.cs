/*
 * Resistance expressed as potential over current, with Ohm as the stock pairing of volts over
 * amperes. Conversion divides the converted potential by the converted current. ToString
 * substitutes a dedicated name when the unit is exactly volts per ampere and otherwise falls back
 * to the generic division tree.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class ElectricalResistance : IUnit
    {
        private readonly ElectricalPotential m_potential;
        private readonly ElectricalCurrent m_current;

        /// <summary>
        /// Each read creates a new instance, so comparisons against it rely on value Equals, not
        /// reference identity.
        /// </summary>
        public static ElectricalResistance Ohm => new ElectricalResistance(ElectricalPotential.Voltage, ElectricalCurrent.Amperage);

        public ElectricalResistance(ElectricalPotential potential, ElectricalCurrent current)
        {
            m_potential = potential ?? throw new ArgumentNullException(nameof(potential));
            m_current = current ?? throw new ArgumentNullException(nameof(current));
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<ElectricalResistance>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            var potentialValue = m_potential.Convert(toUnit.m_potential, value, additionalValue);
            // Current conversion takes no extra parameter, while the potential side forwards it.
            // With bare targets both return unchanged values, so only the outer prefix factor can
            // alter the result.
            var currentValue = m_current.Convert(toUnit.m_current, 1);
            return prefixConversion * potentialValue / currentValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_potential, m_current);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is ElectricalResistance unit)) return false;
            if (!m_potential.Equals(unit.m_potential)) return false;
            if (!m_current.Equals(unit.m_current)) return false;
            return true;
        }

        public ITree GenerateTree()
        {
            return new UnitDivision(m_potential.GenerateTree(), m_current.GenerateTree());
        }

        public string ToString(IUnit.NameFormat nameFormat = IUnit.NameFormat.Long)
        {
            // The name shortcut applies only to volts over amperes. A format other than Long or
            // Short skips the switch and is handled by the tree generator.
            if (m_current.Equals(ElectricalCurrent.Amperage) && m_potential.Equals(ElectricalPotential.Voltage))
            {
                switch (nameFormat)
                {
                    case IUnit.NameFormat.Long:
                        return "Ohm";
                    case IUnit.NameFormat.Short:
                        return "Ω";
                }
            }
            return new TreeStringGenerator().Generate(GenerateTree(), nameFormat);
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
    }
}
