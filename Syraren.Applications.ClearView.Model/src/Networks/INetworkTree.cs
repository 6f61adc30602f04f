/*
 * Contract for all managed networks and the one active node chosen among them. Networks are
 * reached by index or as a list, nodes across all networks through Nodes, and the active node
 * through ActiveNode and ActiveNodeIndex. Weak events report changes to the tree and to networks,
 * and fire both before and after the active node changes, typed as ValueChangedEventArgs<INode>.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks
{
    public interface INetworkTree : IDisposable
    {
        int? OldNodeIndex { get; set; }
        int? OldNetworkIndex { get; set; }
        bool PortRequestedZero { get; set; }
        IWeakEvent<EventArgs> NetworkTreeChanged { get; }
        IWeakEvent<NetworkChangedEventArgs> NetworkChanged { get; }
        IWeakEvent<ValueChangedEventArgs<INode>> ActiveNodeChanging { get; }
        IWeakEvent<ValueChangedEventArgs<INode>> ActiveNodeChanged { get; }
        INode ActiveNode { get; }
        INetwork ActiveNetwork { get; }
        IList<INetwork> Networks { get; }
        IEnumerable<INode> Nodes { get; }
        bool NodeResetting { get; set; }
        int ActiveNodeIndex { get; }        // Return value of -1 if no nodes are active.
        INetwork this[int index] { get; }
        bool TryGetTargetNode(NodeAddress addr, long timeout, out INode target);
        /// <summary>
        /// The active node can be set from the node itself or from its address, and defaultNode is
        /// true unless it is passed.
        /// </summary>
        void ActiveNodeSetOrDefault(INode node, bool defaultNode = true);
        void ActiveNodeSetOrDefault(NodeAddress addr, bool defaultNode = true);
        void ActiveNodeSetNull();
        void ActiveNodeSetToOld(NodeAddress addr);
        void ConfigureNetworkTree(IEnumerable<string> portNames, NodeAddress expectedNode = null);
        int NumberOfOnlineNodes();
        void ExpectedNodesSet(int numberOfNodesExpected, NodeAddress activeAddr = null);
        CancellationTokenSource CancelTokenSource { get; set; }
    }
}
