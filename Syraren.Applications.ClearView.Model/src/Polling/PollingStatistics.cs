/*
 * Collects timing for each polling cycle in four trackers: up time, down time, their sum as cycle
 * time, and the number of items polled, each with a running min and max. Update records one cycle.
 * Invalidate replaces only the current values and keeps the min/max history.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class PollingStatistics : IPollingStatistics
    {
        private readonly ValueTracker<TimeSpan> m_upTime;
        private readonly ValueTracker<TimeSpan> m_downTime;
        private readonly ValueTracker<TimeSpan> m_cycleTime;
        private readonly ValueTracker<uint> m_itemsPolled;
        private bool m_hasData;

        public PollingStatistics()
        {
            m_upTime = new ValueTracker<TimeSpan>(new TimeSpan());
            m_downTime = new ValueTracker<TimeSpan>(new TimeSpan());
            m_cycleTime = new ValueTracker<TimeSpan>(new TimeSpan());
            m_itemsPolled = new ValueTracker<uint>(0);
        }

        public IReadonlyValueTracker<TimeSpan> UpTime => m_upTime;
        public IReadonlyValueTracker<TimeSpan> DownTime => m_downTime;
        public IReadonlyValueTracker<TimeSpan> CycleTime => m_cycleTime;
        public IReadonlyValueTracker<uint> ItemsPolled => m_itemsPolled;

        public void Update(TimeSpan upTime, TimeSpan downTime, uint itemsPolled)
        {
            m_upTime.Update(upTime);
            m_downTime.Update(downTime);
            // Cycle time is derived rather than measured, e.g. 30 ms up plus 70 ms down records
            // 100 ms.
            m_cycleTime.Update(upTime + downTime);
            m_itemsPolled.Update(itemsPolled);
            // The trackers are seeded with zero, which would otherwise stay the minimum forever;
            // resetting after the first sample makes min and max start at that cycle's values.
            // Nothing shown clears m_hasData, so this happens only once.
            if (!m_hasData)
            {
                m_hasData = true;
                ResetStats();
            }
        }

        public void ResetStats()
        {
            m_upTime.ResetStats();
            m_downTime.ResetStats();
            m_cycleTime.ResetStats();
            m_itemsPolled.ResetStats();
        }

        /// <summary>
        /// A zero set here is not compared against min/max, so the recorded range is kept.
        /// </summary>
        public void Invalidate()
        {
            m_upTime.Invalidate(new TimeSpan());
            m_downTime.Invalidate(new TimeSpan());
            m_cycleTime.Invalidate(new TimeSpan());
            m_itemsPolled.Invalidate(0);
        }
    }
}
