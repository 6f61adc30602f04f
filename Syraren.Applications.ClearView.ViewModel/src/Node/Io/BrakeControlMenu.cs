/*
 * Builds the list of brake override choices for one brake output point of a node and reports
 * whether overrides are currently possible. The choices depend on the node ID and the point. Two
 * node types get plain GPO on/off items on brake 0 and the three motion choices on brake 1. Other
 * nodes, except the hub, get the three motion choices when their control reports available, and
 * every other case gets an empty list. The menu and each of its items subscribe to the node's
 * IoControlChanged, and Dispose removes the menu's handler and disposes all items.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    /// <summary>
    /// View model to expose brake enable/disable/clear/etc to the portable I/O UI
    /// </summary>
    public class BrakeControlMenu : ObservableObject, IDisposable
    {
        public BrakeControlMenu(INode node, IoPointName brakeNum)
        {
            // if the node is null or a dummy, ignore creating the brake control
            if (node == null || node.IsDisposed)
            {
                m_brakeControl = null;
            }
            else
            {
                // The node's I/O control serves as the brake control; the handler is attached
                // before the try, so it stays attached even if building the items fails.
                m_brakeControl = node?.IoControl;
                m_brakeControl?.IoControlChanged.AddHandler(BrakeControl_Changed);
            }

            try
            {
                if (m_brakeControl != null)
                {
                    // && binds tighter than ||, so this reads as "a non-null node whose ID is
                    // either of the two listed types".
                    if (node != null && node.NodeID == cliNodeIds.NODEID_EC || node != null && node.NodeID == cliNodeIds.NODEID_IP_NATIVE)
                    {
                        switch (brakeNum)
                        {
                            case IoPointName.Brake0:
                                // The override values 1 and 0 replace the enum values, so choosing
                                // one of these items writes 1 or 0 to the point directly.
                                MenuItems = new List<BrakeControlMenuItem>
                                {
                                    new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.GPO_ON, 1),
                                    new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.GPO_OFF, 0),
                                };
                                break;

                            case IoPointName.Brake1:
                                MenuItems = new List<BrakeControlMenuItem>
                                {
                                    new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_ALLOW_MOTION),
                                    new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION),
                                    new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_AUTOCONTROL)
                                };
                                break;

                            // Other point names on these two node types get no menu entries.
                            default:
                                MenuItems = new List<BrakeControlMenuItem>();
                                break;
                        }
                    }
                    else if (m_brakeControl.Available && node?.NodeID != cliNodeIds.NODEID_IP_HUB)
                    {
                        MenuItems = new List<BrakeControlMenuItem>
                        {
                            new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_ALLOW_MOTION),
                            new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION),
                            new BrakeControlMenuItem(m_brakeControl, brakeNum, cliIBrakeControl._BrakeControls.BRAKE_AUTOCONTROL)
                        };
                    }
                    else // this node type does not have a brake control
                    {
                        MenuItems = new List<BrakeControlMenuItem>();
                    }
                }
                else // this node doesn't have an I/O module which also doesn't have a brake control
                {
                    MenuItems = new List<BrakeControlMenuItem>();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building items, such as a requested point the control lacks,
                // is logged and leaves an empty list instead of failing construction.
                Utilities.Logging.TekLogger.LogError("Failed to create BrakeControlMenu", ex);
                MenuItems = new List<BrakeControlMenuItem>();
            }
        }

        private void BrakeControl_Changed(object sender, EventArgs args)
        {
            // Only BrakesAvailable is refreshed here; each item refreshes its own Selected and
            // Available through its own handler.
            OnPropertyChanged(nameof(BrakesAvailable));
        }

        /// <summary>
        /// Determine if any brakes can currently be overridden
        /// </summary>
        public bool BrakesAvailable => m_brakeControl != null && m_brakeControl.Available;

        /// <summary>
        /// Each brake control function available on the node (auto/true/false).
        /// </summary>
        public IList<BrakeControlMenuItem> MenuItems { get; }

        #region private members
        private readonly IIoControl? m_brakeControl;
        private bool m_disposed;

        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_brakeControl?.IoControlChanged?.RemoveHandler(BrakeControl_Changed);
                    if (MenuItems != null)
                    {
                        // Each item removes its own handler; clearing the list afterwards means
                        // disposed items are no longer reachable through MenuItems.
                        foreach (BrakeControlMenuItem mi in MenuItems)
                        {
                            mi.Dispose();
                        }
                        MenuItems.Clear();
                    }
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
