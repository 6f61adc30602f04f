/*
 * Creates the two holding-brake I/O points, but only when the node is reached through the hub
 * (the application net), whose port holds the brake outputs, and is outside the excluded node
 * ids. Both points get the same brake control and the same list of allowed brake states. Each
 * point's value change is forwarded through the control's own change event. Dispose detaches
 * those forwarders before the base cleanup runs. When the node does not qualify, no
 * points are created and Available stays false.
 */
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Class to handle the node {Brake_0} and {Brake_1} and their accessors
    /// </summary>
    internal class BrakeIoControl : IoControlBase
    {
        // Read-only member containing the list of supported brake values
        private readonly IReadOnlyList<cliIBrakeControl._BrakeControls> m_supportedControls = new List<cliIBrakeControl._BrakeControls> {
            cliIBrakeControl._BrakeControls.BRAKE_ALLOW_MOTION ,
            cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION ,
            cliIBrakeControl._BrakeControls.BRAKE_AUTOCONTROL };

        /// <summary>
        /// Constructor for the brake interface
        /// </summary>
        public BrakeIoControl(cliIBrakeControl brakeControl, cliNodeNetSource netSource, cliNodeIds nodeID)
        {
            // Set availability - only servos on the hub's application network. The EtherCAT,
            // EtherNet/IP native and EtherNet/IP drives have I/O controls of their own.
            Available =
                netSource == cliNodeNetSource.APP_NET &&
                (nodeID != cliNodeIds.NODEID_EC &&
                 nodeID != cliNodeIds.NODEID_IP_NATIVE &&
                 nodeID != cliNodeIds.NODEID_IP);

            // if the control is available, create accessors
            if (Available)
            {
                // Both points share one brake control and are told apart only by their name, which
                // BrakeIoPoint turns into the brake number.
                m_ioPoints.Add(IoPointName.Brake0, new BrakeIoPoint(brakeControl, Available, IoPointName.Brake0, m_supportedControls));
                m_ioPoints.Add(IoPointName.Brake1, new BrakeIoPoint(brakeControl, Available, IoPointName.Brake1, m_supportedControls));

                // Add event handlers to all IO points
                foreach (var (_, point) in m_ioPoints)
                {
                    // Attached only when the points exist; Dispose removes the same handler from
                    // every point.
                    point.ValueChanged.AddHandler(BrakePoint_ValueChanged);
                }
            }
        }

        /// <summary>
        /// Re-raises with the originating point as sender, so listeners can tell which brake
        /// changed.
        /// </summary>
        private void BrakePoint_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            // Pass value event up the chain
            m_ioControlChanged.Invoke(sender, args);
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing. Handlers are detached
            // only when disposing is true.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Unassign event handlers
                    foreach (var point in GetAllIoPoints())
                    {
                        point.ValueChanged.RemoveHandler(BrakePoint_ValueChanged);
                    }
                }

                base.Dispose(disposing);

                m_disposed = true;
            }
        }
    }
}
