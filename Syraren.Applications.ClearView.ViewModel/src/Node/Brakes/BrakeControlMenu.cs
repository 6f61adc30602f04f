/*
 * Builds the brake control menu for one brake of a node, choosing its items once at construction
 * from the hardware platform, the brake number and brake availability. BrakesAvailable is
 * re-raised whenever the brake control reports a change, but the item list is never rebuilt; each
 * item tracks its own selection. When disposed, the menu unsubscribes and disposes its items.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Brakes;
using Syraren.Utilities.MvvmToolKit;
using BrakeControls = sFndCLIWrapper.cliIBrakeControl._BrakeControls;

namespace Syraren.Applications.ClearView.ViewModel.Node.Brakes
{
    public class BrakeControlMenu : ObservableObject
    {
        private readonly IBrakeControl m_brakeControl;

        public BrakeControlMenu(INode node, BrakeNumber brakeNum)
        {
            // A null node gives a null brake control, which leads to an empty menu below; every
            // later use of m_brakeControl guards for null.
            m_brakeControl = node?.BrakeControl;
            m_brakeControl?.BrakeControlChanged.AddHandler(BrakeControl_Changed);
            if (m_brakeControl != null)
            {
                // On Milan hardware the items depend on the brake number and Available is not
                // checked: Brake0 gets the two programmatically controlled GPO styles, Brake1 the
                // three motion control styles, and any other brake number gets none.
                if (node != null && node.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.Milan)
                {
                    switch (brakeNum)
                    {
                        case BrakeNumber.Brake0:
                            MenuItems = new List<BrakeControlMenuItem>
                            {
                                new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkProgControlledGPOOnly, brakeNum),
                                new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkProgControlledGPOOff, brakeNum),
                            };
                            break;
                        case BrakeNumber.Brake1:
                            MenuItems = new List<BrakeControlMenuItem>
                            {
                                new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlAllowMotion, brakeNum),
                                new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlPreventMotion, brakeNum),
                                new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlAutomatic, brakeNum),
                            };
                            break;
                        default:
                            MenuItems = new List<BrakeControlMenuItem>();
                            break;
                    }
                }
                else
                {
                    // On other platforms availability is read once here, so if brakes are
                    // unavailable at construction the menu stays empty even after they become
                    // available.
                    if (m_brakeControl.Available)
                    {
                        MenuItems = new List<BrakeControlMenuItem>
                        {
                            new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlAllowMotion, brakeNum),
                            new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlPreventMotion, brakeNum),
                            new BrakeControlMenuItem(m_brakeControl, BrakeControls.eBrkControlAutomatic, brakeNum),
                        };
                    }
                    else
                    {
                        MenuItems = new List<BrakeControlMenuItem>();
                    }
                }
            }
            else
            {
                MenuItems = new List<BrakeControlMenuItem>();
            }
        }

        /// <summary>
        /// Only the availability property is refreshed here; selection updates come from each
        /// item's own handler.
        /// </summary>
        private void BrakeControl_Changed(object sender, EventArgs args) => OnPropertyChanged(nameof(BrakesAvailable));

        /// <summary>
        /// False when the node had no brake control.
        /// </summary>
        public bool BrakesAvailable => m_brakeControl != null && m_brakeControl.Available;

        public IList<BrakeControlMenuItem> MenuItems { get; }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                m_brakeControl?.BrakeControlChanged.RemoveHandler(BrakeControl_Changed);

                foreach (BrakeControlMenuItem menuItem in MenuItems)
                {
                    menuItem.Dispose();
                }
                // Clearing after disposing keeps the disposed items from being reached through
                // MenuItems.
                MenuItems.Clear();
            }
        }
    }
}
