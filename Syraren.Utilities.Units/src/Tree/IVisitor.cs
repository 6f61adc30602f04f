/*
 * Contract for an object that walks and processes a unit tree.
 */
namespace Syraren.Utilities.Units.Tree {
    interface IVisitor {
        void Visit(ITree tree);
    }
}
