/*
 * Provides one entry of a drive's access-level menu. It shows a caption for one target level and
 * checks itself when the node's current level matches that target. When chosen, it asks the node
 * to switch its diagnostic access level to the target. Before a switch into full access, it may
 * block the request or ask for confirmation if an EtherCAT master, a connected I/O Hub, or an I/O
 * Hub commanding motors already has motion enabled. The item listens to the node's access-level
 * change event to refresh its caption and check mark. It owns a field view model and that
 * subscription, and Dispose releases both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

using DropDownMenuMessageBoxParam = Syraren.Utilities.MvvmToolKit.MessageBoxParamGroup;

namespace Syraren.Applications.ClearView.ViewModel.Node.AccessLevel
{
    public class AccessLevelMenuItemVM : ObservableObject, IDisposable
    {
        /// <summary>
        /// Caption text for each level. GetMenuItemDisplay reads it, including while
        /// DIAGNOSTIC_MENU_ITEM_DISPLAYS below is being built, so this table must stay declared
        /// first: static fields initialize in textual order, and a reversed order would hit a null
        /// dictionary.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> ACCESS_LEVEL_DISPLAYS = new Dictionary<cliNodeAccessLevel, string>
        {
            { cliNodeAccessLevel.READ_ONLY, "Monitor Mode" },
            { cliNodeAccessLevel.TUNE, "Tune Mode" },
            { cliNodeAccessLevel.FULL, "Full Access Mode" },
            { cliNodeAccessLevel.FACTORY, "Factory Mode" }
        };

#pragma warning disable CA1861
        /// <summary>
        /// Fixed captions for items on an application-channel node, built once from the table
        /// above. For example, the MONITOR entry reads "Monitor Mode / Application Channel in Full
        /// Access Mode" and the FULL entry reads "Full Access Mode / Application Channel in Monitor
        /// Mode". FACTORY has no entry, which is why GetDisplay excludes it before looking up this
        /// table.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> DIAGNOSTIC_MENU_ITEM_DISPLAYS = new Dictionary<cliNodeAccessLevel, string>
        {
            { cliNodeAccessLevel.READ_ONLY, GetMenuItemDisplay(cliNodeNetSource.APP_NET, cliNodeAccessLevel.READ_ONLY, cliNodeAccessLevel.FULL) },
            { cliNodeAccessLevel.TUNE, GetMenuItemDisplay(cliNodeNetSource.APP_NET, cliNodeAccessLevel.TUNE, cliNodeAccessLevel.FULL) },
            { cliNodeAccessLevel.FULL, GetMenuItemDisplay(cliNodeNetSource.APP_NET, cliNodeAccessLevel.FULL, cliNodeAccessLevel.READ_ONLY) }
        };
#pragma warning restore CA1861

        private readonly INode m_node;
        /// <summary>
        /// Captured once at construction. It decides both whether the command can run and which
        /// caption GetDisplay builds.
        /// </summary>
        private readonly cliNodeNetSource m_networkSource;

        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// The level this item requests when chosen. It is compared with the node's current level
        /// for IsChecked and with FULL in each safety check.
        /// </summary>
        private readonly cliNodeAccessLevel m_itemAccessLevel;
        /// <summary>
        /// Field view model for the node's I/O Hub connection parameter. The second safety check
        /// reads its ValueBool, and this item disposes it.
        /// </summary>
        private readonly IFieldVM m_ioHubConn;

        private string m_display;
        private bool m_isChecked;

        private bool m_disposed;

        public string Display
        {
            get => m_display;
            // Tells the compiler that m_display is assigned whenever the setter runs, which is how
            // UpdateProperties, and through it the constructor, satisfies the non-nullable field.
            [MemberNotNull(nameof(m_display))]
            set => SetProperty(ref m_display, value);
        }

        public bool IsChecked
        {
            get => m_isChecked;
            set => SetProperty(ref m_isChecked, value);
        }

        public IRelayCommand SetAccessLevelCommand { get; }

        public AccessLevelMenuItemVM(INode node, cliNodeAccessLevel itemAccessLevel)
        {
            m_node = node;
            m_networkSource = node.NetworkSource;

            m_accessLevel = node.NodeAccessLevel;
            m_itemAccessLevel = itemAccessLevel;

            // The command is executable only when CanSetAccessLevel holds, that is, for nodes
            // reached over the application channel.
            SetAccessLevelCommand = new RelayCommandWrapper(SetAccessLevel, CanSetAccessLevel);

            m_ioHubConn = FieldVMFactory.Instance.Create(m_node, ParameterKeys.OutputRegister, "IOHubConnection", null);

            // Sets the initial caption and check mark before any level change arrives.
            UpdateProperties();

            // Attached after the initial update. Dispose removes this handler, so every item that
            // is created must be disposed.
            m_accessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }

        private bool CanSetAccessLevel()
        {
            // Items on diagnostic-channel or unknown-net nodes are display-only, so their command stays
            // disabled.
            return m_networkSource == cliNodeNetSource.APP_NET;
        }

        /// <summary>
        /// Runs three safety checks in order and returns early when any one blocks or is cancelled;
        /// it requests the new diagnostic level only if all pass. Each check applies only when the
        /// target is FULL or higher and the current level is below FULL. Lowering the level, or
        /// choosing one while already at full or above, therefore never shows a dialog. The &gt;=
        /// comparisons rely on the numeric order of cliNodeAccessLevel.
        /// </summary>
        private void SetAccessLevel()
        {
            // Warn user if EtherCAT has the drive enabled before taking full access
            if (m_node.NodeID == cliNodeIds.NODEID_EC &&
                m_node.TryGetField(ParameterKeys.StatusRegister, "Enabled", out var field) &&
                field.Value == 1 &&
                m_node.TryGetParam<uint>(ParameterKeys.EsmState, out Syraren.Applications.ClearView.Model.Parameters.IParameter<uint> esmState) &&
                esmState.Value == (uint)EsmState.Op &&
                m_itemAccessLevel >= cliNodeAccessLevel.FULL &&
                m_accessLevel.Current < cliNodeAccessLevel.FULL)
            {
                // Users in expert, software-developer or sales mode may proceed after an OK/Cancel
                // warning whose default result is Cancel. Everyone else sees only an information
                // box, and the request is dropped.
                if (RuntimeAppSettings.Instance.ExpertMode || ClearView.Instance.Settings.SoftwareDeveloper() || ClearView.Instance.Settings.SalesMode())
                {
                    // Any result other than OK leaves the access level unchanged.
                    if (App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam(
                            "EtherCAT currently has this drive enabled.\n" +
                            "It is highly recommended to disable via EtherCAT before taking full access.\n" +
                            "Using the diagnostic channel in full access while EtherCAT has the drive enabled may result in sudden abrupt and potentially damaging movements:\n" +
                            "  • When changing access levels\n" +
                            "  • Upon loss of communication\n" +
                            "  • Before, during, or after any commanded motion\n" +
                            "  • When changing operation modes or related\n" +
                            "    settings\n" +
                            "  • When the diagnostic channel and the EtherCAT\n" +
                            "    master write conflicting values\n" +
                            "Hit OK to accept these risks or Cancel to leave the current access level.", "Drive is Enabled", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    {
                        return;
                    }
                }
                else
                {
                    // Show message that they can't change
                    App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam("EtherCAT currently has this drive enabled. Disable or disconnect the drive from the EtherCAT master before taking full access", "Drive is Enabled", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                    // This return is what stops a user without those modes from taking full access
                    // while the drive is enabled this way.
                    return;
                }
            }

            // Check for if any IOHubs are connected to the drive, warn user if [Enabled] register set and node is in FULL access mode
            if (m_node.NodeID == cliNodeIds.NODEID_IP &&
                m_ioHubConn.ValueBool &&
                m_node.TryGetField(ParameterKeys.StatusRegister, "Enabled", out field) &&
                field.Value == 1 &&
                m_itemAccessLevel >= cliNodeAccessLevel.FULL &&
                m_accessLevel.Current < cliNodeAccessLevel.FULL)
            {
                // Same privilege split as the EtherCAT check. This block applies to the NODEID_IP
                // node when its I/O Hub connection field reads true and the Enabled bit of the
                // status register is 1. It reuses the out variable field from the first
                // check.
                if (RuntimeAppSettings.Instance.ExpertMode || ClearView.Instance.Settings.SoftwareDeveloper() || ClearView.Instance.Settings.SalesMode())
                {
                    if (App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam(
                        "An I/O Hub currently has this drive enabled.\n" +
                            "It is highly recommended to disable via the I/O Hub before taking full access. Using the diagnostic channel in full access while the I/O Hub has the drive enabled may result in sudden abrupt and potentially damaging movements:\n" +
                            "  • When changing access levels\n" +
                            "  • Upon loss of communication\n" +
                            "  • Before, during, or after any commanded motion\n" +
                            "  • When changing operation modes or related\n" +
                            "    settings\n" +
                            "  • When the diagnostic channel and the I/O Hub\n" +
                            "    write conflicting values\n" +
                            "Hit OK to accept these risks or Cancel to leave the current access level.", "Drive is Enabled", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    {
                        return;
                    }
                }
                else
                {
                    App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam(
                        "An I/O Hub currently has this drive enabled. Disable or disconnect the drive from the I/O Hub before taking full access", "Drive is Enabled", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                    return;
                }
            }

            // Check if the hub is commanding and isn't already in full access; if so warn user
            if (m_node.NodeID == cliNodeIds.NODEID_IP_HUB &&
                m_node.TryGetField(ParameterKeys.StatusRegister, "CommandActive", out field) &&
                field.Value == 1 &&
                m_itemAccessLevel >= cliNodeAccessLevel.FULL &&
                m_accessLevel.Current < cliNodeAccessLevel.FULL)
            {
                // Third check, for the I/O Hub node. It triggers on the CommandActive bit
                // of the status register rather than Enabled, and it uses the same OK/Cancel
                // versus information-only split.
                if (RuntimeAppSettings.Instance.ExpertMode || ClearView.Instance.Settings.SoftwareDeveloper() || ClearView.Instance.Settings.SalesMode())
                {
                    if (App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam(
                            "This I/O Hub is currently in control of at least one enabled motor.\n" +
                            "It is highly recommended to disable via the I/O Hub before taking full access.\n" +
                            "Hit OK to accept these risks or Cancel to leave the current access level.", "Hub is Actively Commanding Motor", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) != MessageBoxResult.OK)
                    {
                        return;
                    }
                }
                else
                {
                    App.ShowMessageBox.Invoke(new DropDownMenuMessageBoxParam(
                        "This I/O Hub is currently in control of at least one enabled motor. Disable or disconnect your motors from the I/O Hub before taking full access", "Hub is Actively Commanding Motor", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                    return;
                }
            }

            // Reached only when no check blocked. The item does not update IsChecked here; that
            // happens when the node raises its access-level change event.
            m_node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(m_itemAccessLevel);
        }

        /// <summary>
        /// Builds a two-part caption from the table, where the source only picks the channel word.
        /// For example, (DIAGNOSTIC, FULL, MONITOR) gives "Full Access Mode / Diagnostic Channel in
        /// Monitor Mode". A level missing from ACCESS_LEVEL_DISPLAYS throws KeyNotFoundException.
        /// </summary>
        private static string GetMenuItemDisplay(cliNodeNetSource networkSource, cliNodeAccessLevel first, cliNodeAccessLevel second)
        {
            if (networkSource == cliNodeNetSource.DIAG_NET)
            {
                return ACCESS_LEVEL_DISPLAYS[first] + " / Diagnostic Channel in " + ACCESS_LEVEL_DISPLAYS[second];
            }

            return ACCESS_LEVEL_DISPLAYS[first] + " / Application Channel in " + ACCESS_LEVEL_DISPLAYS[second];
        }

        /// <summary>
        /// On a diagnostic-channel node, the caption shows the node's live application and
        /// diagnostic levels whatever this item's level is. On an application-channel node, it
        /// comes from the fixed table. A FACTORY item, or any other source, gets "Unknown".
        /// </summary>
        private string GetDisplay()
        {
            if (m_networkSource == cliNodeNetSource.DIAG_NET)
            {
                return GetMenuItemDisplay(m_networkSource, m_accessLevel.Application, m_accessLevel.Diagnostic);
            }

            if (m_networkSource == cliNodeNetSource.APP_NET && m_itemAccessLevel != cliNodeAccessLevel.FACTORY)
            {
                return DIAGNOSTIC_MENU_ITEM_DISPLAYS[m_itemAccessLevel];
            }

            return "Unknown";
        }

        [MemberNotNull(nameof(m_display))]
        private void UpdateProperties()
        {
            // SetProperty compares before assigning, so each of these raises a change notification
            // only when its value actually differs.
            IsChecked = m_accessLevel.Current == m_itemAccessLevel;
            Display = GetDisplay();
        }

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        /// <summary>
        /// Standard dispose pattern. The flag makes repeat calls a no-op, and with disposing true
        /// it detaches the access-level handler and disposes the owned field view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_accessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
                    m_ioHubConn.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
