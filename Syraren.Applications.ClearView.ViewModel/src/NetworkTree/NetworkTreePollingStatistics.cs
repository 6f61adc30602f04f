/*
 * Keeps one NetworkPollingStatistics per network of the application's network tree in an
 * observable collection. It rebuilds the whole set whenever the tree reports a network change.
 * Rebuilds run under a lock, dispose the previous entries, and make every collection change on the
 * UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkTreePollingStatistics : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INetworkTree m_networkTree;
        private bool m_disposed;
        private readonly object m_createLock = new();

        public ObservableCollection<NetworkPollingStatistics> Pollers { get; } = new ObservableCollection<NetworkPollingStatistics>();

        public NetworkTreePollingStatistics()
        {
            m_networkTree = ClearView.Instance.NetworkTree;

            m_networkTree.NetworkChanged.AddHandler(Poller_NetworkChanged);

            CreatePollers();
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        /// <summary>
        /// After disposal, a late network-change event returns here without touching the
        /// collection.
        /// </summary>
        private void CreatePollers()
        {
            if (m_disposed)
            {
                return;
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(CreatePollers);
                return;
            }

            // Serializes rebuilds triggered from different threads so that two events cannot
            // interleave their clear and add steps.
            lock (m_createLock)
            {
                if (m_disposed)
                {
                    return;
                }

                ClearPollers();

                // Dispatcher.Invoke is synchronous, so the lock stays held until the new entries
                // have been added on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (INetwork network in m_networkTree.Networks)
                    {
                        Pollers.Add(new NetworkPollingStatistics(network.Poller));
                    }
                });
            }

            // Raised after the lock is released.
            OnPollersChanged();
        }

        protected virtual void OnPollersChanged()
        {
            OnPropertyChanged(nameof(Pollers));
        }

        private void Poller_NetworkChanged(object sender, EventArgs args)
        {
            CreatePollers();
        }

        private void ClearPollers()
        {
            // Each old entry is disposed first, stopping its timer and detaching its poller
            // handler, before the collection is cleared on the UI thread.
            foreach (NetworkPollingStatistics poller in Pollers)
            {
                poller.Dispose();
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                Pollers.Clear();
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => Dispose(disposing));
                return;
            }

            lock (m_createLock)
            {
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        m_networkTree.NetworkChanged.RemoveHandler(Poller_NetworkChanged);
                        ClearPollers();
                    }

                    m_disposed = true;
                }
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
