/*
 * Holds a current value plus the minimum and maximum seen since the last ResetStats, all guarded
 * by one lock. Update moves the value and widens min and max. Invalidate changes only the value.
 * ResetStats collapses min and max to the value.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class ValueTracker<T> : IValueTracker<T>, IReadonlyValueTracker<T> where T : IComparable
	{
		private readonly object m_lock = new object();

		private T m_value;
		private T m_min;
		private T m_max;

		public ValueTracker(T initialValue)
		{
			m_value = initialValue;
			ResetStats();
		}

		public T Value
		{
			get
			{
				lock (m_lock)
					return m_value;
			}
		}

		public T Min
		{
			get
			{
				lock (m_lock)
					return m_min;
			}
		}

		public T Max
		{
			get
			{
				lock (m_lock)
					return m_max;
			}
		}

		[MemberNotNull(nameof(m_min), nameof(m_max))]
		public void ResetStats()
		{
			lock (m_lock)
			{
				// Value takes m_lock again on the same thread, which works because C# locks are
				// reentrant.
				m_min = Value;
				m_max = Value;
			}
		}

		public void Update(T newValue)
		{
			lock (m_lock)
			{
				m_value = newValue;
				// For example, with min and max at 5, Update(3) sets the value to 3 and min to 3,
				// and max stays 5.
				if (newValue.CompareTo(m_max) > 0)
					m_max = newValue;
				if (newValue.CompareTo(m_min) < 0)
					m_min = newValue;
			}
		}

		public void Invalidate(T newValue)
		{
			lock (m_lock)
			{
				// Min and max are untouched, so a later ResetStats would collapse them to this
				// value.
				m_value = newValue;
			}
		}
	}
}
