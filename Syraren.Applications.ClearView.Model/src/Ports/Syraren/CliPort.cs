/*
 * Wraps one native port object for its whole life. It drains the port's queued network change
 * codes into a network state, and when the port goes online or offline it rebuilds or disposes the
 * node list and replaces the network poller. CliSystemManager creates one instance per configured
 * serial port. It calls SignalNetChanging before a controller change and ProcessNetChangedEvent
 * from its event queue, so these state changes run one at a time. NetState, Online, NetworkSource
 * and Nodes raise PropertyChanged only when their value changes; Nodes is also raised after each
 * rebuild and after each failed node creation.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.WeakEvents;
using static sFndCLIWrapper.cliIInfo;
using static Syraren.Utilities.MvvmToolKit.WindowHelper;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// A wrapper class around a cliIPort object that manages the cliIPort's life cycle.  This class also
    /// manages the nodes logically attached to the CliPort and sends notifications when it's nodes,
    /// connected state or network state changes.
    /// </summary>
    internal class CliPort : INetwork
    {
        /// <summary>
        /// Milliseconds WaitForNodesOnThisNet waits for the port to report nodes; it checks every
        /// 100 ms, so about 50 checks before it gives up.
        /// </summary>
        private const long NODE_CREATION_TIMEOUT = 5000;

        // Velocity/Accel/Torque unit preferences to put directly on nodes
        private const cliNodeVelocityUnits DEFAULT_VELOCITY_UNITS = cliNodeVelocityUnits.COUNTS_PER_SEC;
        private const cliNodeAccelerationUnits DEFAULT_ACCELERATION_UNITS = cliNodeAccelerationUnits.COUNTS_PER_SEC2;
        private const cliNodeTorqueUnits DEFAULT_TORQUE_UNITS = cliNodeTorqueUnits.PCT_MAX;

        private readonly cliIPort m_cliPort;

        /// <summary>
        /// Backing field for Online; ProcessNetChangedEvent also compares it with the new state to
        /// decide whether the node list must be rebuilt or torn down.
        /// </summary>
        private bool m_isOnline;

        private readonly INodeFactory m_nodeFactory;

        /// <summary>
        /// Replaced with a new poller each time the port comes online; INetwork.NetRefresher and
        /// Poller always read whichever poller is current.
        /// </summary>
        private NetworkPoller m_networkPoller;
        private cliNodeNetSource m_networkSource;

        private bool m_disposed;

        // A cancellation token to get triggered if the ports are being deinitialized when the user is done using the app
        private readonly CancellationToken m_parentCancellation;

        /// <summary>
        /// Fires when properties on this class changed.
        /// </summary>
        public IWeakEvent<PropertyChangedEventArgs> PropertyChanged => m_propertyChanged;

        #region Constructors

        /// <summary>
        /// Uses the default NodeFactory; the other constructor takes the factory as a parameter so
        /// node creation can be replaced.
        /// </summary>
        internal CliPort(string portName, cliIPort cliPort, CancellationToken cancellation)
            : this(portName, cliPort, new NodeFactory(), cancellation)
        {
        }
        #endregion

        private readonly WeakEvent<PropertyChangedEventArgs> m_propertyChanged = new WeakEvent<PropertyChangedEventArgs>();

        /// <summary>
        /// Starts as Unknown, so a new port reports Online as false until ProcessNetChangedEvent
        /// sees it come online.
        /// </summary>
        private NetworkState m_netState = NetworkState.Unknown;

        /// <summary>
        /// Object for notifications for when the network changes.
        /// </summary>
        private readonly object m_netChangeLock = new object();
        /// <summary>
        /// Represents the current nodes of this CliPort.
        /// </summary>
        public IEnumerable<INode> Nodes { get; private set; } = Array.Empty<INode>();

        internal CliPort(string portName, cliIPort cliPort, INodeFactory nodeFactory, CancellationToken cancellation)
        {
            Name = portName;
            m_cliPort = cliPort;

            m_nodeFactory = nodeFactory;

            m_parentCancellation = cancellation;

            // NetState is still Unknown here, so this assigns false; m_isOnline already defaults
            // to false, so no PropertyChanged fires.
            Online = NetState == NetworkState.Online;
            // Read once now; the Online setter reads it again on every transition to online.
            NetworkSource = m_cliPort.GetNetworkSource();

            // Schedule an initial network refresh
            m_networkPoller = new NetworkPoller(this, m_parentCancellation);
        }

        /// <summary>
        /// Gets the CLI object
        /// </summary>
        /// <returns></returns>
        public cliIPort GetCliIPort()
        {
            return m_cliPort;
        }

        /// <summary>
        /// Returns true at the first node whose type is an EC or SC ClearPath; a port with no nodes
        /// returns false.
        /// </summary>
        private bool ContainsClearPathMotor()
        {
            for (int i = 0; i < m_cliPort.NodeCount(); i++)
            {
                _nodeTypes nodeType = m_cliPort.Nodes(i).Info.NodeType();
                if (nodeType == _nodeTypes.CLEARPATH_SC_ADV || nodeType == _nodeTypes.CLEARPATH_SC)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only node 0 is examined; with no nodes the count check short-circuits, so Nodes(0) is
        /// never called.
        /// </summary>
        private bool IsIPHub()
        {
            return m_cliPort.NodeCount() > 0 &&
                m_cliPort.Nodes(0).Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB;
        }

        public void SignalNetChanging()
        {
            lock (m_netChangeLock)
            {
                // Marking the state as ChangingNetController lets ProcessNetChangedEvent ignore
                // Unknown codes that arrive during the controller change.
                NetState = NetworkState.ChangingNetController;
            }
        }

        /// <summary>
        /// Processes the network changed events and updates the nodes.
        /// </summary>
        public void ProcessNetChangedEvent()
        {
            // Filled by GetNextNetChange with each queued state code, which is cast straight to
            // NetworkState.
            ushort netChange = 0;
            bool netStateChanged = false;

            lock (m_netChangeLock)
            {
                // Preserving the current state because the while loop below changes the state from
                // ChangingNetController to one that is used by the CLI wrapper.
                NetworkState oldNetState = NetState;

                // Drains every queued change in one call, so the last code decides the final
                // state, while netStateChanged remembers whether any step crossed the online
                // boundary. Example: if the old state was ChangingNetController and the code is
                // Unknown, no branch assigns NetState and the old state stays.
                while (m_cliPort.Adv.GetNextNetChange(ref netChange))
                {
                    // A port flagged as overloaded always reports NetOverload, whatever code
                    // arrived.
                    if (NetCountInvalid)
                    {
                        NetState = NetworkState.NetOverload;
                    }
                    else if (netChange == (ushort)NetworkState.Online &&
                        (ContainsClearPathMotor() || IsIPHub()))
                    {
                        // As of v3.0, cliMSP sends NODES_FOUND even if no ClearPath found on network, so additionally check if ClearPath exists
                        NetState = NetworkState.Online;
                        // Set even when the port is already online, so a repeated NetInitComplete
                        // rebuilds the nodes. A NetInitComplete with neither a ClearPath nor an IP
                        // hub falls through to the plain cast below and does not count as online.
                        netStateChanged = true;
                    }
                    else if (oldNetState != NetworkState.ChangingNetController ||
                        netChange != unchecked((ushort)NetworkState.Unknown))
                    {
                        // Ignore unknown net state during net changing sequence
                        NetState = (NetworkState)netChange;
                    }

                    // Flash mode marks the port online without rebuilding nodes; the Online setter
                    // still refreshes NetworkSource.
                    if (NetState == NetworkState.FlashMode)
                    {
                        Online = true;
                    }
                    else if (m_isOnline != (NetState == NetworkState.Online))
                    {
                        // Any state whose online-ness differs from the current Online flag, such
                        // as Online while offline or any other state while online, triggers a
                        // rebuild or a teardown.
                        netStateChanged = true;
                    }
                }

                if (netStateChanged)
                {
                    // Runs inside the lock, so a concurrent SignalNetChanging waits until the
                    // nodes are rebuilt or disposed.
                    UpdateNodes();
                    MessageWindowLogger.LogMessage(Online
                        ? $"Online; Node Count: {Nodes.Count()}"
                        : "Offline", Name);
                }
            }
        }

        /// <summary>
        /// Waits for the nodes to become available on the CliPort.
        /// </summary>
        /// <returns></returns>
        private bool WaitForNodesOnThisNet()
        {
            // Once the online event is fired node creation has to be deffered a bit to give the underlying
            // connection to become stable.
            // This code loop waits for the node count to become greater than zero with a five second timeout.
            Stopwatch sw = Stopwatch.StartNew();
            // The Stopwatch starts at zero, so this is about 5000; the loop returns false once
            // more time than that has elapsed.
            long timeOut = sw.ElapsedMilliseconds + NODE_CREATION_TIMEOUT;

            while (m_cliPort.NodeCount() == 0)
            {
                if (sw.ElapsedMilliseconds > timeOut) return false; // If timed out then return false
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Updates the node list on the cliPort.
        /// </summary>
        private void UpdateNodes()
        {
            if (NetState == NetworkState.Online) // Create nodes on network.
            {
                // Blocks for up to five seconds; the array below is sized from the count the port
                // reports afterwards, which can still be zero.
                WaitForNodesOnThisNet();

                // Each parallel worker writes only its own index slot, so the array needs no lock
                // and node order matches the port's order.
                INode[] nodes = new INode[m_cliPort.NodeCount()];

                // At most three nodes are set up at the same time.
                Parallel.ForEach(GetCliINodes().Take(nodes.Length), new ParallelOptions { MaxDegreeOfParallelism = 3 }, value =>
                {
                    (int index, cliINode cliNode) = value;

                    // An unidentified node leaves a null slot, which is filtered out after the
                    // loop.
                    if (cliNode.Info.NodeType() == _nodeTypes.UNKNOWN)
                    {
                        // Unidentified device
                        MessageWindowLogger.LogMessage($"Node type unknown; Failed to create node " +
                            $"Net:{m_cliPort.NetNumber()} Node:{index}.", string.Empty, true);

                        // Notify that things have changed.
                        // This forces the UI to get updated so the user sees something.
                        m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Nodes)));
                        return;
                    }

                    if (value.cliNode.Info.Ex.NodeID != cliNodeIds.NODEID_IP_HUB)
                    {
                        // Setup default velocity/acceleration/torque unit preferences
                        // We don't want to do this for Ethernet Hubs - it does not support units
                        cliNode.VelUnit(DEFAULT_VELOCITY_UNITS);
                        cliNode.AccUnit(DEFAULT_ACCELERATION_UNITS);
                        cliNode.TrqUnit(DEFAULT_TORQUE_UNITS);
                    }

                    try
                    {
                        // A factory exception leaves that slot null and is logged; it does not
                        // stop the other nodes from being created.
                        INode node = m_nodeFactory.CreateINode(cliNode);
                        nodes[index] = node;
                    }
                    catch (Exception ex)
                    {
                        MessageWindowLogger.LogMessage($"Failed to create node Net:{m_cliPort.NetNumber()} " +
                            $"Node:{index}. ({ex.GetType().Name}): {ex.Message}", string.Empty, true);

                        // Notify that things have changed.
                        // This forces the UI to get updated so the user sees something.
                        m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Nodes)));
                    }
                });

                // Remove nulls
                IEnumerable<INode> oldNodes = Nodes;
                Nodes = nodes.Where(node => node != null).ToList();
                foreach (INode oldNode in oldNodes)
                {
                    oldNode.Dispose();
                }

                // Check if no nodes were created
                if (!Nodes.Any())
                {
                    // Logs a zero count when no node could be created.
                    MessageWindowLogger.LogMessage($"Online; Node Count: {Nodes.Count()}", Name);
                }

                // Disable the existing poller (if any) before creating new one.
                if (m_networkPoller != null)
                {
                    // The old poller is flagged to stop before its replacement is created, so that
                    // NetRefresher and Poller move to the new one.
                    m_networkPoller.DisablePolling = true;
                }

                m_networkPoller = new NetworkPoller(this, m_parentCancellation);

                // Set last, so listeners reacting to Online already see the new Nodes list and the
                // new poller.
                Online = true;
            }
            else // Not on network so all nodes are destroyed.
            {
                // Online is cleared first, so its change is raised before the nodes are disposed.
                Online = false;
                WaitForMessageBoxGlobal.Invoke();

                foreach (INode node in Nodes)
                {
                    // Every node is disposed and the list is replaced with an empty array, so
                    // Nodes is never null.
                    node.Dispose();
                }

                Nodes = Array.Empty<INode>();
            }

            // Notify that things have changed.
            m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Nodes)));
        }

        /// <summary>
        /// Commands the entire network, on this CliPort, to E-Stop.
        /// </summary>
        /// <param name="eStopType"></param>
        public void EStop(EStopType eStopType)
        {
            // The stop type's enum value is passed as the integer stop code for the whole port.
            m_cliPort.NodeStop((int)eStopType);
        }

        /// <summary>
        /// Save a trace dump file of this port to file for debugging.
        /// </summary>
        /// <param name="path"></param>
        public void CreateTraceDumpFile(string path)
        {
            m_cliPort.CommandTraceSave(path);
        }

        /// <summary>
        /// Save a hub dump file for debugging.
        /// </summary>
        /// <param name="path"></param>
        public void CreateHubDumpFile(string path)
        {
            m_cliPort.CommandHubSave(path);
        }

        public string Name { get; }
        public cliNodeNetSource NetworkSource
        {
            get => m_networkSource;
            protected set
            {
                // Equal values are ignored, so re-reading the same source on each online
                // transition raises no event.
                if (m_networkSource != value)
                {
                    m_networkSource = value;
                    m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(NetworkSource)));
                }
            }
        }
        public bool Online
        {
            get => m_isOnline;
            protected set
            {
                if (m_isOnline != value)
                {
                    m_isOnline = value;
                    m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Online)));

                    // The source is re-read only on the false-to-true transition.
                    if (m_isOnline)
                    {
                        NetworkSource = m_cliPort.GetNetworkSource();
                    }
                }
            }
        }

        /// <summary>
        /// Set true when the number of nodes on the network is out of range for the
        /// NUM_COMM port powering mode.
        /// </summary>
        public bool NetCountInvalid { get; set; }

        public NetworkState NetState
        {
            get => m_netState;
            private set
            {
                if (m_netState != value)
                {
                    m_netState = value;
                    m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(NetState)));
                }
            }
        }

        // Read-only because the poller object's life cycle is tied to this CliINetwork's life cycle.
        IRefresher INetwork.NetRefresher => m_networkPoller.Refresher;
        /// <summary>
        /// Returns the poller created most recently; a caller that keeps the reference holds an
        /// older poller after the next online transition.
        /// </summary>
        public INetworkPoller Poller => m_networkPoller;

        /// <summary>
        /// Toggles background polling.
        /// If true and not already in background polling, turns on background polling.
        /// if false and in background polling, turns off background polling.
        /// </summary>
        public bool KeepAlivePolling { set => m_cliPort.Adv.SetBackgroundPolling(value); }

        #region IDisposible Implementation

        // Dispose taken from http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here without doing anything.
            if (m_disposed)
            {
                return;
            }

            // Only the PropertyChanged event is disposed here.
            if (disposing)
            {
                // Clean up managed ressources.
                m_propertyChanged.Dispose();
            }

            // Clean up native ressources.
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Lazily yields each index with its native node; NodeCount is read again on every step, so
        /// the sequence follows the port's current count.
        /// </summary>
        private IEnumerable<(int index, cliINode cliNode)> GetCliINodes()
        {
            for (int i = 0; i < m_cliPort.NodeCount(); i++)
            {
                yield return (i, m_cliPort.Nodes(i));
            }
        }
    }
}
