/*
 * Builds the status panel data for an I/O hub node. When the given node is an IIpHubNode, it
 * creates field view models from the StatusRegister parameter for port A and B link state and for
 * the EtherNet/IP connection flag. It also creates long-name parameter view models for the IP and MAC
 * addresses. Value changes on the two address view models are raised again as property changes on
 * this object, so bindings refresh. Dispose removes those handlers and releases every view model
 * it created, once.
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
    public class IpHubStatusControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Fields
        private readonly FirmwareManager m_firmwareManager;
        private bool m_disposed;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// The parameterless constructor binds to whatever node is active in the network tree at
        /// the moment of construction, using the shared factories.
        /// </summary>
        public IpHubStatusControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        public IpHubStatusControlVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            m_firmwareManager = new FirmwareManager();

            // For any other node type every view model stays null and IsConnected stays false, so
            // the view has to tolerate null members.
            if (node is IIpHubNode hubNode)
            {
                PortALinkActivity = fieldViewModelFactory.Create((INode)hubNode, ParameterKeys.StatusRegister, "LinkAUp");
                PortBLinkActivity = fieldViewModelFactory.Create((INode)hubNode, ParameterKeys.StatusRegister, "LinkBUp");

                ConnectionActive = fieldViewModelFactory.Create((INode)hubNode, ParameterKeys.StatusRegister, "EipConnectionActive");

                (bool result, var ipAddressVM) = paramViewModelFactory.TryCreate((INode)hubNode, ParameterKeys.IP_ADDRESS_DFU, ParamNameFormat.DisplayLong);
                // The success flag from TryCreate is never read. A null view model is what marks
                // an address that could not be created, which is why each one is checked before a
                // handler is attached.
                IPAddress = ipAddressVM;
                if (IPAddress != null)
                    IPAddress.ValueChanged.AddHandler(IPAddress_ValueChanged);

                (result, var macAddressVM) = paramViewModelFactory.TryCreate((INode)hubNode, ParameterKeys.MAC_ADDRESS_STR, ParamNameFormat.DisplayLong);
                MacAddress = macAddressVM;
                if (MacAddress != null)
                    MacAddress.ValueChanged.AddHandler(MacAddress_ValueChanged);

                // True only when the hub branch ran, so it tells the view whether the node
                // matched.
                IsConnected = true;
            }
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Returns a new single-entry list on every read, so only NODEID_IP_HUB nodes qualify for
        /// this view.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "<Pending>")]
            get
            {
                return new List<cliNodeIds>
                {
                    cliNodeIds.NODEID_IP_HUB
                };
            }
        }

        public IParameterVM IPAddress { get; }

        private void IPAddress_ValueChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(IPAddress));

        public IParameterVM MacAddress { get; }

        private void MacAddress_ValueChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(MacAddress));

        public IFieldVM PortALinkActivity { get; }

        public IFieldVM PortBLinkActivity { get; }

        public IFieldVM ConnectionActive { get; }

        public bool IsConnected { get; }

        public bool FwValid => m_firmwareManager.FwValid;
        #endregion Properties

        #region Functions
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls no-ops, so each view model is disposed, and each handler
            // removed, at most once.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects) here
                    m_firmwareManager.Dispose();

                    PortALinkActivity?.Dispose();
                    PortBLinkActivity?.Dispose();

                    ConnectionActive?.Dispose();

                    // Each handler is removed before its view model is disposed, so a change
                    // raised during or after disposal no longer reaches this object.
                    if (IPAddress != null)
                        IPAddress.ValueChanged.RemoveHandler(IPAddress_ValueChanged);
                    IPAddress?.Dispose();
                    if (MacAddress != null)
                        MacAddress.ValueChanged.RemoveHandler(MacAddress_ValueChanged);
                    MacAddress?.Dispose();
                }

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
