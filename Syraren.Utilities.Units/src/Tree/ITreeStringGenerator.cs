/*
 * Contract for rendering a unit tree as text in a chosen name format.
 */
using System;

namespace Syraren.Utilities.Units.Tree {
    interface ITreeStringGenerator {
        String Generate(ITree tree, IUnit.NameFormat nameFormat);
    }
}
