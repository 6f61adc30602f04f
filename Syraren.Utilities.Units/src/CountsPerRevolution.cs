/*
 * Represents a ratio of two Position units. It converts the numerator position with the value and
 * the denominator position with 1, then divides. Because Position conversion demands an extra
 * parameter, converting this unit needs one too.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units
{
    public class CountsPerRevolution : IUnit
    {
        private readonly Position m_counts;
        private readonly Position m_revs;

        public CountsPerRevolution(Position counts, Position revs)
        {
            m_counts = counts ?? throw new ArgumentNullException(nameof(counts));
            m_revs = revs ?? throw new ArgumentNullException(nameof(revs));
        }

        public double Convert(IUnit to, double value, double? additionalValue = null)
        {
            ConverterArgumentValidator.AssertType<CountsPerRevolution>(to, out var toUnit, out var prefix);
            var prefixConversion = ConverterPrefixAdjuster.Adjust(prefix);

            var countsValue = m_counts.Convert(toUnit.m_counts, value, additionalValue);
            // Example: converting counts per revolution to counts per count with extra value 4096
            // leaves the numerator as the value and turns the denominator's 1 revolution into 4096
            // counts, so the result is value / 4096. Without the extra value, Position throws
            // ArgumentException.
            var revsValue = m_revs.Convert(toUnit.m_revs, 1, additionalValue); // additionalValue necessary in case m_revs is a position itself. 
            return prefixConversion * countsValue / revsValue;
        }

        public override bool Equals(object other)
        {
            return Equals(other as IUnit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_counts, m_revs);
        }

        public bool Equals([AllowNull] IUnit other)
        {
            if (!(other is CountsPerRevolution unit)) return false;
            if (!m_counts.Equals(unit.m_counts)) return false;
            if (!m_revs.Equals(unit.m_revs)) return false;
            return true;
        }

        public ITree GenerateTree()
        {
            return new UnitDivision(m_counts.GenerateTree(), m_revs.GenerateTree());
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
