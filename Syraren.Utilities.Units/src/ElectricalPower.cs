/*
 * Models a potential divided by an arbitrary second unit, converting numerator and denominator
 * separately and then dividing. The denominator is stored only as IUnit, so its own Convert
 * decides which targets it accepts and whether it needs the extra parameter. Both parts receive
 * that parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class ElectricalPower : IUnit
    {
        private readonly ElectricalPotential m_potential;
        private readonly IUnit m_velocity;

        public ElectricalPower(ElectricalPotential potential, IUnit velocity)
        {
            m_potential = potential ?? throw new ArgumentNullException(nameof(potential));
            m_velocity = velocity ?? throw new ArgumentNullException(nameof(velocity));
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<ElectricalPower>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            var potentialValue = m_potential.Convert(toUnit.m_potential, value, additionalValue);
            // Converting 1 yields how many target denominator units one source unit equals, and
            // dividing by it rescales the rate. The prefix factor multiplies the final quotient.
            var velocityValue = m_velocity.Convert(toUnit.m_velocity, 1, additionalValue);
            return prefixConversion * potentialValue / velocityValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_potential, m_velocity);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            // Both parts must be equal, and the denominator comparison uses whatever Equals its
            // runtime class provides.
            if (!(other is ElectricalPower unit)) return false;
            if (!m_potential.Equals(unit.m_potential)) return false;
            if (!m_velocity.Equals(unit.m_velocity)) return false;
            return true;
        }

        public ITree GenerateTree()
        {
            return new UnitDivision(m_potential.GenerateTree(), m_velocity.GenerateTree());
        }

        public string ToString(IUnit.NameFormat nameFormat = IUnit.NameFormat.Long)
        {
            return new TreeStringGenerator().Generate(GenerateTree(), nameFormat);
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
    }
}
