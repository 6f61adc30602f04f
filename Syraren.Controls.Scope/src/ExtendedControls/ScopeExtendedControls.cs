/*
 * Extends SciChart chart pieces for the scope: three stroke palette providers recolour points from
 * their metadata, a vertical line annotation snaps to a series, and the zoom, pan and history
 * subclasses raise events before handing work to SciChart. On user-driven paths each modifier
 * raises ZoomChanging, then a detailed event, then calls the base; the Manual methods raise only
 * ZoomChanging. ZoomResetModifier keeps each axis's visible range in m_initialZoom, so
 * SaveInitialZoom must run before LoadInitialZoom or SameInitialZoomScale can use those ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using DataAcquisition;
using SciChart.Charting.Visuals.Annotations;
using Brush = System.Windows.Media.Brush;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using SciChart.Charting.HistoryManagers;
using SciChart.Data.Model;
using RubberBandXyZoomModifier = SciChart.Charting.ChartModifiers.RubberBandXyZoomModifier;
using MouseWheelZoomModifier = SciChart.Charting.ChartModifiers.MouseWheelZoomModifier;

namespace Syraren.Controls.Scope.ExtendedControls
{
    public class DriveStatePaletteProvider : IStrokePaletteProvider
    {
        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
        }


        /// <summary>
        /// Casts the metadata to DriveStateMetaData, so metadata of another type throws
        /// InvalidCastException. A point with no metadata, or with a state missing from the table,
        /// returns null and keeps the series' own stroke.
        /// </summary>
        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if (metadata != null)
            {
                var driveState = ((DriveStateMetaData)metadata).DriveState;

                if (m_strokeColors.ContainsKey(driveState)) return m_strokeColors[driveState];
            }
            return null;
        }
        /// <summary>
        /// All colours are fully opaque (alpha 255). Exception states that are not listed fall back
        /// to the default stroke.
        /// </summary>
        private readonly Dictionary<ExceptionStates, Color> m_strokeColors = new Dictionary<ExceptionStates, Color>()
        {
            {ExceptionStates.DACQ_EXCP_DISABLE, Color.FromArgb(255,128, 0, 255) },
            {ExceptionStates.DACQ_EXCP_SHUTDOWN_ENBL,Color.FromArgb(255,0, 255, 255) },
            {ExceptionStates.DACQ_EXCP_VOLT_SAT,Color.FromArgb(255,128, 128, 0) },
            {ExceptionStates.DACQ_EXCP_REGEN_ACTIVE,Color.FromArgb(255,0, 255, 60) },
            {ExceptionStates.DACQ_EXCP_OVER_SPEED,Color.FromArgb(255,255, 128, 255) },
            {ExceptionStates.DACQ_EXCP_TRQ_SAT,Color.FromArgb(255,128, 0, 128) },
            {ExceptionStates.DACQ_EXCP_NEG_LIMIT,Color.FromArgb(255,255, 128, 0) },
            {ExceptionStates.DACQ_EXCP_POS_LIMIT,Color.FromArgb(255,0, 0, 255) },
            {ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT, Color.FromArgb(255,255,0,0) },
            {ExceptionStates.DACQ_EXCP_LPB, Color.FromArgb(255,255,255,0) },
            {ExceptionStates.DACQ_EXCP_HARD_STOP, Color.FromArgb(255,64,128,128) },
        };

    }
    public class InputStepPaletteProvider : IStrokePaletteProvider
    {
        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
        }

        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            // Only points whose InputStepMetaData has Trigger set are recoloured. They get the
            // same colour the drive-state table uses for DACQ_EXCP_REGEN_ACTIVE.
            if (metadata != null && ((InputStepMetaData)metadata).Trigger) return Color.FromArgb(255, 0, 255, 60);
            return null;
        }
    }

    public class MoveStatePaletteProvider : IStrokePaletteProvider
    {
        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
        }

        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if (metadata != null)
            {
                // Metadata must be MoveStateMetaData, otherwise the cast throws.
                var moveState = ((MoveStateMetaData)metadata).MoveState;
                if (m_strokeColors.ContainsKey(moveState)) return m_strokeColors[moveState];
            }
            return null;

        }
        /// <summary>
        /// POS_IN, NEG_IN and SETTLING share one colour and IDLE_DONE has its own. Any other move
        /// state keeps the default stroke.
        /// </summary>
        private readonly Dictionary<MoveStates, Color> m_strokeColors = new Dictionary<MoveStates, Color>()
        {
            { MoveStates.DACQ_MSTATE_POS_IN,Color.FromArgb(255,255,192,128)},
            { MoveStates.DACQ_MSTATE_NEG_IN,Color.FromArgb(255,255,192,128)},
            { MoveStates.DACQ_MSTATE_SETTLING,Color.FromArgb(255,255,192,128)},
            { MoveStates.DACQ_MSTATE_IDLE_DONE,Color.FromArgb(255, 128, 255, 0)},
        };
    }

    public class VerticalLineEx : VerticalLineAnnotation
    {
        protected override void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizOffset, double vertOffset)
        {

            // The parent surface must hold at least three renderable series, because index 2 is
            // read with no bounds check.
            IRenderableSeries TorqueSeries = ParentSurface.RenderableSeries[2];
            // Hit-tests the proposed X position at Y 0 with radius 1 and no interpolation. On a
            // vertical hit the offset is recomputed so the line lands exactly on the hit point.
            // Example: X1Coord 100 and horizOffset 7 with a hit at 105 gives an offset of 5, so
            // the line sits at 105.
            var hitResult = TorqueSeries.HitTestProvider.HitTest(new Point(coordinates.X1Coord + horizOffset, 0.0), 1, false);
            if (hitResult.IsVerticalHit)
            {
                horizOffset = hitResult.HitTestPoint.X - coordinates.X1Coord;
            }
            base.MoveAnnotationTo(coordinates, horizOffset, vertOffset);
        }
    }

    public class MouseWheelZoomEventArgs : EventArgs
    {
        public MouseWheelZoomEventArgs(Point point, double zoomValue)
        {
            Point = point;
            ZoomValue = zoomValue;
        }

        public Point Point { get; set; }

        public double ZoomValue { get; set; }
    }

    public class RubberBandXyZoomEventArgs : EventArgs
    {
        public RubberBandXyZoomEventArgs(Point start, Point end)
        {
            Start = start;
            End = end;
        }

        public Point Start { get; set; }

        public Point End { get; set; }
    }

    public class ZoomPanEventArgs : EventArgs
    {
        public ZoomPanEventArgs(Point current, Point last, Point start)
        {
            Current = current;
            Last = last;
            Start = start;
        }

        public Point Current { get; set; }

        public Point Last { get; set; }

        public Point Start { get; set; }
    }

    public class MouseWheelZoomModifierEx : MouseWheelZoomModifier
    {
        public event EventHandler<EventArgs> ZoomChanging;
        public event EventHandler<MouseWheelZoomEventArgs> Zooming;
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // Wheel zoom only acts while Ctrl is held; any other wheel event is dropped here. The
            // modifier is reset to None before the base call, so the base sees a plain wheel
            // event.
            if (e.Modifier == MouseModifier.Ctrl)
            {
                e.Modifier = MouseModifier.None;
                base.OnModifierMouseWheel(e);
            }
        }

        /// <summary>
        /// Raises ZoomChanging, then Zooming with the same point and value, and only then zooms.
        /// Listeners therefore run before the axes change.
        /// </summary>
        protected override void PerformZoom(Point point, double value)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);

            if (Zooming != null) Zooming(this, new MouseWheelZoomEventArgs(point, value));

            base.PerformZoom(point, value);
        }

        /// <summary>
        /// Programmatic zoom that raises only ZoomChanging, so Zooming subscribers are not notified
        /// for it.
        /// </summary>
        public void ManualZoom(Point point, double value)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);
            base.PerformZoom(point, value);
        }
    }

    public class RubberBandXyZoomModifierEx : RubberBandXyZoomModifier
    {
        public event EventHandler<EventArgs> ZoomChanging;
        public event EventHandler<RubberBandXyZoomEventArgs> Zooming;
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // A rubber-band drag can only start with Ctrl pressed. Unlike the wheel modifier, Ctrl
            // is passed to the base unchanged.
            if (e.Modifier == MouseModifier.Ctrl)
            {
                base.OnModifierMouseDown(e);
            }
        }

        /// <summary>
        /// Same event order as the wheel zoom: ZoomChanging, then Zooming with both corners, then
        /// the base zoom.
        /// </summary>
        public override void PerformZoom(Point startPoint, Point endPoint)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);

            if (Zooming != null) Zooming(this, new RubberBandXyZoomEventArgs(startPoint, endPoint));
            base.PerformZoom(startPoint, endPoint);
        }

        /// <summary>
        /// Zooms the given rectangle without raising Zooming.
        /// </summary>
        public void ManualZoom(Point startPoint, Point endPoint)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);
            base.PerformZoom(startPoint, endPoint);
        }
    }

    public class ZoomHistoryManagerEx : ZoomHistoryManager
    {
        /// <summary>
        /// Triggered when redoing zoom history
        /// </summary>
        public event EventHandler<EventArgs> RedoingZoom;

        /// <summary>
        /// Triggered when undoing zoom history
        /// </summary>
        public event EventHandler<EventArgs> UndoingZoom;

        public void RedoZoom()
        {
            // The event fires before Redo, so handlers see the ranges from before the redo.
            if (RedoingZoom != null) RedoingZoom(this, EventArgs.Empty);
            Redo();
        }

        public void UndoZoom()
        {
            // The event fires before Undo changes the axis ranges.
            if (UndoingZoom != null) UndoingZoom(this, EventArgs.Empty);
            Undo();
        }
    }

    public class ZoomPanModifierEx : ZoomPanModifier
    {
        public event EventHandler<EventArgs> ZoomChanging;
        public event EventHandler<ZoomPanEventArgs> Panning;
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Panning is only started by a Ctrl press; without Ctrl the base never sees the
            // mouse-down.
            if (e.Modifier == MouseModifier.Ctrl)
            {
                base.OnModifierMouseDown(e);
            }
        }

        /// <summary>
        /// Runs for each pan step: ZoomChanging, then Panning with the current, last and start
        /// points, then the base pan.
        /// </summary>
        public override void Pan(Point currentPoint, Point lastPoint, Point startPoint)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);

            if (Panning != null) Panning(this, new ZoomPanEventArgs(currentPoint, lastPoint, startPoint));
            base.Pan(currentPoint, lastPoint, startPoint);
        }

        /// <summary>
        /// Programmatic pan that raises only ZoomChanging and not Panning.
        /// </summary>
        public void ManualPan(Point currentPoint, Point lastPoint, Point startPoint)
        {
            if (ZoomChanging != null) ZoomChanging(this, EventArgs.Empty);
            base.Pan(currentPoint, lastPoint, startPoint);
        }


    }

    /// <summary>
    /// Used to dynamically track the default zoom on scope setup.
    /// The axis ID must be unique for this modifier to function.
    /// </summary>
    public class ZoomResetModifier : ChartModifierBase
    {
        public event EventHandler<EventArgs> ZoomChanging;
        public event EventHandler<EventArgs> DoubleClickEvent;

        /// <summary>
        /// Stores all parent surface axes and their respective initial zoom based axis id
        /// </summary>
        private readonly IDictionary<AxisKey, IRange> m_initialZoom = new Dictionary<AxisKey, IRange>();

        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            // Only Ctrl plus double-click raises DoubleClickEvent. The modifier does not reset the
            // zoom itself; that is left to subscribers.
            if (e.Modifier == MouseModifier.Ctrl)
            {
                DoubleClickEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the initial ranges per axis on the parent surface
        /// </summary>
        public void SaveInitialZoom()
        {
            // Clearing first means a repeated call replaces the stored ranges, so Add cannot hit a
            // duplicate key.
            m_initialZoom.Clear();
            // Only axes that already have entries in the zoom history are recorded. Other axes get
            // no initial range.
            var axes = ParentSurface.ZoomHistoryManager.GetHistory().Keys;
            foreach (var axis in axes)
            {
                IRange range;
                if (axis.IsXAxis)
                {
                    range = ParentSurface.XAxes.GetAxisById(axis.Id).VisibleRange;
                }
                else
                {
                    range = ParentSurface.YAxes.GetAxisById(axis.Id).VisibleRange;
                }

                // Each current range is saved as the latest range and also stored locally for
                // later restore.
                ParentSurface.ZoomHistoryManager.SaveLatestRange(axis, range);
                m_initialZoom.Add(axis, range);
            }

            // The ranges are pushed as one history state and then the history is cleared, so undo
            // cannot step back past this initial view.
            ParentSurface.ZoomHistoryManager.PushAll();
            ParentSurface.ZoomHistoryManager.ClearHistory();
        }

        public void LoadInitialZoom(bool noEvent = false)
        {
            // Passing noEvent as true suppresses ZoomChanging, so callers can reset without
            // notifying subscribers.
            if (ZoomChanging != null && noEvent == false) ZoomChanging(this, EventArgs.Empty);

            foreach (var entry in m_initialZoom)
            {
                if (entry.Key.IsXAxis)
                {
                    // Animates each axis back over the history manager's animation duration rather
                    // than jumping there. If SaveInitialZoom has not run, the loop does nothing.
                    ParentSurface.XAxes.GetAxisById(entry.Key.Id).AnimateVisibleRangeTo(entry.Value, ParentSurface.ZoomHistoryManager.AnimationDuration);
                }
                else
                {
                    ParentSurface.YAxes.GetAxisById(entry.Key.Id).AnimateVisibleRangeTo(entry.Value, ParentSurface.ZoomHistoryManager.AnimationDuration);
                }

                ParentSurface.ZoomHistoryManager.SaveLatestRange(entry.Key, entry.Value);
            }

            // Pushing all the restored ranges together makes the reset a single undoable history
            // step.
            ParentSurface.ZoomHistoryManager.PushAll();

        }

        public bool SameInitialZoomScale(AxisKey axis, IRange range)
        {
            // The axis must have been stored by SaveInitialZoom, otherwise the indexer throws
            // KeyNotFoundException.
            var initialRange = m_initialZoom[axis];

            // The unboxing casts need Min and Max to be boxed doubles; ranges of other types, such
            // as dates, throw InvalidCastException.
            var initialMin = (double)initialRange.Min;
            var initialMax = (double)initialRange.Max;
            var min = (double)range.Min;
            var max = (double)range.Max;

            // The paired <= and >= checks mean exact equality of both ends. Example: an initial
            // range of 0 to 10 compared with 0 to 10 gives true, and with 0 to 10.5 gives false.
            return initialMin <= min && initialMin >= min && initialMax <= max && initialMax >= max;
        }
    }
}
