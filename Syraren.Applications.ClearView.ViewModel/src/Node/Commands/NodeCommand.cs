/*
 * Adapts a single node's command to the WPF command interface, in a plain form and a typed form.
 * The node command is either looked up by key on the node's factory or passed in, and its
 * CanExecuteChanged is forwarded to the UI through the dispatcher captured at construction.
 * Execute runs the command on the thread pool, one run at a time per wrapper, and WaitForExecution
 * lets callers block until that run ends. Dispose unhooks and disposes the wrapped command, so the
 * wrapper owns it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class NodeCommand : IRelayCommand
    {
        private readonly Dispatcher m_dispatcher;
        private readonly INode m_node;
        private Task m_task;

        private bool m_disposed;

        public NodeCommand(INode node, CommandKey commandKey) : this(node)
        {
            // Command stays null when the node is null or its factory has no command for the key,
            // which leaves CanExecute false.
            Command = m_node?.CommandFactory.TryGetCommand(commandKey);
            Command?.CanExecuteChanged.AddHandler(NodeCommand_CanExecuteChanged);
        }

        public NodeCommand(INode node, INodeCommand command) : this(node)
        {
            Command = command;
            Command?.CanExecuteChanged.AddHandler(NodeCommand_CanExecuteChanged);
        }

        /// <summary>
        /// Guards m_task so that checking for a running task and starting a new one happen as one
        /// step.
        /// </summary>
        private readonly object m_lock = new object();
        
        private NodeCommand(INode node)
        {
            m_node = node;
            // All CanExecuteChanged raises go to this dispatcher, so construct on the UI thread.
            m_dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event EventHandler CanExecuteChanged;

        public INodeCommand Command { get; private set; }

        public bool CanExecute(object parameter) => Command?.CanExecute() ?? false;

        public void Execute(object parameter)
        {
            lock (m_lock)
            {
                if (m_node == null)
                {
                    MessageWindowLogger.LogMessage("Cannot Execute Command", "NO NODE", true);
                    return;
                }

                // A request made while the previous run is still going is dropped, not queued, so
                // repeated clicks start at most one run.
                if (m_task != null && !m_task.IsCompleted)
                    return;

                m_task = Task.Run(() =>
                {
                    try
                    {
                        // Command is read when the task runs, so a Dispose in between makes this a
                        // no-op.
                        Command?.Execute();
                    }
                    catch (Exception ex)
                    {
                        // Every exception is logged with the node address and caught here, so the
                        // task never faults and WaitForExecution does not throw for it.
                        MessageWindowLogger.LogMessage(ex, m_node.Address);
                    }
                });
            }
        }

        public bool WaitForExecution(int timeoutMs = 10000)
        {
            lock (m_lock)
            {
                // Returns true if nothing has run yet or the run ends within the timeout, and
                // false on timeout. The lock is held while waiting, so Execute calls on other
                // threads block meanwhile.
                return m_task == null || m_task.Wait(timeoutMs);
            }
        }
        
        /// <summary>
        /// Always throws, because enablement comes only from the wrapped command's own
        /// CanExecuteChanged.
        /// </summary>
        public void NotifyCanExecuteChanged() => throw new InvalidOperationException("A node command cannot be told when it's execution has been changed.");

        private void NodeCommand_CanExecuteChanged(object sender, EventArgs args) => OnCanExecuteChanged();
        
        protected virtual void OnCanExecuteChanged() => m_dispatcher.BeginInvoke((Action) (() => CanExecuteChanged?.Invoke(this, EventArgs.Empty)));

        #region Implementation of IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Command?.CanExecuteChanged.RemoveHandler(NodeCommand_CanExecuteChanged);
                    // The wrapped command is disposed here, so it must not be shared with another
                    // wrapper.
                    Command?.Dispose();
                    CanExecuteChanged = null;
                    Command = null;
                }

                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Same as NodeCommand, but passes an argument of type T through to the wrapped command.
    /// </summary>
    public class NodeCommand<T> : IRelayCommand<T>
    {
        private readonly Dispatcher m_dispatcher;
        private readonly INode m_node;
        private Task m_task;

        private bool m_disposed;

        public NodeCommand(INode node, CommandKey commandKey) : this(node)
        {
            Command = m_node?.CommandFactory.TryGetCommand<T>(commandKey);
            Command?.CanExecuteChanged.AddHandler(NodeCommand_CanExecuteChanged);
        }

        public NodeCommand(INode node, INodeCommand<T> command) : this(node)
        {
            Command = command;
            Command?.CanExecuteChanged.AddHandler(NodeCommand_CanExecuteChanged);
        }

        private readonly object m_lock = new object();

        private NodeCommand(INode node)
        {
            m_node = node;
            m_dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event EventHandler CanExecuteChanged;

        public INodeCommand<T> Command { get; private set; }

        public bool CanExecute([AllowNull] T arg)
        {
            if (Command == null)
                return false;

            // A null argument falls back to the parameterless overload; for example, a null string
            // calls Command.CanExecute() rather than CanExecute(null).
            return arg == null ? Command.CanExecute() : Command.CanExecute(arg);
        }

        public bool CanExecute(object arg)
        {
            try
            {
                // An argument that is not a T, or a null for a value-type T, makes the cast throw,
                // and that is reported as false.
                return CanExecute((T) arg);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Execute([AllowNull] T arg)
        {
            lock (m_lock)
            {
                if (m_node == null)
                {
                    MessageWindowLogger.LogMessage("Cannot Execute Command", "NO NODE", true);
                    return;
                }

                if (m_task != null && !m_task.IsCompleted)
                    return;

                m_task = Task.Run(() =>
                {
                    try
                    {
                        if (Command == null)
                            return;
                        // Uses the same null fallback as CanExecute, so a null argument runs the
                        // parameterless Execute.
                        if (arg == null)
                            Command?.Execute();
                        else
                            Command?.Execute(arg);
                    }
                    catch (Exception ex)
                    {
                        MessageWindowLogger.LogMessage(ex, m_node.Address);
                    }
                });
            }
        }

        /// <summary>
        /// The cast here is not caught, so an argument of the wrong type throws to the caller.
        /// </summary>
        public void Execute(object arg) => Execute((T) arg);
        
        public bool WaitForExecution(int timeoutMs = 10000)
        {
            lock (m_lock)
            {
                return m_task == null || m_task.Wait(timeoutMs);
            }
        }

        public void NotifyCanExecuteChanged() => throw new InvalidOperationException("A node command cannot be told when it's execution has been changed.");

        private void NodeCommand_CanExecuteChanged(object sender, EventArgs args) => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged() => m_dispatcher.BeginInvoke((Action)(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty)));

        #region Implementation of IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Command?.CanExecuteChanged.RemoveHandler(NodeCommand_CanExecuteChanged);
                    Command?.Dispose();
                    CanExecuteChanged = null;
                    Command = null;
                }

                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
