/*
 * Restores a node's factory defaults and then checks that the drive came back with usable gains.
 * The constructor looks up an NV-modified flag, four gain parameters (skipped for the I/O hub)
 * and several status-register fields. Execute refreshes the status register and returns
 * silently if the node is enabled. Otherwise it saves the diagnostic access level, runs the
 * restore, requests that level again, clears the NV-modified flag, and reports failures through a
 * logged message box. Executed is raised whenever the restore was attempted.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class RestoreFactoryDefaults : INodeCommand
    {
        /// <summary>
        /// Node handle used for the node ID tests, the restore call, and raw parameter reads and
        /// writes by drive index.
        /// </summary>
        private readonly sFnd.cliINode m_cliNode;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private readonly INodeParameterBase? m_nvModified;
        private readonly INodeParameterBase? m_kv;
        private readonly INodeParameterBase? m_kfv;
        private readonly INodeParameterBase? m_knv;
        private readonly INodeParameterBase? m_kii;
        /// <summary>
        /// Refreshed at the start of Execute so that the Enabled and motor-status fields read
        /// current values.
        /// </summary>
        private readonly IBitFieldParam? m_statusReg;
        private readonly IParamField? m_enabled;

        private readonly IParamField? m_mtr0Status;
        private readonly IParamField? m_mtr1Status;
        private readonly IParamField? m_mtr2Status;
        private readonly IParamField? m_mtr3Status;
        private bool m_disposed;


        internal RestoreFactoryDefaults(sFnd.cliINode node, IParameterTable paramTable,
                                        INodeAccessLevel accessLevel)
        {
            m_cliNode = node;
            paramTable.TryGetParamBase(sFnd.ParameterKeys.NvModified, out m_nvModified);
            m_accessLevel = accessLevel;
            // Gain parameters are looked up only for nodes other than the I/O hub; for the hub,
            // the gain fields stay null.
            if (m_cliNode.Info.Ex.NodeID != sFnd.cliNodeIds.NODEID_IP_HUB)
            {
                paramTable.TryGetParamBase(sFnd.ParameterKeys.Kv, out m_kv);
                paramTable.TryGetParamBase(sFnd.ParameterKeys.Kfv, out m_kfv);
                paramTable.TryGetParamBase(sFnd.ParameterKeys.Knv, out m_knv);
                paramTable.TryGetParamBase(sFnd.ParameterKeys.Kii, out m_kii);
            }
            paramTable.TryGetBitFieldParam(sFnd.ParameterKeys.StatusRegister, out m_statusReg);
            // Each field lookup leaves its target null when the named field is absent, and the
            // later comparisons against such a field then evaluate to false.
            paramTable.TryGetField(sFnd.ParameterKeys.StatusRegister, "Enabled", out m_enabled);

            paramTable.TryGetField(sFnd.ParameterKeys.StatusRegister, "Mtr0Status", out m_mtr0Status);
            paramTable.TryGetField(sFnd.ParameterKeys.StatusRegister, "Mtr1Status", out m_mtr1Status);
            paramTable.TryGetField(sFnd.ParameterKeys.StatusRegister, "Mtr2Status", out m_mtr2Status);
            paramTable.TryGetField(sFnd.ParameterKeys.StatusRegister, "Mtr3Status", out m_mtr3Status);

            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        public IWeakEvent<EventArgs> Executing
        {
            // ReSharper disable once HeapView.PossibleBoxingAllocation
            get { throw new NotImplementedException(); }
        }

        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <returns>
        /// Value indicating whether the parameter table has the needed parameter current state.
        /// Returns false if access level is insufficient or object is disposed.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(m_kv), nameof(m_kfv), nameof(m_knv), nameof(m_kii))]
        public bool CanExecute()
        {
            // Starts true so that the hub passes on access level alone; every other node also
            // needs all four gains.
            bool analogExists = true;
            if (m_cliNode.Info.Ex.NodeID != sFnd.cliNodeIds.NODEID_IP_HUB)
            {
                analogExists &= m_kv is not null && m_kfv is not null && m_knv is not null && m_kii is not null;
            }
            // Disposal and the access level are checked for every node type.
            return (!m_disposed && m_accessLevel.Current >= sFnd.cliNodeAccessLevel.FULL) && analogExists;
        }

        public void Execute()
        {
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("RestoreFactoryDefaults command cannot execute.");
                return;
            }

            string errorMessage = string.Empty;
            // Refreshed first so the blocking test below uses the register's current contents. For
            // every node other than the I/O hub, the run is blocked when the Enabled field equals
            // 1; for the hub, it is blocked when any of the four motor-status fields equals 2. A
            // null field compares unequal, so a missing field never blocks. A blocked run returns
            // with no error message and no Executed.
            m_statusReg?.Refresh();

            // If Enabled bit field is true, executing this will cause an exception to be thrown. This way we don't
            // do that.
            // The I/O hub doesn't have an Enabled bit field, so for the hub we have to set a different condition.
            if (m_cliNode.Info.Ex.NodeID != sFnd.cliNodeIds.NODEID_IP_HUB ?
                m_enabled?.Value == 1 :
                m_mtr0Status?.Value == 2 || m_mtr1Status?.Value == 2 || m_mtr2Status?.Value == 2 || m_mtr3Status?.Value == 2)
            {
                //The NodeStatusEnable region in ParamTable is only added if NodeStatusEnable form in the
                //firmware is able to be changed by the client application through the CommandProtocol
                //layer (CLI). If otherwise Node.Info.EX.Parameter (NodeStatusEnable)  will fail. The node
                //status should already then be covered its parameter MotorInAlert which is Read-Only
                //and reflects the MotorInAlert bit of NodeStatusEnable.

                return;
            }

            // Read before the restore so the same diagnostic level can be requested again
            // afterwards, whether or not the restore succeeded.
            sFnd.cliNodeAccessLevel previous = m_accessLevel.Current;

            // A non-success code is turned into a message and shown; execution continues either
            // way.
            sFnd.cliCNErrCode err = m_cliNode.RestoreFactoryDefaults();
            if (err != sFnd.cliCNErrCode.MN_OK)
            {
                errorMessage = new sFnd.cnException(err).Message;
                // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, and Invoke runs
                // DisplayErrorMessage synchronously on it, so Execute continues only after that
                // method returns.
                Dispatcher.CurrentDispatcher.Invoke(new Action<string>(DisplayErrorMessage), errorMessage);
            }

            // Runs even after a failed restore, so in both cases the node is asked to return to
            // the level saved above before the access object is refreshed.
            m_accessLevel.RequestSetDiagnosticAccessLevel(previous);
            m_accessLevel.Refresh();

            // A null or read-only NV-modified flag skips the write; otherwise 0 is written
            // straight to the node at that parameter's drive index.
            if (m_nvModified?.WriteAccess ?? false)
            {
                m_cliNode.Info.Ex.Parameter((uint)m_nvModified.DriveParamIndex(), 0);
            }

            //Need to catch the case where parameters weren't loaded from the file but were loaded from elsewhere
            if (m_cliNode.Info.Ex.NodeID != sFnd.cliNodeIds.NODEID_IP_HUB &&
                m_cliNode.Info.Ex.Parameter((uint)m_kv.DriveParamIndex()) == 0 &&
                m_cliNode.Info.Ex.Parameter((uint)m_kfv.DriveParamIndex()) == 0 &&
                m_cliNode.Info.Ex.Parameter((uint)m_knv.DriveParamIndex()) == 0 &&
                m_cliNode.Info.Ex.Parameter((uint)m_kii.DriveParamIndex()) == 0 && errorMessage == string.Empty)
            {
                // Reached only for nodes other than the hub, when all four gains read 0 from the
                // node and no restore error was already shown, so at most one message box appears
                // per run. The node ID test comes first, so the gain fields, which are null for
                // the hub, are never dereferenced for it.
                errorMessage = "There was an issue while loading factory defaults. Please Reinstall ClearView then try again.";
                Dispatcher.CurrentDispatcher.Invoke(new Action<string>(DisplayErrorMessage), errorMessage);
            }

            // Raised after both the failure and success paths, but not after the early return for
            // an enabled node.
            OnExecuted();
        }

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Logs the text, then shows it in an error box with a single OK button, after a fixed
        /// failure heading.
        /// </summary>
        protected virtual void DisplayErrorMessage(string errorMessage)
        {
            TekLogger.LogError(errorMessage);
            WindowHelper.ShowMessageBoxGlobal.Invoke(
                   new MessageBoxParamGroup(
                   "Reset to factory defaults failed!" +
                   "\n\nError message:\n" + errorMessage,
                   "Reset to Defaults Failed",
                   MessageBoxButton.OK,
                   MessageBoxImage.Error,
                   MessageBoxResult.OK));
        }

        /// <summary>
        /// Forwards every access-level change as CanExecuteChanged, since the access test in
        /// CanExecute depends on it.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribes before disposing the events so that the access object stops calling
            // into this instance.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose state (managed) objects.
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                m_disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
