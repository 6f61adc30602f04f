/*
 * Two-channel scope chart for the scope window. Samples arrive through PlotPoints with a flag that
 * says whether the sample fired the trigger. In CONTINUOUS mode every sample is appended at its
 * time since the first sample and the window scrolls over the last ten time bases. In the
 * triggered modes (NORMAL, SINGLE, AUTO) samples wait in a pretrigger queue one time base long;
 * a trigger starts a sweep that shows that queue before x = 0 and the following samples up to nine
 * time bases after it. NORMAL then waits for the next trigger, SINGLE raises StopDataAcq, and AUTO
 * also starts a sweep by itself when no trigger came for a whole window. STOP plots nothing and
 * keeps the traces on screen.
 * Each channel can be stored as a second trace, shown or hidden and cleared. The move seen during
 * a sweep (from the first generating move state after an idle one to the next idle one) is what
 * MeasureMove puts the two time cursors on. Zoom history, undo, redo and reset come from the
 * chart's zoom history and the zoom reset modifier; GetTraceData writes the traces as CSV.
 */
namespace Syraren.Controls.Scope
{
    using DataAcquisition;
    using Scope.ExtendedControls;
    using SciChart.Charting.HistoryManagers;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Data.Model;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ScopeControl.xaml
    /// </summary>
    public partial class ScopeControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The dependency property for the trigger mode.
        /// </summary>
        public static readonly DependencyProperty TriggerModeProperty = DependencyProperty.Register(
            nameof(TriggerMode),
            typeof(TriggerModeEnum),
            typeof(ScopeControl),
            new FrameworkPropertyMetadata(TriggerModeEnum.STOP, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSweepSettingsChanged));

        /// <summary>
        /// The dependency property for the time base in milliseconds per division.
        /// </summary>
        public static readonly DependencyProperty TimeBaseProperty = DependencyProperty.Register(
            nameof(TimeBase), typeof(double), typeof(ScopeControl), new PropertyMetadata(100d, OnSweepSettingsChanged));

        /// <summary> Number of horizontal divisions of the window. </summary>
        private const int DIVISIONS = 10;

        /// <summary> Number of vertical divisions either side of zero. </summary>
        private const int HALF_VERTICAL_DIVISIONS = 5;

        /// <summary> The live trace of channel 1. </summary>
        private readonly XyDataSeries<double, double> m_liveCh1 = new XyDataSeries<double, double>();

        /// <summary> The live trace of channel 2. </summary>
        private readonly XyDataSeries<double, double> m_liveCh2 = new XyDataSeries<double, double>();

        /// <summary> The zoom history of the surface. </summary>
        private readonly ZoomHistoryManagerEx m_zoomHistory = new ZoomHistoryManagerEx();

        /// <summary> Samples seen before a trigger, newest last. </summary>
        private FixedSizeQueue<IDataAcqPoint> m_preTriggerBuffer = new FixedSizeQueue<IDataAcqPoint>(0);

        /// <summary> Time stamp of the trigger (x = 0) of the current sweep or continuous plot. </summary>
        private double? m_origin;

        /// <summary> True while a triggered sweep is being drawn. </summary>
        private bool m_sweeping;

        /// <summary> Time stamp of the previous sample, for the sample interval. </summary>
        private double? m_lastTimeStamp;

        /// <summary> Time stamp from which AUTO mode waits for a trigger. </summary>
        private double? m_autoWaitStart;

        /// <summary> Start of the move seen in the displayed trace, or null. </summary>
        private double? m_moveStart;

        /// <summary> End of the move seen in the displayed trace, or null. </summary>
        private double? m_moveEnd;

        /// <summary> True once an idle move state was seen, so the next motion starts a move. </summary>
        private bool m_wasIdle;

