/*
 * Presents one network poller's status and statistics as bindable properties for a view. Every
 * property reads the poller live, so refreshing only means raising change notifications; the
 * timer's Elapsed handler calls Refresh to do that. Three commands toggle polling, reset
 * statistics and start a manual refresh. IsCancelled is the exception to the live-read pattern:
 * its notification comes from the poller's IsCancelledChanged event, and its setter only runs the
 * toggle command. Dispose detaches the timer and poller handlers and disposes the timer and
 * commands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.NetworkTree
{
    public class NetworkPollingStatistics : ObservableObject
    {
		/// <summary>
		/// Single source of truth for every value exposed here; no statistic is cached in this
		/// class.
		/// </summary>
		private readonly INetworkPoller m_networkPoller;
		private readonly Timer          m_timer;

		/// <summary>
		/// A System.Timers.Timer can raise Elapsed on a thread-pool thread, so notifications from
		/// here may come from outside the UI thread.
		/// </summary>
		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Refresh();
		}


        public string Name
        {
            get => m_networkPoller.Name;
        }


        /// <summary>
        /// Cancelled is checked before halted, so a poller that is both cancelled and halted
        /// reports "Canceled".
        /// </summary>
        public string Status
            => m_networkPoller.IsCancelled ? "Canceled" 
                                            : m_networkPoller.IsHalted ? "Halted" : "Active";

        public bool IsCancelled
        {
            get => m_networkPoller.IsCancelled;
            // The assigned value is ignored. Each assignment runs the toggle command, which
            // restarts a cancelled poller or cancels a running one, and the resulting state is
            // announced by NetworkPoller_CancelledChanged.
            set
            {
                m_togglePollingCommand.Execute(default);
            }
        }

        public IReadonlyValueTracker<TimeSpan> UpTime => m_networkPoller.PollingStatistics.UpTime;
        public IReadonlyValueTracker<TimeSpan> DownTime => m_networkPoller.PollingStatistics.DownTime;
        public IReadonlyValueTracker<TimeSpan> Period => m_networkPoller.PollingStatistics.CycleTime;
        /// <summary>
        /// Cycle time in milliseconds divided by 200 and capped at 1. For example, 50 ms gives 0.25
        /// and 300 ms gives 1.
        /// </summary>
        public double PeriodPercentage => Math.Min(m_networkPoller.PollingStatistics.CycleTime.Value.TotalMilliseconds 
                                                    / 200, 1);

        public IReadonlyValueTracker<uint> ItemCount => m_networkPoller.PollingStatistics.ItemsPolled;

        public double Utilization
        {
            get
            {
                // Fraction of tracked time spent up. For example, 3 s up and 1 s down gives 3 / 4
                // = 0.75.
                TimeSpan totalTime = UpTime.Value + DownTime.Value;
                // With no time tracked yet, dividing by a zero TimeSpan would produce NaN, so 0 is
                // returned instead.
                if (totalTime.TotalMilliseconds == 0)
                {
                    return 0;
                }
                return UpTime.Value / totalTime;
            }
        }

        private readonly RelayCommand m_togglePollingCommand;
        public IRelayCommand TogglePolling => m_togglePollingCommand;

        private readonly RelayCommand m_resetStatsCommand;
        public IRelayCommand ResetStats => m_resetStatsCommand;

        private readonly RelayCommand m_manualRefreshCommand;
        public IRelayCommand ManualRefresh => m_manualRefreshCommand;

		private bool m_isManuallyRefreshing;
		public bool IsManuallyRefreshing
		{
			get => m_isManuallyRefreshing;
			set => SetProperty(ref m_isManuallyRefreshing, value);
		}

		/// <summary>
		/// Only raises notifications, and bound views re-read the values from the poller.
		/// IsCancelled is left out because the poller's own event reports it.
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

        /// <summary>
        /// The IsDisposed check makes repeated calls do nothing. The timer handler is removed
        /// before the timer is disposed, so a pending tick does not refresh a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_timer.Elapsed -= Timer_Elapsed;
                    m_timer.Dispose();
                    m_togglePollingCommand.Dispose();
                    m_resetStatsCommand.Dispose();
                    m_manualRefreshCommand.Dispose();
                    m_networkPoller.IsCancelledChanged.RemoveHandler(NetworkPoller_CancelledChanged);
                }
            }
        }

        /// <summary>
        /// Restarts a cancelled poller and cancels any other.
        /// </summary>
        private void ToggleNetworkPolling()
        {
            if (m_networkPoller.IsCancelled)
            {
                m_networkPoller.Restart();
                return;
            }
            m_networkPoller.Cancel();
        }

        private void RefreshAllManually()
        {
            // RefreshAll runs on a worker task so the caller is not blocked. IsManuallyRefreshing
            // stays true while it runs.
            Task.Run(() =>
            {
                // A refresh requested while another is still in progress is dropped.
                if (IsManuallyRefreshing) { return; }

                IsManuallyRefreshing = true;
                try
                {
                    m_networkPoller.RefreshAll();
                }
                finally
                {
                    // Reset in finally so the flag clears even if RefreshAll throws.
                    IsManuallyRefreshing = false;
                }
            });
        }
    }
}
