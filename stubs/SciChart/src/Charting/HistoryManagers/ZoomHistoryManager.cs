/*
 * Stand-in for the SciChart chart library: the zoom history. Each entry holds the visible range
 * of every axis of the surface, keyed by axis id and direction. Ranges saved with SaveLatestRange
 * become a new entry on PushAll (dropping any redo entries); Undo and Redo step through the
 * entries and put their ranges back on the axes. Every change raises RangeHistoryChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace SciChart.Charting.HistoryManagers
{
    /// <summary>
    /// Names one axis of a surface.
    /// </summary>
    /// <param name="Id">The axis id.</param>
    /// <param name="IsXAxis">Whether the axis is an X axis.</param>
    public sealed record AxisKey(string Id, bool IsXAxis);

    /// <summary>
    /// The ranges after a history change.
    /// </summary>
    public class HistoryChangedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public HistoryChangedEventArgs(IDictionary<AxisKey, IRange> oldRanges, IDictionary<AxisKey, IRange> newRanges)
        {
            NewRanges = newRanges;
        }

        /// <summary>Creates the arguments; the ScopeWindow passes 0 as the position in the history, which nothing reads.</summary>
        public HistoryChangedEventArgs(IDictionary<AxisKey, IRange> oldRanges, IDictionary<AxisKey, IRange> newRanges, int position)
            : this(oldRanges, newRanges)
        {
        }

        /// <summary>Gets the ranges after the change.</summary>
        public IDictionary<AxisKey, IRange> NewRanges { get; }
    }

    /// <summary>
    /// Keeps the zoom history of a surface.
    /// </summary>
    public class ZoomHistoryManager
    {
        private readonly List<Dictionary<AxisKey, IRange>> m_entries = new List<Dictionary<AxisKey, IRange>>();
        private readonly Dictionary<AxisKey, IRange> m_latest = new Dictionary<AxisKey, IRange>();
        private int m_current = -1;

        /// <summary>Raised after the history changes.</summary>
        public event EventHandler<HistoryChangedEventArgs> RangeHistoryChanged;

        /// <summary>Gets or sets the duration of range animations (ranges move at once here).</summary>
        public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>Gets the surface whose axes are tracked.</summary>
        public ISciChartSurface ParentSurface { get; internal set; }

        /// <summary>Stages a range for an axis, to be recorded by the next PushAll.</summary>
        public void SaveLatestRange(AxisKey axisKey, IRange range)
        {
            m_latest[axisKey] = range;
        }

        /// <summary>
        /// Records the staged ranges as a new entry (axes not staged keep their range from the
        /// current entry) and drops the entries after the current one.
        /// </summary>
        public void PushAll()
        {
            IDictionary<AxisKey, IRange> oldRanges = GetCurrent();
            Dictionary<AxisKey, IRange> entry = new Dictionary<AxisKey, IRange>(oldRanges);
            foreach (KeyValuePair<AxisKey, IRange> staged in m_latest)
            {
                entry[staged.Key] = staged.Value;
            }

            m_latest.Clear();
            m_entries.RemoveRange(m_current + 1, m_entries.Count - (m_current + 1));
            m_entries.Add(entry);
            m_current = m_entries.Count - 1;
            OnChanged(oldRanges);
        }

        /// <summary>Keeps only the current entry.</summary>
        public void ClearHistory()
        {
            IDictionary<AxisKey, IRange> oldRanges = GetCurrent();
            Dictionary<AxisKey, IRange> current = m_current >= 0 ? m_entries[m_current] : null;
            m_entries.Clear();
            m_current = -1;
            if (current != null)
            {
                m_entries.Add(current);
                m_current = 0;
            }

            OnChanged(oldRanges);
        }

        /// <summary>Gets whether there is an entry before the current one.</summary>
        public bool CanUndo() => m_current > 0;

        /// <summary>Steps back one entry and puts its ranges on the axes.</summary>
        public void Undo()
        {
            if (CanUndo())
            {
                IDictionary<AxisKey, IRange> oldRanges = GetCurrent();
                m_current--;
                ApplyCurrent();
                OnChanged(oldRanges);
            }
        }

        /// <summary>Steps forward one entry and puts its ranges on the axes.</summary>
        public void Redo()
        {
            if (m_current < m_entries.Count - 1)
            {
                IDictionary<AxisKey, IRange> oldRanges = GetCurrent();
                m_current++;
                ApplyCurrent();
                OnChanged(oldRanges);
            }
        }

        /// <summary>Gets the ranges of the current entry.</summary>
        public IDictionary<AxisKey, IRange> GetCurrent()
        {
            return m_current >= 0
                ? new Dictionary<AxisKey, IRange>(m_entries[m_current])
                : new Dictionary<AxisKey, IRange>();
        }

        /// <summary>
        /// Gets the recorded ranges of every axis, oldest first, keyed by the axes of the surface
        /// and any axis the history names.
        /// </summary>
        public IDictionary<AxisKey, IList<IRange>> GetHistory()
        {
            Dictionary<AxisKey, IList<IRange>> history = new Dictionary<AxisKey, IList<IRange>>();
            if (ParentSurface != null)
            {
                foreach (IAxis axis in ParentSurface.XAxes)
                {
                    history[new AxisKey(axis.Id, true)] = new List<IRange>();
                }

                foreach (IAxis axis in ParentSurface.YAxes)
                {
                    history[new AxisKey(axis.Id, false)] = new List<IRange>();
                }
            }

            foreach (Dictionary<AxisKey, IRange> entry in m_entries)
            {
                foreach (KeyValuePair<AxisKey, IRange> range in entry)
                {
                    if (!history.TryGetValue(range.Key, out IList<IRange> list))
                    {
                        history[range.Key] = list = new List<IRange>();
                    }

                    list.Add(range.Value);
                }
            }

            return history;
        }

        /// <summary>Stages and records the current range of every axis of the surface.</summary>
        internal void PushSurfaceRanges()
        {
            if (ParentSurface == null)
            {
                return;
            }

            foreach (IAxis axis in ParentSurface.XAxes)
            {
                SaveLatestRange(new AxisKey(axis.Id, true), axis.VisibleRange);
            }

            foreach (IAxis axis in ParentSurface.YAxes)
            {
                SaveLatestRange(new AxisKey(axis.Id, false), axis.VisibleRange);
            }

            PushAll();
        }

        private void ApplyCurrent()
        {
            if (ParentSurface == null || m_current < 0)
            {
                return;
            }

            foreach (KeyValuePair<AxisKey, IRange> range in m_entries[m_current])
            {
                IAxis axis = range.Key.IsXAxis ? ParentSurface.XAxes.GetAxisById(range.Key.Id) : ParentSurface.YAxes.GetAxisById(range.Key.Id);
                if (axis != null)
                {
                    axis.VisibleRange = range.Value;
                }
            }
        }

        private void OnChanged(IDictionary<AxisKey, IRange> oldRanges)
        {
            RangeHistoryChanged?.Invoke(this, new HistoryChangedEventArgs(oldRanges, GetCurrent()));
        }
    }
}
