/*
 * Keeps a list of networks built from what a port provider reports, plus one selected node with
 * its network and node indices. Port changes arrive through PortProvider_PortsChanged, which
 * rebuilds the list under m_lock in UpdateNetworkTree, raises the tree-changed event on a
 * background task, then selects the same node again or falls back to a default. Every selection
 * change goes through a write lock: ActiveNodeChanging is raised before the state swap and
 * ActiveNodeChanged after it, and the reset handlers move to the new node. ConfigureNetworkTree
 * records how many nodes and which address are expected, so ExpectedNodeOnlineHandler can select
 * that node as networks report in during a five-second window. When the active node resets,
 * polling pauses, the code waits for the node and its network to return, then selects again by the
 * stored indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Syraren.Proprietary.CommandProtocol;
using Syraren.Utilities.DisposableLocks;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks
{
    /// <summary>
    /// Provides methods that allow for creation of a new <see cref="NetworkTree"/>
    /// </summary>
    public class NetworkTree : INetworkTree
    {
        /// <summary>
        /// Both defaults are zero. TryFindNode(INode) returns address (0,0) when it fails, and
        /// ActiveNodeSetToDefault falls back to (0,0) with a null node.
        /// </summary>
        internal const int DEFAULT_ACTIVE_NODE_NETWORK_INDEX = 0;
        internal const int DEFAULT_ACTIVE_NODE_INDEX = 0;

        #region Private Members

        /// <summary>
        /// UpdateNetworkTree replaces this list rather than editing it, so anyone holding the list
        /// from Networks keeps the old one.
        /// </summary>
        private IList<INetwork> m_networks;
        /// <summary>
        /// Written only inside m_lockFactory's write lock by the setters and Dispose. ActiveNode
        /// returns null once disposed.
        /// </summary>
        private INode m_activeNode;
        /// <summary>
        /// <para>To synchronize the event handlers to guarantee that only one event is handled at a time.
        /// For example, <see cref="ISerialPortProvider.PortsChanged"/> event might not occur before
        /// the <see cref="ICliSystemManager.NetworkChanged"/> event causing the network tree to get
        /// the information it needs to know that the ports are online and able to configure the nodes.</para>
        /// <para>
        /// For example, if there is a <see cref="DS57.DEFAULT_PRODUCT"/>, <see cref="FSeries.DEFAULT_PRODUCT"/>,
        /// and <see cref="HLI85.DEFAULT_PRODUCT"/> connected to the computer.  It needs to know that all of these ports
        /// are online and available in order to know that a <see cref="NodeType.PGN5X1018"/> is streaming to a
        /// <see cref="NodeType.E16"/> and causing capture and queue name conflicts.
        /// </para>
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// <para>To synchronize <see cref="ActiveNodeSet(NodeAddress, INode)"/> and <see cref="ActiveNodeSetNull"/> events.</para>
        /// <para>This would cause threading issues when the after reset event is being handled and the node network associated
        /// with the active node is changing.</para>
        /// </summary>
        private readonly ReaderWriterLockFactory m_lockFactory = new ReaderWriterLockFactory();

        /// <summary>
        /// Node count seen at the previous ExpectedNodeOnlineHandler call. ExpectedNodesSet resets
        /// it to zero, so the first NetworkChanged counts every node as newly connected.
        /// </summary>
        private int m_lastNodesOnline;
        /// <summary>
        /// Decremented by each batch of newly connected nodes. The handler detaches itself only
        /// when this reaches exactly zero.
        /// </summary>
        private int m_expectedNodes;
        /// <summary>
        /// Address to select once it resolves to a node. Null means there is nothing left to
        /// select.
        /// </summary>
        private NodeAddress m_expectedNodeAddr;
        /// <summary>
        /// Counts ExpectedNodesSet calls, so only the latest window's task runs the cleanup.
        /// </summary>
        private int m_expectedWindow;

        private readonly WeakEvent<EventArgs> m_networkTreeChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<NetworkChangedEventArgs> m_networkChanged = new WeakEvent<NetworkChangedEventArgs>();
        private readonly WeakEvent<ValueChangedEventArgs<INode>> m_activeNodeChanging = new WeakEvent<ValueChangedEventArgs<INode>>();
        private readonly WeakEvent<ValueChangedEventArgs<INode>> m_activeNodeChanged = new WeakEvent<ValueChangedEventArgs<INode>>();

        /// <summary>
        /// Both dependencies are disposed by this tree's Dispose, so they are treated as owned even
        /// when passed in.
        /// </summary>
        private readonly ICliSystemManager m_cliSystemManager;
        private readonly IPortProvider m_portProvider;

        #endregion

        /// <summary>
        /// Starts empty, with a new PortProvider and the shared CliSystemManager.Instance.
        /// </summary>
        public NetworkTree() : this(Array.Empty<INetwork>()) { }
        /// <summary>
        /// Sets the selection directly without attaching the reset handlers and without raising any
        /// events. Resets of this node are therefore not followed until it is selected again
        /// through ActiveNodeSet.
        /// </summary>
        internal NetworkTree(IEnumerable<INetwork> networks, INode activeNode, int activeNodeNetworkIndex, int activeNodeIndex, IPortProvider portProvider, ICliSystemManager cliSystemManager) : this(networks, portProvider, cliSystemManager)
        {
            m_activeNode = activeNode;
            ActiveNodeIndex = activeNodeIndex;
            ActiveNetworkIndex = activeNodeNetworkIndex;
        }
        internal NetworkTree(IEnumerable<INetwork> networks) : this(networks, new PortProvider(), CliSystemManager.Instance) { }

        /// <summary>
        /// Constructs an instance of a <see cref="NetworkTree"/>
        /// </summary>
        /// <param name="networks">the network for the connected ports.</param>
        internal NetworkTree(IEnumerable<INetwork> networks, IPortProvider portProvider, ICliSystemManager cliSystemManager)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the tree.
            m_networks = networks.ToList();
            NodeResetting = false;
            // Events from the provider are used to update the current network tree.
            m_portProvider = portProvider;
            // The provider holds this handler through a weak event. Dispose removes it again.
            m_portProvider.PortsChanged.AddHandler(PortProvider_PortsChanged);
            // Events from the manager are used for handling specific nodes 
            m_cliSystemManager = cliSystemManager;
            m_cliSystemManager.NetworkChanged.AddHandler(CliSystemManager_NetworkChanged);
            // Get the cancellation source and cancellation token.
            CancelTokenSource = new CancellationTokenSource();
            // Used for the waits on m_onChangedTask in PortProvider_PortsChanged and
            // ConfigureNetworkTree. Dispose cancels it, which ends those waits with
            // OperationCanceledException.
            m_token = CancelTokenSource.Token;
        }

        /// <summary>
        /// Event that can be used to set operations for when there has been a change to this <see cref="NetworkTree"/>.
        /// </summary>
        public IWeakEvent<EventArgs> NetworkTreeChanged => m_networkTreeChanged;

        /// <summary>
        /// Event that can be used to handle events from the network, showing whether the network is online or offline.
        /// </summary>
        public IWeakEvent<NetworkChangedEventArgs> NetworkChanged => m_networkChanged;

        /// <summary>
        /// Event that occurs just before the <see cref="ActiveNode"/> changes and passes the active <see cref="INode"/>
        /// (<see cref="ValueChangedEventArgs{TValue}.OldValue"/>) and previous <see cref="INode"/>
        /// (<see cref="ValueChangedEventArgs{TValue}.NewValue"/>) of the <see cref="NetworkTree"/>
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<INode>> ActiveNodeChanging => m_activeNodeChanging;

        /// <summary>
        /// Event that occurs after the <see cref="ActiveNode"/> changed and passes the active <see cref="INode"/>
        /// (<see cref="ValueChangedEventArgs{TValue}.NewValue"/>) and the previous <see cref="INode"/>
        /// (<see cref="ValueChangedEventArgs{TValue}.OldValue"/>) of the <see cref="NetworkTree"/>
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<INode>> ActiveNodeChanged => m_activeNodeChanged;

        /// <summary>
        /// Null until the first selection change. ActiveNodeSetNull stores the cleared indices
        /// here, and ActiveNodeSet or ActiveNodeSetToOld then overwrite them with -1.
        /// </summary>
        public int? OldNodeIndex { get; set; } = null;
        public int? OldNetworkIndex { get; set; } = null;

        /// <summary>
        /// Reports the provider's NoPorts. The setter discards the value.
        /// </summary>
        public bool PortRequestedZero
        {
            get
            {
                return m_portProvider.NoPorts;
            }
            set { }
        }

        /// <summary>
        /// The currently selected <see cref="INode"/> of this <see cref="NetworkTree"/>.
        /// </summary>
        public INode ActiveNode
        {
            get
            {
                if (m_disposed) return null;
                return m_activeNode;
            }
        }

        /// <summary>
        /// The currently selected <see cref="INetwork"/> of this <see cref="NetworkTree"/> based on
        /// <see cref="ActiveNode"/>'s <see cref="IAddressableProduct.Address"/>, if any.
        /// </summary>
        public INetwork ActiveNetwork
        {
            get
            {
                try
                {
                    if (m_disposed) return null;
                    // After ActiveNodeSetNull or Dispose the index is -1, so this returns null
                    // instead of indexing. The catch also returns null if the indexing itself
                    // throws.
                    if (ActiveNetworkIndex < 0 || ActiveNetworkIndex >= m_networks.Count) return null;
                    return m_networks[ActiveNetworkIndex];
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// the list of <see cref="INetwork"/> objects that make up this <see cref="NetworkTree"/>.
        /// </summary>
        public IList<INetwork> Networks
        {
            get
            {
                // Returns a fresh empty list after disposal, so callers can still enumerate
                // without checking.
                if (m_disposed) return new List<INetwork>(Enumerable.Empty<INetwork>());
                return m_networks;
            }
        }

        /// <summary>
        /// Returns an individual <see cref="INetwork"/> corresponding to the parameter <paramref name="index"/>.
        /// </summary>
        /// <param name="index">Index of the <see cref="INetwork"/> listed in the <see cref="NetworkTree"/>.</param>
        public INetwork this[int index]
        {
            get
            {
                // Unlike the other members, the indexer throws after disposal instead of returning
                // an empty or null value.
                if (m_disposed) throw new ObjectDisposedException("NetworkTree");
                return m_networks[index];
            }
        }

        /// <summary>
        /// The index of the network of the active node for reporting purposes.
        /// </summary>
        internal int ActiveNetworkIndex { get; private set; }

        /// <summary>
        /// The index of the node of the active node for reporting purposes.
        /// </summary>
        public int ActiveNodeIndex { get; private set; }

        public bool NodeResetting { get; set; }

        public bool SkipDefaultNode { get; set; }

        /// <summary>
        /// Looks the node up by reference on online networks only. If found, it is selected at its
        /// current address, which may differ from before once the list has been rebuilt. If not
        /// found, the default is chosen when defaultNode is true; otherwise the selection is left
        /// alone.
        /// </summary>
        public void ActiveNodeSetOrDefault(INode node, bool defaultNode = true)
        {
            if (TryFindNode(node, out NodeAddress outAddr))
            {
                ActiveNodeSet(outAddr, node);
            }
            else if (defaultNode)
            {
                ActiveNodeSetToDefault();
            }
        }

        /// <summary>
        /// Resolves by position. Whatever node now sits at that index on an online network is
        /// selected, even if it is not the node that used to be there.
        /// </summary>
        public void ActiveNodeSetOrDefault(NodeAddress addr, bool defaultNode = true)
        {
            if (TryFindNode(addr, out INode node))
            {
                ActiveNodeSet(addr, node);
            }
            else if (defaultNode)
            {
                ActiveNodeSetToDefault();
            }
        }

        /// <summary>
        /// Loops without sleeping for up to timeout milliseconds. It inspects nodes only while the
        /// manager reports no pending net events, and stops early once a node with the address is
        /// found, not disposed, and on an in-range online network. If time runs out, target holds
        /// the last match, possibly one whose network was offline, and the method still returns
        /// true for it.
        /// </summary>
        public bool TryGetTargetNode(NodeAddress addr, long timeout, out INode target)
        {
            Stopwatch timer = Stopwatch.StartNew();
            long endTime = timer.ElapsedMilliseconds + timeout;

            target = null;

            while (timer.ElapsedMilliseconds < endTime)
            {
                // If there are no net events, check and see if the node changed
                if (!m_cliSystemManager.NetEventsPresent)
                {
                    target = Nodes.FirstOrDefault(d => d.Address == addr);
                    if (target != null && !target.IsDisposed
                                       && addr.Network < m_networks.Count
                                       && m_networks[addr.Network].Online)
                        break;
                }
            }

            if (target != null)
            {
                // Passing false means a node that is not on an online network leaves the current
                // selection unchanged instead of switching to the default.
                ActiveNodeSetOrDefault(target, false);
            }

            return target != null;
        }

        private void FindAndRestoreActiveNodeAfterReset()
        {
            var targetAddr = new NodeAddress(ActiveNetworkIndex, ActiveNodeIndex);
            // useDefault is true when no node was found, which enables the default fallback below.
            // When a node was found, TryGetTargetNode has already selected it.
            bool useDefault = !TryGetTargetNode(targetAddr, 5000, out INode _);
            ActiveNodeSetOrDefault(targetAddr, useDefault);
        }

        private void ActiveNodeSetToDefault()
        {
            // SkipDefaultNode is true during the expected-node window, so the selection is cleared
            // instead of jumping to another network's first node.
            if (m_networks.Count == 0 || SkipDefaultNode)
            {
                ActiveNodeSetNull();
                return;
            }

            // Picks node 0 of the first online network that has any nodes. Example: network 0
            // offline and network 1 online with two nodes gives (1,0).
            for (int networkIndex = 0; networkIndex < m_networks.Count; networkIndex++)
            {
                if (m_networks[networkIndex].Online && m_networks[networkIndex].Nodes.Any())
                {
                    NodeAddress addr = new NodeAddress(networkIndex, DEFAULT_ACTIVE_NODE_INDEX);
                    if (TryFindNode(addr, out INode newNode))
                    {
                        ActiveNodeSet(addr, newNode);
                        return;
                    }
                }
            }

            // Selects (0,0) with a null node. If the current node is already null, ActiveNodeSet
            // returns early and the indices stay as they were.
            ActiveNodeSet(new NodeAddress(DEFAULT_ACTIVE_NODE_NETWORK_INDEX, DEFAULT_ACTIVE_NODE_INDEX), null);
        }

        /// <summary>
        /// Same steps as ActiveNodeSet, except it does nothing when the address does not resolve,
        /// and it always sets the Old indices to -1.
        /// </summary>
        public void ActiveNodeSetToOld(NodeAddress addr)
        {
            using (m_lockFactory.WriteLock())
            {
                if (!TryFindNode(addr, out INode newNode)) return;
                if (ReferenceEquals(m_activeNode, newNode)) return;

                ActiveNodeRemoveHandlers();

                // Raised inside the write lock before any state changes, so handlers still see the
                // previous ActiveNode and indices.
                OnActiveNodeChanging(new ValueChangedEventArgs<INode>(newNode, m_activeNode));

                OldNodeIndex = -1;
                OldNetworkIndex = -1;

                ActiveNetworkIndex = addr.Network;
                ActiveNodeIndex = addr.Node;

                m_activeNode = newNode;
                m_activeNode?.ResetExecuting.AddHandler(ActiveNodeReset_Executing);
                m_activeNode?.ResetExecuted.AddHandler(ActiveNodeReset_Executed);
            }

            // Raised after the lock is released. The arguments carry only the new value.
            OnActiveNodeChanged(new ValueChangedEventArgs<INode>(m_activeNode));
        }

        /// <summary>
        /// Remembers the cleared indices in OldNodeIndex and OldNetworkIndex, then sets both
        /// current indices to -1, so ActiveNetwork becomes null.
        /// </summary>
        public void ActiveNodeSetNull()
        {
            using (m_lockFactory.WriteLock())
            {
                if (m_activeNode == null) return;

                ActiveNodeRemoveHandlers();

                OnActiveNodeChanging(new ValueChangedEventArgs<INode>(null, m_activeNode));

                OldNodeIndex = ActiveNodeIndex;
                OldNetworkIndex = ActiveNetworkIndex;

                ActiveNetworkIndex = -1;
                ActiveNodeIndex = -1;

                m_activeNode = null;
            }

            OnActiveNodeChanged(new ValueChangedEventArgs<INode>(m_activeNode));
        }

        /// <summary>
        /// Must run while m_activeNode still holds the old node; otherwise the old node keeps
        /// calling the reset handlers.
        /// </summary>
        private void ActiveNodeRemoveHandlers()
        {
            m_activeNode?.ResetExecuting.RemoveHandler(ActiveNodeReset_Executing);
            m_activeNode?.ResetExecuted.RemoveHandler(ActiveNodeReset_Executed);
        }

        /// <summary>
        /// Marks the reset, cancels the active network's polling, and shows the wait cursor.
        /// Dispatcher.Invoke blocks until the UI thread has applied the cursor.
        /// </summary>
        private void ActiveNodeReset_Executing(object sender, EventArgs e)
        {
            NodeResetting = true;
            ActiveNetwork?.Poller.Cancel();

            Application.Current.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            });
        }
        private void ActiveNodeReset_Executed(object sender, EventArgs e)
        {
            // Cleared first, so the selection change below does not re-enter this method through
            // OnActiveNodeChanged's NodeResetting check.
            NodeResetting = false;
            bool quitWaiting = false;
            Stopwatch timer = Stopwatch.StartNew();
            long endTime = timer.ElapsedMilliseconds + 5000;

            // Busy-waits up to five seconds for a node to be selected again. If that times out,
            // the logging runs and the reselect step is skipped.
            while (ActiveNode == null)
            {
                if (timer.ElapsedMilliseconds > endTime)
                {
                    TekLogger.LogError("Node failed to return within 5 seconds after resetting.");
                    quitWaiting = true;
                    break;
                }
            }

            if (!quitWaiting)
            {
                endTime = timer.ElapsedMilliseconds + 5000;

                // A second five-second budget, counted from now, waits for the stored network to
                // come back online. A timeout is only logged, and the reselect still runs.
                while (!m_networks[ActiveNetworkIndex].Online)
                {
                    if (timer.ElapsedMilliseconds > endTime)
                    {
                        TekLogger.LogError("Previous Active Network failed to come online within 5 seconds after resetting.");
                        break;
                    }
                }

                Thread.Sleep(100);

                // Selects by the stored indices rather than by reference, because the node object
                // after a reset may be a different instance. The default is used if nothing is
                // found there.
                ActiveNodeSetOrDefault(new NodeAddress(ActiveNetworkIndex,ActiveNodeIndex), true);
            }

            Application.Current.Dispatcher.Invoke(() => 
            {
                Mouse.OverrideCursor = null;
            });

            // Runs whether or not the waits succeeded, undoing the Cancel made when the reset
            // started.
            ActiveNetwork?.Poller.Restart();
        }

        protected virtual void OnActiveNodeChanging(ValueChangedEventArgs<INode> e)
        {
            m_activeNodeChanging.Invoke(this, e);
        }

        /// <summary>
        /// If a reset is still marked as in progress when a node is selected, the after-reset
        /// steps run here under m_lock. The Application.Current check skips this when no WPF
        /// application exists, because those steps use its Dispatcher.
        /// </summary>
        protected virtual void OnActiveNodeChanged(ValueChangedEventArgs<INode> e)
        {
            m_activeNodeChanged.Invoke(this, e);
            lock (m_lock)
            {
                if (NodeResetting && e.NewValue != null && Application.Current != null) ActiveNodeReset_Executed(new object(), new EventArgs());  // Run after reset stuff.
            }
        }

        private void PortProvider_PortsChanged(object sender, PortsEventArgs e)
        {
            // The lock keeps a rebuild from overlapping with another port change or with
            // ConfigureNetworkTree's bookkeeping.
            lock (m_lock)
            {
                UpdateNetworkTree(e.Ports);
            }

            // Waits outside the lock for the tree-changed handlers to finish.
            m_onChangedTask?.Wait(m_token);
        }
        private void CliSystemManager_NetworkChanged(object sender, NetworkChangedEventArgs args)
        {
            OnNetworkChanged(args);
        }

        #region Configuration

        /// <summary>
        /// Configuration method for the <see cref="NetworkTree"/>.
        /// </summary>
        /// <param name="portNames">the names of the available ports.</param>
        /// <param name="expectedNode">The <see cref="NodeAddress" /> of the <see cref="INode"/> to become the active node;
        /// Should be left null if the previously active node is desired to be retained for this reconfiguration.</param>
        public void ConfigureNetworkTree(IEnumerable<string> portNames, NodeAddress expectedNode = null)
        {
            lock (m_lock)
            {
                // Set up the node tracking before configuring the network.
                int onlineNodes = NumberOfOnlineNodes();
                // Takes the argument, or else the current active node's address. Both the count
                // and the handler are in place before PortsRequested is assigned, so any
                // NetworkChanged that follows is counted.
                ExpectedNodesSet(onlineNodes, expectedNode ?? m_activeNode?.Address);
                


                // Configure the network tree.
                m_portProvider.PortsRequested = portNames;
            }
            
            // Like PortProvider_PortsChanged, waits outside the lock for the most recent
            // tree-changed task.
            m_onChangedTask?.Wait(m_token);
        }


        private void UpdateNetworkTree(IEnumerable<INetwork> ports)
        {
            // At most three networks are kept, by position. Example: five ports give an array of
            // length three, and ports 3 and 4 are dropped.
            INetwork[] networks = new INetwork[Math.Min(ports.Count(), 3)];
            // Each iteration writes a different slot, so the parallel writes need no locking.
            Parallel.ForEach(GetIPorts(ports), value =>
            {
                int index = value.index;
                if (index < 3)
                {
                    networks[index] = value.network;
                }
            });

            m_networks = networks.ToList();

            // Raised before the active node is reconciled, so tree-changed handlers may still see
            // the previous selection.
            OnNetworkTreeChanged(EventArgs.Empty);

            if (ActiveNode == null || ActiveNode.Address.Network > m_networks.Count)
            {
                ActiveNodeSetToDefault();
            }
            else
            {
                // Finds the same node object again and recomputes its address in the new list. If
                // it is gone, the default is used.
                ActiveNodeSetOrDefault(ActiveNode, true);            
            }
        }

        /// <summary>
        /// Pairs each element with its position. Count and ElementAt enumerate the source again on
        /// every step.
        /// </summary>
        private static IEnumerable<(int index, INetwork network)> GetIPorts(IEnumerable<INetwork> ports)
        {
            for (int i = 0; i < ports.Count(); i++)
            {
                yield return (i, ports.ElementAt(i));
            }
        }

        protected virtual void OnNetworkChanged(NetworkChangedEventArgs e)
        {
            m_networkChanged.Invoke(this, e);
        }

        private readonly CancellationToken m_token;
        private Task m_onChangedTask;
        protected virtual void OnNetworkTreeChanged(EventArgs e)
        {
            // Handlers run on a thread-pool task that is stored so callers can wait on it. The
            // token only stops a task that has not started yet.
            m_onChangedTask = Task.Run(() => m_networkTreeChanged.Invoke(this, e), m_token);
        }

        private void ActiveNodeSet(NodeAddress addr, INode node)
        {
            using (m_lockFactory.WriteLock())
            {
                // Calling with the same non-null node and a different address only moves
                // ActiveNetworkIndex and ActiveNodeIndex to that address.
                if (ReferenceEquals(m_activeNode, node))
                {
                    if (node != null)
                    {
                        ActiveNetworkIndex = addr.Network;
                        ActiveNodeIndex = addr.Node;
                    }
                    return;
                }

                ActiveNodeRemoveHandlers();

                OnActiveNodeChanging(new ValueChangedEventArgs<INode>(node, m_activeNode));

                // The Old indices become -1 only after ActiveNodeSetNull or ActiveNodeSetToOld has
                // first set them.
                if (OldNodeIndex != null)
                {
                    OldNodeIndex = -1;
                    OldNetworkIndex = -1;
                }

                ActiveNetworkIndex = addr.Network;
                ActiveNodeIndex = addr.Node;

                m_activeNode = node;
                m_activeNode?.ResetExecuting.AddHandler(ActiveNodeReset_Executing);
                m_activeNode?.ResetExecuted.AddHandler(ActiveNodeReset_Executed);
            }

            OnActiveNodeChanged(new ValueChangedEventArgs<INode>(m_activeNode));
        }

        /// <summary>
        /// Opens a five-second window in which default selection is suppressed and, when nodes are
        /// expected, ExpectedNodeOnlineHandler follows NetworkChanged. A background task closes the
        /// window through ExpectedNodeHandlerCleanup however it ended, unless a later call opened a new one.
        /// </summary>
        public void ExpectedNodesSet(int numberOfNodesExpected, NodeAddress activeAddr = null)
        {
            m_expectedNodes = numberOfNodesExpected;
            m_expectedNodeAddr = activeAddr;
            m_lastNodesOnline = 0;
            SkipDefaultNode = true;
            if (m_expectedNodes > 0)
            {
                NetworkChanged.AddHandler(ExpectedNodeOnlineHandler);
            }
            int window = Interlocked.Increment(ref m_expectedWindow);
            Task.Run(() =>
            {
                Thread.Sleep(5000);
                lock (m_lock)
                {
                    if (window == m_expectedWindow) ExpectedNodeHandlerCleanup();
                }
            });
        }

        /// <summary>
        /// Turns the default selection back on and detaches the handler. The expectation is dropped
        /// only when no node ended up selected.
        /// </summary>
        private void ExpectedNodeHandlerCleanup()
        {
            SkipDefaultNode = false;
            NetworkChanged.RemoveHandler(ExpectedNodeOnlineHandler);
            if (m_activeNode == null)
            {
                m_expectedNodeAddr = null;
                m_expectedNodes = 0;
            }
        }

        /// <summary>
        /// Compares the node count with the previous call. Example: last count 0, now 3, and 3
        /// expected gives 3 new nodes; m_expectedNodes drops to 0, the address is selected if it
        /// resolves, and the handler detaches. With no expected address, the selection is cleared
        /// and the window closes at once.
        /// </summary>
        public void ExpectedNodeOnlineHandler(object sender, EventArgs e)
        {
            var onlineNodes = NumberOfOnlineNodes();
            int newlyConnectedNodes = onlineNodes - m_lastNodesOnline;
            m_lastNodesOnline = onlineNodes;
            if (newlyConnectedNodes > 0 && m_expectedNodeAddr != null)
            {
                m_expectedNodes -= newlyConnectedNodes;
                if (TryFindNode(m_expectedNodeAddr, out INode newNode))
                {
                    ActiveNodeSet(m_expectedNodeAddr, newNode);
                    if (m_expectedNodes == 0) m_expectedNodeAddr = null;
                }
            }
            else if (m_expectedNodeAddr == null)
            {
                ActiveNodeSetNull();
                ExpectedNodeHandlerCleanup();
                return;
            }

            // Only an exact zero detaches here. An overshoot goes negative, and the handler stays
            // until the five-second cleanup.
            if (m_expectedNodes == 0)
            {
                SkipDefaultNode = false;
                NetworkChanged.RemoveHandler(ExpectedNodeOnlineHandler);
            }
        }

        private bool TryFindNode(NodeAddress addr, out INode outNode)
        {
            // Out-of-range indices and offline networks give false. ElementAtOrDefault gives null
            // for a node index past the end, which also returns false.
            if (addr.Network >= m_networks.Count || addr.Network < 0 || addr.Node < 0)
            {
                outNode = null;
                return false;
            }

            INetwork network = m_networks[addr.Network];
            if (network.Online)
            {
                outNode = network.Nodes.ElementAtOrDefault(addr.Node);
                return outNode != null;
            }

            outNode = null;
            return false;
        }

        /// <summary>
        /// Finds a node by reference across online networks. Callers use addr only when this
        /// returns true.
        /// </summary>
        private bool TryFindNode(INode node, out NodeAddress addr)
        {
            for (int networkIndex = 0; networkIndex < m_networks.Count; networkIndex++)
            {
                INetwork network = m_networks[networkIndex];
                if (network.Online)
                {
                    List<INode> nodes = network.Nodes.ToList();
                    for (int nodeIndex = 0, totalNodes = nodes.Count; nodeIndex < totalNodes; nodeIndex++)
                    {
                        if (ReferenceEquals(nodes[nodeIndex], node))
                        {
                            addr = new NodeAddress(networkIndex, nodeIndex);
                            return true;
                        }
                    }
                }
            }
            addr = new NodeAddress(DEFAULT_ACTIVE_NODE_NETWORK_INDEX, DEFAULT_ACTIVE_NODE_INDEX);
            return false;
        }

        public int NumberOfOnlineNodes()
        {
            // Counts nodes on every network, whether or not Online is set.
            return m_networks.Sum(item => item.Nodes.Count());
        }
        #endregion

        /// <summary>
        /// Dispose cancels and then disposes this source, so any replacement assigned here is owned
        /// by the tree as well.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; set; }

        #region IDisposable Support

        private bool m_disposed = false;

        /// <summary>
        /// Detaches from the node and both event sources first, so no event arrives during
        /// teardown. Next it cancels pending waits, disposes the owned services and events, and
        /// then clears the selection and disposes the networks under the write lock. m_disposed is
        /// set last, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    ActiveNodeRemoveHandlers();

                    m_portProvider.PortsChanged.RemoveHandler(PortProvider_PortsChanged);
                    m_cliSystemManager.NetworkChanged.RemoveHandler(CliSystemManager_NetworkChanged);
                    // Cancel any tasks waiting for the m_lock object to release
                    CancelTokenSource.Cancel();

                    // Dispose of managed objects
                    m_portProvider.Dispose();
                    m_cliSystemManager.Dispose();
                    CancelTokenSource.Dispose();

                    m_networkTreeChanged.Dispose();
                    m_networkChanged.Dispose();
                    m_activeNodeChanged.Dispose();
                    m_activeNodeChanging.Dispose();

                    using (m_lockFactory.WriteLock())
                    {
                        m_activeNode = null;
                        ActiveNetworkIndex = -1;
                        ActiveNodeIndex = -1;

                        foreach (INetwork network in m_networks)
                        {
                            network.Dispose();
                        }
                        m_networks.Clear();
                    }

                    m_lockFactory.Dispose();
                }

                
                m_disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Enumerated lazily over whichever list m_networks holds when iteration starts, network by
        /// network in order. Offline networks are included, and after disposal the sequence is
        /// empty.
        /// </summary>
        public IEnumerable<INode> Nodes
        {
            get
            {
                if (m_disposed) yield break;
                foreach (INetwork network in m_networks)
                    foreach (INode node in network.Nodes)
                        yield return node;
            }
        }
    }
}
