/*
 * Inner unit-tree node that joins two non-null subtrees as a product; it carries no unit of its
 * own and does not invert, so both sides keep the surrounding power's sign.
 */
using System;

namespace Syraren.Utilities.Units.Tree {
    internal class UnitMultiplication : ITree {
        public UnitMultiplication(ITree left, ITree right) {
            m_left  = left  ?? throw new ArgumentNullException(nameof(left));
            m_right = right ?? throw new ArgumentNullException(nameof(right));
        }

        private readonly ITree m_left;

        private readonly ITree m_right;

        public ITree Left { get { return m_left; } }

        public ITree Right { get { return m_right; } }

        public Boolean CausesInversion { get { return false; } }

        public IUnit Node { get { return null; } }
    }
}
