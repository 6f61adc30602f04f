/*
 * Basic node command: check CanExecute, call Execute, and listen to weak events for executing,
 * executed and changes in whether it can execute.
 */
using System;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public interface INodeCommand : IDisposable
    {
        IWeakEvent<EventArgs> CanExecuteChanged { get; }

        IWeakEvent<EventArgs> Executing { get; }
        IWeakEvent<EventArgs> Executed { get; }

        bool CanExecute();
        void Execute();
    }
}
