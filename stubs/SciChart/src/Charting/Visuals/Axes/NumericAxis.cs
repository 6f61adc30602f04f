/*
 * Stand-in for the SciChart chart library: the numeric axis. An axis holds the visible range the
 * surface maps data through, an optional limit the visible range is clipped to, an id that series
 * and annotations name, and a title. It maps data values to pixels across the surface and back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// An axis of a chart surface.
    /// </summary>
    public interface IAxis
    {
        /// <summary>Gets or sets the axis id.</summary>
        string Id { get; set; }

        /// <summary>Gets or sets the visible range.</summary>
        IRange VisibleRange { get; set; }

        /// <summary>Moves the visible range to the given range (at once in this stand-in).</summary>
        void AnimateVisibleRangeTo(IRange range, TimeSpan duration);
    }

    /// <summary>
    /// The X or Y axes of a surface.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
        /// <summary>Returns the axis with the given id, or null.</summary>
        public IAxis GetAxisById(string axisId) => this.FirstOrDefault(a => a.Id == axisId);
    }

    /// <summary>
    /// A numeric axis.
    /// </summary>
    public class NumericAxis : FrameworkElement, IAxis
    {
        /// <summary>The id an axis has unless one is set.</summary>
        public const string DefaultAxisId = "DefaultAxisId";

        /// <summary>The visible range.</summary>
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(NumericAxis), new PropertyMetadata(null, OnAxisChanged, CoerceVisibleRange));

        /// <summary>The axis id.</summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register(
            nameof(Id), typeof(string), typeof(NumericAxis), new PropertyMetadata(DefaultAxisId, OnAxisChanged));

        /// <summary>The axis title.</summary>
        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register(
            nameof(AxisTitle), typeof(string), typeof(NumericAxis), new PropertyMetadata(null, OnAxisChanged));

        private IRange m_visibleRangeLimit;
        private RangeClipMode m_visibleRangeLimitMode = RangeClipMode.MinMax;

        /// <summary>Gets or sets the axis id.</summary>
        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        /// <summary>Gets or sets the visible range; null lets the surface fit the data.</summary>
        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        /// <summary>Gets or sets the range the visible range is clipped to, or null.</summary>
        public IRange VisibleRangeLimit
        {
            get => m_visibleRangeLimit;
            set
            {
                m_visibleRangeLimit = value;
                CoerceValue(VisibleRangeProperty);
            }
        }

        /// <summary>Gets or sets which ends of the limit apply.</summary>
        public RangeClipMode VisibleRangeLimitMode
        {
            get => m_visibleRangeLimitMode;
            set
            {
                m_visibleRangeLimitMode = value;
                CoerceValue(VisibleRangeProperty);
            }
        }

        /// <summary>Gets or sets the axis title.</summary>
        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        /// <summary>Gets the surface the axis belongs to.</summary>
        public ISciChartSurface ParentSurface { get; internal set; }

        /// <summary>Gets whether the axis is one of the surface's X axes.</summary>
        public bool IsXAxis { get; internal set; }

        /// <summary>Sets the visible range at once; the stand-in does not animate.</summary>
        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration) => VisibleRange = range;

        /// <summary>Gets the range drawn: the visible range, else the data extents, else 0..10.</summary>
        internal DoubleRange GetDrawnRange()
        {
            if (VisibleRange != null)
            {
                return new DoubleRange(VisibleRange.MinAsDouble(), VisibleRange.MaxAsDouble());
            }

            return (ParentSurface as SciChartSurface)?.GetDataExtents(this) ?? new DoubleRange(0, 10);
        }

        /// <summary>Maps a data value to a pixel along a side of the given length.</summary>
        internal double ToPixel(double value, double length)
        {
            DoubleRange range = GetDrawnRange();
            double diff = range.Diff == 0 ? 1 : range.Diff;
            double fraction = (value - range.Min) / diff;
            return IsXAxis ? fraction * length : length - (fraction * length);
        }

        /// <summary>Maps a pixel along a side of the given length to a data value.</summary>
        internal double ToData(double pixel, double length)
        {
            DoubleRange range = GetDrawnRange();
            double fraction = length <= 0 ? 0 : (IsXAxis ? pixel / length : (length - pixel) / length);
            return range.Min + (fraction * range.Diff);
        }

        private static object CoerceVisibleRange(DependencyObject d, object baseValue)
        {
            NumericAxis axis = (NumericAxis)d;
            if (baseValue is IRange range && axis.m_visibleRangeLimit != null)
            {
                double min = range.MinAsDouble();
                double max = range.MaxAsDouble();
                double limitMin = axis.m_visibleRangeLimit.MinAsDouble();
                double limitMax = axis.m_visibleRangeLimit.MaxAsDouble();
                bool clipMin = axis.m_visibleRangeLimitMode != RangeClipMode.Max && min < limitMin;
                bool clipMax = axis.m_visibleRangeLimitMode != RangeClipMode.Min && max > limitMax;
                if (clipMin || clipMax)
                {
                    return new DoubleRange(clipMin ? limitMin : min, clipMax ? limitMax : max);
                }
            }

            return baseValue;
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (((NumericAxis)d).ParentSurface as SciChartSurface)?.InvalidateElement();
        }
    }
}
