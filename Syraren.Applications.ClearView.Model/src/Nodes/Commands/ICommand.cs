/*
 * Node command with typed input that also raises ResponseReceived, carrying a U.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public interface ICommand<T, U> : INodeCommand<T>
    {
        IWeakEvent<U> ResponseReceived { get; }
    }
}
