/*
 * Describes the tree of networks and their nodes: consumers read Networks, Nodes or the indexer,
 * follow the active network and node, and subscribe to weak Changing/Changed event pairs raised
 * around tree and active-node updates. ConfigureNetworkTree builds the tree from a set of port
 * names.
 */
using System.Collections.Generic;
using System.Threading;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks
{
    public interface INetworkTree : System.IDisposable
    {
        IWeakEvent<System.EventArgs> NetworkTreeChanging { get; }
        IWeakEvent<System.EventArgs> NetworkTreeChanged { get; }
        IWeakEvent<NetworkChangedEventArgs> NetworkChanged { get; }

        IWeakEvent<System.EventArgs> ActiveNodeChanging { get; }
        IWeakEvent<System.EventArgs> ActiveNodeChanged { get; }
        void ActiveNodeSetOrDefault(INode node);
        /// <summary>
        /// Selects the active node by position, the network index first and then the node index
        /// within that network, instead of by reference as the overload above does.
        /// </summary>
        void ActiveNodeSetOrDefault(int networkIndex, int nodeIndex);
        INode? ActiveNode { get; }

        INetwork? ActiveNetwork { get; }
        IList<INetwork> Networks { get; }
        IEnumerable<INode> Nodes { get; }
        bool NodeResetting { get; set; }
        INetwork this[int index] { get; }
        void ConfigureNetworkTree(IEnumerable<string> portNames);
        /// <summary>
        /// Has a setter, so the token source handed to work on the tree can be replaced as a whole;
        /// holders of an older token won't see cancellations made through the new one.
        /// </summary>
        CancellationTokenSource CancelTokenSource { get; set; }
    }
}
