/*
 * Mirrors the model's network tree as a collection of NetworkVM objects and exposes the view model
 * of the tree's active node. The active node is located by its address, used as an index into
 * Networks and then into that network's Nodes. A tree change disposes the existing network view
 * models and queues a rebuild on the UI dispatcher. An active-node change re-resolves ActiveNode,
 * and m_lock guards Networks across these paths.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkTreeVM : ObservableObject, IDisposable
    {
        private NodeVM? m_activeNode;

        private bool m_disposed;

        public NodeVM? ActiveNode
        {
            get => m_activeNode;
            private set => SetProperty(ref m_activeNode, value);
        }

        /// <summary>
        /// The parameterless form binds to the application-wide network tree.
        /// </summary>
        public NetworkTreeVM()
            : this(ClearView.Instance.NetworkTree)
        {
        }

        private readonly object m_lock = new();

        public ObservableCollection<NetworkVM> Networks { get; private set; } = new ObservableCollection<NetworkVM>();

        private readonly INetworkTree m_networkTree;

        public NetworkTreeVM(INetworkTree networkTree)
        {
            m_networkTree = networkTree;

            lock (m_lock)
            {
                foreach (INetwork network in m_networkTree.Networks)
                {
                    Networks.Add(new NetworkVM(m_networkTree, network));
                }
            }

            m_networkTree.NetworkTreeChanged.AddHandler(Network_NetworkTreeChanged);
            m_networkTree.ActiveNodeChanged.AddHandler(Network_ActiveNodeChanged);

            // Resolved after both handlers are attached, against the collection just built.
            SetActiveNode(m_networkTree.ActiveNode?.Address);
        }

        private void Network_ActiveNodeChanged(object? sender, EventArgs args)
        {
            SetActiveNode(m_networkTree.ActiveNode?.Address);
        }

        private void SetActiveNode(NodeAddress? address)
        {
            lock (m_lock)
            {
                // Both indices are bounds-checked. For example, address (Network 1, Node 3) needs
                // at least two networks and at least four nodes in network 1. Otherwise ActiveNode
                // becomes null, as it also does for a null address.
                if (address != null && address.Network < Networks.Count && address.Node < Networks[address.Network].Nodes.Count)
                {
                    ActiveNode = Networks[address.Network].Nodes[address.Node];
                }
                else
                {
                    ActiveNode = null;
                }
            }
        }

        private void Network_NetworkTreeChanged(object sender, EventArgs args)
        {
            lock (m_lock)
            {
                foreach (NetworkVM network in Networks)
                {
                    network.Dispose();
                }
                // BeginInvoke only queues the clear and rebuild. It runs later on the UI thread,
                // after this lock has been released, by which time the old view models are already
                // disposed.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (m_lock)
                    {
                        Networks.Clear();
                        foreach (INetwork network in m_networkTree.Networks)
                        {
                            Networks.Add(new NetworkVM(m_networkTree, network));
                        }

                        SetActiveNode(m_networkTree.ActiveNode?.Address);
                    }
                }));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Handlers are removed first so that no tree event can start a rebuild during
                    // teardown. The clear below uses the synchronous Invoke, so the collection is
                    // empty when Dispose returns.
                    m_networkTree.NetworkTreeChanged.RemoveHandler(Network_NetworkTreeChanged);
                    m_networkTree.ActiveNodeChanged.RemoveHandler(Network_ActiveNodeChanged);

                    foreach (NetworkVM network in Networks)
                    {
                        network.Dispose();
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Networks.Clear();
                    });

                    m_activeNode?.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
