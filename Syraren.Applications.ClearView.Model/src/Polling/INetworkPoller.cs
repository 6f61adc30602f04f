/*
 * Describes one network's poller: it exposes its name, its statistics and whether it is cancelled
 * or halted, and it can be cancelled, restarted, told to refresh everything or have its statistics
 * reset.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    public interface INetworkPoller
    {
        /// <summary>
        /// A compile-time constant, so callers compiled against it embed 200 and must be rebuilt to
        /// see a change; read it as INetworkPoller.MaxPollIntervalMs.
        /// </summary>
        public const int MaxPollIntervalMs = 200;

        IWeakEvent<System.EventArgs> IsCancelledChanged { get; }
        string Name { get; }
        IPollingStatistics PollingStatistics { get; }
        bool IsCancelled { get; }
        bool IsParentCancellationRequested { get; }
        bool IsHalted { get; }
        bool DisablePolling { get; set; }
        void Cancel();
        void Restart();
        void RefreshAll();
        void ResetPollingStatistics();
    }
}
