/*
 * Stand-in for the SciChart chart library: the data series. A series keeps its points for real:
 * X values, Y values and one metadata entry per point, appended singly or in batches, with an
 * optional first-in-first-out capacity that drops the oldest points. Every change raises
 * DataSeriesChanged, which the chart surfaces use to redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Per-point metadata that travels with a data point.
    /// </summary>
    public interface IPointMetadata
    {
        /// <summary>Gets or sets whether the point is selected.</summary>
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// The untyped view of a data series that a renderable series draws.
    /// </summary>
    public interface IDataSeries
    {
        /// <summary>Raised after any change to the points.</summary>
        event EventHandler DataSeriesChanged;

        /// <summary>Gets the number of points.</summary>
        int Count { get; }

        /// <summary>Gets whether the series holds any point.</summary>
        bool HasValues { get; }
    }

    /// <summary>
    /// Points as doubles, read by the renderer.
    /// </summary>
    internal interface IDoublePoints
    {
        void Snapshot(out double[] xValues, out double[] yValues, out IPointMetadata[] metadata);
    }

    /// <summary>
    /// A series of (x, y) points with metadata.
    /// </summary>
    /// <typeparam name="TX">The X value type.</typeparam>
    /// <typeparam name="TY">The Y value type.</typeparam>
    public abstract class DataSeries<TX, TY> : IDataSeries, IDoublePoints
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> m_xValues = new List<TX>();
        private readonly List<TY> m_yValues = new List<TY>();
        private readonly List<IPointMetadata> m_metadata = new List<IPointMetadata>();
        private int? m_fifoCapacity;

        /// <summary>Raised after any change to the points.</summary>
        public event EventHandler DataSeriesChanged;

        /// <summary>Gets the lock that guards the points.</summary>
        public object SyncRoot { get; } = new object();

        /// <summary>Gets the X values.</summary>
        public IList<TX> XValues => m_xValues;

        /// <summary>Gets the Y values.</summary>
        public IList<TY> YValues => m_yValues;

        /// <summary>Gets the metadata, one entry (possibly null) per point.</summary>
        public IList<IPointMetadata> Metadata => m_metadata;

        /// <summary>Gets the number of points.</summary>
        public int Count => m_xValues.Count;

        /// <summary>Gets whether the series holds any point.</summary>
        public bool HasValues => m_xValues.Count > 0;

        /// <summary>Gets the largest X value, or null when the series is empty.</summary>
        public IComparable XMax
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_xValues.Count == 0 ? null : (IComparable)m_xValues.Max();
                }
            }
        }

        /// <summary>
        /// Gets or sets the most points kept; when set, appending past it drops the oldest points.
        /// Null keeps every point.
        /// </summary>
        public int? FifoCapacity
        {
            get => m_fifoCapacity;
            set
            {
                lock (SyncRoot)
                {
                    m_fifoCapacity = value;
                    TrimToCapacity();
                }

                OnDataSeriesChanged();
            }
        }

        /// <summary>Appends one point without metadata.</summary>
        public void Append(TX x, TY y) => Append(x, y, null);

        /// <summary>Appends one point with its metadata.</summary>
        public void Append(TX x, TY y, IPointMetadata metadata)
        {
            lock (SyncRoot)
            {
                m_xValues.Add(x);
                m_yValues.Add(y);
                m_metadata.Add(metadata);
                TrimToCapacity();
            }

            OnDataSeriesChanged();
        }

        /// <summary>Appends points pairwise, without metadata.</summary>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y) => Append(x, y, null);

        /// <summary>
        /// Appends points pairwise with their metadata; the shorter of X and Y sets the count, and
        /// missing metadata entries are null.
        /// </summary>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<IPointMetadata> metadata)
        {
            // Copies first, so a series may append its own (or a live) list safely.
            TX[] xs = x.ToArray();
            TY[] ys = y.ToArray();
            IPointMetadata[] md = metadata?.ToArray() ?? Array.Empty<IPointMetadata>();
            int count = Math.Min(xs.Length, ys.Length);

            lock (SyncRoot)
            {
                for (int i = 0; i < count; i++)
                {
                    m_xValues.Add(xs[i]);
                    m_yValues.Add(ys[i]);
                    m_metadata.Add(i < md.Length ? md[i] : null);
                }

                TrimToCapacity();
            }

            OnDataSeriesChanged();
        }

        /// <summary>Removes every point.</summary>
        public void Clear()
        {
            lock (SyncRoot)
            {
                m_xValues.Clear();
                m_yValues.Clear();
                m_metadata.Clear();
            }

            OnDataSeriesChanged();
        }

        void IDoublePoints.Snapshot(out double[] xValues, out double[] yValues, out IPointMetadata[] metadata)
        {
            lock (SyncRoot)
            {
                xValues = m_xValues.Select(v => Convert.ToDouble(v)).ToArray();
                yValues = m_yValues.Select(v => Convert.ToDouble(v)).ToArray();
                metadata = m_metadata.ToArray();
            }
        }

        private void TrimToCapacity()
        {
            if (m_fifoCapacity.HasValue && m_xValues.Count > m_fifoCapacity.Value)
            {
                int extra = m_xValues.Count - Math.Max(0, m_fifoCapacity.Value);
                m_xValues.RemoveRange(0, extra);
                m_yValues.RemoveRange(0, extra);
                m_metadata.RemoveRange(0, extra);
            }
        }

        private void OnDataSeriesChanged() => DataSeriesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A series of (x, y) points with metadata.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
    }
}
