/*
 * Wraps the node's factory-reset command in a UI command that adds safety steps around it. The
 * constructor resolves the reset command and the parameters the node type needs: the enable
 * request and disable delay, or the hub status. If any of these is missing, the command stays
 * inert. Execute checks the EtherCAT ESM state, asks for confirmation and pauses the network
 * poller. It then disables an enabled drive, or refuses on a hub with enabled motors, and runs the
 * reset. Afterwards it clears attentions, restores polling, resets the config source and hub name
 * parameters, and clears alerts. CanExecuteChanged from the node command is passed on through the
 * dispatcher the instance was built on.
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
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    /// <summary>
    /// Implements IRelayCommand by handing CanExecute and the raw reset to m_relayCommand, while
    /// Execute adds the confirmation, disable and polling steps; instances hold event subscriptions
    /// on the node command and must be disposed.
    /// </summary>
    public class RestoreFactoryDefaults : IRelayCommand, IDisposable
    {
        private readonly INode m_node;
        private readonly Dispatcher m_dispatcher;

        private readonly INodeCommand m_cmd;
        private readonly IRelayCommand m_relayCommand;

        /// <summary>
        /// Disable command used inside Execute to turn off an enabled drive before the reset; may
        /// be null, in which case the call is skipped.
        /// </summary>
        private readonly INodeCommand m_disableCommand;

        /// <summary>
        /// When true, Execute skips the OK/Cancel reset confirmation; the ESM-state check and the
        /// drive-enabled prompts still run.
        /// </summary>
        private readonly bool m_suppressConfirmation;
        private readonly INetworkTree m_networkTree;
        private readonly IParamField m_fwMisMatch;
        private readonly IParamField m_enableRequest;
        /// <summary>
        /// Disable-delay parameter that is zeroed before the drive is disabled; only resolved for
        /// non-hub nodes.
        /// </summary>
        private readonly INodeParameter<double> m_delayToDisable;
        private readonly IBitFieldParam m_hubStatus;

        private bool m_disposed;

        public RestoreFactoryDefaults(INode node, INetworkTree networkTree, bool noConfirmation = false)
        {
            m_node = node;
            m_networkTree = networkTree;
            m_suppressConfirmation = noConfirmation;
            m_dispatcher = Dispatcher.CurrentDispatcher;

            IParamField enableRequest = default(IParamField);
            INodeParameter<double> delayToDisable = default(INodeParameter<double>);

            IBitFieldParam hubStatus = default(IBitFieldParam);

            // Non-hub nodes need the enable request field in the output register or controlword,
            // plus the delay-to-disable parameter; IPHUB nodes need only the hub status
            // bitfield. If the node is null or any of these is missing, the constructor returns
            // with m_cmd and m_relayCommand left null, so CanExecute reports false and no handlers
            // are attached.
            if (node == null ||
                (node.NodeID != cliNodeIds.NODEID_IP_HUB && (!(node.TryGetField(ParameterKeys.OutputRegister, "EnableReq", out enableRequest) || node.TryGetField(ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request", out enableRequest)) || !node.TryGetParam(ParameterKeys.DelayToDisable, out delayToDisable))) || 
                (node.NodeID == cliNodeIds.NODEID_IP_HUB && !node.TryGetBitFieldParam(ParameterKeys.StatusRegister, out hubStatus))) 
            {
                return;
            }

            // The node may not offer a factory reset command at all; that leads to the same inert
            // state.
            m_cmd = node.CommandFactory.TryGetCommand(CommandKey.RestoreFactoryDefaults);

            if (m_cmd == null) { return; }

            // CanExecute and the plain reset both go through this wrapper, so the node command's
            // own CanExecute decides availability.
            m_relayCommand = new RelayCommandWrapper(m_cmd.Execute, m_cmd.CanExecute);

            // Both handlers are removed again in Dispose(bool); Executed reloads the monitoring
            // state after each successful reset.
            m_cmd.CanExecuteChanged.AddHandler(Command_CanExecuteChanged);
            m_cmd.Executed.AddHandler(Command_Executed);

            // Optional: if the flash-changed field is absent, m_fwMisMatch stays null and Execute
            // skips the final node reset.
            node.TryGetField(ParameterKeys.AlertRegister, "HwFlashChanged", out m_fwMisMatch);

            m_disableCommand = m_node.CommandFactory.TryGetCommand(CommandKey.EnableRequestClear);
            m_enableRequest = enableRequest;
            m_delayToDisable = delayToDisable;
            m_hubStatus = hubStatus;
        }


        // This function gets called to reset monitoring after the command is executed successfully
        private void Command_Executed(object sender, EventArgs args)
        {
            m_node?.Scope?.ReloadMonState();
        }

        /// <summary>
        /// Whatever thread raises this, NotifyCanExecuteChanged is queued with BeginInvoke on the
        /// dispatcher captured in the constructor, so subscribers are called there.
        /// </summary>
        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            // Run us on our own dispatcher
            m_dispatcher.BeginInvoke(NotifyCanExecuteChanged);
        }

        /// <summary>
        /// Subscriptions are forwarded to the wrapper; on an inert instance they are dropped, and
        /// CanExecute stays false.
        /// </summary>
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

        /// <summary>
        /// The outer try/finally clears the wait cursor on every path, including the early returns
        /// for the network state, a cancelled confirmation and a hub refusal; exceptions are
        /// logged, not rethrown.
        /// </summary>
        public void Execute(object? parameter)
        {

            // No node exists
            if (m_node is null)
            {
                MessageWindowLogger.LogMessage("Cannot Execute Command", "NO NODE", true);
                return;
            }

            try
            {

                // For EtherCAT nodes the ESM state must be PreOp, Init or Reset; any other value stops
                // here with an information box. If the state parameter can't be read, the check is
                // skipped.
                if (m_node.NodeID == cliNodeIds.NODEID_EC && m_node.TryGetParam(ParameterKeys.EsmState, out IParameter<uint> networkState) && networkState.Value != (uint)NwkNodeState.PreOp && networkState.Value != (uint)NwkNodeState.Init && networkState.Value != (uint)NwkNodeState.Reset)
                {
                    App.ShowMessageBox(new MessageBoxParamGroup("Reset to Factory Defaults is only available in INIT and PREOP ESM states.", "ESM State Issue", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                    return;
                }

                // Cancel is the default result, and anything but OK returns before polling is
                // touched.
                if (!m_suppressConfirmation && App.ShowMessageBox(new MessageBoxParamGroup("Warning: You are about to reset all values to the factory default values. This will reset tuning, operating mode settings, etc.\nAre you sure?\n\nClick \"OK\" to clear settings or \"Cancel\" to abort.", "Reset Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    return;

                // Looks up the node's network to reach its poller; isPollerPaused records whether
                // polling was already cancelled, so the finally block can leave it that way.
                INetwork network = m_networkTree[m_node.Address.Network];
                INetworkPoller poller = network.Poller;
                bool isPollerPaused = poller.IsCancelled;
                cliINode cliNode;

                try
                {
                    // Polling stops, and the tuning adjuster is flagged as initializing until the
                    // finally block clears both.
                    poller.Cancel();
                    if (m_node.TuningAdjuster != null) { m_node.TuningAdjuster.Initializing = true; }
                    // No polling of parameters will occur now

                    // give user a visual cue that there is something going on here...

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                    });

                    // Wait for the enable request to clear
                    while ((m_node.NodeID != cliNodeIds.NODEID_IP_HUB && m_enableRequest?.Value != (uint)Motion_EnableRequest.Disabled) || (m_node.NodeID == cliNodeIds.NODEID_IP_HUB && CheckHubEnabled()))
                    {
                        if (m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
                        {
                            WindowHelper.ShowMessageBoxGlobal(new MessageBoxParamGroup("Unable to reset device as there are enabled motors connected!\n\nEither disable or disconnect the motors before retrying this operation.", "Safety Warning", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));


                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                System.Windows.Input.Mouse.OverrideCursor = null;
                            });

                            // This return still passes through the inner finally, so attentions
                            // are cleared and polling is restored even though no reset ran.
                            return;
                        }

                        MessageBoxResult result = WindowHelper.ShowMessageBoxGlobal(new MessageBoxParamGroup("The drive is enabled!\n\nClick \"OK\" to disable the drive and reset the configuration. Depending on the load attached to your motor, this may cause motion.\n\nClick \"Cancel\" to leave the drive enabled and abort the configuration reset.", "Safety Warning", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Cancel));

                        // Cancel aborts the reset with the drive left enabled; the finally blocks
                        // still restore polling and the cursor.
                        if (result != MessageBoxResult.OK)
                            return;
                        if (m_delayToDisable != null)
                        {
                            // WriteNonVolatile is switched off only for the zero write and
                            // switched on again after Disable is issued.
                            m_delayToDisable.WriteNonVolatile = false;
                            m_delayToDisable.ValueSetRequest(0);
                        }
                        m_disableCommand?.Execute();

                        if (m_delayToDisable != null)
                            m_delayToDisable.WriteNonVolatile = true;
                    }

                    // Runs the node's reset command; IPHUB nodes then re-apply their network
                    // settings.
                    m_relayCommand?.Execute(parameter);
                    if (m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
                        ((IIpHubNode)m_node).ApplyNetSettings();
                    
                }
                catch (Exception ex)
                {
                    // A failed reset is logged and the cleanup below still runs; control then
                    // continues to the parameter resets after the finally.
                    MessageWindowLogger.LogMessage(ex, m_node.Address);
                }
                finally
                {

                    // clear potential attentions after the reset
                    cliNode = network.GetCliIPort().Nodes(m_node.Address.Node);
                    // Passes the node's accumulated status value, read through the CLI port node,
                    // as the mask to ClearAttn.
                    cliNode.Adv.Attn.ClearAttn(cliNode.Status.Accum.Value());


                    // Restart followed by RefreshAll re-reads parameters after the reset; if
                    // polling was paused before Execute, it is cancelled again so that pause is
                    // kept.
                    poller.Restart();
                    poller.RefreshAll();

                    if (isPollerPaused) { poller.Cancel(); }

                    if (m_node.TuningAdjuster != null) { m_node.TuningAdjuster.Initializing = false; }
                }

                // Only written when the field exists and reports write access.
                if (m_node.TryGetField(ParameterKeys.ConfigTune, "ConfigFileSource", out IParamField configFileSource))
                {
                    if (configFileSource != null && configFileSource.WriteAccess)
                    {
                        configFileSource.ValueSetRequest((uint)TuningConfigSourceEnum.FactoryTuned); // 0 == CONFIG_SRC_ROM
                    }
                }

                // Same rule for the hub node name index, which is set back to 0.
                if (m_node.TryGetParam(ParameterKeys.hubNodeName, out IParameter<uint> nameIndex))
                {
                    if (nameIndex != null && nameIndex.WriteAccess)
                    {
                        nameIndex.ValueSetRequest(0);
                    }
                }

                // Uses the cliNode obtained in the finally block; alerts are cleared and then
                // refreshed.
                cliNode.Status.AlertsClear();
                cliNode.Status.Alerts.Refresh();

                // If the node has a software mismatch, make sure we reset.
                if (m_fwMisMatch != null && m_fwMisMatch.Value == 1)
                {
                    m_node.ResetNode();
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as the dialogs, the network lookup
                // or the alert calls.
                MessageWindowLogger.LogMessage(ex, m_node);
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                });
            }
        }

        /// <summary>
        /// Treats missing information as enabled: a missing hub status bitfield, or any of the four
        /// motor status fields not found, returns true, so Execute refuses the reset. Otherwise it
        /// refreshes the bitfield and returns true if any motor reads MOTR_OP_ENABLED; non-hub
        /// nodes always get false.
        /// </summary>
        private bool CheckHubEnabled()
        {
            if (m_node != null && m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
            {
                if (m_hubStatus == null)
                    return true;


                m_hubStatus.Refresh();

                if (!m_hubStatus.TryGetField("Mtr0Status", out IParamField mTR0Status) || !m_hubStatus.TryGetField("Mtr1Status", out IParamField mTR1Status) || !m_hubStatus.TryGetField("Mtr2Status", out IParamField mTR2Status) || !m_hubStatus.TryGetField("Mtr3Status", out IParamField mTR3Status))
                    return true;

                return mTR0Status.Value == (uint)MotorMode.MOTR_OP_ENABLED || mTR1Status.Value == (uint)MotorMode.MOTR_OP_ENABLED || mTR2Status.Value == (uint)MotorMode.MOTR_OP_ENABLED || mTR3Status.Value == (uint)MotorMode.MOTR_OP_ENABLED;
            }
            return false;
        }

        public void NotifyCanExecuteChanged()
        {
            m_relayCommand?.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Detaches from the node command and disposes it; calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_cmd?.CanExecuteChanged.RemoveHandler(Command_CanExecuteChanged);
                    m_cmd?.Executed.RemoveHandler(Command_Executed);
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
