/*
 * Holds a current value plus the smallest and largest values seen since the last ResetStats, all
 * behind one lock so readers never see a half-applied update. Update moves the value and widens
 * the range, Invalidate replaces only the value, and ResetStats collapses the range to the current
 * value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class ValueTracker<T> : IValueTracker<T>, IReadonlyValueTracker<T> where T : IComparable
    {
        private T m_value;
        private T m_min;
        private T m_max;
        private readonly object m_lock = new object();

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
                {
                    return m_value;
                }
            }
        }

        public T Min
        {
            get
            {
                lock (m_lock)
                {
                    return m_min;
                }
            }
        }

        public T Max
        {
            get
            {
                lock (m_lock)
                {
                    return m_max;
                }
            }
        }

        [MemberNotNull(nameof(m_min), nameof(m_max))]
        public void ResetStats()
        {
            lock (m_lock)
            {
                // Value takes m_lock again on the same thread, which Monitor allows because the
                // lock is reentrant.
                m_min = Value;
                m_max = Value;
            }
        }

        public void Update(T newValue)
        {
            lock (m_lock)
            {
                m_value = newValue;
                // With min 5 and max 9, Update(12) raises max to 12 and keeps min at 5; a later
                // Update(3) lowers min to 3.
                if (newValue.CompareTo(m_max) > 0)
                {
                    m_max = newValue;
                }
                if (newValue.CompareTo(m_min) < 0)
                {
                    m_min = newValue;
                }
            }
        }

        public void Invalidate(T newValue)
        {
            lock (m_lock)
            {
                // Min and max are left as they were, so an invalidated value neither widens the
                // range nor shows up in it.
                m_value = newValue;
            }
        }
    }
}
