/*
 * Tracks current, minimum and maximum values for a polling loop's up time, down time, cycle time
 * and polled item count. Each Update feeds all four trackers, and cycle time is derived as up plus
 * down. Invalidate replaces the current values with defaults and leaves min and max alone.
 * ResetStats restarts min and max from the current values.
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

		/// <summary>
		/// Set by the first Update and never cleared, not even by ResetStats or Invalidate.
		/// </summary>
		private bool m_hasData;

		public PollingStatistics()
		{
			m_upTime = new ValueTracker<TimeSpan>(default);
			m_downTime = new ValueTracker<TimeSpan>(default);
			m_cycleTime = new ValueTracker<TimeSpan>(default);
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
			// For example, 30 ms up and 70 ms down record a 100 ms cycle.
			m_cycleTime.Update(upTime + downTime);
			m_itemsPolled.Update(itemsPolled);

			// Without this reset, min and max would keep the zero defaults from the constructor.
			if (!m_hasData)
			{
				m_hasData = true;
				ResetStats(); // first data still accounts for stats, since "default" is something we just made up
			}
		}

		public void ResetStats()
		{
			m_upTime.ResetStats();
			m_downTime.ResetStats();
			m_cycleTime.ResetStats();
			m_itemsPolled.ResetStats();
		}

		public void Invalidate()
		{
			m_upTime.Invalidate(default);
			m_downTime.Invalidate(default);
			m_cycleTime.Invalidate(default);
			m_itemsPolled.Invalidate(0);
		}
	}
}
