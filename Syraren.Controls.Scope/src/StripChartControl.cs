/*
 * Drives a chart surface that plots five stacked digital traces (input B, input A, enable, drive
 * status and move status) against time in milliseconds, with the trigger event at x = 0. Live
 * samples enter through PlotDataPoints, which appends them to the displayed series or to staging
 * series. Samples taken before a trigger enter through AddDataPointsToPretriggerBuffer, which
 * queues raw points with their state metadata until PlotPreTriggerData rescales them to negative
 * times. TimeBase, TriggerPosnPercent, AcqSampleTimeMs and TriggerMode set the window size, the
 * sample counts and the buffering mode, and their callbacks call RedrawScope to clear the series
 * and reset the move measurement. The move-state sequence is tracked as samples arrive, so
 * MeasureMove can report when the first move after an idle period starts and ends.
 */
namespace Syraren.Controls.Scope
{
    using DataAcquisition;
    using Scope.ExtendedControls;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals;
    using SciChart.Charting.Visuals.Annotations;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Charting.Visuals.PointMarkers;
    using SciChart.Charting.Visuals.RenderableSeries;
    using SciChart.Core;
    using SciChart.Data.Model;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StripChartControl.xaml
    /// </summary>
    public partial class StripChartControl : UserControl
    {
        #region Fields

        /// <summary>
        /// MeasureMove constant to represent a particular time value that is the closest starting point to a given
        /// move state.
        /// </summary>
        private double m_displayPreMax;

        /// <summary>
        /// This is a dictionary that has all of the x axes used to display rotor inertia. We use this so we can use
        /// the same code to update them all when we need to.
        /// </summary>
        private Dictionary<XAxesKeys, NumericAxis> m_xAxesDict;

        /// <summary>
        /// The drive state trace will have three values (for drive on, drive off and drive fault) and so this is the
        /// y-coordinate at which the center value should appear.
        /// </summary>
        /// <remarks>
        /// The other two y-values (for on and fault) will be placed above and below this one by enough so that no gap
        /// is left between the three values.
        /// </remarks>
        internal const double DRIVE_STATE_HIGH = 13.375;

        /// <summary> The midlevel state (drive alert). </summary>
        internal const double DRIVE_STATE_MID = 12.625;

        /// <summary> The zero state (drive ok). </summary>
        internal const double DRIVE_STATE_ZERO = 11.875;

        /// <summary> The high motion trace value. </summary>
        internal const double MOVE_STATE_HIGH = 16.875;

        /// <summary> The zero motion trace value. </summary>
        internal const double MOVE_STATE_ZERO = 15.75;

        /// <summary> The low motion trace value. </summary>
        internal const double MOVE_STATE_LOW = 14.625;

        /// <summary>
        /// The dependency property for the percent of the trigger range to be shown before the trigger event.
        /// </summary>
        public static readonly DependencyProperty TriggerPosnPercentProperty = DependencyProperty.Register(
            "TriggerPosnPercent", typeof(int), typeof(StripChartControl), new PropertyMetadata(10, TriggerPosnPercentCallback));

        /// <summary>
        /// The dependency property for the time base.
        /// </summary>
        public static readonly DependencyProperty TimeBaseProperty = DependencyProperty.Register(
            "TimeBase", typeof(double), typeof(StripChartControl), new PropertyMetadata(100d, OnScopeBoundsChangedCallBack));

        /// <summary>
        /// The dependency property for the trigger mode.
        /// </summary>
        public static readonly DependencyProperty TriggerModeProperty = DependencyProperty.Register(
            "TriggerMode",
            typeof(TriggerModeEnum),
            typeof(StripChartControl),
            new FrameworkPropertyMetadata(TriggerModeEnum.STOP, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTriggerModeChangedCallBack));

        /// <summary>
        /// The dependency property for the acquisition sample time in milliseconds.
        /// </summary>
        public static readonly DependencyProperty AcqSampleTimeMsProperty = DependencyProperty.Register(
            "AcqSampleTimeMs", typeof(double), typeof(StripChartControl), new PropertyMetadata(AcqSampleTimeMsCallback));

        /// <summary>
        /// The dependency property for the drive type.
        /// </summary>
        public static readonly DependencyProperty IsIpDriveProperty = DependencyProperty.Register(
            "IsIpDrive", typeof(bool), typeof(StripChartControl), new PropertyMetadata(IsIpDriveCallback));

