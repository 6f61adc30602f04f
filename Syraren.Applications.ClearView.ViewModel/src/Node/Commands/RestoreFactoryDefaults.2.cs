using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class RestoreFactoryDefaults : IRelayCommand
    {
        readonly IEventCollection m_events;
        readonly INode m_node;
        readonly Dispatcher m_dispatcher;
        readonly INodeCommand m_cmd;
        readonly INodeCommand m_resetCmd;
        readonly IRelayCommand m_relayCommand;
        readonly IRelayCommand m_disableCommand;
        readonly bool m_suppressConfirmation;
        readonly INetworkTree m_networkTree;

        readonly IParamField m_fwMisMatch;
        readonly IParamField m_enableRequest;
        readonly IParameter<double> m_delayToDisable;

        public RestoreFactoryDefaults(IEventCollection eventCollection, INode node, INetworkTree networkTree, bool noConfirmation = false)
        {
            // Save event and node in instance variables
            // so scoping is available to private methods.
            m_events = eventCollection;
            m_node = node;
            m_networkTree = networkTree;
            m_suppressConfirmation = noConfirmation;

            // Get the dispatcher so this can be marshalled across
            // thread boundaries as needed
            m_dispatcher = Dispatcher.CurrentDispatcher;

            // Check for the delay to disable
            // to be used in the while loop before "set factory default"
            IParamField enableRequest;
            IParameter<double> delayToDisable;
            if (node == null ||
                !node.TryGetField(ParameterKeys.kECP_StateRequest, "EnableReq", out enableRequest) ||
                !node.TryGetParam(ParameterKeys.kECP_StateDelayToEnable, out delayToDisable))
            {
                m_relayCommand = new RelayCommandInvalid();
                return;
            }

            // Create the command for setting the configuration to the factory default
            m_cmd = node.CommandShepherd.TryGetCommand(CommandKeysEnum.FactoryDefault);
            if (m_cmd == null)
            {
                m_relayCommand = new RelayCommandInvalid();
                return;
            }
            m_relayCommand = new RelayCommand(m_cmd.Execute, m_cmd.CanExecute);
            m_cmd.CanExecuteChanged.AddHandler(CommandCanExecuteChanged);
            m_cmd.Executed.AddHandler(CommandExecuted);

            // Get the reset command to be used after "factory Default" if
            // different firmware versions are detected
            m_resetCmd = node.CommandShepherd.TryGetCommand(CommandKeysEnum.PerformRestart);

            // Get the fw missMatch
            node.TryGetField(ParameterKeys.kFBI_FlashStatus, "HwFlashChanged", out m_fwMisMatch);

            // Create the command for disabling the drive before resetting the configuration
            IRelayCommand disableCommand = m_node.CommandShepherd.TryGetCommandAsRelay(CommandKeysEnum.ClearEnable);
            if (disableCommand == null)
            {
                throw new NotImplementedException(CommandKeysEnum.ClearEnable.ToString());
            }
            m_disableCommand = disableCommand;

            m_enableRequest = enableRequest;
            m_delayToDisable = delayToDisable;
        }

        private void CommandExecuted(object sender, EventArgs args)
        {
            // Reload scope Mon States in case the user changed the operating mode.
            m_node?.Scope.ReloadMonState();
        }

        private void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            m_dispatcher.BeginInvoke((Action) m_relayCommand.NotifyCanExecuteChanged);
        }

        public event EventHandler CanExecuteChanged
        {
            add => m_relayCommand.CanExecuteChanged += value;
            remove => m_relayCommand.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => m_relayCommand.CanExecute(parameter);

        public void Dispose()
        {
            m_cmd?.CanExecuteChanged.RemoveHandler(CommandCanExecuteChanged);
            m_cmd?.Executed.RemoveHandler(CommandExecuted);
            m_relayCommand.Dispose();
        }
        public void Execute(object parameter)
        {
            if (m_node == null)
            {
                m_events.Add(new UnknownNodeEvent("Cannot Execute Command", EventSeverity.Error));
                return;
            }
            INetworkPoller network_poller = null;
            bool cancelPollEntered = false;
            try
            {
                // Check if the node state is in INIT or PREOPERATIONAL
                if (m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.Milan &&
                    m_node.TryGetParam(ParameterKeys.kECP_EsmState, out IParameter<uint> state) &&
                    state.Value != ((uint)EpCmdState.INIT) && 
                    state.Value != ((uint)EpCmdState.READYTOSWITCHON) &&
                    state.Value != ((uint)EpCmdState.SWITCHEDON))
                {
                    App.ShowMessageBox(new MessageBoxParamGroup(
                        "Reset to Factory Defaults is only available in INIT and PREOP ESM states.",
                        "ESM State Issue",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information));
                    return;
                }

                if (!m_suppressConfirmation)
                {
                    // Ask the user for confirmation
                    MessageBoxResult result = App.ShowMessageBox(new MessageBoxParamGroup(
                        "Warning: You are about to reset all values to the factory default values. " +
                        "This will reset tuning, operating mode settings, etc.\n" +
                        "Are you sure?\n\n" +
                        "Click \"OK\" to clear settings or \"Cancel\" to abort.",
                        "Reset Confirmation",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning));
                    // See if they answered yes
                    bool isValidResult = result == MessageBoxResult.OK;
                    if (!isValidResult) // if user clicked "No"
                    {
                        return;
                    }
                }

                // Get Portcat and Network Poller
                // Pause polling while this is updated.
                INetwork network = m_networkTree[m_node.Address.Network];
                network_poller = network.Poller;
                cancelPollEntered = network_poller.IsCancelled;
                network_poller.Cancel();

                // Updates will take some time
                // Change the cursor to reflect this
                Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Wait; });

                while (m_enableRequest == null ||
                       m_enableRequest.Value != 0)
                {
                    // Ask the user for confirmation since the drive is enabled
                    MessageBoxResult result = Win32Helper.ShowMessageBoxGlobal(new MessageBoxParamGroup(
                        "The drive is enabled!\n\n" +
                        "Click \"OK\" to disable the drive and reset the configuration. " +
                        "Depending on the load attached to your motor, this may cause motion.\n\n" +
                        "Click \"Cancel\" to leave the drive enabled and abort the configuration reset.",
                        "Safety Warning",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Information,
                        MessageBoxResult.Cancel));
                    // See if they answered yes
                    bool isValidResult = result == MessageBoxResult.OK;
                    if (!isValidResult) // if user clicked "No"
                    {
                        // Leave the drive enabled and abort the configuration reset
                        if (!cancelPollEntered)
                        {
                            network_poller.Restart();
                        }
                        Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
                        return;
                    }

                    // Delay is changed to 0 to stop the motor right away
                    if (m_delayToDisable != null)
                    {
                        m_delayToDisable.WriteNonVolatile = false; // Make sure we don't write this to non-volatile as it's just for this session
                        m_delayToDisable.ValueSetRequest(0);
                    }

                    m_disableCommand?.Execute(null);

                    // Once this is disabled the above 'while' loop
                    // will be broken so that configuration can be cleared.
                    if (m_delayToDisable != null)
                    {
                        m_delayToDisable.WriteNonVolatile = true;
                    }
                }

                try
                {
                    m_relayCommand?.Execute(parameter); // This actually resets all the configuration parameters
                }
                catch (Exception e)
                {
                    m_events.Add(new ExceptionEvent(e, m_node.Address));
                }

                // Get CliPort reference and reset alerts
                cliINode cnode = network.GetCliIPort().Nodes(m_node.Address.Node);
                cnode.Adv.Attn.ClearAttn(cnode.Status.Accum.Value());

                network_poller.Restart();  // Restart the poller (re-initialize if necessary).
                network_poller.RefreshAll();      // Refresh all nodes now.

                if (cancelPollEntered)
                {
                    network_poller.Cancel();
                }

                // While very unlikely this will set the ConfigFileSource back to a config file if there is one available 
                if (m_node.TryGetField(ParameterKeys.kBSPRmgr_ConfigFileSource, "ConfigFileSource", out IParamField configFileSource) &&
                    configFileSource != null && configFileSource.WriteAccess)
                {
                    configFileSource.ValueSetRequest(0);
                }

                // Milan MNx RestoreDefaults does not set the source file selection back to 'None' when this is ours
                if (m_node.TryGetParam(ParameterKeys.kBSPFileMgr_MotionFileSource, out IParameter<uint> motionFileSource) &&
                    motionFileSource != null && motionFileSource.WriteAccess)
                {
                    motionFileSource.ValueSetRequest(0);
                }

                // By reseting alerts it clears out Fault status once everything is reset
                cnode.Status.AlertsClear();
                cnode.Status.Alerts.Refresh();

                // A node reset is required after configuration is reset if panel firmware is different to drive firmware
                if (m_fwMisMatch != null && m_fwMisMatch.Value == 1)
                {
                    m_resetCmd?.Execute();
                }
            }
            catch (Exception e)
            {
                m_events.Add(new ExceptionEvent(e, m_node));
                if (network_poller != null && !cancelPollEntered && network_poller.IsCancelled)
                {
                    network_poller.Restart();
                }
            }
            Application.Current.Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
        }

        public void NotifyCanExecuteChanged() => m_relayCommand.NotifyCanExecuteChanged();
    }
}
