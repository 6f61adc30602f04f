/*
 * Binary tree node with two children, an inversion flag and an optional unit.
 */
using System;

namespace Syraren.Utilities.Units.Tree {
    public interface ITree {
        ITree Left { get; }

        ITree Right { get; }

        Boolean CausesInversion { get; }

        IUnit Node { get; }
    }
}
