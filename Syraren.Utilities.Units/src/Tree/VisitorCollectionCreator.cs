/*
 * Flattens a unit tree into a collection by walking it post-order and recording each node's unit
 * with the current signed power.
 */
using System;

namespace Syraren.Utilities.Units.Tree {
    internal class VisitorCollectionCreator : IVisitor {
        private readonly IUnitCollection m_unitCollection = new UnitCollection();

        private Int32 m_power = 1;

        public IUnitCollection UnitCollection { get { return m_unitCollection; } }

        public void Visit(ITree tree) {
            if (tree == null) {
                return;
            }

            Visit(tree.Left);

            // Only the right subtree is inverted, and the sign is flipped back afterwards, so two
            // nested inverting nodes yield power +1.
            if (tree.CausesInversion) {
                m_power *= -1;
            }

            Visit(tree.Right);

            if (tree.CausesInversion) {
                m_power *= -1;
            }

            if (tree.Node != null) {
                m_unitCollection.Add(new UnitCollectionItem(tree.Node, m_power));
            }
        }
    }
}
