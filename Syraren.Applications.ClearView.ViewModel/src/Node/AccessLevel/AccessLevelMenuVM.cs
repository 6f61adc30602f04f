/*
 * Drives the access-level menu header for the network tree's active node. It provides a caption
 * such as "Access [Full]", a colour brush for that level, and the list of AccessLevelMenuItemVM
 * entries shown beneath it. The node is read from the tree once in the constructor and kept for
 * this instance's lifetime. When the node's access level or the application's expert mode changes,
 * UpdateProperties recomputes the caption and colour and rebuilds the item list, disposing the
 * previous items. Dispose releases the current items and both event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using CommunityToolkit.Mvvm.ComponentModel;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.AccessLevel
{
    public class AccessLevelMenuVM : ObservableObject, IDisposable
    {
        /// <summary>
        /// Short level names for the header. A level missing from this table makes GetDisplay
        /// throw.
        /// </summary>
        private static readonly Dictionary<cliNodeAccessLevel, string> ACCESS_LEVEL_DISPLAY = new Dictionary<cliNodeAccessLevel, string>
        {
            { cliNodeAccessLevel.READ_ONLY, "Monitor" },
            { cliNodeAccessLevel.TUNE, "Tune" },
            { cliNodeAccessLevel.FULL, "Full" },
            { cliNodeAccessLevel.FACTORY, "Factory" }
        };

        private readonly INetworkTree m_networkTree;
        // Nullable to avoid gui issues if an existing node doesn't have an active node
        // NOTE - This should never happen ... but the compiler doesn't know that
        private readonly Model.Nodes.INode? m_node;

        private string m_display;
        private SolidColorBrush m_displayColor;

        private IReadOnlyCollection<AccessLevelMenuItemVM> m_menuItems = new List<AccessLevelMenuItemVM>();

        private bool m_disposed;

        public AccessLevelMenuVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;
            m_node = m_networkTree.ActiveNode;

            // Assigned directly so the non-nullable fields hold values before UpdateProperties
            // sets them again through the properties.
            m_display = GetDisplay();
            m_displayColor = GetDisplayColor();

            UpdateProperties();

            // With no active node, only the expert-mode subscription exists, and the header shows
            // "Access" in yellow with no items.
            m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
            RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(ExpertMode_ValueChanged);
        }

        public string Display
        {
            get => m_display;
            private set => SetProperty(ref m_display, value);
        }

        public SolidColorBrush DisplayColor
        {
            get => m_displayColor;
            set => SetProperty(ref m_displayColor, value);
        }

        public IReadOnlyCollection<AccessLevelMenuItemVM> MenuItems
        {
            get => m_menuItems;
            // Raises the changing and changed notifications by hand instead of using SetProperty.
            // This lets the old items be disposed, releasing their handlers and field view models,
            // before the new list replaces them. There is no equality check, so every assignment
            // notifies.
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

        private string GetDisplay()
        {
            // No node, or a node on an unknown source, shows the bare "Access" label. Otherwise, a
            // current level of TUNE, for example, gives "Access [Tune]".
            if (m_node == null || m_node.NetworkSource == cliNodeNetSource.UNKNOWN_NET)
            {
                return "Access";
            }

            return "Access [" + ACCESS_LEVEL_DISPLAY[m_node.NodeAccessLevel.Current] + "]";
        }

        /// <summary>
        /// Yellow is the fallback, used for no node and for MONITOR. FULL and any level ordered
        /// above it get green, and TUNE gets blue.
        /// </summary>
        private SolidColorBrush GetDisplayColor()
        {
            string colorCode = "#F7F75E"; // Yellow

            if (m_node != null && m_node.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL)
            {
                colorCode = "#6AF660"; // Green
            }

            if (m_node != null && m_node.NodeAccessLevel.Current == cliNodeAccessLevel.TUNE)
            {
                colorCode = "#80D7F4"; // Blue
            }

            var brushConverter = new BrushConverter();
            var brush = (SolidColorBrush)brushConverter.ConvertFrom(colorCode);
            // Freezing makes the brush immutable, so WPF does not track changes to it and it can
            // be used from threads other than the one that created it.
            brush.Freeze();

            return brush;
        }

        /// <summary>
        /// Computed on each read, which is why UpdateProperties raises its change notification
        /// explicitly.
        /// </summary>
        public cliNodeAccessLevel? AccessLevel => m_node?.NodeAccessLevel.Current;

        private void InitializeMenuItems()
        {
            // The null-conditional switch sends a missing node to the default branch, so m_node
            // cannot be null in the named cases.
            switch (m_node?.NetworkSource)
            {
                case cliNodeNetSource.UNKNOWN_NET:
                    MenuItems = new List<AccessLevelMenuItemVM>();
                    break;
                case cliNodeNetSource.DIAG_NET:
                    // A single item at the current level. Its caption shows both channels' levels,
                    // and its command stays disabled because the source is not APPLICATION.
                    MenuItems = new List<AccessLevelMenuItemVM>() {
                        new AccessLevelMenuItemVM(m_node, m_node.NodeAccessLevel.Current)
                    };
                    break;
                case cliNodeNetSource.APP_NET:
                    // Show flat list of Diagnostic-like View options
                    if (m_node.NodeID == cliNodeIds.NODEID_IP_HUB  && !RuntimeAppSettings.Instance.ExpertMode)
                    {
                        // The I/O Hub outside expert mode is offered only Monitor and
                        // Full. Toggling expert mode triggers a rebuild that adds or removes Tune.
                        MenuItems = new List<AccessLevelMenuItemVM>() {
                           new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.READ_ONLY),
                           new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.FULL)
                        };
                    }
                    // Show menu item for each of the Combination AL options
                    else
                    {
                        MenuItems = new List<AccessLevelMenuItemVM>() {
                           new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.READ_ONLY),
                           new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.TUNE),
                           new AccessLevelMenuItemVM(m_node, cliNodeAccessLevel.FULL)
                        };
                    }                    
                    break;
                default:
                    MenuItems = new List<AccessLevelMenuItemVM>();
                    break;
            }
        }

        /// <summary>
        /// Called on every access-level or expert-mode change. Each call discards and recreates
        /// every menu item, so item instances never survive a level change.
        /// </summary>
        private void UpdateProperties()
        {
            Display = GetDisplay();
            DisplayColor = GetDisplayColor();
            InitializeMenuItems();

            OnPropertyChanged(nameof(AccessLevel));
        }

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        private void ExpertMode_ValueChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        /// <summary>
        /// Disposes the items and swaps in an empty list, then detaches both handlers so that
        /// neither the node nor the global settings keep calling into this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    foreach (AccessLevelMenuItemVM menuItem in m_menuItems)
                    {
                        menuItem.Dispose();
                    }

                    m_menuItems = new List<AccessLevelMenuItemVM>();
                    m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
                    RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(ExpertMode_ValueChanged);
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
