/*
 * Represents the quotient of two unit trees, and both children are required.
 */
using System;

namespace Syraren.Utilities.Units.Tree
{
    internal class UnitDivision : ITree
    {
        private readonly ITree m_left;
        private readonly ITree m_right;

        public UnitDivision(ITree left, ITree right)
        {
            m_left = left ?? throw new ArgumentNullException(nameof(left));
            m_right = right ?? throw new ArgumentNullException(nameof(right));
        }
        
        #region ITree
        public ITree Left => m_left;
        
        public ITree Right => m_right;
        
        /// <summary>
        /// Marks this node as one that inverts; Node is null because the units live in the
        /// children.
        /// </summary>
        public bool CausesInversion => true;

        public IUnit? Node => null;
        #endregion
    }
}
