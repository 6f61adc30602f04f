/*
 * Keeps one NetworkPollingStatistics per network of the application-wide network tree and rebuilds
 * the whole list whenever the tree raises NetworkChanged. The rebuild is forced onto the WPF
 * dispatcher thread, because Pollers is a bound collection, and a lock serializes overlapping
 * rebuilds. Old entries are disposed before the list is cleared so their timers and poller
 * subscriptions are released.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkTreePollingStatistics : ObservableObject, IRebindToActiveNode
    {
        private readonly INetworkTree m_networkTree;

        private readonly object m_createLock = new object();

        public ObservableCollection<NetworkPollingStatistics> Pollers { get; } = new ObservableCollection<NetworkPollingStatistics>();

        public NetworkTreePollingStatistics()
        {
            // Bound to the global tree instance rather than an injected one.
            m_networkTree = ClearView.Instance.NetworkTree;
            m_networkTree.NetworkChanged.AddHandler(NetworkTreePollerChanged);
            CreatePollers();
        }

        private void CreatePollers()
        {
            if (IsDisposed) { return; }

            // When called off the UI thread, the method runs itself again through a synchronous
            // Dispatcher.Invoke and returns. The rest of the method therefore runs on the
            // dispatcher thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(CreatePollers);
                return;
            }

            lock (m_createLock)
            {
                // Disposes the previous entries before new ones are created, so each network has
                // only one live statistics object.
                ClearPollers();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var network in m_networkTree.Networks)
                    {
                        Pollers.Add(new NetworkPollingStatistics(network.Poller));
                    }
                });
            }
            // Raised after the lock is released, once the collection has been filled.
            OnPollersChanged();
        }

        protected virtual void OnPollersChanged()
        {
            OnPropertyChanged(nameof(Pollers));
        }

        private void NetworkTreePollerChanged(object sender, EventArgs args)
        {
            CreatePollers();
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    ClearPollers();
                    m_networkTree.NetworkChanged.RemoveHandler(NetworkTreePollerChanged);
                }
            }
        }

        /// <summary>
        /// Each entry is disposed first, then the collection is cleared on the dispatcher so bound
        /// views see the change on their own thread.
        /// </summary>
        private void ClearPollers()
        {
            foreach (var poller in Pollers)
            {
                poller.Dispose();
            }
            System.Windows.Application.Current.Dispatcher.Invoke(() => Pollers.Clear());
        }
    }
}
