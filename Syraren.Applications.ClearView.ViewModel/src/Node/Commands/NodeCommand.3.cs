/*
 * Adapts one node's parameterless model command, found by key at construction, to the
 * relay-command interface. Execute posts the command to a thread-pool task, drops calls while the
 * previous one is still running, and records failures as ExceptionEvents. Model-side availability
 * changes are re-raised as CanExecuteChanged on the constructing thread's dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class NodeCommand : IRelayCommand
    {
        public event EventHandler? CanExecuteChanged;

        public INodeCommand? Command { get; private set; }

        private readonly IEventCollection m_events;
        private readonly Dispatcher m_dispatcher;
        private readonly Model.Nodes.INode? m_node;

        public NodeCommand(IEventCollection eventCollection, Model.Nodes.INode? node, CommandKeysEnum commandKey)
        {
            m_events = eventCollection;
            m_node = node;
            m_dispatcher = Dispatcher.CurrentDispatcher;

            // This stays null when there is no node or no command for the key. In that case
            // CanExecute always returns false and Execute does nothing beyond the checks.
            Command = node?.CommandShepherd.TryGetCommand(commandKey);
            Command?.CanExecuteChanged.AddHandler(NodeCommand_CanExecuteChanged);
        }

        /// <summary>
        /// The parameter is ignored, and availability comes entirely from the model command.
        /// </summary>
        public bool CanExecute(object? parameter) => Command?.CanExecute() ?? (false);

        public void Dispose()
        {
            Command?.CanExecuteChanged.RemoveHandler(NodeCommand_CanExecuteChanged);
            CanExecuteChanged = null;
            Command = null;
        }

        private readonly object m_lock = new object();

        private Task? m_task;

        public void Execute(object? parameter)
        {
            lock (m_lock)
            {
                if (m_node is null)
                {
                    // Without a node there can be no command, so only a warning event is recorded.
                    m_events.Add(new UnknownNodeEvent("Cannot Execute Command", EventSeverity.Warning));
                    return;
                }

                // A second call made while a run is still in progress is discarded, not queued.
                if (!(m_task is null) && !m_task.IsCompleted)
                {
                    return;
                }

                m_task = Task.Run(() =>
                {
                    try
                    {
                        Command?.Execute();
                    }
                    catch (Exception e)
                    {
                        // m_node is readonly and was checked before the task started, so the
                        // address lookup is valid.
                        m_events.Add(new ExceptionEvent(e, m_node!.Address));
                    }
                });
            }
        }

        public bool WaitForExecution(int timeout_ms = 10000)
        {
            lock (m_lock)
            {
                // The result is true if nothing was started or the task completed within the
                // timeout. Holding the lock makes concurrent Execute calls wait.
                return m_task is null ? true : m_task.Wait(timeout_ms);
            }
        }

        public void NotifyCanExecuteChanged()
        {
            // Availability changes come only from the wrapped command, so manual raising is
            // refused.
            throw new InvalidOperationException();
        }

        private void NodeCommand_CanExecuteChanged(object? sender, EventArgs args)
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged() => m_dispatcher.BeginInvoke(() => CanExecuteChanged?.Invoke(this, new System.EventArgs()));
    }
}
