/*
 * Rate of change of acceleration, stored as an acceleration divided by a time. Conversion recurses
 * through the acceleration, which in turn converts its velocity and time. It passes the value and
 * the extra parameter down to the innermost Position-based parts, then divides by the converted
 * outer time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Jerk : IUnit
    {
        private readonly Acceleration m_acceleration;
        private readonly Time m_time;

        public Jerk(Acceleration acceleration, Time time)
        {
            m_acceleration = acceleration ?? throw new ArgumentNullException(nameof(acceleration));
            m_time = time ?? throw new ArgumentNullException(nameof(time));
        }

        /// <summary>
        /// Chains position over three times: timeA and timeB build the acceleration and timeC is
        /// the outer divisor, so counts with three seconds describes counts per second cubed. A
        /// null argument throws ArgumentException.
        /// </summary>
        public Jerk(Position position, Time timeA, Time timeB, Time timeC)
        {
            if (position == null) throw new ArgumentException(nameof(position));
            if (timeA == null) throw new ArgumentException(nameof(timeA));
            if (timeB == null) throw new ArgumentException(nameof(timeB));
            if (timeC == null) throw new ArgumentException(nameof(timeC));

            m_acceleration = new Acceleration(position, timeA, timeB);
            m_time = timeC;
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<Jerk>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            var accelerationValue = m_acceleration.Convert(toUnit.m_acceleration, value, additionalValue);
            // The outer time converts only 1 and gets no extra parameter. If one source time unit
            // equals 60 target units, the converted acceleration is divided by 60.
            var timeValue = m_time.Convert(toUnit.m_time, 1);
            return prefixConversion * accelerationValue / timeValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_acceleration, m_time);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Jerk unit)) return false;
            if (!m_acceleration.Equals(unit.m_acceleration)) return false;
            if (!m_time.Equals(unit.m_time)) return false;
            return true;
        }

        public ITree GenerateTree()
        {
            return new UnitDivision(m_acceleration.GenerateTree(), m_time.GenerateTree());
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
