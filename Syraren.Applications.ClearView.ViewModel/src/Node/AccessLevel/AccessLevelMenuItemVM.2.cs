/*
 * Represents one entry of a node's access-level menu. The entry stands for one target access
 * level; it is checked when the node is currently at that level, and its text describes how both
 * the application and the diagnostic channel are affected. Its command is only enabled when the
 * node is reached through the diagnostic channel. Before requesting full access, the command
 * checks whether EtherCAT has the drive enabled and may warn the user or stop. Display and check
 * state are recomputed on every AccessLevelChanged of the node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.AccessLevel
{
    public class AccessLevelMenuItemVM: ObservableObject
    {
        /// <summary>
        /// Readable names for each level, looked up by GetMenuItemDisplay. A level missing here
        /// would throw KeyNotFoundException there.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> ACCESS_LEVEL_DISPLAYS =
            new Dictionary<cliNodeAccessLevel, string>
            {
                { cliNodeAccessLevel.cliNodeAccessLevel_Monitor, "Monitor Mode" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Tune, "Tune Mode" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Full, "Full Access Mode" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Factory, "Factory Mode" }
            };

        /// <summary>
        /// Static initializers run in textual order, so ACCESS_LEVEL_DISPLAYS, declared above, is
        /// already filled when this table calls GetMenuItemDisplay. With the diagnostic source the
        /// text names the application channel; for example, the Monitor entry reads "Monitor Mode /
        /// Application Channel in Full Access Mode". There is no Factory entry.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> DIAGNOSTIC_MENU_ITEM_DISPLAYS =
            new Dictionary<cliNodeAccessLevel, string>
            {
                { cliNodeAccessLevel.cliNodeAccessLevel_Monitor, GetMenuItemDisplay(cliNodeNetSource.cliNodeNetSource_Diagnostics, FirstAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Monitor, SecondAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Full) },
                { cliNodeAccessLevel.cliNodeAccessLevel_Tune,    GetMenuItemDisplay(cliNodeNetSource.cliNodeNetSource_Diagnostics, FirstAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Tune,    SecondAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Full) },
                { cliNodeAccessLevel.cliNodeAccessLevel_Full,    GetMenuItemDisplay(cliNodeNetSource.cliNodeNetSource_Diagnostics, FirstAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Full,    SecondAccessLevel: cliNodeAccessLevel.cliNodeAccessLevel_Monitor) }
            };

        private readonly INode m_node;
        private readonly cliNodeNetSource m_networkSource;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        /// <summary>
        /// The level this entry requests when executed, compared with the node's current level to
        /// set IsChecked.
        /// </summary>
        private readonly cliNodeAccessLevel m_itemAccessLevel;


        private string m_display;
        public string Display
        {
            get => m_display;
            // MemberNotNull tells the compiler that setting Display assigns m_display, which lets
            // the constructor satisfy nullability through UpdateProperties.
            [MemberNotNull(nameof(m_display))]
            set => SetProperty(ref m_display, value);
        }

        private bool m_isChecked;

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
            m_nodeAccessLevel = node.NodeAccessLevel;
            m_itemAccessLevel = itemAccessLevel;

            SetAccessLevelCommand = new RelayCommand(SetAccessLevel, CanSetAccessLevel);

            UpdateProperties();

            m_nodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }

        /// <summary>
        /// Only the diagnostic channel may change access level; on any other source the command is
        /// disabled.
        /// </summary>
        private bool CanSetAccessLevel() => m_networkSource == cliNodeNetSource.cliNodeNetSource_Diagnostics;

        private void SetAccessLevel()
        {
            #region EtherCAT FSOE protection handling
            // The check only applies when the node has both the drive-settings Enabled field and
            // the FSoE node-type parameter. If either is missing, the request goes ahead
            // unchecked.
            if (m_node.TryGetField(ParameterKeys.cliNodeParam_ECatDriveSettings,
                    "Enabled",
                    out IParamField enableStateField) &&
				m_node.TryGetParam(ParameterKeys.cliNodeParam_EthercatFSoENodeType,
					out IParameter<uint> fsoeDeviceType))
            {
                // Relies on the enum's ordering. For example, moving from Tune to Full with
                // Enabled at 1 and node type 8 triggers the warning, while an item requested at
                // Full or above when the node is already at Full or above does not.
                if (enableStateField.Value == 1 &&
					fsoeDeviceType.Value == 8 &&
                    m_itemAccessLevel >= cliNodeAccessLevel.cliNodeAccessLevel_Full &&
                    m_nodeAccessLevel.Current < cliNodeAccessLevel.cliNodeAccessLevel_Full)
                {
                    const string message = "EtherCAT currently has this drive enabled.\n" +
                                           "It is highly recommended to disable via EtherCAT before taking full access.\n" +
                                           "Using the diagnostic channel in full access while EtherCAT has the drive enabled may result in sudden abrupt and potentially damaging movements:\n" +
                                           "  • When changing access levels\n" +
                                           "  • Upon loss of communication\n" +
                                           "  • Before, during, or after any commanded motion\n" +
                                           "  • When changing operation modes or related settings\n" +
                                           "  • When the diagnostic channel and the EtherCAT master write conflicting values\n" +
                                           "Hit OK to accept these risks or Cancel to leave the current access level.";

                    // Expert or developer users get an OK/Cancel warning that defaults to Cancel,
                    // and any answer other than OK leaves the access level unchanged.
                    if (RuntimeAppSettings.Instance.ExpertMode || ClearView.Instance.Settings.SoftwareDeveloper())
                    {
                        // Allow advanced users to take control
                        if (App.ShowMessageBox(new MessageBoxParamGroup(message, "Drive is Enabled", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) !=
                            MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // All other users only get a notice, and the request is always abandoned.
                        App.ShowMessageBox(new MessageBoxParamGroup("EtherCAT currently has this drive enabled. Disable or disconnect the drive from the EtherCAT master before taking full access", "Drive is Enabled", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                        return;
                    }
                }
            }
#endregion

            m_node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(m_itemAccessLevel);
        }

        /// <summary>
        /// networkSource is the channel the node is reached through, and the text names the other
        /// channel. FirstAccessLevel is shown for the current channel and SecondAccessLevel for the
        /// other one.
        /// </summary>
        private static string GetMenuItemDisplay(cliNodeNetSource networkSource, cliNodeAccessLevel FirstAccessLevel, cliNodeAccessLevel SecondAccessLevel)
        {
            if (networkSource == cliNodeNetSource.cliNodeNetSource_Application)
            {
                return $"{ACCESS_LEVEL_DISPLAYS[FirstAccessLevel]} / Diagnostic Channel in {ACCESS_LEVEL_DISPLAYS[SecondAccessLevel]}";
            }
            else
            {
				return $"{ACCESS_LEVEL_DISPLAYS[FirstAccessLevel]} / Application Channel in {ACCESS_LEVEL_DISPLAYS[SecondAccessLevel]}";
			}
        }

        /// <summary>
        /// On the application channel the text reflects the node's actual levels on both channels.
        /// On the diagnostic channel it is the fixed text for this item's level. Any other source,
        /// or a Factory item on the diagnostic channel, throws, and because this runs from the
        /// constructor, such an entry cannot be created.
        /// </summary>
        private string GetDisplay()
        {
            if (m_networkSource == cliNodeNetSource.cliNodeNetSource_Application)
            {
                return GetMenuItemDisplay(m_networkSource, m_nodeAccessLevel.Application, m_nodeAccessLevel.Diagnostic);
            }
            else if (m_networkSource == cliNodeNetSource.cliNodeNetSource_Diagnostics && m_itemAccessLevel != cliNodeAccessLevel.cliNodeAccessLevel_Factory)
            {
                return DIAGNOSTIC_MENU_ITEM_DISPLAYS[m_itemAccessLevel];
            }
            else
            {
                throw new NotSupportedException("AccessLevelMenuItemVM: Cannot create display message for offline node or factory access level.");
            }
        }

        [MemberNotNull(nameof(m_display))]
        private void UpdateProperties()
        {
            // Recomputed together with Display, so the check mark follows level changes made from
            // anywhere.
            IsChecked = m_nodeAccessLevel.Current == m_itemAccessLevel;
            Display = GetDisplay();
        }

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        /// <summary>
        /// Disposes the command and detaches the node handler only on the first disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    ((IDisposable)SetAccessLevelCommand).Dispose();
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
                }
            }
        }
    }
}
