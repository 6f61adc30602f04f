/*
 * Models a rate unit as a velocity divided by a time and converts values between two such units
 * part by part. The validator below is what each unit's Convert calls first. It accepts a unit of
 * the expected class or a PrefixedUnit wrapping one, and hands back the bare target plus its
 * prefix, which ConverterPrefixAdjuster turns into a multiplier. Equality, hashing and the display
 * name all come from the two component units.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Acceleration : IUnit
    {
        private readonly Velocity m_velocity;
        private readonly Time m_time;
        public static Acceleration RpmPerSecond => new Acceleration(Velocity.RPM, Time.Seconds);
        public static Acceleration CountsPerSecondSquared => new Acceleration(Velocity.CountsPerSecond, Time.Seconds);

        public Acceleration(Velocity velocity, Time time)
        {
            m_velocity = velocity ?? throw new ArgumentNullException(nameof(velocity));
            m_time = time ?? throw new ArgumentNullException(nameof(time));
        }

        /// <summary>
        /// Nests position over timeA as the velocity and then divides by timeB. A null argument
        /// throws an ArgumentException whose message is the parameter name.
        /// </summary>
        public Acceleration(Position position, Time timeA, Time timeB)
        {
            if (position == null) throw new ArgumentException(nameof(position));
            if (timeA == null) throw new ArgumentException(nameof(timeA));
            if (timeB == null) throw new ArgumentException(nameof(timeB));

            m_velocity = new Velocity(position, timeA);
            m_time = timeB;
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<Acceleration>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            // The velocity part carries the value and the extra parameter, which a Position inside
            // it needs. The time part converts just 1, so if one source time unit comes out as 60
            // target units, the rate is divided by 60.
            var velocityValue = m_velocity.Convert(toUnit.m_velocity, value, additionalValue);
            var timeValue = m_time.Convert(toUnit.m_time, 1);
            return prefixConversion * velocityValue / timeValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_velocity, m_time);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            // Only a bare Acceleration matches; null, other classes and PrefixedUnit wrappers all
            // return false.
            if (!(other is Acceleration unit)) return false;
            if (!m_velocity.Equals(unit.m_velocity)) return false;
            if (!m_time.Equals(unit.m_time)) return false;
            return true;
        }

        public ITree GenerateTree()
        {
            return new UnitDivision(m_velocity.GenerateTree(), m_time.GenerateTree());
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

    static class ConverterArgumentValidator
    {
        /// <summary>
        /// A bare T gives a null prefix, which ConverterPrefixAdjuster maps to a factor of 1. A
        /// PrefixedUnit around a T gives the inner unit and its prefix. Null throws
        /// ArgumentNullException, and any other unit throws an ArgumentException naming both types.
        /// </summary>
        public static void AssertType<T>(IUnit to, out T toUnit, out Prefix prefix) where T : class, IUnit
        {
            if (to == null) throw new ArgumentNullException(nameof(to));

            if (to is T toT)
            {
                prefix = null;
                toUnit = toT;
            }
            else if (to is PrefixedUnit toPrefixedUnit && toPrefixedUnit.Unit is T prefixedUnitT)
            {
                prefix = toPrefixedUnit.Prefix;
                toUnit = prefixedUnitT;
            }
            else
            {
                var errorMessage = $"Cannot convert {typeof(T).Name} to {to.GetType().Name}";
                throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// The type check runs before the parameter check, so a wrong target class is reported even
        /// when the extra value is also missing.
        /// </summary>
        public static void AssertTypeAndParam<T>(IUnit to, double? parameter, out T toUnit, out Prefix prefix, out double parameterValue) where T : class, IUnit
        {
            AssertType(to, out toUnit, out prefix);

            if (!parameter.HasValue)
            {
                throw new ArgumentException($"Additional argument is required to convert {typeof(T).Name}", nameof(parameter));
            }

            parameterValue = parameter.Value;
        }
    }
}
