/*
 * Collection of units paired with integer powers; a unit added without an explicit power gets
 * power 1.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Utilities.Units.Tree {
    interface IUnitCollection {
        void Add(IUnit value, Int32 power = 1);

        void Add(UnitCollectionItem item);

        IEnumerable<UnitCollectionItem> Items { get; }
    }
}
