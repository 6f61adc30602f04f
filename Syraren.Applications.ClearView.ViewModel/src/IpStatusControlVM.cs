/*
 * Supplies status data for a native Ethernet motor node. When the node is an IIpNativeNode, it
 * reads the raw operating-mode parameter and turns it into a display name. It builds the TPIO1
 * parameter view model from TestPointIo1, and port A and B link-activity fields from that same
 * parameter. It also creates IP and MAC address view models. Change notifications from the mode
 * parameter, TPIO1 and the addresses are forwarded as PropertyChanged for the matching properties,
 * and Dispose removes all those handlers and disposes the view models exactly once.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class IpStatusControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Fields
        private readonly IIpNativeNode m_node;
        private readonly FirmwareManager m_firmwareManager;
        private bool m_disposed;

        /// <summary>
        /// When this is null, the constructor skips the subscription, OpModeString returns
        /// "Unsupported" and Dispose skips the handler removal.
        /// </summary>
        private readonly IParameter<uint> m_opModeDisplay;
        #endregion Fields

        #region Constructors
        public IpStatusControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        internal IpStatusControlVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            m_firmwareManager = new FirmwareManager();

            // For any other node type every member stays null, IsConnected and IsIpNative stay
            // false, and OpModeString returns "Unsupported".
            if (node is IIpNativeNode ipNativeNode)
            {
                m_node = ipNativeNode;
                ((IParameterTable)m_node).TryGetParam(ParameterKeys.peCurrentOpMode, out m_opModeDisplay);
                ((IParameterBase)m_opModeDisplay)?.ValueChanged.AddHandler(OpMode_ValueChanged);

                (bool result, var testPointIo1VM) = paramViewModelFactory.TryCreate((INode)m_node, ParameterKeys.TestPointIo1, ParamNameFormat.DisplayLong);
                TPIO1 = testPointIo1VM;
                TPIO1.ValueChanged.AddHandler(LinkActivity_ValueChanged);

                // Both link fields read the same TestPointIo1 parameter as TPIO1, so the single
                // TPIO1 change handler refreshes both ports.
                PortALinkActivity = fieldViewModelFactory.Create((INode)m_node, ParameterKeys.TestPointIo1, "Port A Link Activity");
                PortBLinkActivity = fieldViewModelFactory.Create((INode)m_node, ParameterKeys.TestPointIo1, "Port B Link Activity");

                (result, var ipAddressVM) = paramViewModelFactory.TryCreate((INode)m_node, ParameterKeys.IP_ADDRESS_DFU, ParamNameFormat.DisplayLong);
                IPAddress = ipAddressVM;
                (result, var macAddressVM) = paramViewModelFactory.TryCreate((INode)m_node, ParameterKeys.MAC_ADDRESS_STR, ParamNameFormat.DisplayLong);
                MacAddress = macAddressVM;
                if (IPAddress != null)
                    IPAddress.ValueChanged.AddHandler(IPAddress_ValueChanged);
                if (MacAddress != null)
                    MacAddress.ValueChanged.AddHandler(MacAddress_ValueChanged);

                IsConnected = true;
                // Compares the node ID with NODEID_IP_NATIVE, the only ID listed in AllowedNodes.
                IsIpNative = node.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            }
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// A new list is built on every read, and NODEID_IP_NATIVE is its only entry.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "<Pending>")]
            get
            {
                return new List<cliNodeIds>
                {
                    cliNodeIds.NODEID_IP_NATIVE
                };
            }
        }

        private void OpMode_ValueChanged(Object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(OpModeString));
        }

        /// <summary>
        /// Casts the raw uint to EcOperatingMode and looks up its name. A value with no entry in
        /// EcOpModeNames.Names gives "ERR: Unsupported mode", which is kept apart from
        /// "Unsupported" for a node with no mode parameter at all.
        /// </summary>
        public string OpModeString
        {
            get
            {
                if (m_opModeDisplay == null)
                {
                    return "Unsupported";
                }

                string opModeString;
                if (!EcOpModeNames.Names.TryGetValue((EcOperatingMode)m_opModeDisplay.Value, out opModeString))
                {
                    return "ERR: Unsupported mode";
                }

                return opModeString;
            }
        }

        public IParameterVM IPAddress { get; }

        public IParameterVM MacAddress { get; }

        private void IPAddress_ValueChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(IPAddress));

        private void MacAddress_ValueChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(MacAddress));

        public bool IsIpNative { get; }

        public IParameterVM TPIO1 { get; }

        /// <summary>
        /// Raising both names makes the view read both field view models again, because the source
        /// of each is the TPIO1 parameter.
        /// </summary>
        private void LinkActivity_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(PortALinkActivity));
            OnPropertyChanged(nameof(PortBLinkActivity));
        }

        public IFieldVM PortALinkActivity { get; }

        public IFieldVM PortBLinkActivity { get; }

        public bool IsConnected { get; }

        public bool FwValid => m_firmwareManager.FwValid;
        #endregion Properties

        #region Functions
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects) here
                    m_firmwareManager.Dispose();
                    // As in the constructor, the parameter is cast to IParameterBase to reach
                    // ValueChanged.
                    if (m_opModeDisplay != null)
                        ((IParameterBase)m_opModeDisplay).ValueChanged.RemoveHandler(OpMode_ValueChanged);

                    if (TPIO1 != null)
                        TPIO1.ValueChanged.RemoveHandler(LinkActivity_ValueChanged);
                    TPIO1?.Dispose();

                    PortALinkActivity?.Dispose();
                    PortBLinkActivity?.Dispose();

                    if (IPAddress != null)
                        IPAddress.ValueChanged.RemoveHandler(IPAddress_ValueChanged);
                    IPAddress?.Dispose();
                    if (MacAddress != null)
                        MacAddress.ValueChanged.RemoveHandler(MacAddress_ValueChanged);
                    MacAddress?.Dispose();

                }

                // Set even when disposing is false, so later calls do nothing.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion Functions
    }
}
