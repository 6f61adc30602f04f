/*
 * Wraps the node's restore-tuning-defaults command so that running it pauses the network's poller
 * and shows a wait cursor. Afterwards it clears attentions and restores polling. There is no
 * confirmation or disable step; the node command's own CanExecute decides availability. A null
 * node or a missing command leaves CanExecute false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    class RestoreTuningDefaults : IRelayCommand, IDisposable
    {
        private readonly INode m_node;
        private readonly Dispatcher m_dispatcher;

        private readonly INodeCommand m_cmd;
        private readonly IRelayCommand m_relayCommand;

        private readonly INetworkTree m_networkTree;

        private bool m_disposed;

        public RestoreTuningDefaults(INode node, INetworkTree networkTree)
        {
            m_node = node;
            m_networkTree = networkTree;

            m_dispatcher = Dispatcher.CurrentDispatcher;

            // A null node or a node without this command leaves m_relayCommand null; Execute then
            // logs for a null node, and otherwise only pauses and restores polling.
            if (node == null)
                return;

            m_cmd = node.CommandFactory.TryGetCommand(CommandKey.RestoreTuningDefaults);

            if (m_cmd == null)
                return;

            m_relayCommand = new RelayCommandWrapper(m_cmd.Execute, m_cmd.CanExecute);

            // Subscribes to the node command's event; Dispose(bool) removes this handler.
            m_cmd.CanExecuteChanged.AddHandler(Command_CanExecuteChanged);
        }

        /// <summary>
        /// Queues NotifyCanExecuteChanged with BeginInvoke on the dispatcher captured at
        /// construction.
        /// </summary>
        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            // Run us on our own dispatcher
            m_dispatcher.BeginInvoke(NotifyCanExecuteChanged);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (m_relayCommand != null)
                    m_relayCommand.CanExecuteChanged += value;
            }
            remove
            {
                if (m_relayCommand != null)
                    m_relayCommand.CanExecuteChanged -= value;
            }
        }

        public bool CanExecute(object? parameter)
        {
            return m_relayCommand?.CanExecute(parameter) ?? false;
        }

        public void Execute(object? parameter)
        {
            // No node exists
            if (m_node is null)
            {
                MessageWindowLogger.LogMessage("Cannot Execute Command", "NO NODE", true);
                return;
            }

            INetwork network = m_networkTree[m_node.Address.Network];
            INetworkPoller poller = network.Poller;
            // Records whether polling was already cancelled, so it can be left that way at the
            // end.
            bool isPollerPaused = poller.IsCancelled;

            // Pause Polling for this network as the command is running
            poller.Cancel();

            // give user a visual cue that there is something going on here...
            Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            });

            // The command and the attention clear are each guarded: a failure is logged, and the
            // steps after it still run.
            try
            {
                //try to execute the command, catching a potential error
                m_relayCommand?.Execute(parameter);
            }
            catch (Exception ex)
            {
                MessageWindowLogger.LogMessage(ex, m_node.Address);
            }

            try
            {
                // clear potential attentions after the reset
                sFndCLIWrapper.cliINode cliNode = network.GetCliIPort().Nodes(m_node.Address.Node);
                // Passes the node's accumulated status value as the mask to ClearAttn after the tuning
                // restore.
                cliNode.Adv.Attn.ClearAttn(cliNode.Status.Accum.Value());
            }
            catch (Exception ex)
            {
                MessageWindowLogger.LogMessage(ex, m_node.Address);
            }

            // Start polling again...
            poller.Restart();
            // RefreshAll re-reads parameters after the restore; a poller that was paused before is
            // cancelled again.
            poller.RefreshAll();

            if (isPollerPaused)
                poller.Cancel();

            // Return back to normal cursor
            Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            });
        }

        public void NotifyCanExecuteChanged()
        {
            m_relayCommand?.NotifyCanExecuteChanged();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The handler is removed and the node command disposed only if the wrapper was
                // created; otherwise only the flag is set.
                if (disposing && m_relayCommand != null)
                {
                    m_cmd.CanExecuteChanged.RemoveHandler(Command_CanExecuteChanged);
                    m_cmd?.Dispose();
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
