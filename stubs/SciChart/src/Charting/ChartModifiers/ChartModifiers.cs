/*
 * Stand-in for the SciChart chart library: the chart modifiers, which turn mouse input on a
 * surface into zooming and panning. The surface hands each mouse event to its modifier (a group
 * hands it on to its children in order until one handles it). Rubber-band zoom drags a rectangle
 * with the left button and zooms every axis to it; pan drags with the right button; wheel zoom
 * scales every axis about the mouse. Each zoom or pan is recorded in the surface's zoom history.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// A handler of mouse input on a chart surface.
    /// </summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        private ISciChartSurface m_parentSurface;

        /// <summary>Gets or sets the surface the modifier works on.</summary>
        public virtual ISciChartSurface ParentSurface
        {
            get => m_parentSurface;
            set => m_parentSurface = value;
        }

        /// <summary>Called on a mouse button press.</summary>
        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        /// <summary>Called on a mouse move.</summary>
        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        /// <summary>Called on a mouse button release.</summary>
        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        /// <summary>Called on a mouse wheel turn.</summary>
        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        /// <summary>Called on a double click.</summary>
        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }

        /// <summary>Gets the size of the surface's drawing area.</summary>
        internal Size SurfaceSize => (ParentSurface as SciChartSurface)?.RenderSize ?? Size.Empty;

        /// <summary>Records the current ranges of every axis in the zoom history.</summary>
        internal void RecordZoom() => ParentSurface?.ZoomHistoryManager?.PushSurfaceRanges();

        /// <summary>Applies a new data range, computed from the drawn range, to every axis.</summary>
        internal void TransformAxes(Func<NumericAxis, double, DoubleRange> transform)
        {
            if (ParentSurface == null)
            {
                return;
            }

            Size size = SurfaceSize;
            using (ParentSurface.SuspendUpdates())
            {
                foreach (IAxis axis in ParentSurface.XAxes)
                {
                    if (axis is NumericAxis numeric)
                    {
                        numeric.VisibleRange = transform(numeric, size.Width);
                    }
                }

                foreach (IAxis axis in ParentSurface.YAxes)
                {
                    if (axis is NumericAxis numeric)
                    {
                        numeric.VisibleRange = transform(numeric, size.Height);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hands mouse input to child modifiers in order.
    /// </summary>
    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        /// <summary>Creates an empty group.</summary>
        public ModifierGroup()
        {
            ChildModifiers.CollectionChanged += ChildModifiers_CollectionChanged;
        }

        /// <summary>Gets the child modifiers.</summary>
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();

        /// <inheritdoc/>
        public override ISciChartSurface ParentSurface
        {
            get => base.ParentSurface;
            set
            {
                base.ParentSurface = value;
                foreach (ChartModifierBase child in ChildModifiers)
                {
                    child.ParentSurface = value;
                }
            }
        }

        /// <inheritdoc/>
        public override void OnModifierMouseDown(ModifierMouseArgs e) => Dispatch(e, (m, a) => m.OnModifierMouseDown(a));

        /// <inheritdoc/>
        public override void OnModifierMouseMove(ModifierMouseArgs e) => Dispatch(e, (m, a) => m.OnModifierMouseMove(a));

        /// <inheritdoc/>
        public override void OnModifierMouseUp(ModifierMouseArgs e) => Dispatch(e, (m, a) => m.OnModifierMouseUp(a));

        /// <inheritdoc/>
        public override void OnModifierMouseWheel(ModifierMouseArgs e) => Dispatch(e, (m, a) => m.OnModifierMouseWheel(a));

        /// <inheritdoc/>
        public override void OnModifierDoubleClick(ModifierMouseArgs e) => Dispatch(e, (m, a) => m.OnModifierDoubleClick(a));

        private void Dispatch(ModifierMouseArgs e, Action<ChartModifierBase, ModifierMouseArgs> action)
        {
            foreach (ChartModifierBase child in ChildModifiers)
            {
                if (e.Handled)
                {
                    break;
                }

                if (child.IsEnabled)
                {
                    action(child, e);
                }
            }
        }

        private void ChildModifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase child in e.NewItems)
                {
                    child.ParentSurface = ParentSurface;
                }
            }
        }
    }

    /// <summary>
    /// Zooms every axis to a rectangle dragged with the left button.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        private Point? m_start;

        /// <inheritdoc/>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.MouseButtons == MouseButtons.Left)
            {
                m_start = e.MousePoint;
                e.Handled = true;
            }
        }

        /// <inheritdoc/>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            if (m_start.HasValue && ParentSurface is SciChartSurface surface)
            {
                surface.SetRubberBand(new Rect(m_start.Value, e.MousePoint));
            }
        }

        /// <inheritdoc/>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (!m_start.HasValue)
            {
                return;
            }

            Point start = m_start.Value;
            m_start = null;
            (ParentSurface as SciChartSurface)?.SetRubberBand(null);

            // A click without a drag does not zoom.
            if (Math.Abs(e.MousePoint.X - start.X) > 3 && Math.Abs(e.MousePoint.Y - start.Y) > 3)
            {
                PerformZoom(start, e.MousePoint);
            }

            e.Handled = true;
        }

        /// <summary>Zooms every axis to the rectangle between two pixel points.</summary>
        public virtual void PerformZoom(Point startPoint, Point endPoint)
        {
            TransformAxes((axis, length) =>
            {
                double a = axis.ToData(axis.IsXAxis ? startPoint.X : startPoint.Y, length);
                double b = axis.ToData(axis.IsXAxis ? endPoint.X : endPoint.Y, length);
                return new DoubleRange(Math.Min(a, b), Math.Max(a, b));
            });
            RecordZoom();
        }
    }

    /// <summary>
    /// Pans every axis while dragging with the right button.
    /// </summary>
    public class ZoomPanModifier : ChartModifierBase
    {
        private Point? m_start;
        private Point m_last;

        /// <inheritdoc/>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.MouseButtons == MouseButtons.Right)
            {
                m_start = e.MousePoint;
                m_last = e.MousePoint;
                e.Handled = true;
            }
        }

        /// <inheritdoc/>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            if (m_start.HasValue)
            {
                Pan(e.MousePoint, m_last, m_start.Value);
                m_last = e.MousePoint;
            }
        }

        /// <inheritdoc/>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (m_start.HasValue)
            {
                m_start = null;
                RecordZoom();
                e.Handled = true;
            }
        }

        /// <summary>Shifts every axis by the pixel distance from lastPoint to currentPoint.</summary>
        public virtual void Pan(Point currentPoint, Point lastPoint, Point startPoint)
        {
            TransformAxes((axis, length) =>
            {
                double from = axis.ToData(axis.IsXAxis ? lastPoint.X : lastPoint.Y, length);
                double to = axis.ToData(axis.IsXAxis ? currentPoint.X : currentPoint.Y, length);
                DoubleRange range = axis.GetDrawnRange();
                return new DoubleRange(range.Min - (to - from), range.Max - (to - from));
            });
        }
    }

    /// <summary>
    /// Zooms every axis about the mouse on a wheel turn.
    /// </summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
        /// <inheritdoc/>
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // One notch zooms in (or out) by a tenth.
            PerformZoom(e.MousePoint, e.MouseWheelDelta / 120.0 * 0.1);
            e.Handled = true;
        }

        /// <summary>Scales every axis about a pixel point; a positive value zooms in.</summary>
        protected virtual void PerformZoom(Point mousePoint, double value)
        {
            double factor = Math.Max(0.01, 1 - value);
            TransformAxes((axis, length) =>
            {
                double centre = axis.ToData(axis.IsXAxis ? mousePoint.X : mousePoint.Y, length);
                DoubleRange range = axis.GetDrawnRange();
                return new DoubleRange(centre - ((centre - range.Min) * factor), centre + ((range.Max - centre) * factor));
            });
            RecordZoom();
        }
    }
}
