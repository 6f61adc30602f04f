/*
 * Builds the top-level access menu for the network tree's active node. The node and its channel
 * are captured once in the constructor, so later active-node changes do not affect this instance.
 * Menu entries depend on the channel: there are none when offline, the current level only on the
 * application channel, and Monitor, Tune and Full on the diagnostic channel. Each node
 * AccessLevelChanged rebuilds the entries and the header text.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.AccessLevel
{
    public class AccessLevelMenuVM : ObservableObject
    {
        /// <summary>
        /// Short level names used in the menu header.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> ACCESS_LEVEL_DISPLAY =
            new Dictionary<cliNodeAccessLevel, string>
            {
                { cliNodeAccessLevel.cliNodeAccessLevel_Monitor, "Monitor" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Tune, "Tune" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Full, "Full" },
                { cliNodeAccessLevel.cliNodeAccessLevel_Factory, "Factory" }
            };

        private readonly INetworkTree m_networkTree;
        private readonly INode? m_node;
        private readonly cliNodeNetSource m_networkSource;

        private string m_display;
        public string Display
        {
            get => m_display;
            private set => SetProperty(ref m_display, value);
        }

        /// <summary>
        /// Replacing the list disposes every previous entry first, so each old entry releases its
        /// command and node handler.
        /// </summary>
        public List<AccessLevelMenuItemVM> MenuItems
        {
            get => m_menuItems;
            private set
            {
                OnPropertyChanging(nameof(MenuItems));
                foreach (var item in m_menuItems)
                {
                    item.Dispose();
                }
                m_menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }
        private List<AccessLevelMenuItemVM> m_menuItems = new List<AccessLevelMenuItemVM>();

        public AccessLevelMenuVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            m_node = m_networkTree.ActiveNode;
            // No active node is treated the same as an offline node.
            m_networkSource = m_node?.NetworkSource ?? cliNodeNetSource.cliNodeNetSource_Offline;
            // Assigned directly so the non-nullable field has a value before UpdateProperties sets
            // it again.
            m_display = GetDisplay();

            UpdateProperties();

            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }

        private string GetDisplay()
        {
            if (m_node == null || m_networkSource == cliNodeNetSource.cliNodeNetSource_Offline) // Show Plain "Access" when there's no active node or the node is offline
            {
                return "Access";
            }
            // For example, a node currently at Tune shows "Access [Tune]".
            return $"Access [{ACCESS_LEVEL_DISPLAY[m_node.NodeAccessLevel.Current]}]";
        }

        public cliNodeAccessLevel? AccessLevel => m_node?.NodeAccessLevel.Current;

        /// <summary>
        /// The offline test reads the node's live NetworkSource, while the other branches use the
        /// source captured at construction. If the source matches none of these branches, MenuItems
        /// is left unchanged.
        /// </summary>
        private void InitializeMenuItems()
        {
            if (m_node == null || m_node.NetworkSource == cliNodeNetSource.cliNodeNetSource_Offline) // Clear the menu to empty if there is no active node or the node is offline
            {
                MenuItems = new List<AccessLevelMenuItemVM>();
            }
            else if (m_networkSource == cliNodeNetSource.cliNodeNetSource_Application) // Only allow the current access level if communications are through the application channel
            {
                // A single item for the current level. Its command is disabled on this channel, so
                // it only shows the state.
                MenuItems = new List<AccessLevelMenuItemVM>
                {
                    new AccessLevelMenuItemVM(m_node, m_node.NodeAccessLevel.Current)
                };
            }
            else if (m_networkSource == cliNodeNetSource.cliNodeNetSource_Diagnostics) // Allow all access level changes if we communicate via the diagnostic channel
            {
                // Factory is not offered, and AccessLevelMenuItemVM would throw for it on this
                // channel.
                MenuItems = new List<AccessLevelMenuItemVM>
                {
                    new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.cliNodeAccessLevel_Monitor),
                    new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.cliNodeAccessLevel_Tune),
                    new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.cliNodeAccessLevel_Full)
                };
            }
        }

        /// <summary>
        /// Header text first, then the rebuilt items, then the AccessLevel notification.
        /// </summary>
        private void UpdateProperties()
        {
            Display = GetDisplay();
            InitializeMenuItems();
            OnPropertyChanged(nameof(AccessLevel));
        }

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Disposes through the field so no MenuItems change notifications are raised
                    // during teardown.
                    foreach (var item in m_menuItems)
                    {
                        item.Dispose();
                    }
                    m_menuItems.Clear();
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
                }
            }
        }
    }
}
