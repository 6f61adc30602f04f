/*
 * Stand-in for the SciChart chart library: the line series. A series names the data series it
 * draws and the axes it draws against; the surface draws it as a plain polyline in its stroke
 * colour. Its hit test finds the data point nearest a pixel column.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// The result of a hit test.
    /// </summary>
    public struct HitTestInfo
    {
        /// <summary>Gets or sets whether the pixel column lies within the series' X extent.</summary>
        public bool IsVerticalHit { get; set; }

        /// <summary>Gets or sets the pixel position of the data point nearest the column.</summary>
        public Point HitTestPoint { get; set; }
    }

    /// <summary>
    /// Hit tests a series.
    /// </summary>
    public interface IHitTestProvider
    {
        /// <summary>Hit tests the series at a pixel point.</summary>
        HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate);
    }

    /// <summary>
    /// A series drawn on a chart surface.
    /// </summary>
    public interface IRenderableSeries
    {
        /// <summary>Gets or sets the data drawn.</summary>
        IDataSeries DataSeries { get; set; }

        /// <summary>Gets or sets whether the series is drawn.</summary>
        bool IsVisible { get; set; }

        /// <summary>Gets the hit tester of the series.</summary>
        IHitTestProvider HitTestProvider { get; }
    }

    /// <summary>
    /// A line series.
    /// </summary>
    public class FastLineRenderableSeries : FrameworkElement, IRenderableSeries, IHitTestProvider
    {
        /// <summary>The line colour.</summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Color), typeof(FastLineRenderableSeries), new PropertyMetadata(Colors.SteelBlue, OnSeriesChanged));

        /// <summary>The data series drawn.</summary>
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(FastLineRenderableSeries), new PropertyMetadata(null, OnDataSeriesChanged));

        private bool m_isVisible = true;

        /// <summary>Gets or sets the data drawn.</summary>
        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        /// <summary>Gets or sets whether the series is drawn.</summary>
        public new bool IsVisible
        {
            get => m_isVisible;
            set
            {
                m_isVisible = value;
                InvalidateSurface();
            }
        }

        /// <summary>Gets or sets the line colour.</summary>
        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>Gets or sets the id of the X axis drawn against.</summary>
        public string XAxisId { get; set; } = NumericAxis.DefaultAxisId;

        /// <summary>Gets or sets the id of the Y axis drawn against.</summary>
        public string YAxisId { get; set; } = NumericAxis.DefaultAxisId;

        /// <summary>Gets the surface the series belongs to.</summary>
        public ISciChartSurface ParentSurface { get; internal set; }

        /// <summary>Gets the hit tester of the series (the series itself).</summary>
        public IHitTestProvider HitTestProvider => this;

        /// <summary>
        /// Finds the data point whose X is nearest the pixel column of rawPoint. The hit is
        /// vertical when the column lies within the series' X extent widened by the radius.
        /// </summary>
        public HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate)
        {
            SciChartSurface surface = ParentSurface as SciChartSurface;
            NumericAxis xAxis = surface?.XAxes.GetAxisById(XAxisId) as NumericAxis;
            NumericAxis yAxis = surface?.YAxes.GetAxisById(YAxisId) as NumericAxis;
            if (xAxis == null || yAxis == null || !(DataSeries is IDoublePoints points))
            {
                return default;
            }

            points.Snapshot(out double[] xs, out double[] ys, out _);
            if (xs.Length == 0)
            {
                return default;
            }

            Size size = surface.RenderSize;
            int nearest = 0;
            double nearestDistance = double.MaxValue;
            double minPixel = double.MaxValue;
            double maxPixel = double.MinValue;
            for (int i = 0; i < xs.Length; i++)
            {
                double px = xAxis.ToPixel(xs[i], size.Width);
                minPixel = Math.Min(minPixel, px);
                maxPixel = Math.Max(maxPixel, px);
                double distance = Math.Abs(px - rawPoint.X);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = i;
                }
            }

            return new HitTestInfo
            {
                IsVerticalHit = rawPoint.X >= minPixel - hitTestRadius && rawPoint.X <= maxPixel + hitTestRadius,
                HitTestPoint = new Point(xAxis.ToPixel(xs[nearest], size.Width), yAxis.ToPixel(ys[nearest], size.Height)),
            };
        }

        /// <summary>Draws the series as a polyline.</summary>
        internal void Draw(DrawingContext dc, NumericAxis xAxis, NumericAxis yAxis, Size size)
        {
            if (!m_isVisible || !(DataSeries is IDoublePoints points))
            {
                return;
            }

            points.Snapshot(out double[] xs, out double[] ys, out _);
            if (xs.Length < 2)
            {
                return;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(xAxis.ToPixel(xs[0], size.Width), yAxis.ToPixel(ys[0], size.Height)), false, false);
                for (int i = 1; i < xs.Length; i++)
                {
                    ctx.LineTo(new Point(xAxis.ToPixel(xs[i], size.Width), yAxis.ToPixel(ys[i], size.Height)), true, false);
                }
            }

            geometry.Freeze();
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(Stroke), 1), geometry);
        }

        private void InvalidateSurface() => (ParentSurface as SciChartSurface)?.InvalidateElement();

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FastLineRenderableSeries)d).InvalidateSurface();
        }

        private static void OnDataSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FastLineRenderableSeries series = (FastLineRenderableSeries)d;
            if (e.OldValue is IDataSeries oldSeries)
            {
                oldSeries.DataSeriesChanged -= series.DataSeries_DataSeriesChanged;
            }

            if (e.NewValue is IDataSeries newSeries)
            {
                newSeries.DataSeriesChanged += series.DataSeries_DataSeriesChanged;
            }

            series.InvalidateSurface();
        }

        private void DataSeries_DataSeriesChanged(object sender, EventArgs e) => InvalidateSurface();
    }
}