        /// <summary>
        /// Initializes static members of the <see cref="StripChartControl"/> class.
        /// </summary>
        static StripChartControl()
        {
            // The static constructor runs once, before the first instance is created, so the
            // license key is registered before any chart surface in this control exists.
            SciChartSurface.SetRuntimeLicenseKey("YOUR-SCICHART-LICENSE-KEY");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StripChartControl"/> class.
        /// </summary>
        public StripChartControl()
        {
            // Each array has one slot per IoTraces value, and the enum value serves as the index
            // everywhere, so the order INPUTB, INPUTA, ENABLE, DRIVE, MOVE fixes which series
            // holds which trace; MOVE + 1 gives five slots.
            this.m_lineDataIoTraces = new XyDataSeries<double, double>[(int)IoTraces.MOVE + 1];
            // Staging series. In fully buffered mode every sample stays here; otherwise
            // PlotDataPoints gathers samples here and moves them to the displayed series in
            // batches.
            this.m_lineDataIoTraceBuffers = new XyDataSeries<double, double>[(int)IoTraces.MOVE + 1];
            // Pretrigger queues hold raw points whose X is a running offset from the first
            // buffered sample, not a time relative to the trigger. They start at capacity 0 and
            // get a real size only when UpdateBufferCapacity replaces them.
            this.m_lineDataIoPreTriggerBuffers = new FixedSizeQueue<Point>[(int)IoTraces.MOVE + 1];

            for (int i = 0; i <= (int)IoTraces.MOVE; i++)
            {
                this.m_lineDataIoTraces[i] = new XyDataSeries<double, double>();
                this.m_lineDataIoTraceBuffers[i] = new XyDataSeries<double, double>();
                this.m_lineDataIoPreTriggerBuffers[i] = new FixedSizeQueue<Point>(0);
            }

            // The three metadata queues run alongside the pretrigger point queues with one entry
            // per buffered point, so ScaleAndAppendPreTriggerData can zip them back together:
            // exceptions pair with the DRIVE queue, move states with MOVE, and step flags with
            // INPUTB.
            this.m_exceptionBuffer = new FixedSizeQueue<ExceptionStates>(0);
            this.m_moveStatusBuffer = new FixedSizeQueue<MoveStates>(0);
            this.m_stepsSeenBuffer = new FixedSizeQueue<bool>(0);
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the value for the percentage of the window that is left before the trigger event
        /// this value is mirrored by the Strip Chart length so no 'screen space' is lost.
        /// </summary>
        /// <value> The trigger position percentage. </value>
        public int TriggerPosnPercent
        {
            get => (int)this.GetValue(TriggerPosnPercentProperty);
            set => this.SetValue(TriggerPosnPercentProperty, value);
        }

        #endregion
        #region User Defined Regions

        #region Enums

        /// <summary> A controls traces. </summary>
        private enum IoTraces : int
        {
            /// <summary> An enum constant representing the input b option. </summary>
            INPUTB,
            
            /// <summary> An enum constant representing the input a option. </summary>
            INPUTA,
            
            /// <summary> An enum constant representing the enable option. </summary>
            ENABLE,
            
            /// <summary> An enum constant representing the drive option. </summary>
            DRIVE,
            
            /// <summary> An enum constant representing the move option. </summary>
            MOVE
        }

        /// <summary> Values that represent XAxesKeys. </summary>
        public enum XAxesKeys : int
        {
            /// <summary> An enum constant representing the main option. </summary>
            MAIN,
            
            /// <summary> An enum constant representing the cursors option. </summary>
            CURSORS
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the chart surface for this control.
        /// </summary>
        /// <value>
        /// The surface.
        /// </value>
        public SciChartSurface Surface => this.StripSurface;

        /// <summary>
        /// Gets or sets the current trigger mode used to collect and display data
        /// </summary>
        public Scope.TriggerModeEnum TriggerMode
        {
            get
            {
                return (Scope.TriggerModeEnum)this.GetValue(TriggerModeProperty);
            }

            set
            {
                // The outgoing mode is recorded before the change, so OnScopeBoundsChangedCallBack
                // can tell a STOP entered from CONTINUOUS apart from any other STOP; only
                // assignments through this setter update it.
                this.m_lastTriggerMode = this.TriggerMode;
                this.SetValue(TriggerModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current time base over which to collect and display data
        /// </summary>
        public double TimeBase
        {
            get
            {
                return (double)this.GetValue(TimeBaseProperty);
            }

            set
            {
                this.SetValue(TimeBaseProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the sample time in milliseconds.
        /// </summary>
        /// <value>
        /// The sample time in milliseconds.
        /// </value>
        public double AcqSampleTimeMs
        {
            get
            {
                return (double)this.GetValue(AcqSampleTimeMsProperty);
            }

            set
            {
                this.SetValue(AcqSampleTimeMsProperty, value);
            }
        }

        /// <summary>
        /// Gets the remaining size of the post trigger window in determned by the total TimeBase and the percent the
        /// trigger appears (i.e. TriggerPosnPercent)
        /// </summary>
        public double PostTriggerSize => this.TimeBase * (10 - (this.TriggerPosnPercent / 10d));

        /// <summary>
        /// Gets the post trigger count. This is the number of samples we expect to receive after a trigger is seen.
        /// </summary>
        public int PostTriggerCount => (int)Math.Ceiling(this.PostTriggerSize / this.AcqSampleTimeMs);

        /// <summary>
        /// Gets the size of the pre trigger size (i.e. the amount we've set aside in the window for data BEFORE the
        /// trigger event.
        /// </summary>
        public double PreTriggerSize => this.TimeBase * this.TriggerPosnPercent / 10d;

        /// <summary>
        /// Gets the number of pre trigger samples sent by the device.
        /// </summary>
        /// <value>
        /// The pre trigger count.
        /// </value>
        public int PreTriggerCount => (int)Math.Ceiling(this.PreTriggerSize / this.AcqSampleTimeMs) + 1;

        /// <summary>
        /// Gets or sets a value indicating whether the connected drive is an IP drive (which has no input B trace).
        /// </summary>
        public bool IsIpDrive
        {
            get
            {
                return (bool)this.GetValue(IsIpDriveProperty);
            }

            set
            {
                this.SetValue(IsIpDriveProperty, value);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the OnLoaded event of the user control.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="routedEventArgs">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        /// <remarks>
        /// This method initializes the chart to its starting/default state.
        /// </remarks>
        public void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Use fully buffered traces for short time bases when we're not in continuous mode
            this.m_useFullBufferedTraces = this.TimeBase <= 100 && this.TriggerMode != Scope.TriggerModeEnum.CONTINUOUS;

            // Create a dictionary with all of the x axes used for displaying rotor inertia. We do this so we can use
            // the same code to update all of them at once.
            this.m_xAxesDict = new Dictionary<XAxesKeys, NumericAxis>()
            {
                { XAxesKeys.MAIN, this.XMain },
                { XAxesKeys.CURSORS, this.XCursors },
            };

            // Set a couple display preferences
            foreach (NumericAxis xAxis in this.m_xAxesDict.Values)
            {
                // MinMax clipping makes the VisibleRangeLimit that SetXAxisRange sets apply to
                // both ends of each axis range.
                xAxis.VisibleRangeLimitMode = RangeClipMode.MinMax;
            }

            // Bind the data series to the scope line series.
            this.LineSeriesMove.DataSeries = this.m_lineDataIoTraces[(int)IoTraces.MOVE];
            // Each line series is bound to the displayed series at its IoTraces index. The staging
            // series are not bound to anything, so data kept in fully buffered mode appears only
            // after ShowBufferedData copies it across.
            this.LineSeriesDrive.DataSeries = this.m_lineDataIoTraces[(int)IoTraces.DRIVE];
            this.LineSeriesEnable.DataSeries = this.m_lineDataIoTraces[(int)IoTraces.ENABLE];
            this.LineSeriesInA.DataSeries = this.m_lineDataIoTraces[(int)IoTraces.INPUTA];
            this.LineSeriesInB.DataSeries = this.m_lineDataIoTraces[(int)IoTraces.INPUTB];

            // The trigger cursor marks x = 0, which has meaning only for a triggered capture, so
            // it is hidden in continuous mode; the input B line is hidden for IP drives.
            this.TriggerCursor.IsHidden = this.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS;
            this.LineSeriesInB.IsVisible = !this.IsIpDrive;

            // Clear all data in the scope window to get ready for plotting.
            this.RedrawScope(this.TriggerMode);
        }

        /// <summary>
        /// This method resets all MeasureMove params that are used to get data for the rotor inertia tool
        /// NOTE: Last move is not reset unless explicity requested.
        /// </summary>
        /// <param name="resetLastMove">
        /// A flag determining whether to reset the m_lastMoveStart and m_lastMoveEnd values
        /// </param>
        private void ResetMeasureMoveParams(bool resetLastMove = false)
        {
            // Reset measureMove constants
            this.m_displayPreMax = -this.PreTriggerCount * this.AcqSampleTimeMs;

            // m_displayPreMax lies one sample before the earliest pretrigger time, and the start
            // and end markers sit one unit below it to mean "not seen". Example: TimeBase 100,
            // TriggerPosnPercent 10 and a 1 ms sample give PreTriggerSize 100, PreTriggerCount
            // ceil(100 / 1) + 1 = 101, earliest sample -100, m_displayPreMax -101 and markers
            // -102.
            this.m_moveStart = this.m_displayPreMax - 1;
            this.m_moveEnd = this.m_displayPreMax - 1;
            // Clearing m_wasIdle means an idle sample must be seen after this reset before any
            // start is recorded, so a move already under way at the reset is not measured; the
            // move after the next idle period is.
            this.m_wasIdle = false;

            // The last-move pair is what MeasureMove reports. Skipping it on a triggered redraw
            // keeps the previous result, but only until PlotDataPoints next copies the working
            // pair over it.
            if (resetLastMove)
            {
                // Initialize last move param to the move params since they're basically no move seen
                this.m_lastMoveStart = this.m_moveStart;
                this.m_lastMoveEnd = this.m_moveEnd;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>   Resets the cursors. </summary>
        public void ResetCursors()
        {
            // Cursors move only when both annotations exist. The cursor axis range is split into
            // fifths and the cursors go at one fifth and at four fifths. Example: a range of -100
            // to 900 gives spacing 200, so X1 lands at 100 and X2 at 700.
            if (this.CursorX1 != null && this.CursorX2 != null)
            {
                double spacing = (double)this.m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Diff / 5;

                // Update cursor visual only (won't fire cursor position event though)
                this.CursorX1.X1 = (double)this.m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Min + spacing;
                this.CursorX2.X1 = (double)this.m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Min + (spacing * 4);
            }
        }

        /// <summary>   Measure move. </summary>
        /// <returns>   A Tuple&lt;double,double&gt; </returns>
        public (double, double) MeasureMove()
        {
            // If our move start or end are before this point it means that it happened before acceleration AND
            // after the trigger event! So we shouldn't trust that value
            if (this.m_lastMoveStart < this.m_displayPreMax || this.m_lastMoveEnd < this.m_displayPreMax)
            {
                // A pair is returned only when both ends were seen in the current capture; if
                // either is still at its below-window marker there is no complete move, so both
                // come back as NaN. Example: with m_displayPreMax -101, a start of 12 and an end
                // of -102 give (NaN, NaN).
                return (double.NaN, double.NaN);
            }

            // Otherwise let's go with these values
            return (this.m_lastMoveStart, this.m_lastMoveEnd);
        }

        /// <summary>   Updates the measure move parameters. </summary>
        /// <param name="xValue">   The value for the current movement </param>
        /// <param name="moveState">    State of the movement. </param>
        private void UpdateMeasureMoveParams(double xValue, MoveStates moveState)
        {
            // The four listed states count as motion; every other state, including unlisted ones,
            // counts as idle. The result is the first idle-to-motion edge and the first idle
            // sample after it, and later moves in the same capture are ignored until a reset.
            // Example: idle at 0, moving from 5 to 19 and idle at 20 give a start of 5 and an end
            // of 20.
            switch (moveState)
            {
                case MoveStates.DACQ_MSTATE_NEG_OUT: // Fall through

                case MoveStates.DACQ_MSTATE_NEG_IN: // Fall through

                case MoveStates.DACQ_MSTATE_POS_IN: // Fall through

                case MoveStates.DACQ_MSTATE_POS_OUT:
                    // A start is taken only after an idle sample has been seen and while no start
                    // is recorded yet.
                    if (this.m_wasIdle && this.m_moveStart < this.m_displayPreMax)
                    {
                        // This is the first motion seen after having been idle, so this must be the start of our move!
                        this.m_moveStart = xValue;
                    }

                    break;

                default:
                    // Any non-motion state means we've seen the idling that needs to happen before a move
                    if (!this.m_wasIdle)
                    {
                        // This only arms start detection. No start can exist yet, because a start
                        // requires m_wasIdle, so this sample cannot close a move.
                        this.m_wasIdle = true;
                    }

                    // Once a move has started, the first idle value after it marks the end of the move
                    else if (this.m_moveStart >= this.m_displayPreMax && this.m_moveEnd < this.m_displayPreMax)
                    {
                        // Only the first idle sample after a recorded start sets the end. Once
                        // both are set, later samples change nothing until ResetMeasureMoveParams
                        // runs.
                        this.m_moveEnd = xValue;
                    }

                    break;
            }
        }

        /// <summary>
        /// Plots the data points of all traces at the next time interval
        /// </summary>
        public void PlotDataPoints(
            float ioState,
            ExceptionStates exceptionState,
            MoveStates moveState,
            OpModeEnum opMode)
        {
            // For continually append data points we need to deal with the last data point and grab the x range so that
            // all traces are aligned appropriately

            // The next x value is the last x value seen (in the buffer or the displayed trace) plus the sample time
            double xValue = this.AcqSampleTimeMs + (this.m_useFullBufferedTraces || this.m_lineDataIoTraceBuffers[(int)IoTraces.ENABLE].HasValues
                                                        ? (double)this.m_lineDataIoTraceBuffers[(int)IoTraces.ENABLE].XMax
                                                        : this.m_lineDataIoTraces[(int)IoTraces.ENABLE].HasValues
                                                            ? (double)this.m_lineDataIoTraces[(int)IoTraces.ENABLE].XMax
                                                            : 0);

            // The x value above continues from the newest point: the staging series when fully
            // buffered or when it still holds unflushed samples, otherwise the displayed series,
            // otherwise 0. Example: if the pretrigger samples end at x = 0 and the sample time is
            // 1 ms, post-trigger samples land at 1, 2, 3. The move state is tracked at that same
            // x, so a measured start or end matches where the sample is drawn.
            this.UpdateMeasureMoveParams(xValue, moveState);

            // The working pair is copied on every sample, so MeasureMove always sees the latest
            // state, including the markers right after a reset.
            this.m_lastMoveStart = this.m_moveStart;
            this.m_lastMoveEnd = this.m_moveEnd;

            // Convert ioSTate to bool array representing our traces (b0-3 of I/O)
            int allInputState = (int)ioState;

            // Iterate through pin traces (first three)
            for (int i = 0; i < (int)IoTraces.DRIVE; i++)
            {
                // Bits 8, 4 and 2 of the truncated ioState drive INPUTB, INPUTA and ENABLE (i = 0,
                // 1, 2), and each trace gets its own high or low level. Example: ioState 10 (8 +
                // 2) gives INPUTB high at 1.0, INPUTA low at 3.625 and ENABLE high at 9.25.
                int ioBit = (int)Math.Pow(2, (3 - i));
                double yValue = Convert.ToBoolean(allInputState & ioBit) ? this.GetTraceValueAsserted(i) : this.GetTraceValueDeAsserted(i);

                // Check to see if this is the first trace (InputB) that can actually show a step fall so we can add that metadata
                if (i == 0)
                {
                    // A step is only reported in A/B or step and direction mode, where it is seen on bit 4
                    bool stepSeen = (opMode == OpModeEnum.QUADRATURE_A_B || opMode == OpModeEnum.STEP_AND_DIRECTION)
                                        && Convert.ToBoolean(allInputState & 16);

                    // Only INPUTB carries metadata: a step flag that is true when bit 16 is set
                    // and the op mode is quadrature A/B or step and direction. INPUTA and ENABLE
                    // are plain points.
                    this.m_lineDataIoTraceBuffers[i].Append(xValue, yValue, new InputStepMetaData(stepSeen));
                }
                else
                {
                    this.m_lineDataIoTraceBuffers[i].Append(xValue, yValue);
                }
            }

            double driveYValue = this.GetDriveStatusYValue(exceptionState);

            // When a motion exception comes we want to plot that along side it, so check to see if we have a previous
            // state and we either JUST got a value one above, or a value of zero
            if (this.m_lastExceptionState.HasValue
                    && this.m_lastExceptionState != exceptionState
                    && exceptionState == ExceptionStates.DACQ_EXCP_ENABLED)
            {
                // When an exception clears, the first DACQ_EXCP_ENABLED sample is drawn at the zero level but
                // is tagged with the exception that just ended, so that sample still names it;
                // every other sample is tagged with its own state. Example: DACQ_EXCP_LPB
                // followed by DACQ_EXCP_ENABLED gives a point at 11.875 tagged DACQ_EXCP_LPB.
                this.m_lineDataIoTraceBuffers[(int)IoTraces.DRIVE].Append(xValue, driveYValue, new DriveStateMetaData(this.m_lastExceptionState.Value));
            }
            else
            {
                this.m_lineDataIoTraceBuffers[(int)IoTraces.DRIVE].Append(xValue, driveYValue, new DriveStateMetaData(exceptionState));
            }

            // This sample's state is kept for the clearing check on the next call.
            this.m_lastExceptionState = exceptionState;

            // Repaat for the motion trace and then plot a single value with appropriate y-axis Value and metadata
            double moveYValue = this.GetMoveStatusYValue(moveState);

            this.m_lineDataIoTraceBuffers[(int)IoTraces.MOVE].Append(xValue, moveYValue, new MoveStateMetaData(moveState));

            // Unless we keep the full buffered traces, move the buffered data onto the displayed traces once enough
            // samples have been collected
            if (!this.m_useFullBufferedTraces && this.m_lineDataIoTraceBuffers[(int)IoTraces.ENABLE].Count >= 50)
            {
                // Append in batches so the chart doesn't redraw for every single sample
                using (this.StripSurface.SuspendUpdates())
                {
                    // Once 50 samples are staged, all five staging series are moved to the
                    // displayed series as whole arrays inside SuspendUpdates, so the chart redraws
                    // once per batch. The display can therefore trail the newest sample by up to
                    // 49 samples. In fully buffered mode nothing is moved here, and the data stays
                    // in staging until ShowBufferedData.
                    for (int i = 0; i < this.m_lineDataIoTraces.Count(); i++)
                    {
                        this.m_lineDataIoTraces[i].Append(
                            this.m_lineDataIoTraceBuffers[i].XValues,
                            this.m_lineDataIoTraceBuffers[i].YValues,
                            this.m_lineDataIoTraceBuffers[i].Metadata);
                        // Staging is emptied after the transfer, so the next x comes from the
                        // displayed series' XMax and the timeline stays continuous.
                        this.m_lineDataIoTraceBuffers[i].Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Queues one sample per trace for the pretrigger window, using the same bit layout as
        /// PlotDataPoints, together with one exception entry, one move-state entry and one step
        /// entry, so all the queues stay aligned. The X values here are just 0, s, 2s and so on;
        /// ScaleAndAppendPreTriggerData later maps them to times before the trigger.
        /// </summary>
        public void AddDataPointsToPretriggerBuffer(float ioState, ExceptionStates exceptionState, MoveStates moveState, OpModeEnum opMode)
        {
            // Continue the x value from the last buffered point, starting at zero for an empty buffer
            double xValue = this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.ENABLE].Count == 0
                                ? 0
                                : this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.ENABLE].Last().X + this.AcqSampleTimeMs;

            // Add the pin traces first then build the values one at a time
            for (int i = 0; i < (int)IoTraces.DRIVE; i++)
            {
                // Convert ioSTate to bool array representing our traces (b0-3 of I/O)
                int allInputState = (int)ioState;
                // The bit mapping is the same as in PlotDataPoints: 8, 4 and 2 for INPUTB, INPUTA
                // and ENABLE.
                int ioBit = (int)Math.Pow(2, (3 - i));
                double yValue = Convert.ToBoolean(allInputState & ioBit) ? this.GetTraceValueAsserted(i) : this.GetTraceValueDeAsserted(i);

                // Check to see if this is the first trace (InputB) that can actually show a step fall so we can add that metadata
                if (i == 0)
                {
                    // Exactly one step flag is queued per INPUTB point. Here the flag is set
                    // whenever bit 16 is high and the op mode is anything other than
                    // SOFTWARE_COMMAND.
                    if (opMode != OpModeEnum.SOFTWARE_COMMAND && Convert.ToBoolean(allInputState & Convert.ToInt64(Math.Pow(2, 4))))
                    {
                        this.m_stepsSeenBuffer.Enqueue(true);
                    }
                    else
                    {
                        this.m_stepsSeenBuffer.Enqueue(false);
                    }
                }

                this.m_lineDataIoPreTriggerBuffers[i].Enqueue(new Point(xValue, yValue));
            }

            double driveYValue = this.GetDriveStatusYValue(exceptionState);

            // When a motion exception comes we want to plot that along side it, so check to see if we have a previous
            // state and we either JUST got a value one above, or a value of zero
            if (this.m_lastBufferExceptionState.HasValue
                && this.m_lastBufferExceptionState != exceptionState
                && exceptionState == ExceptionStates.DACQ_EXCP_ENABLED)
            {
                // The clearing rule matches the live trace: the first DACQ_EXCP_ENABLED after an exception
                // carries the exception that just ended. It uses m_lastBufferExceptionState, which
                // is tracked apart from the live m_lastExceptionState.
                this.m_exceptionBuffer.Enqueue(this.m_lastBufferExceptionState.Value);
            }
            else
            {
                this.m_exceptionBuffer.Enqueue(exceptionState);
            }

            // Add the data point.
            this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.DRIVE].Enqueue(new Point(xValue, driveYValue));

            this.m_lastBufferExceptionState = exceptionState;

            double moveYValue = this.GetMoveStatusYValue(moveState);

            // Add the data point.
            this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.MOVE].Enqueue(new Point(xValue, moveYValue));

            // This entry feeds both the MOVE trace metadata and, once plotted, the move
            // measurement done by ParsePreTriggerData.
            this.m_moveStatusBuffer.Enqueue(moveState);
        }

        /// <summary>
        /// Shows the buffered data onto the scope.
        /// </summary>
        internal void ShowBufferedData()
        {
            //// Plot all pretrigger (i.e. buffered) data
            using (this.StripSurface.SuspendUpdates())
            {
                // Each displayed series is emptied and made unbounded, then refilled with the
                // staging series' X, Y and metadata values. Staging is left intact, so later
                // PlotDataPoints calls in fully buffered mode keep extending it, and a later call
                // shows all of it again.
                for (int i = 0; i < this.m_lineDataIoTraces.Length; i++)
                {
                    this.m_lineDataIoTraces[i].Clear();

                    // Increase the number of data points on the traces to match the size of the fifo queues used for
                    // buffering data
                    this.m_lineDataIoTraces[i].FifoCapacity = null;

                    this.m_lineDataIoTraces[i].Append(this.m_lineDataIoTraceBuffers[i].XValues, this.m_lineDataIoTraceBuffers[i].YValues, this.m_lineDataIoTraceBuffers[i].Metadata);
                }
            }
        }

        /// <summary>
        /// Gets the predefined y-axis value for a trace when it's high along.
        /// </summary>
        /// <param name="traceIndex">Index of the trace.</param>
        /// <returns>
        /// The y-axis value for the trace when it's high.
        /// </returns>
        internal double GetTraceValueAsserted(int traceIndex)
        {
            // Each trace occupies a 1.5-unit band, and consecutive traces sit 4.125 apart (2.75 ×
            // 1.5). Example: index 0 gives 1.0, index 1 gives 5.125 and index 2 gives 9.25.
            return ((2.0 + (traceIndex * 2.75)) * 1.5) - 2;
        }

        /// <summary>
        /// Gets the predefined y-axis value for a trace when it's low along.
        /// </summary>
        /// <param name="traceIndex">Index of the trace.</param>
        /// <returns>
        /// The y-axis value for the trace when it's low.
        /// </returns>
        internal double GetTraceValueDeAsserted(int traceIndex)
        {
            // This level sits 1.5 below the asserted level of the same trace: index 0 gives -0.5,
            // index 1 gives 3.625 and index 2 gives 7.75.
            return ((1.0 + (traceIndex * 2.75)) * 1.5) - 2;
        }

        /// <summary>
        /// Gets the drive status y axis value based on the properly set exceptions.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>
        /// The axis value for the exception given.
        /// </returns>
        private double GetDriveStatusYValue(ExceptionStates exception)
        {
            // Each exception maps to one of three levels 0.75 apart. The first listed group goes
            // to 13.375, the second group goes to 12.625, and DACQ_EXCP_ENABLED and any unlisted
            // value go to 11.875. The whole band lies above ENABLE's highest level of 9.25.
            switch (exception)
            {
                case ExceptionStates.DACQ_EXCP_SHUTDOWN_ENBL: // Fall through

                case ExceptionStates.DACQ_EXCP_DISABLE: // Fall through

                case ExceptionStates.DACQ_EXCP_HARD_STOP: // Fall through

                case ExceptionStates.DACQ_EXCP_LPB: // Fall through

                case ExceptionStates.DACQ_EXCP_POS_LIMIT: // Fall through

                case ExceptionStates.DACQ_EXCP_NEG_LIMIT: // Fall through
                    return DRIVE_STATE_HIGH;
                case ExceptionStates.DACQ_EXCP_VOLT_SAT: // Fall through

                case ExceptionStates.DACQ_EXCP_TRQ_SAT: // Fall through

                case ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT: // Fall through

                case ExceptionStates.DACQ_EXCP_REGEN_ACTIVE: // Fall through

                case ExceptionStates.DACQ_EXCP_OVER_SPEED: // Fall through
                    return DRIVE_STATE_MID;
                case ExceptionStates.DACQ_EXCP_ENABLED: // Fall through

                default:
                    return DRIVE_STATE_ZERO;
            }
        }

        /// <summary>
        /// Gets move status y axis value to show on the scope
        /// </summary>
        /// <param name="moveState">State of the move.</param>
        /// <returns>
        /// The y-axis value for the given state.
        /// </returns>
        private double GetMoveStatusYValue(MoveStates moveState)
        {
            // The two negative motion states go low (14.625), the two positive ones go high
            // (16.875), and everything else sits at 15.75, so the MOVE band lies above the drive band. The same
            // four states count as motion in UpdateMeasureMoveParams.
            switch (moveState)
            {
                case MoveStates.DACQ_MSTATE_NEG_OUT: // Fall through

                case MoveStates.DACQ_MSTATE_NEG_IN:
                    return MOVE_STATE_LOW;
                case MoveStates.DACQ_MSTATE_POS_IN: // Fall through

                case MoveStates.DACQ_MSTATE_POS_OUT:
                    return MOVE_STATE_HIGH;
                default:
                    return MOVE_STATE_ZERO;
            }
        }

        /// <summary>
        /// Parses the data in the pre trigger buffers to calculate the move information we send to the rotor inertia
        /// tool
        /// </summary>
        private void ParsePreTriggerData(FixedSizeQueue<MoveStates> moveStates)
        {
            // Index of the sample within the pretrigger buffer
            int counter = 0;

            // TryDequeue drains the queue, so the move states are gone afterwards. That is why
            // PlotPreTriggerData calls this only after the MOVE trace has been drawn from the same
            // queue.
            while (moveStates.TryDequeue(out MoveStates moveState))
            {
                // Entry k maps to (k - PreTriggerCount + 1) × sample time, the formula
                // ScaleAndAppendPreTriggerData applies to points with a new X. Example:
                // PreTriggerCount 101 and 1 ms give -100 for k = 0 and 0 for k = 100.
                double xValue = (counter - this.PreTriggerCount + 1) * this.AcqSampleTimeMs;

                this.UpdateMeasureMoveParams(xValue, moveState);

                counter++;
            }
        }

        /// <summary>
        /// Clears the scope window in a visually appealing way.
        /// </summary>
        /// <param name="triggerMode">The trigger mode.</param>
        /// <param name="triggered">if set to <c>true</c> [triggered].</param>
        internal void RedrawScope(Scope.TriggerModeEnum triggerMode, bool triggered = false)
        {
            // SuspendUpdates batches all the clears into one redraw. The null-conditional lets
            // this run before the surface exists; in that case the using block receives null and
            // nothing is suspended.
            using (this.StripSurface?.SuspendUpdates())
            {
                for (int i = 0; i < this.m_lineDataIoTraces.Length; i++)
                {
                    // A triggered redraw in fully buffered mode keeps the displayed series, so the
                    // previous capture stays on screen until ShowBufferedData replaces it; every
                    // other redraw empties them. Staging is always emptied.
                    if (triggered == false || (triggered && !this.m_useFullBufferedTraces))
                    {
                        this.m_lineDataIoTraces[i].Clear();
                    }

                    this.m_lineDataIoTraceBuffers[i].Clear();

                    if (triggered == false)
                    {
                        // Not triggered, so reset everything including the last move
                        this.ResetMeasureMoveParams(true);
                    }
                    else
                    {
                        // Since this can be called when the scope has been triggered we reset all params EXCEPT the last
                        // move so it doesn't accidentally get reset
                        this.ResetMeasureMoveParams();
                    }

                    switch (triggerMode)
                    {
                        // Continuous mode caps each displayed series at one full window of
                        // samples, so the oldest points scroll off. Example: TimeBase 100,
                        // TriggerPosnPercent 10 and 1 ms sampling give 101 + 900 = 1001 points.
                        case Scope.TriggerModeEnum.CONTINUOUS:
                            {
                                // Sets fixed capacity for traces in continuous mode
                                this.m_lineDataIoTraces[i].FifoCapacity = this.PreTriggerCount + this.PostTriggerCount;
                                break;
                            }

                        default:
                            {
                                // Triggered and stopped modes let the series grow without a cap.
                                // In fully buffered mode the capacity set earlier is left alone,
                                // because ShowBufferedData makes it unbounded before filling.
                                if (!this.m_useFullBufferedTraces)
                                {
                                    // Do not want fixed width for STOP or ACQ mode.
                                    this.m_lineDataIoTraces[i].FifoCapacity = null;
                                }

                                break;
                            }
                    }
                }

                // Set x axes ranges correctly. A continuous plot shows the last ten divisions up to zero, otherwise we
                // show the window around the trigger event
                DoubleRange range = this.m_continuousPlot || this.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS
                                        ? new DoubleRange(-(10 * this.TimeBase), 0)
                                        : new DoubleRange(-this.PreTriggerSize, this.PostTriggerSize);

                // The window is chosen by the TriggerMode property, not by the triggerMode
                // argument. Continuous mode, or a stopped continuous plot, shows ten time bases
                // ending at 0; otherwise the window runs from PreTriggerSize before the trigger to
                // PostTriggerSize after it. Example: TimeBase 100 and TriggerPosnPercent 20 give
                // -200 to 800.
                this.SetXAxisRange(range, this.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS);

                // Reset comparison apparatus
                this.m_lastExceptionState = null;
                // Both previous-exception states are cleared, so the first sample after the redraw
                // is never tagged with an exception from the earlier capture.
                this.m_lastBufferExceptionState = null;

                // Save initial zoom to handle it easier (since if we don't we won't know the initial zoom is constantly
                // changing as we scroll like the other modifier)
                this.ZoomResetModifier?.SaveInitialZoom();
            }
        }

        /// <summary>
        /// Plots all data from the trigger buffers.
        /// </summary>
        /// <note>
        /// This is pulled out of <see cref="RedrawScope"/> because we don't want to plot it as soon as we clear them
        /// and if we do that, then all the data will be at incorrect x axis positions
        /// </note>
        public void PlotPreTriggerData()
        {
            // Plot all pretrigger (i.e. buffered) data
            using (this.StripSurface.SuspendUpdates())
            {
                // Determine whether our data will be stored just in a single place of all the accumulated buffers
                XyDataSeries<double, double>[] lineData = this.m_useFullBufferedTraces
                                                              ? this.m_lineDataIoTraceBuffers
                                                              : this.m_lineDataIoTraces;

                // Plot all pretrigger (i.e. buffered) data
                for (int i = 0; i < (int)IoTraces.DRIVE; i++)
                {
                    // This must run after the triggered RedrawScope, because that call empties the
                    // staging and displayed series and resets the move parameters. In fully
                    // buffered mode the pretrigger points go into staging, where PlotDataPoints
                    // keeps appending; otherwise they go straight onto the displayed series. Only
                    // INPUTB gets the step flags, since INPUTA and ENABLE have no metadata queue.
                    if (i == 0)
                    {
                        // Pass in the steps seen buffer if we have to (i.e. in step and direction mode)
                        this.ScaleAndAppendPreTriggerData(this.m_lineDataIoPreTriggerBuffers[i], lineData[i], null, null, this.m_stepsSeenBuffer);
                    }
                    else
                    {
                        // Otherwise, fire away!
                        this.ScaleAndAppendPreTriggerData(this.m_lineDataIoPreTriggerBuffers[i], lineData[i]);
                    }
                }

                // Plot pretrigger drive and motion buffers
                this.ScaleAndAppendPreTriggerData(this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.DRIVE], lineData[(int)IoTraces.DRIVE], this.m_exceptionBuffer);
                // The move queue is read here before ParsePreTriggerData drains it. Swapping the
                // two calls would zip the MOVE points with an empty queue and draw nothing for
                // that trace.
                this.ScaleAndAppendPreTriggerData(this.m_lineDataIoPreTriggerBuffers[(int)IoTraces.MOVE], lineData[(int)IoTraces.MOVE], null, this.m_moveStatusBuffer);

                // Parse our pre trigger data to calculate any move information we need to send to the rotor inertia tool
                // after we've plotted it all
                this.ParsePreTriggerData(this.m_moveStatusBuffer);
            }
        }

        /// <summary>
        /// Scales and appends pre trigger data because all the pretrigger data is in an unsigned form relative to 0
        /// (i.e. the trigger event) which is kinda useless - this fixed this by making it negative while also scaling it with
        /// the sample rate (this is all done for efficiency since we don't want to put any more calculations on the data
        /// than needed)
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="lineData"></param>
        /// <param name="exceptionBuffer"></param>
        /// <param name="moveBuffer"></param>
        /// <param name="stepsBuffer"></param>
        private void ScaleAndAppendPreTriggerData(FixedSizeQueue<Point> buffer, XyDataSeries<double, double> lineData, FixedSizeQueue<ExceptionStates> exceptionBuffer = null, FixedSizeQueue<MoveStates> moveBuffer = null, FixedSizeQueue<bool> stepsBuffer = null)
        {
            // Set pretrigger count to 0 before parsing this round of data
            int preCount = 0;

            // Instantiate variables for evaluating cycled inputs for the prebuffer deciding on
            double xValue;
            // NaN never equals any X, so the first point always counts as a new sample.
            double lastX = double.NaN;

            // At most one metadata buffer may be given; if more than one is given there's nothing sensible to plot
            if ((exceptionBuffer != null && moveBuffer != null)
                || (exceptionBuffer != null && stepsBuffer != null)
                || (moveBuffer != null && stepsBuffer != null))
            {
                // If two metadata queues are passed at once, the method returns without appending
                // anything.
                return;
            }

            // Catch all exception cases and treat it uniquely since we want to NOT seek for consecutive values in a row
            // (not normal for drive/move states)
            if (exceptionBuffer != null)
            {
                // Zip pairs points with metadata in order and stops at the shorter sequence, so
                // missing metadata entries drop the trailing points. A point whose raw X repeats
                // the previous one is an edge point from CheckAndApplySquareBufferTransition; it
                // reuses the previous time and does not advance preCount. Example: PreTriggerCount
                // 101 and 1 ms give -100 for the first point, -100 for its duplicate and -99 for
                // the next one.
                foreach ((Point point, ExceptionStates exceptionState) in buffer.Zip(exceptionBuffer))
                {
                    // Determine whether the current x axis value is used already AND that this point actually has incrementing values
                    if (point.X == lastX)
                    {
                        // Set value to x value with one less offset since we're in this state
                        xValue = (preCount - this.PreTriggerCount) * this.AcqSampleTimeMs;
                    }
                    else
                    {
                        // Set x value to the current pretrigger counter * acq sample time
                        xValue = (preCount - this.PreTriggerCount + 1) * this.AcqSampleTimeMs;

                        // Increment pretrigger count
                        preCount++;
                    }

                    // Plot the data point
                    lineData.Append(xValue, point.Y, new DriveStateMetaData(exceptionState));

                    // Keep the last x value to check the next iteration to determine if move has occurred in the x-axis and is then, in fact, valid
                    lastX = point.X;
                }
            }
            else if (moveBuffer != null)
            {
                // Move states pair with the MOVE points in the same way, and each appended point
                // carries the state that was queued with it.
                foreach ((Point point, MoveStates moveState) in buffer.Zip(moveBuffer))
                {
                    // Determine whether the current x axis value is used already AND that this point actually has incrementing values
                    if (point.X == lastX)
                    {
                        // Set value to x value with one less offset since we're in this state
                        xValue = (preCount - this.PreTriggerCount) * this.AcqSampleTimeMs;
                    }
                    else
                    {
                        // Set x value to the current pretrigger counter * acq sample time
                        xValue = (preCount - this.PreTriggerCount + 1) * this.AcqSampleTimeMs;

                        // Increment pretrigger count
                        preCount++;
                    }

                    // Plot the data point
                    lineData.Append(xValue, point.Y, new MoveStateMetaData(moveState));

                    // Keep the last x value to check the next iteration to determine if move has occurred in the x-axis and is then, in fact, valid
                    lastX = point.X;
                }
            }
            else if (stepsBuffer != null)
            {
                // Step flags pair with the INPUTB points, and times are mapped exactly as for the
                // other traces.
                foreach ((Point point, bool stepSeen) in buffer.Zip(stepsBuffer))
                {
                    // Determine whether the current x axis value is used already AND that this point actually has incrementing values
                    if (point.X == lastX)
                    {
                        // Set value to x value with one less offset since we're in this state
                        xValue = (preCount - this.PreTriggerCount) * this.AcqSampleTimeMs;
                    }
                    else
                    {
                        // Set x value to the current pretrigger counter * acq sample time
                        xValue = (preCount - this.PreTriggerCount + 1) * this.AcqSampleTimeMs;

                        // Increment pretrigger count
                        preCount++;
                    }
                    // Plot the data point
                    lineData.Append(xValue, point.Y, new InputStepMetaData(stepSeen));

                    // Keep the last x value to check the next iteration to determine if move has occurred in the x-axis and is then, in fact, valid
                    lastX = point.X;
                }
            }
            else
            {
                // All other series are boring so just map them straight up
                foreach (Point point in buffer)
                {
                    // Determine whether the current x axis value is used already AND that this point actually has incrementing values
                    if (point.X == lastX)
                    {
                        // Set value to x value with one less offset since we're in this state
                        xValue = (preCount - this.PreTriggerCount) * this.AcqSampleTimeMs;
                    }
                    else
                    {
                        // Set x value to the current pretrigger counter * acq sample time
                        xValue = (preCount - this.PreTriggerCount + 1) * this.AcqSampleTimeMs;

                        // Increment pretrigger count
                        preCount++;
                    }

                    // Plot the data point
                    lineData.Append(xValue, point.Y);

                    // Keep the last x value to check the next iteration to determine if move has occurred in the x-axis and is then, in fact, valid
                    lastX = point.X;
                }
            }
        }

        /// <summary>
        /// Updates the buffer capacity for all the pertinent traces to hide the entire window before and after the
        /// trigger event
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        public void UpdateBufferCapacity(int capacity)
        {
            // Update pretrigger sizes
            for (int i = 0; i < this.m_lineDataIoPreTriggerBuffers.Length; i++)
            {
                // Replacing the queues discards everything buffered so far. The step, exception
                // and move queues get the same capacity, so they stay one-to-one with their point
                // queues.
                this.m_lineDataIoPreTriggerBuffers[i] = new FixedSizeQueue<Point>(capacity);
            }

            this.m_exceptionBuffer = new FixedSizeQueue<ExceptionStates>(capacity);
            this.m_moveStatusBuffer = new FixedSizeQueue<MoveStates>(capacity);
            this.m_stepsSeenBuffer = new FixedSizeQueue<bool>(capacity);
        }

        /// <summary>
        /// Clears the buffers.
        /// </summary>
        public void ClearBuffers()
        {
            // Clear out the data and let somebody decide what to do next
            foreach (FixedSizeQueue<Point> queue in this.m_lineDataIoPreTriggerBuffers)
            {
                // Every queue is emptied but keeps its capacity. The metadata queues are cleared
                // too, so old entries are never paired with new points.
                queue.Clear();
            }

            this.m_exceptionBuffer.Clear();
            this.m_moveStatusBuffer.Clear();
            this.m_stepsSeenBuffer.Clear();
        }

        /// <summary>
        /// Set the x axis range in a visually appealing way for the scope window.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="skipForContinuous">if set to <c>true</c> [skip for continuous].</param>
        public void SetXAxisRange(DoubleRange range, bool skipForContinuous = false)
        {
            // Safety in case we hit this method before we've initialzied things
            if (this.m_xAxesDict != null)
            {
                // Nothing happens until OnLoaded has built the axis dictionary.
                foreach (KeyValuePair<XAxesKeys, NumericAxis> kvp in this.m_xAxesDict)
                {
                    // Outside continuous mode, panning and zooming are clamped to four window
                    // widths on each side of 0. Example: a -100 to 900 window (width 1000) gets
                    // limits of -4000 to 4000.
                    if (skipForContinuous)
                    {
                        // Don't set the range limits because of no need or it might cause a weird behavior with the viewport auto zoom extending the visible
                        // max to the min time it can handle
                        kvp.Value.VisibleRangeLimit = null;
                    }
                    else
                    {
                        // Set viewport limits in tandem with setting the initial window size so that we don't mess anything up
                        kvp.Value.VisibleRangeLimit = new DoubleRange(-(range.Diff * 4), (range.Diff * 4));
                    }

                    // The main axis and the cursor axis get the same visible range, so the cursor
                    // annotations line up with the traces.
                    kvp.Value.VisibleRange = range;
                }
            }
        }

        /// <summary>
        /// Does nothing when the zoom reset modifier is missing.
        /// </summary>
        public void SaveInitialZoom()
        {
            if (this.ZoomResetModifier != null)
            {
                this.ZoomResetModifier.SaveInitialZoom();
            }
        }

        /// <summary>
        /// Rebuilds the default window for the current mode, applies it to both axes and saves it
        /// with the zoom reset modifier; nothing happens if the modifier is missing.
        /// </summary>
        public void ResetZoom()
        {
            if (this.ZoomResetModifier != null)
            {
                DoubleRange continuousRange = new DoubleRange(-(10 * this.TimeBase), 0);
                DoubleRange mainRange;

                if (this.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS)
                {
                    mainRange = continuousRange;
                }
                else if (this.m_continuousPlot && this.TriggerMode == Scope.TriggerModeEnum.STOP)
                {
                    // A stopped continuous plot keeps the window ending at the last plotted point
                    double lastX = this.m_lineDataIoTraces[(int)IoTraces.ENABLE].XValues.Any()
                                       ? this.m_lineDataIoTraces[(int)IoTraces.ENABLE].XValues.Last()
                                       : 0;

                    // A stopped continuous plot keeps the width of ten time bases but shifts the
                    // window to end at the last displayed ENABLE x. Example: TimeBase 100 and a
                    // last x of 5230 give 4230 to 5230; with no points the window is -1000 to 0.
                    mainRange = new DoubleRange(continuousRange.Min + lastX, continuousRange.Max + lastX);
                }
                else
                {
                    // Any other mode returns to the trigger window, from PreTriggerSize before 0
                    // to PostTriggerSize after it.
                    mainRange = new DoubleRange(-this.PreTriggerSize, this.PostTriggerSize);
                }

                // Range limits are dropped only in continuous mode, as in RedrawScope.
                this.SetXAxisRange(mainRange, this.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS);

                this.ZoomResetModifier.SaveInitialZoom();
            }
        }

        /// <summary>
        /// Checks the last x,y value in a square wave like IO trace and applies appropriate sample time to get the
        /// data shape the user intended to see
        /// </summary>
        /// <note>
        /// This method on;y applies the transition if there's already a last seen thru whatever means, because if we
        /// apply the transition on the first seen value then we don't have the actually data and so the data shape is
        /// fake
        /// </note>
        /// <param name="lineData"></param>
        /// <param name="newValue"></param>
        /// <param name="xValue"></param>
        /// <param name="stepSeen"></param>
        /// <param name="moveState"></param>
        /// <param name="exception"></param>
        public void CheckAndApplySquareTraceTransition(XyDataSeries<double, double> lineData, double newValue, double xValue, bool? stepSeen = null, MoveStates? moveState = null, ExceptionStates? exception = null)
        {
            // Apply hard transition to data when we have data to compare to if we JUST saw a step fall, since it is more
            // solid and easier for the user to understand
            if (lineData.XValues.Count > 0)
            {
                // Determine correct collection to look at
                double lastYValue = lineData.YValues.Last();

                // When the level changes, a point at the new x with the old level is appended, so
                // once the caller appends the new level at the same x the line draws a vertical
                // edge rather than a slope. Example: a last point of (9, -0.5) and a new value of
                // 1.0 at x 10 add (10, -0.5). An empty series gets nothing, and the new value
                // itself is never appended here.
                if (lastYValue != newValue)
                {
                    // Construct the point since we may have to use it in multiple places
                    if (stepSeen.HasValue)
                    {
                        // Metadata comes from the first argument that has a value, checked in the
                        // order step flag, move state, exception; with none, the point is plain.
                        lineData.Append(xValue, lastYValue, new InputStepMetaData(stepSeen.Value));
                    }
                    else if (moveState.HasValue)
                    {
                        lineData.Append(xValue, lastYValue, new MoveStateMetaData(moveState.Value));
                    }
                    else if (exception.HasValue)
                    {
                        lineData.Append(xValue, lastYValue, new DriveStateMetaData(exception.Value));
                    }
                    else
                    {
                        lineData.Append(xValue, lastYValue);
                    }
                }
            }
        }

        /// <summary>
        /// Checks and applies square transition to a given oint we're about to enter into the buffer so it see shows up
        /// fine
        /// in the data and the bost plot
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="newValue"></param>
        /// <param name="xValue"></param>
        /// <param name="stepSeen"></param>
        /// <param name="moveState"></param>
        /// <param name="exception"></param>
        public void CheckAndApplySquareBufferTransition(FixedSizeQueue<Point> buffer, double newValue, double xValue, bool? stepSeen = null, MoveStates? moveState = null, ExceptionStates? exception = null)
        {
            // Acts only on a non-empty queue whose last level differs from the new value.
            if (buffer.Count > 0)
            {
                double lastYValue = buffer.Last().Y;

                // Apply hard transition to data when we have data to compare to if we JUST saw a step fall, since it is more
                // solid and easier for the user to understand
                if (lastYValue != newValue)
                {
                    // Construct the point since we may have to use it in multiple places
                    Point point = new Point(xValue, lastYValue);

                    // The edge point uses xValue. If the caller then queues the new level at the
                    // same xValue, the two raw X values match, and ScaleAndAppendPreTriggerData
                    // places both at the same time.
                    buffer.Enqueue(point);

                    // The matching metadata entry keeps the shared metadata queue one-to-one with
                    // its point queue. With no metadata argument nothing else is queued, which
                    // fits INPUTA and ENABLE because they have no metadata queue.
                    if (stepSeen.HasValue)
                    {
                        this.m_stepsSeenBuffer.Enqueue(stepSeen.Value);
                    }
                    else if (moveState.HasValue)
                    {
                        this.m_moveStatusBuffer.Enqueue(moveState.Value);
                    }
                    else if (exception.HasValue)
                    {
                        this.m_exceptionBuffer.Enqueue(exception.Value);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback method for when TimeBaseProperty changes
        /// </summary>
        /// <param name="d">
        /// Dependency object that changed
        /// </param>
        /// <param name="e">
        /// Event arguments associated with changing the dependency object
        /// </param>
        private static void OnScopeBoundsChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Use fully buffered traces for windows of 100 ms or less, unless we're continuous or stopped after
            // a continuous plot
            if (d is StripChartControl stripChart && stripChart.IsLoaded)
            {
                // Fully buffered mode applies for a TimeBase of 100 or less, except in continuous
                // mode or in a STOP reached from CONTINUOUS through the TriggerMode setter.
                // Example: TimeBase 50 in STOP after a non-continuous mode gives true; TimeBase
                // 200 always gives false.
                stripChart.m_useFullBufferedTraces = stripChart.TimeBase <= 100 && stripChart.TriggerMode != Scope.TriggerModeEnum.CONTINUOUS &&
                    (stripChart.TriggerMode != Scope.TriggerModeEnum.STOP || stripChart.m_lastTriggerMode != Scope.TriggerModeEnum.CONTINUOUS);

            // Redraws with the new window size and sample counts. Before load nothing runs here,
            // and OnLoaded does the same work.
            stripChart.RedrawScope(stripChart.TriggerMode);
            }
        }

        /// <summary>
        /// Dependency property callback for the TriggerPosnPercentProperty
        /// </summary>
        /// <param name="d">
        /// The trigger position percent
        /// </param>
        /// <param name="e">
        /// Event arguments associated with changing the dependency object
        /// </param>
        private static void TriggerPosnPercentCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The trigger cursor goes back to 0, the trigger time, and the redraw rebuilds the
            // window around it with the new split. Example: changing from 10 to 30 with TimeBase
            // 100 moves the window from -100..900 to -300..700.
            if (d is StripChartControl stripChart && stripChart.IsLoaded)
            {
                // Update the trigger cursor as well since we want to see our visual as we're evaluating these new settings
                stripChart.TriggerCursor.X1 = 0;

                // Call redraw scope to set the cursor and clears the necessary buffers that we don't need anymore
                stripChart.RedrawScope(stripChart.TriggerMode);
            }
        }

        /// <summary>
        /// Called when [trigger mode changed call back].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnTriggerModeChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StripChartControl stripChart && stripChart.IsLoaded)
            {
                // Nothing to do when the mode has not actually changed.
                if (stripChart.TriggerMode == (Scope.TriggerModeEnum)e.OldValue)
                {
                    return;
                }

                // Use fully buffered traces for windows of 100 ms or less. We don't want to rebuild
                // settings if we're from continuous and skipping back into STOP mode since no stop triggers
                // can actually occur
                stripChart.m_useFullBufferedTraces = stripChart.TimeBase <= 100 &&
                                                     stripChart.TriggerMode != Scope.TriggerModeEnum.CONTINUOUS &&
                                                     (stripChart.TriggerMode != Scope.TriggerModeEnum.STOP || (Scope.TriggerModeEnum)e.OldValue != Scope.TriggerModeEnum.CONTINUOUS);

                // Show or hide the trigger cursor when switching into or out of continuous mode; STOP keeps the current state
                if (stripChart.TriggerMode != Scope.TriggerModeEnum.STOP)
                {
                    // Here e.OldValue supplies the previous mode for the STOP-after-CONTINUOUS
                    // check above. STOP leaves m_continuousPlot and the cursor unchanged, so a
                    // stopped continuous plot stays a continuous plot for RedrawScope and
                    // ResetZoom. Entering CONTINUOUS sets the flag and hides the cursor. Leaving a
                    // continuous plot for any mode other than STOP clears the flag and shows the
                    // cursor. Switching between two non-continuous modes changes neither.
                    bool isContinuous = stripChart.TriggerMode == Scope.TriggerModeEnum.CONTINUOUS;

                    if (stripChart.m_continuousPlot || isContinuous)
                    {
                        stripChart.m_continuousPlot = isContinuous;
                        stripChart.TriggerCursor.IsHidden = isContinuous;
                    }
                }
            }
        }

        /// <summary>
        /// SampleTime DP's callback when value is changed
        /// </summary>
        /// <param name="d">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private static void AcqSampleTimeMsCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StripChartControl stripChart && stripChart.IsLoaded)
            {
               // The pretrigger points were spaced at the old sample time, so they are thrown
               // away. The redraw then recomputes the sample counts, FIFO capacity and move
               // markers from the new sample time. Queue capacities are not changed here.
               stripChart.ClearBuffers();
               stripChart.RedrawScope(stripChart.TriggerMode);
            }
        }

        /// <summary>
        /// Dependency Property callback for the drive type value.
        /// </summary>
        /// <param name="d">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private static void IsIpDriveCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StripChartControl stripChart && stripChart.IsLoaded)
            {
                // Before load, OnLoaded sets the same visibility, so this only covers later
                // changes.
                stripChart.LineSeriesInB.IsVisible = !(bool)e.NewValue;
            }
        }

        #endregion

        /// <summary> true to use full buffered traces. </summary>
        private bool m_useFullBufferedTraces;

        /// <summary> This buffers exception state values until they are plotted after a trigger event. </summary>
        private FixedSizeQueue<ExceptionStates> m_exceptionBuffer;

        /// <summary> This buffers move state values until they are plotted after a trigger event. </summary>
        private FixedSizeQueue<MoveStates> m_moveStatusBuffer;

        /// <summary> This buffers step pulse seen values until they are plotted after a trigger event. </summary>
        private FixedSizeQueue<bool> m_stepsSeenBuffer;

        /// <summary>
        /// This is the IO lines being plotted on the scope (i.e. 2 outputs and 2 inputs).
        /// </summary>
        private readonly XyDataSeries<double, double>[] m_lineDataIoTraces;

        /// <summary>
        /// This is the lines that are being buffered during a trigger when we need to show values BEFORE the trigger
        /// event as well (before clearing them)
        /// </summary>
        private readonly XyDataSeries<double, double>[] m_lineDataIoTraceBuffers;

        /// <summary>
        /// These are pretrigger buffer that are kept as circular queues that are used in bufferring the pretrigger
        /// data so that we can show a trigger event post mortem
        /// </summary>
        private readonly FixedSizeQueue<Point>[] m_lineDataIoPreTriggerBuffers;

        /// <summary> The last exception state. </summary>
        private ExceptionStates? m_lastExceptionState;

        /// <summary> State of the last buffer exception. </summary>
        private ExceptionStates? m_lastBufferExceptionState;

        /// <summary> The continuous plot. </summary>
        private bool m_continuousPlot = false;
    
        /// <summary>   The move start. </summary>
        private double m_moveStart;

        /// <summary>   The move end. </summary>
        private double m_moveEnd;

        /// <summary>   The last move start. </summary>
        private double m_lastMoveStart;

        /// <summary>   The last move end. </summary>
        private double m_lastMoveEnd;

        /// <summary>   true to was idle. </summary>
        private bool m_wasIdle;

        /// <summary>   Information describing the last trigger mode. </summary>
        private TriggerModeEnum? m_lastTriggerMode;

        #endregion
    }
}
