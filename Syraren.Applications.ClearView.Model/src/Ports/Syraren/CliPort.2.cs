/*
 * Wraps one library port as an INetwork, tracking its network state, online flag and node models,
 * and announcing changes through a weak PropertyChanged event. CliSystemManager calls
 * SignalNetChanging and ProcessNetChangedEvent, which share one lock. ProcessNetChangedEvent
 * drains the port's queued change codes into NetState. When the online status flips, or flash mode
 * ends, UpdateNodes does one of two things: it builds node models in parallel and replaces the
 * NetworkPoller, or it cancels the poller and disposes every node.
 */
using sFndCLIWrapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class CliPort : INetwork, IDisposable
    {
        #region Constants
        // Set clear path units
        private const cliNodeVelocityUnits DEFAULT_VELOCITY_UNITS = cliNodeVelocityUnits.UNIT_RPM;
        private const cliNodeAccelerationUnits DEFAULT_ACCELERATION_UNITS = cliNodeAccelerationUnits.UNIT_RPMPS;
        private const cliNodeTorqueUnits DEFAULT_TORQUE_UNITS = cliNodeTorqueUnits.UNIT_PERCENT;
        #endregion

        #region Fields
        private readonly string m_portName;
        private readonly cliIPort m_cliPort;
        private readonly INodeFactory m_nodeFactory;
        /// <summary>
        /// Replaced each time UpdateNodes brings the port online; Poller and NetRefresher read this
        /// field on every access.
        /// </summary>
        private NetworkPoller m_networkPoller;
        private bool m_isOnline = false;
        private cliNodeNetSource m_networkSource;
        private readonly CancellationToken m_parentCancellation;
        #endregion

        #region IPC
        public IWeakEvent<PropertyChangedEventArgs> PropertyChanged => m_propertyChanged;
        private readonly WeakEvent<PropertyChangedEventArgs> m_propertyChanged = new WeakEvent<PropertyChangedEventArgs>();
        #endregion

        #region Construction
        internal CliPort(string portName, cliIPort cliPort, CancellationToken cancellation)
            : this(portName, cliPort, new NodeFactory(), cancellation) { }

        private readonly ILogger<CliPort> m_logger = LoggerFactorySingleton.Instance.CreateLogger<CliPort>();
        private IEnumerable<INode> m_nodes = new INode[0];
        /// <summary>
        /// Starts at Unknown, so the constructor's Online assignment computes false and, matching
        /// the field default, raises no event.
        /// </summary>
        private NetworkStateEnum m_netState = NetworkStateEnum.Unknown;

        internal CliPort(string portName, cliIPort cliPort, INodeFactory nodeFactory, CancellationToken cancellation)
        {
            this.m_portName = portName;
            this.m_cliPort = cliPort;
            this.m_nodeFactory = nodeFactory;
            m_parentCancellation = cancellation;
            Online = NetState == NetworkStateEnum.Online;
            NetworkSource = m_cliPort.GetNetworkSource();
            m_networkPoller = new NetworkPoller(this, m_parentCancellation);
        }

        public cliIPort GetCliIPort()
        {
            return m_cliPort;
        }
        #endregion

        #region Properties
        public IEnumerable<INode> Nodes
        {
            get => m_nodes;
            private set => m_nodes = value;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Scans nodes by index and returns true at the first one of type NC_CPM_MN or NC_CPM_MS; a
        /// port with zero nodes returns false.
        /// </summary>
        private bool ContainsClearPathSCMotor()
        {
            for (int i = 0; i < m_cliPort.NodeCount(); i++)
            {
                var nodeType = m_cliPort.Nodes(i).Info.NodeType();
                if (nodeType == cliIInfo._nodeTypes.NC_CPM_MN || nodeType == cliIInfo._nodeTypes.NC_CPM_MS)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Net Change Handling
        private readonly object m_netChangeLock = new object();

        /// <summary>
        /// Marks the port as changing net controller under the shared lock; the next
        /// ProcessNetChangedEvent captures this as its previous state and then ignores change code
        /// 6.
        /// </summary>
        public void SignalNetChanging()
        {
            lock (m_netChangeLock)
            {
                NetState = NetworkStateEnum.ChangingNetController;
            }
        }

        /// <summary>
        /// Example: after SignalNetChanging, a batch holding code 6 leaves NetState at
        /// ChangingNetController. Since that is not Online, a port whose m_isOnline was true still
        /// runs UpdateNodes, goes offline and logs Offline.
        /// </summary>
        public void ProcessNetChangedEvent()
        {
            ushort netChange = 0;
            lock (m_netChangeLock)
            {
                // Captured once before the loop, so the code-6 exception applies to every change
                // in the batch, not just the first.
                NetworkStateEnum prevState = NetState;
                while (m_cliPort.Adv.GetNextNetChange(ref netChange))
                {
                    bool wasFlashMode = NetState == NetworkStateEnum.FlashMode;
                    // Set when more than three ports were configured; it overrides every change
                    // code with NetOverload.
                    if (NetCountInvalid)
                    {
                        NetState = NetworkStateEnum.NetOverload;
                    }
                    else if (netChange == 12 && ContainsClearPathSCMotor())
                    {
                        // Code 12 counts as Online only when a node of one of the two checked
                        // types is present; otherwise it falls through to the direct cast below.
                        NetState = NetworkStateEnum.Online;
                    }
                    else if (!(prevState == NetworkStateEnum.ChangingNetController && netChange == 6))
                    {
                        // Any other code is cast straight to NetworkStateEnum, so the enum values
                        // have to equal the library's change codes.
                        NetState = (NetworkStateEnum)netChange;
                    }

                    // Flash mode only raises Online without touching nodes; wasFlashMode then
                    // makes the next non-flash code rebuild or tear down nodes even if the online
                    // flag would not change.
                    if (NetState == NetworkStateEnum.FlashMode)
                    {
                        Online = true;
                    }
                    else if (wasFlashMode || m_isOnline != (NetState == NetworkStateEnum.Online))
                    {
                        // UpdateNodes picks its branch from NetState and sets Online itself, so
                        // the message below reports the new state.
                        UpdateNodes();

                        if (Online)
                        {
                            EventCollection.Instance.Add(new MessageEvent($"Online; Node Count: {Nodes.Count()}", m_portName, EventSeverity.Message));
                        }
                        else
                        {
                            EventCollection.Instance.Add(new MessageEvent("Offline", m_portName, EventSeverity.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In both branches PropertyChanged for Nodes is raised at the end.
        /// </summary>
        private void UpdateNodes()
        {
            // Build the node list
            if (NetState == NetworkStateEnum.Online)
            {
                // One slot per node index, so parallel workers never share a slot; slots stay null
                // for nodes of unknown type or whose creation threw.
                var cliNodes = new INode[m_cliPort.NodeCount()];
                var taskOptions = new ParallelOptions { MaxDegreeOfParallelism = 3 };

                // Take limits the iteration to the count read for the array, because GetCliINodes
                // rereads NodeCount on each step.
                Parallel.ForEach(GetCliINodes().Take(cliNodes.Length), taskOptions, (value) =>
                {
                    int index = value.Item1;
                    cliINode cliNode = value.Item2;

                    if (cliNode.Info.NodeType() == cliIInfo._nodeTypes.NC_UNKNOWN)
                    {
                        string log = $"Failed to create node Net:{m_cliPort.NetNumber()} " + $"Node:{index}. Node type unknown";
                        m_logger.LogWarning(log);
                        EventCollection.Instance.Add(new MessageEvent(log, string.Empty, EventSeverity.Error));
                        return;
                    }

                    // Units are set on the library node before the factory wraps it.
                    cliNode.VelUnit(DEFAULT_VELOCITY_UNITS);
                    cliNode.AccUnit(DEFAULT_ACCELERATION_UNITS);
                    cliNode.TrqUnit(DEFAULT_TORQUE_UNITS);

                    try
                    {
                        // Exceptions are caught per node, so one failing node is logged and
                        // skipped while the others are still created.
                        INode cliNodeModel = m_nodeFactory.CreateINode(cliNode);
                        cliNodes[index] = cliNodeModel;
                    }
                    catch (Exception ex)
                    {
                        string log = $"Failed to create node Net:{m_cliPort.NetNumber()} " + $"Node:{index}. ({ex.GetType().Name}): {ex.Message}";
                        m_logger.LogWarning(log);
                        EventCollection.Instance.Add(new MessageEvent(log, string.Empty, EventSeverity.Error));
                    }
                });

                // Remove null nodes
                var oldNodes = Nodes;
                // Where is deferred, so Nodes is a query over the array that skips null slots on
                // each enumeration; old nodes are disposed only after the new list is in place.
                Nodes = cliNodes.Where((INode node)=>node != null);
                foreach (var oldNode in oldNodes)
                {
                    oldNode.Dispose();
                }

                // Restart up network poller
                if (!m_networkPoller.IsCancelled)
                {
                    m_networkPoller.Cancel();
                }
                m_networkPoller = new NetworkPoller(this, m_parentCancellation);
                
                Online = true;
            }
            else
            {
                // Stops NetworkPoller. Any call to NetRefresher.UpdateCaches() will fail after this call
                m_networkPoller.Cancel();
                Online = false;

                // Disposing the nodes cannot be handled on a different thread because
                // CLRWrapper does not appear to be thread safe. (Irregular behavior was observed after disposing between threads).
                // The nodes are disposed before the port is closed.
                Win32Helper.WaitForMessageBoxGlobal.Invoke();

                foreach (var node in Nodes)
                {
                    node.Dispose();
                }
                
                Nodes = new INode[0];
            }

            // Signal again so NetPicker will update / dispose
            m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Nodes)));
        }

        private IEnumerable<(int, cliINode)> GetCliINodes()
        {
            for (int index = 0; index < m_cliPort.NodeCount(); index++)
            {
                yield return (index, m_cliPort.Nodes(index));
            }
        }
        #endregion

        #region Public Methods
        public void EStop(EStopTypeEnum eStopType)
        {
            m_cliPort.NodeStop((int)eStopType);
        }

        public void Dispose() { }
        #endregion

        #region INetwork (Properties/Methods)
        public string Name => m_portName;

        public cliNodeNetSource NetworkSource
        {
            get => m_networkSource;
            protected set
            {
                if (m_networkSource != value)
                {
                    m_networkSource = value;
                    m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(NetworkSource)));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes; a change to true also rereads
        /// NetworkSource, which raises its own event if the source differs.
        /// </summary>
        public bool Online
        {
            get => m_isOnline;
            protected set
            {
                if (m_isOnline != value)
                {
                    m_isOnline = value;
                    m_propertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(Online)));

                    if (m_isOnline)
                    {
                        NetworkSource = m_cliPort.GetNetworkSource();
                    }
                }
            }
        }

        public bool NetCountInvalid { get; set; }

        /// <summary>
        /// Raises PropertyChanged only on change; it is written only inside the two methods that
        /// hold m_netChangeLock.
        /// </summary>
        public NetworkStateEnum NetState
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

        /// <summary>
        /// Reads the current poller on each access, so after UpdateNodes replaces it this returns
        /// the new refresher.
        /// </summary>
        IRefresher INetwork.NetRefresher => m_networkPoller.Refresher;

        public INetworkPoller Poller => m_networkPoller;

        public void CreateTraceDumpFile(string path)
        {
            m_cliPort.CommandTraceSave(path);
        }

        public bool KeepAlivePolling
        {
            set => m_cliPort.Adv.SetBackgroundPolling(value);
        }
        #endregion
    }
}
