/*
 * Mirrors the network tree as a bindable list of NetworkVM objects and tracks which NodeVM matches
 * the tree's active node. The list is built in the constructor and fully rebuilt on
 * NetworkTreeChanged. The active node is resolved by indexing into the list with the model's node
 * address, which happens again on ActiveNodeChanged. A lock guards both the rebuild and the lookup
 * so an address is never resolved against a half-built list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkTreeVM : ObservableObject
    {
        /// <summary>
        /// Indexed by NodeAddress.Network, so its order must match the order of
        /// m_networkTree.Networks.
        /// </summary>
        public ObservableCollection<NetworkVM> Networks { get; private set; } = new ObservableCollection<NetworkVM>();
        private readonly object m_lock = new object();


        private NodeVM? m_activeNode;
        public NodeVM? ActiveNode
        {
            get => m_activeNode;
            private set => SetProperty(ref m_activeNode, value);
        }


        private readonly INetworkTree m_networkTree;

		public NetworkTreeVM()
			: this(ClearView.Instance.NetworkTree)
		{ }

		/// <summary>
		/// Builds the initial list before subscribing to events and only then resolves the active
		/// node, so the lookup has networks to index into.
		/// </summary>
		public NetworkTreeVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;

            lock (m_lock)
            {
                foreach (var network in m_networkTree.Networks)
                {
                    Networks.Add(new NetworkVM(m_networkTree, network));
                }
            }

            m_networkTree.NetworkTreeChanged.AddHandler(UpdateNetworkTree);
            m_networkTree.ActiveNodeChanged.AddHandler(Call_SetActiveNode);
            SetActiveNode(m_networkTree.ActiveNode?.Address);
        }

        private void Call_SetActiveNode(object sender, System.EventArgs args)
        {
            SetActiveNode(m_networkTree.ActiveNode?.Address);
        }

        /// <summary>
        /// Address 1/2 selects the third NodeVM of the second network, but only if that network
        /// exists and has at least three nodes. A null or out-of-range address clears ActiveNode.
        /// </summary>
        private void SetActiveNode(NodeAddress? address)
        {
            lock (m_lock)
            {
                if (address != null &&
                    address.Network < Networks.Count &&
                    address.Node < Networks[(int)address.Network].Nodes.Count)
                {
                    // NodeAddress includes source information (i.e. app/diag), 
                    // we dont' want to consider that when binding
                    ActiveNode = Networks[(int)address.Network].Nodes[(int)address.Node];
                }
                else
                {
                    ActiveNode = null;
                }
            }
        }
        /// <summary>
        /// Disposes every existing NetworkVM, then replaces the list on the dispatcher with fresh
        /// ones built from the model. ActiveNode is not resolved again here; that only happens on
        /// ActiveNodeChanged.
        /// </summary>
        private void UpdateNetworkTree(object sender, System.EventArgs args)
        {
            lock (m_lock)
            {
                foreach (var network in Networks)
                {
                    network.Dispose();
                }
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Networks.Clear();
                    foreach (var network in m_networkTree.Networks)
                    {
                        Networks.Add(new NetworkVM(m_networkTree, network));
                    }
                });
            }
        }

        /// <summary>
        /// Unsubscribes before tearing down the list, so a late tree event cannot rebuild or look
        /// up networks during disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_networkTree.NetworkTreeChanged.RemoveHandler(UpdateNetworkTree);
                    m_networkTree.ActiveNodeChanged.RemoveHandler(Call_SetActiveNode);
                    foreach (var network in Networks)
                    {
                        network.Dispose();
                    }
                    System.Windows.Application.Current.Dispatcher.Invoke(() => Networks.Clear());
                    m_activeNode?.Dispose();
                }
            }
        }
    }
}
