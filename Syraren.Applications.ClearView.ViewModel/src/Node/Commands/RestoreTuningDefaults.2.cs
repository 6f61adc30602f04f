/*
 * Wraps the node's tuning-only factory default command so the UI runs it with polling paused and a
 * wait cursor shown. The inner command is looked up at construction, and its CanExecuteChanged is
 * re-raised on the dispatcher captured then. CanExecute, the event and Dispose all forward to the
 * inner command. Execute cancels the network poller, runs the command and clears the node's
 * attention bits. It then restarts and refreshes the poller, cancelling it again if it was
 * cancelled on entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Networks;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    class RestoreTuningDefaults : IRelayCommand
    {
        readonly IEventCollection m_events;
        readonly INode m_node;
        readonly Dispatcher m_dispatcher;
        readonly IRelayCommand m_relayCommand;
        readonly INetworkTree m_networkTree;
        /// <summary>
        /// Set while this object is itself forwarding a notification, so a CanExecuteChanged raised
        /// by that forwarding does not post another one.
        /// </summary>
        bool m_notifying;

        public RestoreTuningDefaults(IEventCollection eventCollection, INode node, INetworkTree networkTree)
        {
            // Save event and node in instance variables
            // so scoping is available to private methods.
            m_events = eventCollection;
            m_node = node;
            m_networkTree = networkTree;

            // Get the dispatcher so this can be marshalled across
            // thread boundaries as needed
            m_dispatcher = Dispatcher.CurrentDispatcher;

            if (node == null)
            {
                // With no node, or with no tuning-only default command, the wrapper falls back to
                // RelayCommandInvalid, so m_relayCommand is always assigned and the forwarding
                // members can use it directly.
                m_relayCommand = new RelayCommandInvalid();
                return;
            }

            // Create the command for setting the tuning configuration to the factory default
            IRelayCommand relayCommand = node.CommandShepherd.TryGetCommandAsRelay(CommandKeysEnum.FactoryDefaultTuningOnly);
            if (relayCommand == null)
            {
                m_relayCommand = new RelayCommandInvalid();
                return;
            }
            m_relayCommand = relayCommand;
            m_relayCommand.CanExecuteChanged += CommandCanExecuteChanged;
        }

        private void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            if (m_notifying)
            {
                return;
            }
            // The flag is set and cleared inside the dispatched action, on the dispatcher's
            // thread.
            m_dispatcher.BeginInvoke((Action)(() =>
            {
                m_notifying = true;
                try
                {
                    m_relayCommand.NotifyCanExecuteChanged();
                }
                finally
                {
                    m_notifying = false;
                }
            }));
        }

        public event EventHandler CanExecuteChanged
        {
            add => m_relayCommand.CanExecuteChanged += value;
            remove => m_relayCommand.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => m_relayCommand.CanExecute(parameter);

        public void Dispose()
        {
            m_relayCommand.CanExecuteChanged -= CommandCanExecuteChanged;
            m_relayCommand.Dispose();
        }

        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute, so the null node case is reported here as an
            // error event.
            if (m_node == null)
            {
                m_events.Add(new UnknownNodeEvent("Cannot Execute Command", EventSeverity.Error));
                return;
            }

            // Get PortCat port reference since we need access to the polling time
            INetwork network = m_networkTree[m_node.Address.Network];
            INetworkPoller network_poller = network.Poller;
            // Remembered so that a poller already paused before this call is left paused
            // afterwards.
            bool cancelPollEntered = network_poller.IsCancelled;
            network_poller.Cancel();

            // Updates will take some time
            // Change the cursor to reflect this
            Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Wait; });

            //Execute command
            try
            {
                m_relayCommand?.Execute(parameter);
            }
            catch (Exception e)
            {
                // A failure of the command itself is logged as an event and does not stop the
                // alert clearing or the poller restart below.
                m_events.Add(new ExceptionEvent(e, m_node.Address));
            }

            try
            {
                // Get CliPort reference and reset alerts
                sFndCLIWrapper.cliINode cnode = network.GetCliIPort().Nodes(m_node.Address.Node);
                // Clears the attention bits using the node's accumulated status value.
                cnode.Adv.Attn.ClearAttn(cnode.Status.Accum.Value());
            }
            finally
            {
                // Runs even if the port lookup or the attention clearing throws; that exception
                // still propagates after this block.
                network_poller.Restart();  // Restart the poller (re-initialize if necessary).
                network_poller.RefreshAll();      // Refresh all nodes now.

                if (cancelPollEntered)
                {
                    // Restart and refresh run first so a refresh is requested, and only then is
                    // polling paused again as it was on entry.
                    network_poller.Cancel();
                }

                // Return Cursor to normal
                Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
            }
        }
        public void NotifyCanExecuteChanged() => m_relayCommand.NotifyCanExecuteChanged();
    }
}
