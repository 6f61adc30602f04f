/*
 * Backs the network settings dialog for an I/O hub or native Ethernet node. It tracks the node's
 * DHCP mode parameter in DhcpEnabled and holds shadow view models for the IP address, gateway and
 * netmask, which keep edits pending until they are committed. Apply and Apply-and-close first
 * check the node's access level. Below full access they show a warning and, on OK, request full
 * access; SaveChanges then writes the DHCP mode, commits the static addresses when DHCP is off,
 * and for a hub applies the settings. DialogResult tells the view to close: true after
 * Apply-and-close, false on Cancel.
 */
using System;
using System.Windows;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class NetworkSettingsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Fields
        private bool m_disposed;

        private readonly IRelayCommand m_applyCmd;
        private readonly IRelayCommand m_applyCloseCmd;
        private readonly IRelayCommand m_cancelCmd;

        /// <summary>
        /// Null while the dialog is open, and set only by the Apply-and-close and Cancel commands.
        /// </summary>
        private bool? m_dialogResult;

        private readonly INodeAccessLevel m_accessLevel;

        private readonly IParameter<uint> m_dhcpUsed;
        /// <summary>
        /// The editable DHCP choice. It is seeded from the device value and overwritten whenever
        /// the DHCP parameter changes, while the DHCP property always reports the device value.
        /// </summary>
        private bool m_dhcpEnabled = false;

        private readonly INode m_node;

        private readonly NodeCommand m_resetNode;

        private static readonly string Warning = "The I/O Hub is currently in monitor or tune access level. Changing any network settings will close active EtherNet/IP connections and automatically switch to" +
                " full access level, which will stop commands to connected motors and potentially cause undesirable behavior. We recommend disabling all motors and taking full access on the I/O Hub before changing network settings." +
                "\n\nClick OK to change the settings.\nClick Cancel to return.";

        #endregion Fields

        #region Constructors
        public NetworkSettingsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        internal NetworkSettingsVM(INode node, IParamVMFactory paramVMFactory, IFieldVMFactory fieldVMFactory)
        {
            // A null node is rejected up front, because every later step reads from it.
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = node;

            ((IParameterTable)node).TryGetParam(ParameterKeys.EN_DHCP_MODE_DFU, out m_dhcpUsed);
            if (m_dhcpUsed != null)
            {
                ((IParameterBase)m_dhcpUsed).ValueChanged.AddHandler(DhcpUsed_ValueChanged);
            }
            // Called once directly to seed DhcpEnabled from the current value. With no DHCP
            // parameter, the null-conditional comparison yields false, so DHCP starts off.
            DhcpUsed_ValueChanged(this, EventArgs.Empty);

            (var result, var newIpVm) = paramVMFactory.TryCreateShadow(node, ParameterKeys.IP_ADDRESS_DFU, ParamNameFormat.DisplayLong, null, null);
            IpAddress = newIpVm;

            (result, var gatewayVm) = paramVMFactory.TryCreateShadow(node, ParameterKeys.GATEWAY_ADDRESS_DFU, ParamNameFormat.DisplayLong, null, null);
            GatewayAddress = gatewayVm;

            (result, var netmaskVm) = paramVMFactory.TryCreateShadow(node, ParameterKeys.NETWORK_MASK_DFU, ParamNameFormat.DisplayLong, null, null);
            NetworkMask = netmaskVm;

            DhcpSuccess = fieldVMFactory.Create(node, ParameterKeys.StatusRegister, "DhcpSuccess");

            m_accessLevel = node.NodeAccessLevel;

            m_resetNode = new ResetNode(node);

            m_applyCmd = new RelayCommandWrapper(() =>
            {
                // Access levels are compared as ordered enum values, so any level below FULL
                // triggers the warning.
                if(m_accessLevel.Current < cliNodeAccessLevel.FULL)
                {
                    // Cancel is the default button, and any result other than OK returns without
                    // requesting access or saving.
                    if(App.ShowMessageBox(new MessageBoxParamGroup(Warning, "Taking Full Access", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    {
                        return;
                    }

                    // The full-access request is made before SaveChanges, so the writes come after
                    // it.
                    m_accessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FULL);
                }

                SaveChanges();
            });

            m_applyCloseCmd = new RelayCommandWrapper(() =>
            {
                if (m_accessLevel.Current < cliNodeAccessLevel.FULL)
                {
                    if (App.ShowMessageBox(new MessageBoxParamGroup(Warning, "Taking Full Access", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    {
                        return;
                    }

                    m_accessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FULL);
                }

                SaveChanges();
                // DialogResult is set only after saving, so a declined warning leaves the dialog
                // open.
                DialogResult = true;
            });

            m_cancelCmd = new RelayCommandWrapper(() =>
            {
                // Closes without calling SaveChanges, so the shadow edits and the DHCP choice are
                // never written.
                DialogResult = false;
            });
        }

        #endregion Constructors
        #region Properties
        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "<Pending>")]
            get
            {
                return new List<cliNodeIds>
                {
                    cliNodeIds.NODEID_IP_HUB,
                    cliNodeIds.NODEID_IP_NATIVE
                };
            }
        }

        private void DhcpUsed_ValueChanged(object s, EventArgs e)
        {
            // Example: a device value of 1 sets DhcpEnabled to true, while 0 or any other value
            // sets it to false and replaces any unsaved toggle by the user.
            DhcpEnabled = m_dhcpUsed?.Value == 1;
            OnPropertyChanged(nameof(DHCP));
        }

        public bool DhcpEnabled
        {
            get => m_dhcpEnabled;
            set
            {
                SetProperty(ref m_dhcpEnabled, value);
            }
        }

        public IFieldVM DhcpSuccess { get; }

        public IParamShadowVM IpAddress { get; }

        public IParamShadowVM GatewayAddress { get; }

        public IParamShadowVM NetworkMask { get; }

        /// <summary>
        /// Example: with DhcpEnabled true it writes 1 and leaves the three address shadows
        /// uncommitted; with false it writes 0 and commits all three.
        /// </summary>
        public void SaveChanges()
        {
            if (m_dhcpUsed != null)
            {
                m_dhcpUsed.ValueSetRequest((uint) (DhcpEnabled ? 1 : 0));
            }

            if (DhcpEnabled == false)
            {
                IpAddress.CommitValue();
                GatewayAddress.CommitValue();
                NetworkMask.CommitValue();
            }

            // The cast is guarded by the node ID check, so native nodes get only the parameter
            // writes above.
            if(m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
            {
                ((IIpHubNode) m_node).ApplyNetSettings();
            }
        }

        /// <summary>
        /// After disposal each command reads as null, so bound controls lose their actions.
        /// </summary>
        public IRelayCommand ApplyClick => m_disposed ? null : m_applyCmd;
        public IRelayCommand ApplyCloseClick => m_disposed ? null : m_applyCloseCmd;
        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

        public bool? DialogResult
        {
            get => m_dialogResult;
            private set
            {
                SetProperty(ref m_dialogResult, value);
            }
        }

        /// <summary>
        /// Reads the device's DHCP value directly, unlike DhcpEnabled, which holds the pending
        /// choice.
        /// </summary>
        public bool DHCP => m_dhcpUsed?.Value == 1;
        #endregion Properties

        #region Functions

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    m_resetNode.Dispose();

                    // The handler is removed first, so a late DHCP change cannot update this
                    // object after it is disposed.
                    if (m_dhcpUsed != null)
                    {
                        ((IParameterBase)m_dhcpUsed).ValueChanged.RemoveHandler(DhcpUsed_ValueChanged);
                    }

                    IpAddress.Dispose();
                    GatewayAddress.Dispose();
                    NetworkMask.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion Functions
    }
}
