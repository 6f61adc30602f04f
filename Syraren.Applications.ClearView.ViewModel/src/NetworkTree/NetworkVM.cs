/*
 * Wraps one network model for the tree view. It builds a NodeVM for each node in the network that
 * is not disposed, and it builds a one-line status text. Property-change events from the model
 * either rebuild the node list or recompute the text. Node list changes always go through the WPF
 * dispatcher because Nodes is bound to the UI. Disposal detaches the model handler and disposes
 * every NodeVM.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Node;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkVM : ObservableObject, IDisposable
    {
        private readonly INetwork m_network;
        private readonly INetworkTree m_networkTree;

        private string m_display;
        /// <summary>
        /// Own disposal flag for the IDisposable implementation here, separate from the base class.
        /// </summary>
        private bool m_disposed;

        public string Display
        {
            get => m_display;
            private set => SetProperty(ref m_display, value);
        }

        public bool Online => m_network.Online;

        public ObservableCollection<NodeVM> Nodes { get; } = new ObservableCollection<NodeVM>();

        public NetworkVM(
            INetworkTree networkTree,
            INetwork network)
        {
            m_network = network;
            m_networkTree = networkTree;

            network.PropertyChanged.AddHandler(Network_PropertyChangedHandler);

            PopulateNodes(network);

            // Assigned to the field directly, after the nodes are populated, so no change
            // notification is raised during construction.
            m_display = GetDisplayString();
        }

        private void PopulateNodes(INetwork network)
        {
            // Once the poller's parent cancellation is requested, rebuilding is skipped and the
            // current Nodes are kept.
            if (network.Poller.IsParentCancellationRequested) { return; }

            // Old NodeVMs are disposed and removed before new ones are added. Model nodes already
            // disposed are skipped, so Nodes can hold fewer entries than network.Nodes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ClearNodes();
                foreach (var node in network.Nodes)
                {
                    if (!node.IsDisposed)
                    {
                        Nodes.Add(new NodeVM(m_networkTree, node));
                    }
                }
            });
        }

        /// <summary>
        /// Property names are compared with nameof strings such as "Nodes" or "Online". Any other
        /// property name is ignored.
        /// </summary>
        private void Network_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            if (sender is INetwork network)
            {
                switch (args.PropertyName)
                {
                    case nameof(network.Nodes):
                        PopulateNodes(network);
                        break;
                    case nameof(network.Online):
                        OnPropertyChanged(nameof(Online));
                        Display = GetDisplayString();
                        break;
                    case nameof(network.NetworkSource):
                    case nameof(network.Name):
                    case nameof(network.NetState):
                        Display = GetDisplayString();
                        break;
                }
            }
        }

        /// <summary>
        /// Online takes precedence over NetState. For a network named A, this produces "A - SC Hub:
        /// ONLINE" on the application source, "A - Rear USB: ONLINE" on the diagnostic source, "A:
        /// NO PORT" when offline with no port, and otherwise "A: OFFLINE".
        /// </summary>
        private string GetDisplayString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(m_network.Name);
            if (m_network.Online)
            {
                stringBuilder.Append(" - ");
                if (m_network.NetworkSource == cliNodeNetSource.APP_NET)
                {
                    stringBuilder.Append("SC Hub");
                }
                else if (cliNodeNetSource.DIAG_NET == m_network.NetworkSource)
                {
                    stringBuilder.Append("Rear USB");
                }
                else
                {
                    stringBuilder.Append("Unknown");
                }

                stringBuilder.Append(": ONLINE");
            }
            else if (m_network.NetState == NetworkState.NoPort)
            {
                stringBuilder.Append(": NO PORT");
            }
            else
            {
                stringBuilder.Append(": OFFLINE");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Must run on the dispatcher thread because it changes the bound collection; both callers
        /// invoke it there.
        /// </summary>
        private void ClearNodes()
        {
            foreach (var node in Nodes)
            {
                node.Dispose();
            }
            Nodes.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set before cleanup, so a second or re-entrant call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    m_network.PropertyChanged.RemoveHandler(Network_PropertyChangedHandler);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ClearNodes();
                    });
                }
            }
        }
    }
}
