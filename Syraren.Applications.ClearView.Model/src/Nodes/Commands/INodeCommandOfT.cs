/*
 * Adds Execute and CanExecute overloads that take an input to the basic node command.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public interface INodeCommand<T> : INodeCommand
    {
        void Execute(T input);
        bool CanExecute(T input);
    }
}
