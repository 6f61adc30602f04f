/*
 * Holds a list of networks and tracks one active node inside them, rebuilding the list whenever
 * the port provider reports changed ports and passing on network changes from the CLI system
 * manager. Port notifications flow through PortProvider_PortsChanging and
 * PortProvider_PortsChanged into UpdateNetworkTree. That method swaps in the new list under a
 * write lock and raises the tree-changing and tree-changed events on background tasks, which
 * callers then wait on. The active node is resolved by index or by reference, looking only at
 * online networks. A reader-writer lock guards the list and the active-node fields, while a
 * separate monitor serializes port updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Syraren.Utilities.DisposableLocks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks
{
    public class NetworkTree : INetworkTree, IDisposable
    {
        internal const int DEFAULT_ACTIVE_NODE_NETWORK_INDEX = 0;
        internal const int DEFAULT_ACTIVE_NODE_INDEX = 0;

        #region Constructors

        /// <summary>
        /// Chains to the main constructor with an empty network list, a new PortProvider and the
        /// shared CliSystemManager.Instance.
        /// </summary>
        public NetworkTree() : this(new INetwork[] { })
        {
        }

        /// <summary>
        /// Seeds the active node and its indices straight into the fields, bypassing ActiveNodeSet,
        /// so no ActiveNodeChanging or ActiveNodeChanged events fire and no reset-command handlers
        /// are attached to this node.
        /// </summary>
        internal NetworkTree(IEnumerable<INetwork> networks, INode activeNode, int activeNodeNetworkIndex,
            int activeNodeIndex, IPortProvider portProvider, ICliSystemManager cliSystemManager)
            : this(networks, portProvider, cliSystemManager)
        {
            m_activeNode = activeNode;
            m_activeNodeIndex = activeNodeIndex;
            m_activeNetworkIndex = activeNodeNetworkIndex;
        }

        internal NetworkTree(IEnumerable<INetwork> networks)
            : this(networks, new PortProvider(), CliSystemManager.Instance)
        {
        }

        #endregion Constructors

        #region Data members

        /// <summary>
        /// Replaced as a whole by UpdateNetworkTree under the write lock rather than edited in
        /// place, so a reference obtained earlier keeps the old contents.
        /// </summary>
        private IList<INetwork> m_networks;
        /// <summary>
        /// The active node and its position. The position is -1/-1 when the tree is empty or
        /// disposed, and 0/0 with a null node when no online network has a first node.
        /// </summary>
        private INode m_activeNode;
        private int m_activeNetworkIndex;
        private int m_activeNodeIndex;

        private readonly ICliSystemManager m_cliSystemManager;
        private readonly IPortProvider m_portProvider;

        /// <summary>
        /// Guards m_networks and the three active-node fields, while m_lock only serializes the
        /// port-driven rebuild against ConfigureNetworkTree.
        /// </summary>
        private readonly ReaderWriterLockFactory m_lockFactory = new ReaderWriterLockFactory();
        private readonly object m_lock = new object();

        /// <summary>
        /// Latest background raises of the tree-changing and tree-changed events; each new raise
        /// overwrites the reference, and the waiting methods block on whichever tasks are stored at
        /// that moment.
        /// </summary>
        private Task m_onChangingTask;
        private Task m_onChangedTask;
        /// <summary>
        /// A copy of CancelTokenSource.Token taken in the constructor, so assigning a new
        /// CancelTokenSource later does not change which token the waits and Task.Run calls
        /// observe.
        /// </summary>
        private readonly CancellationToken m_token;

        // Events
        private readonly WeakEvent<EventArgs> m_networkTreeChanging = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_networkTreeChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<NetworkChangedEventArgs> m_networkChanged = new WeakEvent<NetworkChangedEventArgs>();
        private readonly WeakEvent<EventArgs> m_activeNodeChanging = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_activeNodeChanged = new WeakEvent<EventArgs>();

        private bool m_isDisposed;

        #endregion Data members

        #region Constructor

        /// <summary>
        /// Copies the incoming networks into a new list with ToList, then subscribes to port and
        /// CLI events before the cancellation source exists.
        /// </summary>
        internal NetworkTree(
            IEnumerable<INetwork> networks,
            IPortProvider portProvider,
            ICliSystemManager cliSystemManager)
        {
            // Data Reset
            m_networks = networks.ToList();
            NodeResetting = false;

            // PortProvider initialization and Event Handler references for Device and Port connection
            m_portProvider = portProvider;
            m_portProvider.PortsChanged.AddHandler(PortProvider_PortsChanged);
            m_portProvider.PortsChanging.AddHandler(PortProvider_PortsChanging);

            // CliSystemManager intialization and Eent Handler reference for node connection/disconnecting non-routing bootloader section.
            m_cliSystemManager = cliSystemManager;
            m_cliSystemManager.NetworkChanged.AddHandler(CliSystemManager_NetworkChanged);

            // Cancellation Token Source and Cancellation Token initialization to configure multithreaded ClearConfigurationFile and CLI DLL calls
            CancelTokenSource = new CancellationTokenSource();
            m_token = CancelTokenSource.Token;
        }

        #endregion Constructor

        #region Public Properties

        public IWeakEvent<EventArgs> NetworkTreeChanging => m_networkTreeChanging;
        public IWeakEvent<EventArgs> NetworkTreeChanged => m_networkTreeChanged;
        public IWeakEvent<NetworkChangedEventArgs> NetworkChanged => m_networkChanged;
        public IWeakEvent<EventArgs> ActiveNodeChanging => m_activeNodeChanging;
        public IWeakEvent<EventArgs> ActiveNodeChanged => m_activeNodeChanged;

        /// <summary>
        /// Returns null once disposed; otherwise reads the field under the read lock.
        /// </summary>
        public INode ActiveNode
        {
            get
            {
                if (m_isDisposed)
                {
                    return null;
                }

                using (m_lockFactory.ReadLock())
                {
                    return m_activeNode;
                }
            }
        }

        public INetwork ActiveNetwork
        {
            get
            {
                if (m_isDisposed)
                {
                    return null;
                }

                using (m_lockFactory.ReadLock())
                {
                    // A negative index, such as -1 after an empty rebuild or after Dispose, or an
                    // index past the end yields null instead of throwing.
                    if (m_activeNetworkIndex < 0 || m_activeNetworkIndex >= m_networks.Count)
                    {
                        return null;
                    }

                    return m_networks[m_activeNetworkIndex];
                }
            }
        }

        /// <summary>
        /// Returns the internal list itself without taking the read lock, so edits through it
        /// change the tree. After Dispose each call returns a fresh empty list.
        /// </summary>
        public IList<INetwork> Networks
        {
            get
            {
                if (m_isDisposed)
                {
                    return Enumerable.Empty<INetwork>().ToList();
                }

                return m_networks;
            }
        }

        /// <summary>
        /// Lazily flattens the nodes of every network, offline ones included, without the read
        /// lock. Example: networks holding 2 and 3 nodes yield 5 nodes in network order.
        /// </summary>
        public IEnumerable<INode> Nodes
        {
            get
            {
                if (m_isDisposed)
                {
                    yield break;
                }

                foreach (var network in m_networks)
                {
                    foreach (var node in network.Nodes)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Only the upper bound is checked here; a disposed tree throws ObjectDisposedException
        /// rather than returning null like the other getters.
        /// </summary>
        public INetwork this[int index]
        {
            get
            {
                if (m_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(NetworkTree));
                }

                using (m_lockFactory.ReadLock())
                {
                    if (index >= m_networks.Count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(index));
                    }
                    
                    return m_networks[index];
                }
            }
        }

        internal int ActiveNetworkIndex
        {
            get
            {
                using (m_lockFactory.ReadLock())
                {
                    return m_activeNetworkIndex;
                }
            }
        }

        internal int ActiveNodeIndex
        {
            get
            {
                using (m_lockFactory.ReadLock())
                {
                    return m_activeNodeIndex;
                }
            }
        } 
        #endregion Public Properties
        /// <summary>
        /// Set true by a reset command's Executing event and false again by its Executed event on
        /// the active node.
        /// </summary>
        public bool NodeResetting { get; set; }

        /// <summary>
        /// Searches online networks for this exact object; if it is not found, falls back to the
        /// default choice.
        /// </summary>
        public void ActiveNodeSetOrDefault(INode node)
        {
            if (TryFindNode(node, out var networkIndex, out var nodeIndex))
            {
                ActiveNodeSet(networkIndex, nodeIndex, node);
            }
            else
            {
                ActiveNodeSetToDefault();
            }
        }

        /// <summary>
        /// Fails over to the default when the indices are out of range, the network is offline, or
        /// the network has fewer nodes than nodeIndex + 1.
        /// </summary>
        public void ActiveNodeSetOrDefault(int networkIndex, int nodeIndex)
        {
            if (TryFindNode(networkIndex, nodeIndex, out var node))
            {
                ActiveNodeSet(networkIndex, nodeIndex, node);
            }
            else
            {
                ActiveNodeSetToDefault();
            }
        }

        /// <summary>
        /// Picks node 0 of the first online network that has one. Example: [offline, online with 2
        /// nodes] gives (1, 0). No networks gives (-1, -1, null), and no usable node gives (0, 0,
        /// null).
        /// </summary>
        private void ActiveNodeSetToDefault()
        {
            if (m_networks.Count == 0)
            {
                ActiveNodeSet(-1, -1, null);
                return;
            }

            for (var netIdx = 0; netIdx < m_networks.Count; netIdx++)
            {
                INetwork network = m_networks[netIdx];
                if (!network.Online)
                {
                    continue;
                }

                if (TryFindNode(netIdx, 0, out var node))
                {
                    ActiveNodeSet(netIdx, 0, node);
                    return;
                }
            }

            ActiveNodeSet(0, 0, null);
        }

        /// <summary>
        /// If the node is the same object, only the indices are updated and no events fire.
        /// Otherwise ActiveNodeChanging is raised while the write lock is held, and
        /// ActiveNodeChanged only after the lock is released.
        /// </summary>
        private void ActiveNodeSet(int networkIndex, int nodeIndex, INode node)
        {
            using (m_lockFactory.WriteLock())
            {
                if (ReferenceEquals(m_activeNode, node))
                {
                    m_activeNetworkIndex = networkIndex;
                    m_activeNodeIndex = nodeIndex;
                    return;
                }

                OnActiveNodeChanging(EventArgs.Empty);

                if (m_activeNode != null)
                {
                    // Detaches from both the ResetNode and ResetNet commands of the outgoing node;
                    // the null-conditionals skip nodes without a command shepherd or without that
                    // command.
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNode)?.Executing.RemoveHandler(ActiveNodeResetting);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNode)?.Executed.RemoveHandler(ActiveNodeReset);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNet)?.Executing.RemoveHandler(ActiveNodeResetting);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNet)?.Executed.RemoveHandler(ActiveNodeReset);
                }

                m_activeNetworkIndex = networkIndex;
                m_activeNodeIndex = nodeIndex;
                m_activeNode = node;

                if (m_activeNode != null)
                {
                    // Attaches the same handler pair to the new node, so its resets drive
                    // NodeResetting and the wait cursor.
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNode)?.Executing.AddHandler(ActiveNodeResetting);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNode)?.Executed.AddHandler(ActiveNodeReset);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNet)?.Executing.AddHandler(ActiveNodeResetting);
                    m_activeNode?.CommandShepherd?.TryGetCommand(CommandKeysEnum.ResetNet)?.Executed.AddHandler(ActiveNodeReset);

                }
            }
            OnActiveNodeChanged(new EventArgs());
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the command's Executing event does not finish until
        /// the UI thread has shown the wait cursor.
        /// </summary>
        private void ActiveNodeResetting(object sender, EventArgs e)
        {
            NodeResetting = true;
            Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
        }

        /// <summary>
        /// Re-resolves whatever node now sits at the stored indices. A different object there is
        /// rebound through ActiveNodeSet, and a position that no longer resolves falls back to the
        /// default. The two index reads take separate read locks.
        /// </summary>
        private void ActiveNodeReset(object sender, EventArgs e)
        {
            NodeResetting = false;
            if (ActiveNode != null)
            {
                ActiveNodeSetOrDefault(ActiveNetworkIndex, ActiveNodeIndex);
            }
            Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
        }

        /// <summary>
        /// ElementAtOrDefault returns null past the end, so a network with 2 nodes and nodeIndex 5
        /// gives false rather than an exception.
        /// </summary>
        private bool TryFindNode(int networkIndex, int nodeIndex, out INode outNode)
        {
            using (m_lockFactory.ReadLock())
            {
                if (networkIndex >= m_networks.Count || networkIndex < 0 || nodeIndex < 0)
                {
                    outNode = null;
                    return false;
                }

                var network = m_networks[networkIndex];
                if (!network.Online)
                {
                    outNode = null;
                    return false;
                }

                outNode = network.Nodes.ElementAtOrDefault(nodeIndex);
                return outNode != null;
            }
        }

        /// <summary>
        /// Runs without the read lock and copies each network's nodes with ToList. The first
        /// reference match in network order wins; when nothing matches, both indices come back as
        /// 0.
        /// </summary>
        private bool TryFindNode(INode node, out int networkIndex, out int nodeIndex)
        {
            for (var netIdx = 0; netIdx < m_networks.Count; netIdx++)
            {
                var network = m_networks[netIdx];
                if (!network.Online)
                {
                    continue;
                }

                var nodes = network.Nodes.ToList();
                for (int i = 0, cnt = nodes.Count; i < cnt; i++)
                {
                    if (ReferenceEquals(nodes[i], node))
                    {
                        networkIndex = netIdx;
                        nodeIndex = i;
                        return true;
                    }
                }
            }

            networkIndex = default;
            nodeIndex = default;
            return false;
        }

        protected virtual void OnActiveNodeChanging(EventArgs e)
            => m_activeNodeChanging.Invoke(this, e);

        protected virtual void OnActiveNodeChanged(EventArgs e)
            => m_activeNodeChanged.Invoke(this, e);

        /// <summary>
        /// Blocks the port provider's raise until both event tasks finish, so subscribers have seen
        /// the new tree before the provider continues. A cancelled token makes Wait throw
        /// OperationCanceledException.
        /// </summary>
        private void PortProvider_PortsChanged(object sender, PortsEventArgs e)
        {
            lock (m_lock)
            {
                UpdateNetworkTree(e.Ports);
            }

            // Wait for the NetworkTree component to synchronize and update
            m_onChangingTask?.Wait(m_token);
            m_onChangedTask?.Wait(m_token);
        }

        /// <summary>
        /// Raises the changing event and holds the provider until its subscribers return, before
        /// any ports change.
        /// </summary>
        private void PortProvider_PortsChanging(object sender, EventArgs e)
        {
            OnNetworkTreeChanging(EventArgs.Empty);

            // Freeze until NetworkTree component can safely change the ports
            m_onChangingTask?.Wait(m_token);
        }

        /// <summary>
        /// Forwards the CLI manager's event arguments unchanged to this tree's own subscribers.
        /// </summary>
        private void CliSystemManager_NetworkChanged(object sender, NetworkChangedEventArgs args)
        {
            OnNetworkChanged(args);
        }

        // This method is accessible publically in order to utilize the NetworkTree's synchronization
        public void ConfigureNetworkTree(IEnumerable<string> portNames)
        {
            // Assigning PortsRequested happens under the same monitor as the rebuild, and the
            // waits then cover whatever event tasks are stored afterwards.
            lock (m_lock)
            {
                m_portProvider.PortsRequested = portNames;
            }
            
            // Wait for the NetworkTree component to synchronize and update
            m_onChangingTask?.Wait(m_token);
            m_onChangedTask?.Wait(m_token);
        }

        private void UpdateNetworkTree(IEnumerable<INetwork> ports)
        {
            OnNetworkTreeChanging(EventArgs.Empty);

            // At most three networks are kept. Example: five ports give an array of length 3
            // holding ports 0 to 2, while ports 3 and 4 are dropped. Each parallel iteration
            // writes its own slot, and the ports sequence is enumerated twice.
            var networks = new INetwork[Math.Min(ports.Count(), 3)];
            Parallel.ForEach(GetIPorts(ports), (value) => 
            {
                int index = value.Item1;
                if (index < 3)
                {
                    INetwork nw = value.Item2;
                    networks[index] = nw;
                }
            });
            
            using (m_lockFactory.WriteLock())
            {
                m_networks = networks.ToList();
            }

            // The changed task waits on the changing task first, so subscribers see changing
            // before changed even though both run on the thread pool.
            OnNetworkTreeChanged(EventArgs.Empty);

            // if Active Node is NULL use default
            if (ActiveNode == null)
            {
                const int DEFAULT_ACTIVE_NODE_NETWORK_INDEX = 0;
                const int DEFAULT_ACTIVE_NODE_INDEX = 0;
                // Runs only when there is no active node, so an existing active node and its
                // indices are kept as they are after the list is swapped.
                ActiveNodeSetOrDefault(DEFAULT_ACTIVE_NODE_NETWORK_INDEX, DEFAULT_ACTIVE_NODE_INDEX);
            }
        }

        /// <summary>
        /// Pairs each network with its zero-based position for the parallel copy.
        /// </summary>
        private IEnumerable<(int, INetwork)> GetIPorts(IEnumerable<INetwork> ports)
        {
            foreach (var item in ports.Select((item, index) => new { item, index }))
            {
                yield return (item.index, item.item);
            }
        }
            
        protected virtual void OnNetworkChanged(NetworkChangedEventArgs e)
            => m_networkChanged.Invoke(this, e);

        /// <summary>
        /// If the token is already cancelled, Task.Run does not start the delegate and the stored
        /// task ends cancelled.
        /// </summary>
        protected virtual void OnNetworkTreeChanging(EventArgs e) =>
            m_onChangingTask = Task.Run(() => m_networkTreeChanging.Invoke(this, e), m_token);

        protected virtual void OnNetworkTreeChanged(EventArgs e) =>
            m_onChangedTask = Task.Run(() =>
            {
                m_onChangingTask?.Wait(m_token);
                m_networkTreeChanged.Invoke(this, e);
            }, m_token);

        // Cancellation Token Source used to unlock waiting tasks if they are waiting on the task auto restart
        public CancellationTokenSource CancelTokenSource { get; set; }

        /// <summary>
        /// Repeated calls return at the flag. The lock factory is disposed last because clearing
        /// the state still needs its write lock.
        /// </summary>
        public void Dispose()
        {
            if (m_isDisposed)
            {
                return;
            }

            m_isDisposed = true;

            // Unregsiter events
            m_cliSystemManager.NetworkChanged.RemoveHandler(CliSystemManager_NetworkChanged);

            // Dispose port provider
            m_portProvider.Dispose();

            // Dispose event handlers
            m_networkTreeChanging.Dispose();
            m_networkTreeChanged.Dispose();
            m_networkChanged.Dispose();
            m_activeNodeChanged.Dispose();
            m_activeNodeChanging.Dispose();

            using (m_lockFactory.WriteLock())
            {
                m_activeNode = null;
                // -1 makes ActiveNetwork's range check return null.
                m_activeNetworkIndex = -1;
                m_activeNodeIndex = -1;

                foreach (var network in m_networks)
                {
                    network.Dispose();
                }

                m_networks.Clear();
            }

            m_lockFactory.Dispose();
        }
    }
}