        /// <summary> True once the window closes; later samples are ignored. </summary>
        private bool m_closed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeControl"/> class.
        /// </summary>
        public ScopeControl()
        {
            InitializeComponent();

            this.ScopeSurface.ZoomHistoryManager = this.m_zoomHistory;
            this.LineSeriesCh1.DataSeries = this.m_liveCh1;
            this.LineSeriesCh2.DataSeries = this.m_liveCh2;
            this.StoredSeriesCh1.DataSeries = this.StoredCh1Points;
            this.StoredSeriesCh2.DataSeries = this.StoredCh2Points;
            this.ZoomResetModifier.DoubleClickEvent += (sender, e) => this.ResetZoom();
            this.ZoomEnabled = false;

            this.LoadScaleChannel1(1);
            this.LoadScaleChannel2(1);
            this.RedrawScope();
        }

        #region Events

        /// <summary>
        /// Raised when a SINGLE sweep is complete and acquisition should stop.
        /// </summary>
        public event EventHandler StopDataAcq;

        #endregion

        #region Enums

        /// <summary> The Y axes of the two channels. </summary>
        public enum YAxesKeys
        {
            /// <summary> The axis of channel 1. </summary>
            YAxis1,

            /// <summary> The axis of channel 2. </summary>
            YAxis2
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the chart surface for this control.
        /// </summary>
        public SciChartSurface Surface => this.ScopeSurface;

        /// <summary>
        /// Gets the stored trace of channel 1.
        /// </summary>
        public XyDataSeries<double, double> StoredCh1Points { get; } = new XyDataSeries<double, double>();

        /// <summary>
        /// Gets the stored trace of channel 2.
        /// </summary>
        public XyDataSeries<double, double> StoredCh2Points { get; } = new XyDataSeries<double, double>();

        /// <summary>
        /// Gets or sets the current trigger mode used to collect and display data.
        /// </summary>
        public TriggerModeEnum TriggerMode
        {
            get => (TriggerModeEnum)this.GetValue(TriggerModeProperty);
            set => this.SetValue(TriggerModeProperty, value);
        }

        /// <summary>
        /// Gets or sets the time base in milliseconds per division.
        /// </summary>
        public double TimeBase
        {
            get => (double)this.GetValue(TimeBaseProperty);
            set => this.SetValue(TimeBaseProperty, value);
        }

