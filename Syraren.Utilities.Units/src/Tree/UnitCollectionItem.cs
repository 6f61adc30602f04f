/*
 * Holds one unit with a mutable integer power. UnitCollection uses it to merge repeated units, and
 * TreeStringGenerator uses it to split items into numerator and denominator.
 */
using System;

namespace Syraren.Utilities.Units.Tree
{
    internal class UnitCollectionItem
    {
        private int m_power;
        private readonly IUnit m_value;

        public UnitCollectionItem(IUnit value, int power = 1)
        {
            m_value = value;
            m_power = power;
        }

        public UnitCollectionItem Clone()
        {
            return new UnitCollectionItem(m_value, m_power);
        }

        public UnitCollectionItem CloneInvert()
        {
            return new UnitCollectionItem(m_value, m_power*-1);
        }

        public int Power => m_power;

        public IUnit Value => m_value;

        /// <summary>
        /// Adds the other power in place, e.g. 2 plus −3 leaves −1; the caller decides what to do
        /// with a zero result.
        /// </summary>
        public void ConsolidatePowers(int otherPower)
        {
            m_power += otherPower;
        }

        public void Invert()
        {
            m_power = -m_power;
        }

        public override int GetHashCode()
        {
            // Equals and the hash both include Power, which ConsolidatePowers and Invert change in
            // place.
            return HashCode.Combine(typeof(UnitCollectionItem), Value, Power);
        }

        public override bool Equals(object? other)
        {
            return Equals(other as UnitCollectionItem);
        }

        public bool Equals(UnitCollectionItem? other)
        {
            if (other == null)
            {
                return false;
            }

            return Value.Equals(other.Value) && Power.Equals(other.Power);
        }
    }
}
