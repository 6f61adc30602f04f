/*
 * Runs a background loop that refreshes one network's refresher tree, then sleeps for a delay from
 * LinearDelayCalculator and records the timings in PollingStatistics. Polling starts in the
 * constructor, and Cancel stops the loop and waits for it. After cancellation, Restart builds a
 * fresh cancellation source, refresher and task, and carries over the nodes' pending full-refresh
 * requests. Control calls and property reads share m_lock. The cancellation source is linked to
 * the parent token, so cancelling the parent also stops the loop.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class NetworkPoller : INetworkPoller
    {
        /// <summary>
        /// This is the target share of busy time; with the 200 ms ceiling passed below, a 10 ms
        /// pass is followed by a pause of about 23 ms.
        /// </summary>
        private const double TargetNetworkUtilization = 0.3;

        private readonly Stopwatch m_stopwatch = new Stopwatch();
        private readonly PollingStatistics m_pollingStatistics;
        private readonly INetwork m_network;
        private readonly LinearDelayCalculator m_delayCalculator;
        private readonly CancellationToken m_parentCancellationToken;

        private IRefresher?                 m_refresher;
        private Task?                       m_pollTask;
        private CancellationTokenSource?    m_cancellationTokenSource;
        private readonly WeakEvent<EventArgs> m_isCancelledChanged = new WeakEvent<EventArgs>();
        private readonly object m_lock = new object();

        public NetworkPoller(INetwork network, CancellationToken cancellation)
        {
            m_network = network;
            m_delayCalculator = new LinearDelayCalculator(TargetNetworkUtilization, 200);
            m_parentCancellationToken = cancellation;
            m_pollingStatistics = new PollingStatistics();
            StartPolling();
        }

        /// <summary>
        /// Each call replaces the cancellation source, refresher and task together; the attribute
        /// lets the non-null reads elsewhere rely on the constructor having run this.
        /// </summary>
        [MemberNotNull(nameof(m_refresher), nameof(m_pollTask), nameof(m_cancellationTokenSource))]
        private void StartPolling()
        {
            lock (m_lock)
            {
                // The previous source is disposed before it is replaced, so each restart leaves
                // only one live source held here.
                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_parentCancellationToken);
                // A new NetworkRefresher reads the network's nodes again, so nodes that changed
                // since the last start are picked up.
                m_refresher = new NetworkRefresher(m_network, m_cancellationTokenSource.Token);
                // LongRunning is used because PollLoop occupies its thread until cancellation.
                m_pollTask = new Task(
                    PollLoop,
                    m_cancellationTokenSource.Token,
                    TaskCreationOptions.LongRunning
                );

                m_pollTask.Start();
            }
        }

        public IWeakEvent<EventArgs> IsCancelledChanged => m_isCancelledChanged;

        public string Name
        {
            get
            {
                lock (m_lock)
                {
                    return m_refresher!.Name;
                }
            }
        }

        public IPollingStatistics PollingStatistics => m_pollingStatistics;

        public bool IsCancelled
        {
            get
            {
                lock (m_lock)
                {
                    return m_cancellationTokenSource!.IsCancellationRequested;
                }
            }
        }

        public bool IsParentCancellationRequested => m_parentCancellationToken.IsCancellationRequested;

        public bool IsHalted
        {
            get
            {
                lock (m_lock)
                {
                    return m_refresher!.IsHalted;
                }
            }
        }

        public IRefresher Refresher
        {
            get
            {
                lock (m_lock)
                {
                    return m_refresher!;
                }
            }
        }

        public void Restart()
        {
            lock (m_lock)
            {
                // Restart does nothing while polling is active; it rebuilds only after Cancel or
                // parent cancellation.
                if (!m_cancellationTokenSource!.IsCancellationRequested)
                {
                    return;
                }

                var nodesWithFullRefrehes = new System.Collections.Generic.List<NodeAddress>();
                // Nodes with a pending full refresh are collected from the old tree before
                // StartPolling replaces it, because those requests would otherwise be lost with
                // the old NodeRefresher objects.
                GetNodesWithPendingFullRefresh(ref nodesWithFullRefrehes, m_refresher!);
                StartPolling();

                // Only the new refresher's direct children are checked; these are the
                // NodeRefresher instances it created, one per node.
                foreach (var network in m_refresher!.NestedRefreshers)
                {
                    if (network is NodeRefresher node &&
                        nodesWithFullRefrehes.Contains(node.Node.Address))
                    {
                        node.RequestFullRefresh();
                    }
                }
            }
            // Raised after the lock is released, so handlers do not run while m_lock is held.
            OnIsCancelledChanged();
        }

        public void Cancel()
        {
            lock (m_lock)
            {
                // With throwOnFirstException set to false, every registered cancellation callback
                // runs before any of their exceptions are thrown together.
                m_cancellationTokenSource!.Cancel(throwOnFirstException: false);
                try
                {
                    // Blocks under the lock until PollLoop ends, so Restart and property reads
                    // cannot interleave with shutdown.
                    m_pollTask!.Wait();
                }
                catch (AggregateException e)
                {
                    // A cancelled task reports TaskCanceledException, and any other failure, such
                    // as an exception from a refresh pass, is rethrown.
                    if (e.InnerException is TaskCanceledException)
                    {
                        // This is expected
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    // Disposed in finally so the task is released even when a fault is rethrown.
                    m_pollTask!.Dispose();
                }
            }

            OnIsCancelledChanged();
        }

        public void RefreshAll()
        {
            lock (m_lock)
            {
                // The full pass runs on the calling thread under the lock, separately from the
                // background loop's partial passes.
                m_refresher!.Refresh(full: true);
            }
        }

        public void ResetPollingStatistics()
        {
            m_pollingStatistics.ResetStats();
        }

        private void PollLoop()
        {
            try
            {
                // Checked only between passes; cancellation during the sleep is handled by the
                // token-aware Wait below.
                while (!m_cancellationTokenSource!.IsCancellationRequested)
                {
                    m_stopwatch.Restart();
                    // On a partial pass, nodes refresh only their real-time set, and EtherCAT
                    // parameters refresh only if they are watched.
                    m_refresher!.Refresh(full: false);
                    // Elapsed covers the refresh only, not the sleep, so the delay scales with the
                    // cost of the refresh.
                    var elapsed = m_stopwatch.Elapsed;

                    var delay = m_delayCalculator.Calculate(elapsed);
                    // Wait throws OperationCanceledException as soon as cancellation is requested.
                    // The delay is never negative, because the calculator's floor is a
                    // non-negative multiple of elapsed.
                    Task.Delay(delay).Wait(m_cancellationTokenSource.Token);

                    // Statistics are updated after the sleep, so a pass interrupted by
                    // cancellation is not recorded.
                    m_pollingStatistics.Update(elapsed, delay, m_refresher.RefreshItemCount);
                }
            }
            catch (TaskCanceledException)
            {
                // Because we don't control the delay task directly, it's polite to
                // swallow this exception.
            }
            catch (OperationCanceledException)
            {
                // swallow
            }
            finally
            {
                // Statistics are invalidated on every exit from the loop, including a faulting
                // refresh.
                m_pollingStatistics.Invalidate();
            }
        }

        /// <summary>
        /// Walks the tree depth first and stops at each NodeRefresher; other refreshers are visited
        /// only for their children.
        /// </summary>
        private void GetNodesWithPendingFullRefresh(ref System.Collections.Generic.List<NodeAddress> list, IRefresher rootRefresher)
        {
            if (rootRefresher is NodeRefresher node)
            {
                if (node.FullRefreshRequested)
                {
                    list.Add(node.Node.Address);
                }
            }
            else
            {
                foreach (var networkRefresher in rootRefresher.NestedRefreshers)
                {
                    this.GetNodesWithPendingFullRefresh(ref list, networkRefresher);
                }
            }

        }

        protected virtual void OnIsCancelledChanged() => m_isCancelledChanged.Invoke(this, EventArgs.Empty);
    }
}
