/*
 * Builds one text block for a node's detailed exceptions window and keeps it current. The
 * constructor subscribes to the alert register, the warning accumulator register and new drive
 * messages from MessageWindowLogger, and each of these routes back into UpdateErrors. UpdateErrors
 * rebuilds LongExceptionsCurrent from scratch each time: the latest undecayed drive message comes
 * first, then the set alert and warning bits in ascending bit order. All rebuilds and swaps of the
 * current drive message run under one shared lock, and Dispose unsubscribes everything the
 * constructor subscribed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// ViewModel for DetailedExceptionsWindow.
    /// </summary>
    public class DetailedExceptionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Shown in place of the list whenever UpdateErrors finds no drive message, alert or
        /// warning to report.
        /// </summary>
        private const string DEFAULT_VALUE = "<No exception conditions present>";

        private readonly IParameterVM m_alertRegisterParam;
        private readonly IParameterVM m_warningAccumReg;
        /// <summary>
        /// Rebuilt as a whole on every UpdateErrors call and never edited piecemeal.
        /// </summary>
        private string m_longExceptionsValue;
        private readonly INode m_node;
        /// <summary>
        /// Holds only the most recent drive message; each new message disposes and replaces the
        /// previous one.
        /// </summary>
        private DriveMessageDisplay m_driveMessageDisplay;

        /// <summary>
        /// Constructor needed for XAML usage.
        /// Design mode will fail where there is no active node (necessary for XAML parsing).
        /// </summary>
        public DetailedExceptionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {}

        /// <summary>
        /// Although it is declared after the constructor, field initializers run before any
        /// constructor body, so the lock already exists when the constructor calls UpdateErrors.
        /// </summary>
        private readonly object m_lock = new();

        /// <summary>
        /// Constructor for custom ParameterFactory use, such as testing.
        /// </summary>
        /// <param name="node">Node to monitor.</param>
        /// <param name="paramFactory">ParameterVM factory.</param>
        public DetailedExceptionsVM(INode node, IParamVMFactory paramFactory)
        {
            // A null node fails here, before any subscription is made, so a failed construction
            // leaves no handlers behind.
            m_node = node ?? throw new ArgumentNullException(nameof(node));

            // Only the EC, IP-native, IP and IP hub nodes pass this check unless the
            // software-developer setting is on; any other node throws before the registers are
            // touched.
            if (m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_EC &&
                m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE &&
                m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP &&
                m_node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB &&
                !ClearView.Instance.Settings.SoftwareDeveloper())
            {
                // Window only supported for EC/IP motors or IP drives.
                throw new NotSupportedException("Window not supported for non-EC/IP motors.");
            }

            // IsIpHub and IsIp are each true for exactly one node ID, so at most one of them is
            // true.
            IsIpHub = m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB;
            IsIp = m_node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;
            if (IsIpHub)
            {
                // The hub panel is fetched only for hub nodes, so ExceptionsViewModel stays null
                // on every other node.
                ExceptionsViewModel = IoHubExceptionManager.GetExceptionsVM(node);
            }

            (_, m_alertRegisterParam) = paramFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.AlertRegister, ParamNameFormat.DisplayLong);
            // Both register parameters share one handler, because any change in either register
            // needs the same full rebuild.
            m_alertRegisterParam.ValueChanged.AddHandler(AlertReg_ValueChanged);

            (_, m_warningAccumReg) = paramFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.WarnAccumRegister, ParamNameFormat.DisplayLong);
            m_warningAccumReg.ValueChanged.AddHandler(AlertReg_ValueChanged);

            MessageWindowLogger.NewDriveMessageEvent.AddHandler(MessageLogger_NewDriveMessage);
            // Fills LongExceptionsCurrent before any binding reads it, which satisfies the
            // MemberNotNull contract on UpdateErrors.
            UpdateErrors();
        }

        /// <inheritdoc />
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        private void AlertReg_ValueChanged(object sender, EventArgs args)
        {
            UpdateErrors();
        }

        /// <summary>
        ///  ViewModel for exceptions monitoring panel of the IP-HUB.
        ///  Only set for IP-HUB nodes (null for all other nodes)
        /// </summary>
        public CurrentMotorExceptionsVM ExceptionsViewModel { get; }

        private void MessageLogger_NewDriveMessage(object sender, NewDriveMessageEventArgs args)
        {
            // The old display is swapped for the new one under the same lock UpdateErrors takes,
            // so a rebuild never sees a half-replaced display. The lock is re-entrant, so the
            // nested UpdateErrors call does not block.
            lock (m_lock)
            {
#nullable disable
                // The handler is detached before Dispose so the old display can no longer trigger
                // rebuilds.
                m_driveMessageDisplay?.DecayChanged.RemoveHandler(DriveMessageDisplay_DecayChanged);
#nullable enable
                m_driveMessageDisplay?.Dispose();

                m_driveMessageDisplay = new DriveMessageDisplay(args.CnException);
                UpdateErrors();
                // The decay handler is attached after the first rebuild, so later decay changes,
                // for example the message reaching Decayed, rebuild the text and drop the message.
                m_driveMessageDisplay.DecayChanged.AddHandler(DriveMessageDisplay_DecayChanged);
            }
        }

        private void DriveMessageDisplay_DecayChanged(object sender, EventArgs args)
        {
            UpdateErrors();
        }

        [MemberNotNull(nameof(m_longExceptionsValue))]
        private void UpdateErrors()
        {
            lock (m_lock)
            {
                List<string> exceptionStrings = new List<string>();

                // A drive message is listed only until its decay reaches Decayed; after that it is
                // left out even though it is still stored.
                if (m_driveMessageDisplay is not null && m_driveMessageDisplay.Decay != EventDecay.Decayed)
                {
                    // If the regex matches, only its "fullMsg" group is shown; otherwise the raw
                    // exception message is used unchanged.
                    var exMessage = DriveMessageDisplay.CnErrorMessageRegex.Match(m_driveMessageDisplay.Exception.Message);
                    exceptionStrings.Add(exMessage.Success ? exMessage.Groups["fullMsg"].Value : m_driveMessageDisplay.Exception.Message);
                }

                // Keyed by AlertBit, so Values come out in ascending bit order and each bit shows
                // at most once.
                IDictionary<int, string> alertBitMap = new SortedDictionary<int, string>();
                foreach (IFieldVM regField in m_alertRegisterParam.GetAllFields())
                {
                    if (regField.ValueBool)
                    {
                        var errorObj = new ErrorObject(m_node, regField.LeastSignificantBit);
                        // Add throws ArgumentException if two set alert fields give the same
                        // AlertBit.
                        alertBitMap.Add(errorObj.AlertBit, $"[{errorObj.AlertBit}] {errorObj.FullDescription}");
                    }
                }

                foreach (IFieldVM warningField in m_warningAccumReg.GetAllFields())
                {
                    // Bits that CurrentExceptionsVM.SkipWarning rejects are never listed, even
                    // when they are set.
                    if (!CurrentExceptionsVM.SkipWarning(warningField.LeastSignificantBit) &&
                        warningField.ValueBool)
                    {
                        var errorObj = new ErrorObject(m_node, warningField.LeastSignificantBit);
                        // An alert takes precedence over a warning on the same bit. Example: alert
                        // bit 5 and warning bits 2 and 5 set gives "Warning: [2] …" followed by
                        // "[5] …".
                        if (!alertBitMap.ContainsKey(errorObj.AlertBit))
                        {
                            alertBitMap.Add(errorObj.AlertBit, $"Warning: [{errorObj.AlertBit}] {errorObj.FullDescription}");
                        }
                    }
                }

                exceptionStrings.AddRange(alertBitMap.Values);

                // One line per entry, joined with "\n"; with no entries the fixed DEFAULT_VALUE
                // text is shown instead.
                LongExceptionsCurrent = exceptionStrings.Count != 0
                    ? LongExceptionsCurrent = string.Join("\n", exceptionStrings)
                    : DEFAULT_VALUE;
            }
        }

        #region Properties

        /// <summary>
        /// Detailed list of exceptions for text box binding.
        /// </summary>
        public string LongExceptionsCurrent
        {
            get => m_longExceptionsValue;
            [MemberNotNull(nameof(m_longExceptionsValue))]
            private set => SetProperty(ref m_longExceptionsValue, value);
        }

        /// <summary>
        /// Whether the node is an IP Hub.
        /// True if Hub, false otherwise.
        /// </summary>
        public bool IsIpHub { get; }
        
        /// <summary>
        /// Whether the node is a single-axis IP drive.
        /// True if IP drive, false otherwise.
        /// </summary>
        public bool IsIp { get; }

        #endregion

        #region Disposing

        private bool m_disposed;

        /// <summary>
        /// Unsubscribes from bound events and bindings.
        /// </summary>
        /// <param name="disposing">Whether to dispose of managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_alertRegisterParam.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                    m_alertRegisterParam.Dispose();

                    m_warningAccumReg.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                    m_warningAccumReg.Dispose();

                    // Paired with the GetExceptionsVM call in the constructor.
                    IoHubExceptionManager.RemoveExceptionsVM(m_node);

                    // Unsubscribing from the logger's event stops it from building new drive
                    // message displays after disposal.
                    MessageWindowLogger.NewDriveMessageEvent.RemoveHandler(MessageLogger_NewDriveMessage);
                    m_driveMessageDisplay?.DecayChanged.RemoveHandler(DriveMessageDisplay_DecayChanged);
                    m_driveMessageDisplay?.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// <inheritdoc cref="Dispose(bool)"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
