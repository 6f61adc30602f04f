/*
 * Describes a speed as a position unit over a time unit. Convert converts the position part of
 * value and divides by how many target time units one source time unit spans, then applies the
 * target's prefix multiplier. Display output renders revolutions per minute as the fixed text RPM
 * and any other pairing as a division of the position and time trees.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class Velocity : IUnit
    {
        #region Instances
        public static Velocity RPM =>
           new Velocity(Position.Revolutions, Time.Minutes);
        public static Velocity CountsPerSecond =>
            new Velocity(Position.Counts, Time.Seconds);
        /// <summary>
        /// The kilo versions are PrefixedUnit wrappers, which is why these properties are typed
        /// IUnit.
        /// </summary>
        public static IUnit KiloCountsPerSecond =>
            new PrefixedUnit(Prefix.Kilo, CountsPerSecond);
        public static IUnit KiloRpm =>
            new PrefixedUnit(Prefix.Kilo, RPM);
        #endregion

        private readonly Position m_position;
        private readonly Time m_time;

        public Velocity(Position position, Time time)
        {
            m_position = position ?? throw new ArgumentNullException(nameof(position));
            m_time = time ?? throw new ArgumentNullException(nameof(time));
        }
        
        #region IUnit
        public double Convert(
            IUnit to,
            double value,
            double? additionalValue = null
        ) {
            ConverterArgumentValidator.AssertType(to, out Velocity toVelocity, out Prefix toPrefix);

            var prefixMultiplier = ConverterPrefixAdjuster.Adjust(toPrefix);
            var positionConversion = m_position.Convert(toVelocity.m_position, value, additionalValue);
            // Converting 1 gives the span ratio, e.g. 60 for minutes to seconds, so a per-minute
            // quantity becomes per-second by dividing by 60.
            var timeConversion = m_time.Convert(toVelocity.m_time, 1);

            return prefixMultiplier * positionConversion / timeConversion;
        }
        #endregion
        
        #region Equality
        public override bool Equals(object? other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            // The hash uses both parts, matching Equals, which compares both.
            return HashCode.Combine(m_position, m_time);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is Velocity toVelocity))
            {
                return false;
            }

            return m_position.Equals(toVelocity.m_position) && m_time.Equals(toVelocity.m_time);
        }
        #endregion

        #region Display Names
        public ITree GenerateTree()
        {
            // The RPM pairing becomes a single leaf so it is named as one unit rather than as a
            // quotient.
            if (m_position.Equals(Position.Revolutions) && m_time.Equals(Time.Minutes))
            {
                return new UnitLeaf(this);
            }

            return new UnitDivision(m_position.GenerateTree(), m_time.GenerateTree());
        }

        public string ToString(IUnit.NameFormat nameFormat = IUnit.NameFormat.Long)
        {
            if (m_position.Equals(Position.Revolutions) && m_time.Equals(Time.Minutes))
            {
                // This text is returned for both name formats.
                return "RPM";
            }
            return new TreeStringGenerator().Generate(GenerateTree(), nameFormat);
        }

        public override string ToString()
        {
            return ToString(IUnit.NameFormat.Long);
        }
        #endregion
    }
}
