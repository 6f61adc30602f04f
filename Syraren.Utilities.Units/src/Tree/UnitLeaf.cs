/*
 * Leaf of a unit tree that holds one non-null unit, has no children and never inverts the power of
 * anything.
 */
using System;

namespace Syraren.Utilities.Units.Tree {
    internal class UnitLeaf : ITree {
        public UnitLeaf(IUnit value) {
            m_value = value ?? throw new ArgumentNullException(nameof(value));
        }

        private readonly IUnit m_value;

        public ITree Left { get { return null; } }

        public ITree Right { get { return null; } }

        public Boolean CausesInversion { get { return false; } }

        public IUnit Node { get { return m_value; } }
    }
}
