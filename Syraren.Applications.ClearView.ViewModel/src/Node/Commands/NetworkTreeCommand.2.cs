/*
 * Runs one command key across all nodes of a network tree and reports availability to the view.
 * Availability follows the tree's active node. ActiveNodeChanged calls SetActiveNode, which moves
 * an access-level subscription to the new active node. Both paths raise CanExecuteChanged through
 * the dispatcher captured in the constructor. Execute walks the nodes on the calling thread, and a
 * failure on one node becomes an ExceptionEvent so the others still run. Dispose detaches the
 * handlers from the tree and from the active node.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class NetworkTreeCommand : IRelayCommand
    {
        protected readonly IEventCollection m_events;
        /// <summary>
        /// This is captured in the constructor so that CanExecuteChanged is always raised on the
        /// thread that created the command.
        /// </summary>
        private readonly Dispatcher m_dispatcher;

        protected readonly INetworkTree m_networkTree;
        protected readonly CommandKeysEnum m_commandKey;

        /// <summary>
        /// This is the node whose access-level event is currently subscribed. It is kept so that
        /// the subscription can be removed when the active node changes or on Dispose.
        /// </summary>
        private INode? m_node;

        public NetworkTreeCommand(
            IEventCollection eventCollection,
            INetworkTree networkTree,
            CommandKeysEnum commandKey
        )
        {
            m_events = eventCollection;
            m_dispatcher = Dispatcher.CurrentDispatcher;

            m_networkTree = networkTree;
            m_commandKey = commandKey;

            m_networkTree.ActiveNodeChanged.AddHandler(SetActiveNode);

            // This is an initial sync: it subscribes to whichever node is already active and
            // raises a first availability notification.
            SetActiveNode(this, System.EventArgs.Empty);
        }

        private void SetActiveNode(object? sender, EventArgs args)
        {
            // The handler is removed from the old node before the field is replaced. Otherwise the
            // old node would keep calling into this command.
            m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevelChanged);
            m_node = m_networkTree.ActiveNode;
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevelChanged);
            NotifyCanExecuteChanged();
        }

        private void NodeAccessLevelChanged(object? sender, EventArgs args)
        {
            NotifyCanExecuteChanged();
        }

        public event EventHandler? CanExecuteChanged;

        public virtual bool CanExecute(object? d)
        {
            // Both conditions must hold: the tree has nodes and the active node's level is at
            // least CommandLevel. With no active node, the lifted comparison against null yields
            // false.
            return m_networkTree.Nodes.Any() ? ((m_node?.NodeAccessLevel.Current) >= cliNodeAccessLevel.CommandLevel)
                                            : false;
        }

        public void Dispose()
        {
            m_networkTree.ActiveNodeChanged.RemoveHandler(SetActiveNode);
            m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevelChanged);
            m_node = null;
            // Clearing the event drops every listener, so no notification is delivered after
            // disposal.
            CanExecuteChanged = null;
        }

        public virtual void Execute(object? d)
        {
            foreach (var node in m_networkTree.Nodes)
            {
                try
                {
                    // A node without a command for this key returns null and is skipped silently.
                    node.CommandShepherd.TryGetCommand(m_commandKey)?.Execute();
                }
                catch (Exception e)
                {
                    m_events.Add(new ExceptionEvent(e, m_networkTree, node));
                }
            }
        }

        public void NotifyCanExecuteChanged()
        {
            // BeginInvoke queues the raise asynchronously, so listeners see the change after the
            // current dispatcher work finishes.
            m_dispatcher.BeginInvoke(() => CanExecuteChanged?.Invoke(this, System.EventArgs.Empty));
        }
    }
}
