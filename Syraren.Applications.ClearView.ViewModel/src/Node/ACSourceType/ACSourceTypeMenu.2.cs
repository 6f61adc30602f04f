/*
 * Builds the AC source type menu for the network tree's active node, which is read once at
 * construction, and offers one item per source type. Visibility depends on the node's hardware
 * platform, and enablement on its current access level; both are false when there is no active
 * node. Each access level change rebuilds the items and recomputes enablement. The menu owns the
 * items it creates and disposes them when they are replaced or when the menu is disposed.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType
{
    public class ACSourceTypeMenu : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INetworkTree m_networkTree;
        private readonly INode m_node;
        private bool m_isVisible;
        private bool m_isEnabled;
        private List<ACSourceTypeMenuItem> m_menuItems = new List<ACSourceTypeMenuItem>();

        public ACSourceTypeMenu(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            // The node is read only here, so a later change of the tree's active node does not
            // move this menu to it; the handler added below is removed in Dispose.
            m_node = m_networkTree.ActiveNode;
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevel_AccessLevelChanged);

            InitializeMenuItems();
        }

        public List<ACSourceTypeMenuItem> MenuItems
        {
            get => m_menuItems;
            // Disposes the outgoing items before swapping in the new list, since each item holds
            // its own field view model and event subscription.
            private set
            {
                foreach (ACSourceTypeMenuItem menuItem in MenuItems)
                {
                    menuItem.Dispose();
                }
                SetProperty(ref m_menuItems, value);
            }
        }

        private void InitializeMenuItems()
        {
            UpdateIsVisible();
            UpdateIsEnabled();

            // With no active node the menu gets an empty list instead of items built on a null
            // node.
            if (m_node == null)
            {
                MenuItems = new List<ACSourceTypeMenuItem>();
                return;
            }

            MenuItems = new List<ACSourceTypeMenuItem>
            {
                new ACSourceTypeMenuItem(m_node, ACSourceTypes.THREE_PHASE),
                new ACSourceTypeMenuItem(m_node, ACSourceTypes.SINGLE_PHASE),
            };
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set => SetProperty(ref m_isVisible, value);
        }

        private void UpdateIsVisible()
        {
            if (m_node != null)
            {
                // Visible only for HomingPlc hardware; any other platform hides the menu.
                IsVisible = m_node?.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HomingPlc;
            }
            else
            {
                IsVisible = false;
            }
        }

        public bool IsEnabled
        {
            get => m_isEnabled;
            set => SetProperty(ref m_isEnabled, value);
        }

        private void UpdateIsEnabled()
        {
            if (m_node != null)
            {
                // ReadWrite or any higher level enables the menu; lower levels disable it.
                IsEnabled = m_node?.NodeAccessLevel.Current >= AccessLevel.ReadWrite;
            }
            else
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilding goes through the MenuItems setter, so the old items are disposed and new ones
        /// are created against the same node.
        /// </summary>
        private void AccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            InitializeMenuItems();
            UpdateIsEnabled();
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (ACSourceTypeMenuItem menuItem in m_menuItems)
                {
                    menuItem.Dispose();
                }
                m_menuItems.Clear();
                m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevel_AccessLevelChanged);
            }
        }
    }
}
