/*
 * Describes polling statistics: uptime, downtime, cycle time and item count, each tracked as a
 * current value with minimum and maximum.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Polling
{
    public interface IPollingStatistics
    {
        IReadonlyValueTracker<TimeSpan> UpTime { get; }
        IReadonlyValueTracker<TimeSpan> DownTime { get; }
        IReadonlyValueTracker<TimeSpan> CycleTime { get; }
        IReadonlyValueTracker<uint> ItemsPolled { get; }
    }

    /// <summary>
    /// The IComparable constraint lets implementations compare each new value against Min and Max.
    /// </summary>
    public interface IReadonlyValueTracker<T> where T : System.IComparable
    {
        T Value { get; }
        T Min { get; }
        T Max { get; }
    }

    /// <summary>
    /// Adds the writer side: Update feeds a new value, and ResetStats clears the tracked figures.
    /// </summary>
    public interface IValueTracker<T> : IReadonlyValueTracker<T> where T : System.IComparable
    {
        void ResetStats();
        void Update(T newValue);
    }

}
