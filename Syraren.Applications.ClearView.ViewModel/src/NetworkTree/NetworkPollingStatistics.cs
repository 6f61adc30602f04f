/*
 * Presents one network poller's live statistics for display: status, up and down time, cycle
 * period, item count and utilization. It also offers commands to toggle, reset and manually
 * refresh polling. Values are read straight from the poller on each access; the timer's handler
 * calls Refresh, which raises change notifications for every statistic so bindings re-read them. A
 * handler on the poller's cancelled-changed event keeps IsCancelled in step, and Dispose stops the
 * timer and removes that handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Timers;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkPollingStatistics : ObservableObject, IDisposable
    {
        private readonly INetworkPoller m_networkPoller;
        private readonly System.Timers.Timer m_timer;
        private bool m_isManuallyRefreshing;
        private readonly object m_manualRefreshLock = new object();

        private bool m_disposed;

        /// <summary>
        /// Statistics of one poller, refreshed for display once a second.
        /// </summary>
        public NetworkPollingStatistics(INetworkPoller networkPoller)
        {
            m_networkPoller = networkPoller;

            // Restarts a cancelled poller and cancels a running one.
            TogglePolling = new RelayCommandWrapper(() =>
            {
                if (m_networkPoller.IsCancelled)
                {
                    m_networkPoller.Restart();
                }
                else
                {
                    m_networkPoller.Cancel();
                }
            });
            ResetStats = new RelayCommandWrapper(m_networkPoller.ResetPollingStatistics);
            // The full refresh runs off the calling thread; IsManuallyRefreshing is true meanwhile.
            ManualRefresh = new RelayCommandWrapper(async () =>
            {
                IsManuallyRefreshing = true;
                try
                {
                    await Task.Run(m_networkPoller.RefreshAll);
                }
                finally
                {
                    IsManuallyRefreshing = false;
                }
            });

            m_networkPoller.IsCancelledChanged.AddHandler(NetworkPoller_CancelledChanged);

            m_timer = new System.Timers.Timer(1000) { AutoReset = true };
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so these notifications come
        /// from outside the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Refresh();
        }

        public string Name => m_networkPoller.Name;

        public string Status
        {
            [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification = "Code readability")]
            get
            {
                // Cancelled takes precedence over halted when both flags are set.
                if (m_networkPoller.IsCancelled)
                {
                    return "Canceled";
                }

                if (m_networkPoller.IsHalted)
                {
                    return "Halted";
                }

                return "Active";
            }
        }

        public bool IsCancelled
        {
            get => m_networkPoller.IsCancelled;
            // The assigned value is ignored: any set toggles polling through the command. The
            // displayed state follows when the poller raises its cancelled-changed event.
            set => TogglePolling.Execute(null);
        }

        public IReadonlyValueTracker<TimeSpan> UpTime => m_networkPoller.PollingStatistics.UpTime;

        public IReadonlyValueTracker<TimeSpan> DownTime => m_networkPoller.PollingStatistics.DownTime;

        public IReadonlyValueTracker<TimeSpan> Period => m_networkPoller.PollingStatistics.CycleTime;

        /// <summary>
        /// Cycle time relative to 200 ms, capped at 1. A 50 ms cycle gives 0.25, and anything at or
        /// above 200 ms gives 1.0.
        /// </summary>
        public double PeriodPercentage => Math.Min(m_networkPoller.PollingStatistics.CycleTime.Value.TotalMilliseconds / 200.0, 1.0);

        public IReadonlyValueTracker<uint> ItemCount => m_networkPoller.PollingStatistics.ItemsPolled;

        public double Utilization
        {
            [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification = "Code readability")]
            get
            {
                // Fraction of the tracked time spent up; for example, 9 s up and 1 s down give
                // 0.9. A zero total returns 0 rather than dividing by zero.
                TimeSpan total = UpTime.Value + DownTime.Value;

                if (total.TotalMilliseconds == 0.0)
                {
                    return 0.0;
                }

                return UpTime.Value / total;
            }
        }

        public IRelayCommand TogglePolling { get; }

        public IRelayCommand ResetStats { get; }

        public IRelayCommand ManualRefresh { get; }

        public bool IsManuallyRefreshing
        {
            get => m_isManuallyRefreshing;
            set => SetProperty(ref m_isManuallyRefreshing, value);
        }

        /// <summary>
        /// Every statistic is computed from the poller on read, so one added later must also be
        /// listed here to refresh on the timer.
        /// </summary>
        private void Refresh()
        {
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(UpTime));
            OnPropertyChanged(nameof(DownTime));
            OnPropertyChanged(nameof(Period));
            OnPropertyChanged(nameof(ItemCount));
            OnPropertyChanged(nameof(Utilization));
            OnPropertyChanged(nameof(PeriodPercentage));
        }

        private void NetworkPoller_CancelledChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(IsCancelled));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_timer.Elapsed -= Timer_Elapsed;
                    m_timer.Dispose();

                    m_networkPoller.IsCancelledChanged.RemoveHandler(NetworkPoller_CancelledChanged);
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

        /// <summary>
        /// Restarts a cancelled poller; otherwise cancels it.
        /// </summary>
        private void TogglePollingState()
        {
            if (m_networkPoller.IsCancelled)
            {
                m_networkPoller.Restart();
                return;
            }

            m_networkPoller.Cancel();
        }

        private void StartManualRefresh()
        {
            // RefreshAll runs on a worker thread so the caller is not blocked. The flag reports
            // progress and makes a request arriving during a refresh return without starting
            // another.
            Task.Run(() =>
            {
                lock (m_manualRefreshLock)
                {
                    if (IsManuallyRefreshing)
                    {
                        return;
                    }

                    IsManuallyRefreshing = true;
                }

                try
                {
                    m_networkPoller.RefreshAll();
                }
                finally
                {
                    IsManuallyRefreshing = false;
                }
            });
        }
    }
}
