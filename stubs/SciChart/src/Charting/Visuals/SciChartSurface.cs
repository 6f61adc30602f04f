/*
 * Stand-in for the SciChart chart library: the chart surface. It holds the series, the X and Y
 * axes, the annotations, one chart modifier and the zoom history, and draws them plainly: a frame,
 * each visible series as a polyline against its axes, each annotation as a vertical line, the axis
 * titles and the rubber band while one is dragged. Mouse input drags editable annotations or goes
 * to the modifier. SuspendUpdates holds redraws until the returned token is disposed. The static
 * SetRuntimeLicenseKey is accepted for its callers; this stand-in has no licensing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// What modifiers and annotations see of a surface.
    /// </summary>
    public interface ISciChartSurface
    {
        /// <summary>Gets the series.</summary>
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }

        /// <summary>Gets the X axes.</summary>
        AxisCollection XAxes { get; }

        /// <summary>Gets the Y axes.</summary>
        AxisCollection YAxes { get; }

        /// <summary>Gets the zoom history.</summary>
        ZoomHistoryManager ZoomHistoryManager { get; }

        /// <summary>Holds redraws until the token is disposed.</summary>
        IUpdateSuspender SuspendUpdates();
    }

    /// <summary>
    /// A chart surface.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        private ZoomHistoryManager m_zoomHistoryManager;
        private ChartModifierBase m_chartModifier;
        private VerticalLineAnnotation m_draggedAnnotation;
        private Rect? m_rubberBand;
        private int m_suspendCount;

        /// <summary>Creates an empty surface.</summary>
        public SciChartSurface()
        {
            Focusable = true;
            Background = Brushes.White;
            RenderableSeries.CollectionChanged += Children_CollectionChanged;
            XAxes.CollectionChanged += Children_CollectionChanged;
            YAxes.CollectionChanged += Children_CollectionChanged;
            Annotations.CollectionChanged += Children_CollectionChanged;
            ZoomHistoryManager = new ZoomHistoryManager();
        }

        /// <summary>Accepts a runtime key for callers that set one; the stand-in has no licensing.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        /// <summary>Gets the series.</summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();

        /// <summary>Gets the X axes.</summary>
        public AxisCollection XAxes { get; } = new AxisCollection();

        /// <summary>Gets the Y axes.</summary>
        public AxisCollection YAxes { get; } = new AxisCollection();

        /// <summary>Gets or sets the single X axis (the first of XAxes).</summary>
        public IAxis XAxis
        {
            get => XAxes.FirstOrDefault();
            set
            {
                XAxes.Clear();
                if (value != null)
                {
                    XAxes.Add(value);
                }
            }
        }

        /// <summary>Gets or sets the single Y axis (the first of YAxes).</summary>
        public IAxis YAxis
        {
            get => YAxes.FirstOrDefault();
            set
            {
                YAxes.Clear();
                if (value != null)
                {
                    YAxes.Add(value);
                }
            }
        }

        /// <summary>Gets the annotations.</summary>
        public AnnotationCollection Annotations { get; } = new AnnotationCollection();

        /// <summary>Gets or sets the modifier that receives mouse input.</summary>
        public ChartModifierBase ChartModifier
        {
            get => m_chartModifier;
            set
            {
                if (m_chartModifier != null)
                {
                    m_chartModifier.ParentSurface = null;
                }

                m_chartModifier = value;
                if (m_chartModifier != null)
                {
                    m_chartModifier.ParentSurface = this;
                }
            }
        }

        /// <summary>Gets or sets the zoom history.</summary>
        public ZoomHistoryManager ZoomHistoryManager
        {
            get => m_zoomHistoryManager;
            set
            {
                if (m_zoomHistoryManager != null)
                {
                    m_zoomHistoryManager.ParentSurface = null;
                }

                m_zoomHistoryManager = value;
                if (m_zoomHistoryManager != null)
                {
                    m_zoomHistoryManager.ParentSurface = this;
                }
            }
        }

        /// <summary>Holds redraws until the token is disposed.</summary>
        public IUpdateSuspender SuspendUpdates()
        {
            m_suspendCount++;
            return new UpdateSuspender(() =>
            {
                m_suspendCount--;
                InvalidateElement();
            });
        }

        /// <summary>Asks for a redraw unless redraws are suspended; safe from any thread.</summary>
        internal void InvalidateElement()
        {
            if (m_suspendCount > 0)
            {
                return;
            }

            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
            }
        }

        /// <summary>Shows or removes the rubber band rectangle.</summary>
        internal void SetRubberBand(Rect? rect)
        {
            m_rubberBand = rect;
            InvalidateElement();
        }

        /// <summary>
        /// Gets the extents of the data drawn against an axis, widened by a twentieth on each
        /// side, or null when there is no data.
        /// </summary>
        internal DoubleRange GetDataExtents(NumericAxis axis)
        {
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (FastLineRenderableSeries series in RenderableSeries.OfType<FastLineRenderableSeries>())
            {
                if ((axis.IsXAxis ? series.XAxisId : series.YAxisId) != axis.Id || !(series.DataSeries is IDoublePoints points))
                {
                    continue;
                }

                points.Snapshot(out double[] xs, out double[] ys, out _);
                foreach (double value in axis.IsXAxis ? xs : ys)
                {
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }

            if (min > max)
            {
                return null;
            }

            double margin = max > min ? (max - min) / 20 : 1;
            return new DoubleRange(min - margin, max + margin);
        }

        /// <inheritdoc/>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = RenderSize;
            drawingContext.PushClip(new RectangleGeometry(new Rect(size)));
            drawingContext.DrawRectangle(Background ?? Brushes.White, new Pen(Brushes.Gray, 1), new Rect(size));

            foreach (FastLineRenderableSeries series in RenderableSeries.OfType<FastLineRenderableSeries>())
            {
                if (XAxes.GetAxisById(series.XAxisId) is NumericAxis xAxis && YAxes.GetAxisById(series.YAxisId) is NumericAxis yAxis)
                {
                    series.Draw(drawingContext, xAxis, yAxis, size);
                }
            }

            foreach (VerticalLineAnnotation annotation in Annotations)
            {
                annotation.Draw(drawingContext, size);
            }

            // Axis titles: X titles along the bottom, Y titles down the left.
            double y = 2;
            foreach (NumericAxis axis in YAxes.OfType<NumericAxis>().Where(a => !string.IsNullOrEmpty(a.AxisTitle)))
            {
                drawingContext.DrawText(MakeText(axis.AxisTitle), new Point(4, y));
                y += 14;
            }

            foreach (NumericAxis axis in XAxes.OfType<NumericAxis>().Where(a => !string.IsNullOrEmpty(a.AxisTitle)))
            {
                drawingContext.DrawText(MakeText(axis.AxisTitle), new Point(4, size.Height - 16));
            }

            if (m_rubberBand.HasValue)
            {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 70, 130, 180)), new Pen(Brushes.SteelBlue, 1), m_rubberBand.Value);
            }

            drawingContext.Pop();
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Point point = e.GetPosition(this);
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                m_draggedAnnotation = Annotations.LastOrDefault(a => a.IsEditable && !a.IsHidden && IsNear(a, point));
                if (m_draggedAnnotation != null)
                {
                    CaptureMouse();
                    e.Handled = true;
                    return;
                }
            }

            ModifierMouseArgs args = MakeArgs(point, e.ChangedButton, 0);
            if (e.ClickCount == 2)
            {
                m_chartModifier?.OnModifierDoubleClick(args);
            }
            else
            {
                CaptureMouse();
                m_chartModifier?.OnModifierMouseDown(args);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = e.GetPosition(this);
            if (m_draggedAnnotation != null)
            {
                m_draggedAnnotation.DragTo(point.X);
                return;
            }

            m_chartModifier?.OnModifierMouseMove(new ModifierMouseArgs(point, MouseButtons.None, CurrentModifier(), 0));
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
            if (m_draggedAnnotation != null)
            {
                m_draggedAnnotation = null;
                return;
            }

            m_chartModifier?.OnModifierMouseUp(MakeArgs(e.GetPosition(this), e.ChangedButton, 0));
        }

        /// <inheritdoc/>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            m_chartModifier?.OnModifierMouseWheel(new ModifierMouseArgs(e.GetPosition(this), MouseButtons.None, CurrentModifier(), e.Delta));
        }

        private static ModifierMouseArgs MakeArgs(Point point, MouseButton button, int delta)
        {
            MouseButtons buttons = button switch
            {
                MouseButton.Left => MouseButtons.Left,
                MouseButton.Middle => MouseButtons.Middle,
                MouseButton.Right => MouseButtons.Right,
                _ => MouseButtons.None,
            };
            return new ModifierMouseArgs(point, buttons, CurrentModifier(), delta);
        }

        private static MouseModifier CurrentModifier()
        {
            ModifierKeys keys = Keyboard.Modifiers;
            if ((keys & ModifierKeys.Control) != 0)
            {
                return MouseModifier.Ctrl;
            }

            if ((keys & ModifierKeys.Shift) != 0)
            {
                return MouseModifier.Shift;
            }

            return (keys & ModifierKeys.Alt) != 0 ? MouseModifier.Alt : MouseModifier.None;
        }

        private bool IsNear(VerticalLineAnnotation annotation, Point point)
        {
            double? x1 = annotation.X1Value;
            NumericAxis axis = annotation.XAxis;
            return x1.HasValue && axis != null && Math.Abs(axis.ToPixel(x1.Value, RenderSize.Width) - point.X) <= 4;
        }

        private FormattedText MakeText(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Black, 1.0);
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Attach(item, null, false);
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    Attach(item, this, ReferenceEquals(sender, XAxes));
                }
            }

            InvalidateElement();
        }

        private static void Attach(object item, SciChartSurface surface, bool isXAxis)
        {
            switch (item)
            {
                case NumericAxis axis:
                    axis.ParentSurface = surface;
                    axis.IsXAxis = isXAxis;
                    break;
                case FastLineRenderableSeries series:
                    series.ParentSurface = surface;
                    break;
                case VerticalLineAnnotation annotation:
                    annotation.ParentSurface = surface;
                    break;
            }
        }
    }
}
