/*
 * Builds the AC source type menu for the network tree's active node: a three-phase item and a
 * single-phase item. The menu is shown only on AC Green hardware and enabled from Modifier access
 * upward. The node is captured once in the constructor, and its access-level changes rebuild the
 * items and recompute the enabled state. Replaced items are disposed, and Dispose disposes the
 * last items and unhooks the access-level handler.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType
{
    /// <summary>
    /// Provides an object that holds a list of menu items relating to the AC Source Type.
    /// </summary>
    public class ACSourceTypeMenu : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INetworkTree m_networkTree;
        private readonly INode? m_node;

        private bool m_isVisible;
        private bool m_isEnabled;

        private bool m_disposed;

        /// <summary>
        /// Constructs the AC Source Type Menu.
        /// </summary>
        /// <param name="networkTree"></param>
        public ACSourceTypeMenu(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            // Read only here, and all later updates refer to this node; null gives an empty,
            // hidden, disabled menu.
            m_node = m_networkTree.ActiveNode;
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            InitializeMenuItems();
        }

        /// <summary>
        /// The Node Ids that support AC Source Type.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>() {
            sFndCLIWrapper.cliNodeIds.NODEID_CS, // AC Green
            sFndCLIWrapper.cliNodeIds.NODEID_IP // AC Green IP
        };

        /// <summary>
        /// Starts empty, so the first setter call has nothing to dispose.
        /// </summary>
        private List<ACSourceTypeMenuItem> m_menuItems = new List<ACSourceTypeMenuItem>();
        /// <summary>
        /// List of menu items.
        /// </summary>
        public List<ACSourceTypeMenuItem> MenuItems
        {
            get
            {
                return m_menuItems;
            }
            private set
            {
                // Disposes the outgoing items before replacing them, since each item holds a field
                // view model and a value-changed subscription.
                foreach (var menuItem in MenuItems)
                {
                    menuItem.Dispose();
                }

                SetProperty(ref m_menuItems, value, nameof(MenuItems));
            }
        }

        /// <summary>
        /// Called on construction and on every access-level change, so the items are recreated each
        /// time, always in the order three phase, then single phase.
        /// </summary>
        private void InitializeMenuItems()
        {
            UpdateIsVisible();
            UpdateIsEnabled();

            if (m_node is null)
            {
                MenuItems = new List<ACSourceTypeMenuItem>();
                return;
            }

            MenuItems = new List<ACSourceTypeMenuItem>
            {
                new ACSourceTypeMenuItem(m_node, ACSourceTypes.ThreePhase),
                new ACSourceTypeMenuItem(m_node, ACSourceTypes.SinglePhase)
            };
        }

        /// <summary>
        /// Determines if this object should be visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                SetProperty(ref m_isVisible, value, nameof(IsVisible));
            }
        }
        private void UpdateIsVisible()
        {
            // Visible only when the node's platform is HW_AC_GREEN; a null node hides the menu.
            if (m_node != null)
                IsVisible = (m_node?.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_AC_GREEN);
            else
                IsVisible = false;
        }

        /// <summary>
        /// Determines if this object should be enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                SetProperty(ref m_isEnabled, value, nameof(IsEnabled));
            }
        }
        private void UpdateIsEnabled()
        {
            // Enabled when the current access level is at least Modifier; a null node also gives
            // false.
            if (m_node != null)
                IsEnabled = (m_node?.NodeAccessLevel.Current) >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
            else
                IsEnabled = false;
        }

        /// <summary>
        /// Rebuilding the items also gives each one a fresh command, whose CanSetACSourceType reads
        /// the new access level.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs args)
        {
            InitializeMenuItems();
            UpdateIsEnabled();
        }

        /// <summary>
        /// Disposes and clears the items, then detaches from the node's access-level event; later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    foreach (var menuItem in m_menuItems)
                    {
                        menuItem.Dispose();
                    }

                    m_menuItems.Clear();

                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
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
