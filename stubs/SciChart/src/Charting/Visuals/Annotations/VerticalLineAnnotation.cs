/*
 * Stand-in for the SciChart chart library: the vertical line annotation (a cursor). It stands at
 * the data X value X1 on the X axis it names; the surface draws it as a plain vertical line, and
 * when editable the user drags it, which goes through MoveAnnotationTo.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>
    /// Pixel coordinates of an annotation on its surface.
    /// </summary>
    public struct AnnotationCoordinates
    {
        /// <summary>Gets or sets the pixel X of the first point.</summary>
        public double X1Coord { get; set; }
    }

    /// <summary>
    /// Reads markup text such as X1="0" as a double.
    /// </summary>
    internal sealed class ComparableConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text ? double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// The annotations of a surface.
    /// </summary>
    public class AnnotationCollection : ObservableCollection<VerticalLineAnnotation>
    {
    }

    /// <summary>
    /// A vertical line at a data X value.
    /// </summary>
    public class VerticalLineAnnotation : FrameworkElement
    {
        /// <summary>The data X value of the line.</summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
            nameof(X1), typeof(IComparable), typeof(VerticalLineAnnotation), new PropertyMetadata(null, OnAnnotationChanged));

        /// <summary>The line colour.</summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(VerticalLineAnnotation), new PropertyMetadata(Brushes.DimGray, OnAnnotationChanged));

        private bool m_isHidden;

        /// <summary>Gets or sets the data X value of the line (markup text is read as a double).</summary>
        [TypeConverter(typeof(ComparableConverter))]
        public IComparable X1
        {
            get => (IComparable)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        /// <summary>Gets or sets the line colour.</summary>
        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>Gets or sets whether the line is hidden.</summary>
        public bool IsHidden
        {
            get => m_isHidden;
            set
            {
                m_isHidden = value;
                (ParentSurface as SciChartSurface)?.InvalidateElement();
            }
        }

        /// <summary>Gets or sets whether the user may drag the line.</summary>
        public bool IsEditable { get; set; }

        /// <summary>Gets or sets the id of the X axis the line stands on.</summary>
        public string XAxisId { get; set; } = NumericAxis.DefaultAxisId;

        /// <summary>Gets the surface the annotation belongs to.</summary>
        public ISciChartSurface ParentSurface { get; internal set; }

        /// <summary>Gets X1 as a double, or null when unset or not a number.</summary>
        internal double? X1Value
        {
            get
            {
                object x1 = X1;
                if (x1 is string text)
                {
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : null;
                }

                return x1 == null ? null : Convert.ToDouble(x1, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Gets the X axis the line stands on.</summary>
        internal NumericAxis XAxis => (ParentSurface as SciChartSurface)?.XAxes.GetAxisById(XAxisId) as NumericAxis;

        /// <summary>
        /// Moves the line by a pixel offset from the given coordinates.
        /// </summary>
        protected virtual void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizOffset, double vertOffset)
        {
            SciChartSurface surface = ParentSurface as SciChartSurface;
            NumericAxis axis = XAxis;
            if (surface != null && axis != null)
            {
                X1 = axis.ToData(coordinates.X1Coord + horizOffset, surface.RenderSize.Width);
            }
        }

        /// <summary>Drags the line to a pixel X (called by the surface).</summary>
        internal void DragTo(double pixelX)
        {
            SciChartSurface surface = ParentSurface as SciChartSurface;
            NumericAxis axis = XAxis;
            double? x1 = X1Value;
            if (surface != null && axis != null && x1.HasValue)
            {
                double current = axis.ToPixel(x1.Value, surface.RenderSize.Width);
                MoveAnnotationTo(new AnnotationCoordinates { X1Coord = current }, pixelX - current, 0);
            }
        }

        /// <summary>Draws the line.</summary>
        internal void Draw(DrawingContext dc, Size size)
        {
            NumericAxis axis = XAxis;
            double? x1 = X1Value;
            if (m_isHidden || axis == null || !x1.HasValue)
            {
                return;
            }

            double x = axis.ToPixel(x1.Value, size.Width);
            dc.DrawLine(new Pen(Stroke, 1), new Point(x, 0), new Point(x, size.Height));
        }

        private static void OnAnnotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (((VerticalLineAnnotation)d).ParentSurface as SciChartSurface)?.InvalidateElement();
        }
    }
}