        /// <summary>
        /// Sets whether mouse zooming and panning are on; while they are, the time cursors cannot
        /// be dragged.
        /// </summary>
        public bool ZoomEnabled
        {
            set
            {
                this.RubberBandZoomModifier.IsEnabled = value;
                this.ZoomPanModifier.IsEnabled = value;
                this.MouseWheelZoomModifier.IsEnabled = value;
                this.CursorX1.IsEditable = !value;
                this.CursorX2.IsEditable = !value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Plots one sample. trigger is true when the sample fired the trigger.
        /// </summary>
        public void PlotPoints(IDataAcqPoint point, bool trigger)
        {
            if (this.m_closed || point == null || this.TriggerMode == TriggerModeEnum.STOP)
            {
                return;
            }

            double sampleTime = this.m_lastTimeStamp.HasValue ? point.TimeStamp - this.m_lastTimeStamp.Value : 0;
            this.m_lastTimeStamp = point.TimeStamp;

            if (this.TriggerMode == TriggerModeEnum.CONTINUOUS)
            {
                this.PlotContinuous(point, sampleTime);
                return;
            }

            if (!this.m_sweeping)
            {
                // The queue holds one time base of samples before the trigger.
                if (sampleTime > 0)
                {
                    int capacity = (int)Math.Ceiling(this.TimeBase / sampleTime) + 1;
                    if (capacity != this.m_preTriggerBuffer.Size)
                    {
                        FixedSizeQueue<IDataAcqPoint> resized = new FixedSizeQueue<IDataAcqPoint>(capacity);
                        foreach (IDataAcqPoint queued in this.m_preTriggerBuffer)
                        {
                            resized.Enqueue(queued);
                        }

                        this.m_preTriggerBuffer = resized;
                    }
                }

                // AUTO starts a sweep by itself once a whole window passed without a trigger.
                this.m_autoWaitStart ??= point.TimeStamp;
                if (this.TriggerMode == TriggerModeEnum.AUTO && point.TimeStamp - this.m_autoWaitStart.Value >= DIVISIONS * this.TimeBase)
                {
                    trigger = true;
                }

                if (!trigger)
                {
                    this.m_preTriggerBuffer.Enqueue(point);
                    return;
                }

                this.StartSweep(point);
            }

            double x = point.TimeStamp - this.m_origin.Value;
            this.AppendSample(point, x);

            if (x >= (DIVISIONS - 1) * this.TimeBase)
            {
                this.m_sweeping = false;
                this.m_autoWaitStart = null;
                if (this.TriggerMode == TriggerModeEnum.SINGLE)
                {
                    this.StopDataAcq?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Called when the hosting window closes: samples still queued for plotting are ignored.
        /// </summary>
        public void OnWindowClosing()
        {
            this.m_closed = true;
            this.ClearBuffers();
        }

        /// <summary>
        /// Steps back one zoom.
        /// </summary>
        public void UndoZoom() => this.m_zoomHistory.UndoZoom();

        /// <summary>
        /// Steps forward one zoom.
        /// </summary>
        public void RedoZoom() => this.m_zoomHistory.RedoZoom();

        /// <summary>
        /// Gets whether there is a zoom to undo.
        /// </summary>
        public bool CanUndoZoom() => this.m_zoomHistory.CanUndo();

        /// <summary>
        /// Compares the X range in the given ranges with the initial X range; null when the
        /// ranges hold no X range the zoom reset modifier knows.
        /// </summary>
        public bool? SameInitialZoomScaleXAxis(IDictionary<AxisKey, IRange> ranges)
        {
            AxisKey key = ranges?.Keys.FirstOrDefault(k => k.IsXAxis && k.Id == this.XMain.Id);
            if (key == null || ranges[key] == null)
            {
                return null;
            }

            try
            {
                return this.ZoomResetModifier.SameInitialZoomScale(key, ranges[key]);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets channel 1's scale in units per division.
        /// </summary>
        public void LoadScaleChannel1(double scale) => this.LoadScale(this.YAxis1, scale);

        /// <summary>
        /// Sets channel 2's scale in units per division.
        /// </summary>
        public void LoadScaleChannel2(double scale) => this.LoadScale(this.YAxis2, scale);

        /// <summary>
        /// Sets the title of a channel's Y axis.
        /// </summary>
        public void SetAxisTitle(YAxesKeys axis, string title)
        {
            (axis == YAxesKeys.YAxis1 ? this.YAxis1 : this.YAxis2).AxisTitle = title;
        }

        /// <summary>
        /// Copies channel 1's live trace into its stored trace; false when there is nothing to store.
        /// </summary>
        public bool StoreChannel1() => StoreChannel(this.m_liveCh1, this.StoredCh1Points, this.StoredSeriesCh1);

        /// <summary>
        /// Copies channel 2's live trace into its stored trace; false when there is nothing to store.
        /// </summary>
        public bool StoreChannel2() => StoreChannel(this.m_liveCh2, this.StoredCh2Points, this.StoredSeriesCh2);

        /// <summary>
        /// Shows or hides channel 1's stored trace.
        /// </summary>
        public void ToggleStoredChannel1() => this.StoredSeriesCh1.IsVisible = !this.StoredSeriesCh1.IsVisible;

        /// <summary>
        /// Shows or hides channel 2's stored trace.
        /// </summary>
        public void ToggleStoredChannel2() => this.StoredSeriesCh2.IsVisible = !this.StoredSeriesCh2.IsVisible;

        /// <summary>
        /// Clears channel 1's stored trace.
        /// </summary>
        public void ClearStoredChannel1() => this.StoredCh1Points.Clear();

        /// <summary>
        /// Clears channel 2's stored trace.
        /// </summary>
        public void ClearStoredChannel2() => this.StoredCh2Points.Clear();

        /// <summary>
        /// Drops the samples waiting for a trigger and ends any sweep; with includeLiveTrace the
        /// live traces are cleared too.
        /// </summary>
        public void ClearBuffers(bool includeLiveTrace = false)
        {
            this.m_preTriggerBuffer.Clear();
            this.m_sweeping = false;
            this.m_autoWaitStart = null;
            this.m_lastTimeStamp = null;

            if (includeLiveTrace)
            {
                this.m_liveCh1.Clear();
                this.m_liveCh2.Clear();
                this.m_origin = null;
                this.ResetMove();
            }
        }

        /// <summary>
        /// Returns to the initial window of the current mode.
        /// </summary>
        public void ResetZoom()
        {
            this.ZoomResetModifier.LoadInitialZoom();
        }

        /// <summary>
        /// Puts the time cursors at one fifth and four fifths of the visible time range.
        /// </summary>
        public void ResetCursors()
        {
            IRange range = this.XMain.VisibleRange;
            if (range == null)
            {
                return;
            }

            double spacing = (double)range.Diff / 5;
            this.CursorX1.X1 = (double)range.Min + spacing;
            this.CursorX2.X1 = (double)range.Min + (spacing * 4);
        }

        /// <summary>
        /// Puts the time cursors on the start and end of the move seen in the displayed trace;
        /// false when no whole move was seen.
        /// </summary>
        public bool MeasureMove()
        {
            if (!this.m_moveStart.HasValue || !this.m_moveEnd.HasValue)
            {
                return false;
            }

            this.CursorX1.X1 = this.m_moveStart.Value;
            this.CursorX2.X1 = this.m_moveEnd.Value;
            return true;
        }

        /// <summary>
        /// Writes the live and stored traces as comma-separated text with one header row: time
        /// and both live channels, then time and value of each stored trace that holds points.
        /// Returns null when no trace holds points.
        /// </summary>
        public string GetTraceData(string ch1Label, string ch2Label, string storedCh1Label, string storedCh2Label)
        {
            List<(string Header, IList<double> Values)> columns = new List<(string, IList<double>)>();
            if (this.m_liveCh1.HasValues)
            {
                columns.Add(("Time (ms)", this.m_liveCh1.XValues.ToList()));
                columns.Add((ch1Label, this.m_liveCh1.YValues.ToList()));
                if (this.m_liveCh2.HasValues)
                {
                    columns.Add((ch2Label, this.m_liveCh2.YValues.ToList()));
                }
            }

            foreach ((XyDataSeries<double, double> stored, string label) in new[] { (this.StoredCh1Points, storedCh1Label), (this.StoredCh2Points, storedCh2Label) })
            {
                if (stored.HasValues)
                {
                    columns.Add(($"Stored {label} Time (ms)", stored.XValues.ToList()));
                    columns.Add(($"Stored {label}", stored.YValues.ToList()));
                }
            }

            if (columns.Count == 0)
            {
                return null;
            }

            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Join(",", columns.Select(c => c.Header)));
            int rows = columns.Max(c => c.Values.Count);
            for (int row = 0; row < rows; row++)
            {
                text.AppendLine(string.Join(",", columns.Select(c => row < c.Values.Count ? c.Values[row].ToString(CultureInfo.InvariantCulture) : string.Empty)));
            }

            return text.ToString();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clears the live traces and sets the window for the current mode and time base.
        /// </summary>
        private void RedrawScope()
        {
            using (this.ScopeSurface.SuspendUpdates())
            {
                this.ClearBuffers(includeLiveTrace: true);
                bool continuous = this.TriggerMode == TriggerModeEnum.CONTINUOUS;
                this.TriggerCursor.IsHidden = continuous;

                this.XMain.VisibleRange = continuous
                    ? new DoubleRange(-(DIVISIONS * this.TimeBase), 0)
                    : new DoubleRange(-this.TimeBase, (DIVISIONS - 1) * this.TimeBase);
                this.ZoomResetModifier.SaveInitialZoom();
            }
        }

        /// <summary>
        /// Appends a sample to the scrolling plot, keeping ten time bases of samples.
        /// </summary>
        private void PlotContinuous(IDataAcqPoint point, double sampleTime)
        {
            this.m_origin ??= point.TimeStamp;
            double x = point.TimeStamp - this.m_origin.Value;

            if (sampleTime > 0)
            {
                int capacity = (int)Math.Ceiling(DIVISIONS * this.TimeBase / sampleTime) + 1;
                this.m_liveCh1.FifoCapacity = capacity;
                this.m_liveCh2.FifoCapacity = capacity;
            }

            this.AppendSample(point, x);
            this.XMain.VisibleRange = new DoubleRange(x - (DIVISIONS * this.TimeBase), x);
        }

        /// <summary>
        /// Starts a sweep at the trigger sample: clears the live traces and draws the pretrigger
        /// samples before x = 0.
        /// </summary>
        private void StartSweep(IDataAcqPoint triggerPoint)
        {
            using (this.ScopeSurface.SuspendUpdates())
            {
                this.m_liveCh1.Clear();
                this.m_liveCh2.Clear();
                this.m_liveCh1.FifoCapacity = null;
                this.m_liveCh2.FifoCapacity = null;
                this.ResetMove();
                this.m_origin = triggerPoint.TimeStamp;
                this.m_sweeping = true;

                foreach (IDataAcqPoint queued in this.m_preTriggerBuffer)
                {
                    this.AppendSample(queued, queued.TimeStamp - this.m_origin.Value);
                }

                this.m_preTriggerBuffer.Clear();
            }
        }

        /// <summary>
        /// Appends a sample's two channel values at x and follows its move state.
        /// </summary>
        private void AppendSample(IDataAcqPoint point, double x)
        {
            this.m_liveCh1.Append(x, point[0]);

            // A single-channel sample carries no second value.
            try
            {
                this.m_liveCh2.Append(x, point[1]);
            }
            catch (IndexOutOfRangeException)
            {
            }

            this.UpdateMove(x, point.MoveState);
        }

        /// <summary>
        /// Records the first move after an idle sample: it starts at the first generating move
        /// state and ends at the next sample that is not generating.
        /// </summary>
        private void UpdateMove(double x, MoveStates moveState)
        {
            switch (moveState)
            {
                case MoveStates.DACQ_MSTATE_NEG_IN:
                case MoveStates.DACQ_MSTATE_POS_IN:
                case MoveStates.DACQ_MSTATE_NEG_OUT:
                case MoveStates.DACQ_MSTATE_POS_OUT:
                    if (this.m_wasIdle && !this.m_moveStart.HasValue)
                    {
                        this.m_moveStart = x;
                    }

                    break;

                default:
                    this.m_wasIdle = true;
                    if (this.m_moveStart.HasValue && !this.m_moveEnd.HasValue)
                    {
                        this.m_moveEnd = x;
                    }

                    break;
            }
        }

        /// <summary>
        /// Forgets the move seen so far.
        /// </summary>
        private void ResetMove()
        {
            this.m_moveStart = null;
            this.m_moveEnd = null;
            this.m_wasIdle = false;
        }

        /// <summary>
        /// Sets a Y axis to five divisions either side of zero and makes that the initial zoom.
        /// </summary>
        private void LoadScale(NumericAxis axis, double scale)
        {
            axis.VisibleRange = new DoubleRange(-HALF_VERTICAL_DIVISIONS * scale, HALF_VERTICAL_DIVISIONS * scale);
            this.ZoomResetModifier.SaveInitialZoom();
        }

        /// <summary>
        /// Copies a live trace into a stored trace and shows it.
        /// </summary>
        private static bool StoreChannel(XyDataSeries<double, double> live, XyDataSeries<double, double> stored, SciChart.Charting.Visuals.RenderableSeries.FastLineRenderableSeries storedSeries)
        {
            if (!live.HasValues)
            {
                return false;
            }

            stored.Clear();
            stored.Append(live.XValues, live.YValues);
            storedSeries.IsVisible = true;
            return true;
        }

        /// <summary>
        /// Redraws when the trigger mode or the time base changes; a change to STOP only drops
        /// the waiting samples, so the traces on screen stay.
        /// </summary>
        private static void OnSweepSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScopeControl scope)
            {
                if (e.Property == TriggerModeProperty && (TriggerModeEnum)e.NewValue == TriggerModeEnum.STOP)
                {
                    scope.ClearBuffers();
                    return;
                }

                scope.RedrawScope();
            }
        }

        #endregion
    }
}
