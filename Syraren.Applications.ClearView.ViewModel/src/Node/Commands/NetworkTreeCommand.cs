/*
 * Runs one keyed command on every node of the network tree and tracks the tree's active node to
 * decide when the UI may run it. When the active node changes, the handler moves its subscription
 * to the new node's access-level event. Either event then raises CanExecuteChanged on the
 * dispatcher captured at construction.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class NetworkTreeCommand : IRelayCommand
    {
        private readonly Dispatcher m_dispatcher;
        protected readonly INetworkTree m_networkTree;

        private readonly CommandKey m_commandKey;
        private INode m_node;
        private bool m_disposed;

        public NetworkTreeCommand(INetworkTree networkTree, CommandKey commandKey) : this(networkTree)
        {
            m_commandKey = commandKey;
        }

        /// <summary>
        /// Leaves the command key at its default for subclasses that override Execute. Construct on
        /// the UI thread, since the dispatcher captured here receives every CanExecuteChanged
        /// raise.
        /// </summary>
        protected NetworkTreeCommand(INetworkTree networkTree)
        {
            m_dispatcher = Dispatcher.CurrentDispatcher;
            m_networkTree = networkTree;
            m_networkTree.ActiveNodeChanged.AddHandler(SetActiveNode);
            // Called once directly so the current active node is picked up without waiting for the
            // first change event.
            SetActiveNode(this, EventArgs.Empty);
        }

        private void SetActiveNode(object sender, EventArgs args)
        {
            // The old node is unhooked before switching, so its access-level changes no longer
            // refresh this command.
            m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
            m_node = m_networkTree.ActiveNode;
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            NotifyCanExecuteChanged();
        }

        private void Node_AccessLevelChanged(object sender, EventArgs args) => NotifyCanExecuteChanged();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Needs at least one node and an active node at access level FULL or higher, even
        /// though Execute then acts on every node.
        /// </summary>
        public virtual bool CanExecute(object d) => m_networkTree.Nodes.Any() && m_node is INode node && node.NodeAccessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;

        public virtual void Execute(object d)
        {
            foreach (var node in m_networkTree.Nodes)
            {
                try
                {
                    var cmd = node.CommandFactory.TryGetCommand(m_commandKey);
                    if (cmd != null && cmd.CanExecute())
                        cmd.Execute();
                    cmd?.Dispose();
                }
                catch (Exception ex)
                {
                    MessageWindowLogger.LogMessage(ex, m_networkTree, node);
                }
            }
        }

        /// <summary>
        /// BeginInvoke queues the raise without waiting for it, so this may be called from any
        /// thread.
        /// </summary>
        public void NotifyCanExecuteChanged() => m_dispatcher.BeginInvoke((Action) (() => CanExecuteChanged?.Invoke(this, EventArgs.Empty)));

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_networkTree.ActiveNodeChanged.RemoveHandler(SetActiveNode);
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_node = null;
                    CanExecuteChanged = null;
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
