/*
 * Contract for a unit that can be compared, printed in long or short form, convert values to
 * another unit, and build a tree.
 */
using System;

using Syraren.Utilities.Units.Tree;

namespace Syraren.Utilities.Units {
    public interface IUnit : IEquatable<IUnit> {
        public enum NameFormat { Long, Short }

        String ToString(NameFormat nameFormat = NameFormat.Long);

        Double Convert(IUnit to, Double value, Double? additionalValue = default);

        ITree GenerateTree();
    }
}
