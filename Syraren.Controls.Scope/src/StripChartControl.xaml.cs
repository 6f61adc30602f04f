/*
 * Records digital-input, drive-exception and move-state samples from a device and draws them as
 * stepped traces on a strip chart, either as a rolling continuous window or as a triggered capture
 * split at x = 0. Before a trigger, samples go into fixed-size pre-trigger queues.
 * PlotPreTriggerData rescales them so they end at x = 0. Later samples go through PlotDataPoints
 * into staging series, which are copied into the displayed series in batches of 50 or all at once
 * by ShowBufferedData, depending on m_useFullBufferedTraces. Dependency-property callbacks and
 * RedrawScope reset the series, capacities and axis ranges whenever time base, trigger mode,
 * trigger position or sample time change. Move start and end times are tracked along the way for
 * MeasureMove.
 */
using DataAcquisition;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syraren.Controls.Scope.ExtendedControls;
using ExceptionStates = DataAcquisition.ExceptionStates;
using MoveStates = DataAcquisition.MoveStates;

namespace Syraren.Controls.Scope
{
    /// <summary>
    /// Interaction logic for StripChartControl.xaml
    /// </summary>
    public partial class StripChartControl : UserControl
    {
        /// <summary>
        /// Indices of the traces shown on the strip chart
        /// </summary>
        private enum IoTraces
        {
            /// <summary>
            /// Values double as array indices into the five per-trace arrays, so their order must
            /// match the arrays and the loops that treat indices 0 to 2 as the digital lanes.
            /// </summary>
            ENABLE, INPUTA, INPUTB, DRIVE, MOVE
        }

        public enum XAxesKeys
        {
            MAIN, CURSORS
        }
        /// <summary>
        /// Both axes always receive the same range from SetXAxisRange; the dictionary stays null
        /// until OnLoaded runs, and SetXAxisRange does nothing while it is null.
        /// </summary>
        private Dictionary<XAxesKeys, NumericAxis> m_xAxesDict;

        #region Constants

        private const double STRIPCHART_CURSOR_DEFAULT_POSITION_1 = 4;
        private const double STRIPCHART_CURSOR_DEFAULT_POSITION_2 = 16;
        /// <summary>
        /// Y levels for the drive and move lanes, placed above the digital lanes, whose highest
        /// value is 9.25 for INPUTB asserted.
        /// </summary>
        internal const double DRIVE_STATE_HIGH = 13.375;
        internal const double DRIVE_STATE_MID = 12.625;
        internal const double DRIVE_STATE_ZERO = 11.875;
        internal const double MOVE_STATE_HIGH = 16.875;
        internal const double MOVE_STATE_ZERO = 15.750;
        internal const double MOVE_STATE_LOW = 14.625;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Series bound to the chart lines; one per IoTraces entry.
        /// </summary>
        private readonly XyDataSeries<double, double>[] m_lineDataIoTraces;
        /// <summary>
        /// Staging series that PlotDataPoints appends to before the points reach
        /// m_lineDataIoTraces.
        /// </summary>
        private readonly XyDataSeries<double, double>[] m_lineDataIoTraceBuffers;
        /// <summary>
        /// Pre-trigger points per trace; their X is only a running counter used to spot duplicate
        /// transition points, and is replaced when plotted.
        /// </summary>
        private readonly FixedSizeQueue<Point>[] m_lineDataIoPreTriggerBuffers;
        /// <summary>
        /// Side queues holding metadata aligned by position with the pre-trigger point queues, so
        /// ScaleAndAppendPreTriggerData can pair them with Zip.
        /// </summary>
        private FixedSizeQueue<ExceptionStates> m_exceptionBuffer;
        private FixedSizeQueue<MoveStates> m_moveStatusBuffer;
        private FixedSizeQueue<bool> m_stepsSeenBuffer;
        /// <summary>
        /// When true, post-trigger samples stay in the staging series until ShowBufferedData; when
        /// false, they are flushed to the display every 50 samples.
        /// </summary>
        private bool m_useFullBufferedTraces;
        private ExceptionStates? m_lastExceptionState;
        private ExceptionStates? m_lastBufferExceptionState;
        private bool m_continuousPlot = false;
        /// <summary>
        /// Earliest x of the pre-trigger window; move start and end values below it mean "not
        /// found".
        /// </summary>
        private double m_displayPreMax;
        private double m_moveStart;
        private double m_moveEnd;
        private double m_lastMoveStart;
        private double m_lastMoveEnd;
        private bool m_wasIdle;
        /// <summary>
        /// Set only by the CLR TriggerMode setter, so a value changed through SetValue or a binding
        /// does not update it.
        /// </summary>
        private TriggerModeEnum? m_lastTriggerMode;

        // static method to handle event when the tim base value is changed from UI
        private static void OnScopeBoundsChangedCallBack(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Series wiring and the axis dictionary are set up in OnLoaded, so changes before
            // loading are ignored.
            if (!(d is StripChartControl control) || !control.IsLoaded)
                return;
            // Full buffering needs a short time base (at most 100) and a non-continuous mode, and
            // is refused when stopping straight out of continuous mode.
            control.m_useFullBufferedTraces = (control.TimeBase <= 100 && control.TriggerMode != TriggerModeEnum.CONTINUOUS) &&
                                              (control.TriggerMode != TriggerModeEnum.STOP
                                              || control.m_lastTriggerMode != TriggerModeEnum.CONTINUOUS);
            control.RedrawScope(control.TriggerMode);
        }

        // static method to handle event when the trigger position is changed from UI
        private static void TriggerPosnPercentCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StripChartControl control) || !control.IsLoaded)
                return;
            // Puts the trigger cursor at x = 0, where the rescaled pre-trigger data ends.
            control.TriggerCursor.X1 = 0;
            control.RedrawScope(control.TriggerMode);
        }

        // static method to handle event when trigger mode of strip chart is changed from UI
        private static void OnTriggerModeChangedCallBack(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StripChartControl control) || !control.IsLoaded)
                return;
            // Nothing to do if the mode did not actually change.
            if (control.TriggerMode == (TriggerModeEnum) e.OldValue)
            {
                return;
            }
            // Same rule as the time-base callback, but taking the previous mode from the event
            // arguments.
            control.m_useFullBufferedTraces = (control.TimeBase <= 100 && control.TriggerMode != TriggerModeEnum.CONTINUOUS) &&
                                              (control.TriggerMode != TriggerModeEnum.STOP
                                               || (TriggerModeEnum) e.OldValue != TriggerModeEnum.CONTINUOUS);
            // STOP leaves m_continuousPlot as it was, so a stop after continuous mode keeps the
            // continuous layout that ResetZoom checks for.
            if (control.TriggerMode == TriggerModeEnum.STOP)
                return;
            bool isContinuousPlot = control.TriggerMode == TriggerModeEnum.CONTINUOUS;
            // Only a switch into or out of continuous plotting changes the plot style and the
            // trigger cursor visibility.
            if (!control.m_continuousPlot && !isContinuousPlot)
                return;
            control.m_continuousPlot = isContinuousPlot;
            control.TriggerCursor.IsHidden = isContinuousPlot;
        }

        // static method to handle even when the acquisition time is changed from the device data acqusition parameters
        private static void AcqSampleTimeMsCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StripChartControl control) || !control.IsLoaded)
                return;
            // Pre-trigger x spacing depends on the sample time, so samples taken at the old rate
            // are discarded.
            control.ClearBuffers();
            control.RedrawScope(control.TriggerMode);
        }

        // Register with runtime the Scope properties that are bound to parameters of the Motor.
        public static readonly DependencyProperty TriggerPosnPercentProperty = DependencyProperty.Register(
            "TriggerPosnPercent", typeof(int), typeof(StripChartControl),
            new PropertyMetadata(10, TriggerPosnPercentCallback));

        /// <summary>
        /// Time base: the full window spans 10 * TimeBase, which is the width used for the
        /// continuous view and equals PreTriggerSize + PostTriggerSize.
        /// </summary>
        public static readonly DependencyProperty TimeBaseProperty = DependencyProperty.Register("TimeBase",
            typeof(double), typeof(StripChartControl),
            new PropertyMetadata(100d, OnScopeBoundsChangedCallBack));

        public static readonly DependencyProperty TriggerModeProperty = DependencyProperty.Register(
            "TriggerMode", typeof(TriggerModeEnum), typeof(StripChartControl),
            new FrameworkPropertyMetadata(TriggerModeEnum.STOP,
                FrameworkPropertyMetadataOptions.AffectsMeasure, OnTriggerModeChangedCallBack));

        public static readonly DependencyProperty AcqSampleTimeMsProperty = DependencyProperty.Register(
            nameof(AcqSampleTimeMs), typeof(double), typeof(StripChartControl),
            new PropertyMetadata(AcqSampleTimeMsCallback));

        // set the run time license key for SciChart API, makes it work
        static StripChartControl()
        {
            const string runTimeKey = "YOUR-SCICHART-RUNTIME-LICENSE-KEY";
            // A static constructor runs once before the first instance, so the key is registered
            // before any surface is created.
            SciChartSurface.SetRuntimeLicenseKey(key: runTimeKey);
        }
        #endregion

        // initialization routine
        public StripChartControl()
        {
            // Every array has one slot per IoTraces value.
            m_lineDataIoTraces = new XyDataSeries<double, double>[5];
            m_lineDataIoTraceBuffers = new XyDataSeries<double, double>[5];
            m_lineDataIoPreTriggerBuffers = new FixedSizeQueue<Point>[5];
            for (int i = 0; i < 5; i++)
            {
                m_lineDataIoTraces[i] = new XyDataSeries<double, double>();
                m_lineDataIoTraceBuffers[i] = new XyDataSeries<double, double>();
                m_lineDataIoPreTriggerBuffers[i] = new FixedSizeQueue<Point>(0);
            }

            m_exceptionBuffer = new FixedSizeQueue<ExceptionStates>(0);
            m_moveStatusBuffer = new FixedSizeQueue<MoveStates>(0);
            m_stepsSeenBuffer = new FixedSizeQueue<bool>(0);

        }
        /// <summary>
        /// Handle the event when the stripchart loads for the first time, data series are first plotted onto surface
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Initial buffering rule; there is no previous mode to consider yet.
            m_useFullBufferedTraces = TimeBase <= 100 && TriggerMode != TriggerModeEnum.CONTINUOUS;
            // Must be built before RedrawScope, since SetXAxisRange skips the axes while the
            // dictionary is null.
            m_xAxesDict = new Dictionary<XAxesKeys, NumericAxis>
            {
                {XAxesKeys.MAIN, XMain},
                {XAxesKeys.CURSORS, XCursors },
            };
            foreach (var xAxis in m_xAxesDict.Values)
            {
                xAxis.VisibleRangeLimitMode = RangeClipMode.MinMax;
            }
            // Only m_lineDataIoTraces are bound to the chart; the staging series are never
            // displayed directly.
            LineSeriesMove.DataSeries = m_lineDataIoTraces[(int)IoTraces.MOVE];
            LineSeriesDrive.DataSeries = m_lineDataIoTraces[(int)IoTraces.DRIVE];
            LineSeriesInB.DataSeries = m_lineDataIoTraces[(int)IoTraces.INPUTB];
            LineSeriesInA.DataSeries = m_lineDataIoTraces[(int)IoTraces.INPUTA];
            LineSeriesEnable.DataSeries = m_lineDataIoTraces[(int)IoTraces.ENABLE];
            TriggerCursor.IsHidden = TriggerMode == TriggerModeEnum.CONTINUOUS;
            RedrawScope(TriggerMode);
        }

        /// <summary>
        /// Sets the pre-window start to -PreTriggerCount * AcqSampleTimeMs and puts start and end
        /// one unit below it as "unset" markers; for example, 101 samples at 1 ms give -101 with
        /// markers at -102. The last-move values are reset only on request, so a triggered redraw
        /// keeps the previous measurement.
        /// </summary>
        private void ResetMeasureMoveParams(bool resetLastMove = false)
        {
            m_displayPreMax = -PreTriggerCount * AcqSampleTimeMs;
            m_moveStart = m_displayPreMax - 1;
            m_moveEnd = m_displayPreMax - 1;
            m_wasIdle = false;
            if (resetLastMove)
            {
                m_lastMoveStart = m_moveStart;
                m_lastMoveEnd = m_moveEnd;
            }
        }

        #region Public Properties

        public SciChartSurface Surface => StripSurface;

        /// <summary>
        /// Gets or sets the tigger mode.
        /// </summary>
        /// <value>
        /// The trigger mode.
        /// </value>
        public TriggerModeEnum TriggerMode
        {
            get => (TriggerModeEnum)GetValue(TriggerModeProperty);
            set
            {
                m_lastTriggerMode = TriggerMode;
                SetValue(TriggerModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the time base
        /// </summary>
        /// <value>
        /// The time base.
        /// </value>
        public double TimeBase
        {
            get => (double)GetValue(TimeBaseProperty);
            set => SetValue(TimeBaseProperty, value);
        }

        /// <summary>
        /// Gets or sets the acquisition sample time in milliseconds.
        /// </summary>
        /// <value>
        /// The acquisition sample time in milliseconds.
        /// </value>
        public double AcqSampleTimeMs
        {
            get => (double)GetValue(AcqSampleTimeMsProperty);
            set => SetValue(AcqSampleTimeMsProperty, value);
        }

        /// <summary>
        /// Post-trigger span in ms. Example: TimeBase 100 and TriggerPosnPercent 10 give 100 * (10
        /// - 1) = 900.
        /// </summary>
        public double PostTriggerSize => TimeBase * ( 10 - (TriggerPosnPercent / 10.0));
        /// <summary>
        /// Rounded up so the span is fully covered; at 1 ms per sample, 900 ms gives 900 samples.
        /// </summary>
        public int PostTriggerCount => (int) Math.Ceiling(PostTriggerSize / AcqSampleTimeMs);
        /// <summary>
        /// Same example: 100 * 10 / 10 = 100 ms before the trigger.
        /// </summary>
        public double PreTriggerSize => TimeBase * TriggerPosnPercent / 10d;
        /// <summary>
        /// One extra sample is counted so the pre-trigger data can end exactly at x = 0; 100 ms at
        /// 1 ms gives 101.
        /// </summary>
        public int PreTriggerCount => (int) Math.Ceiling(PreTriggerSize / AcqSampleTimeMs) + 1;

        public int TriggerPosnPercent
        {
            get => (int) GetValue(TriggerPosnPercentProperty);
            set => SetValue(TriggerPosnPercentProperty, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reset the position of the cursors
        /// </summary>
        public void ResetCursors()
        {
            // Needs OnLoaded to have run, because it reads the cursor axis from m_xAxesDict.
            if (CursorX1 != null && CursorX2 != null)
            {
                // Cursors go to 1/5 and 4/5 of the visible range; a range of 0..1000 puts them at
                // 200 and 800.
                var diff = (double)m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Diff / 5;
                CursorX1.X1 = (double)(m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Min) + diff;
                CursorX2.X1 = (double)(m_xAxesDict[XAxesKeys.CURSORS].VisibleRange.Min) + (diff * 4);
            }
        }

        /// <summary>
        /// Measure the last move and use the times the move started and ended
        /// </summary>
        /// <returns> A tuple of doubles i.e. the starting and ending time of the move</returns>
        public (double, double) MeasureMove()
        {
            // Either value below the window start means the move was not fully seen, so no
            // measurement is returned.
            if (m_lastMoveStart < m_displayPreMax || m_lastMoveEnd < m_displayPreMax)
            {
                return (double.NaN, double.NaN);
            }

            return (m_lastMoveStart, m_lastMoveEnd);
        }

        /// <summary>
        /// Tracks one move as a small state machine. A moving sample sets the start only after an
        /// idle sample has been seen and only once. The first idle sample after that start sets the
        /// end. Example: idle at 0 arms it, INITIAL_ACCEL at 1 sets start = 1, and idle at 5 sets
        /// end = 5. A move already running at the first sample is not recorded.
        /// </summary>
        private void UpdateMeasureMoveParams(double xValue, MoveStates moveState)
        {
            if (moveState == MoveStates.INITIAL_ACCEL || moveState == MoveStates.MAIN_DECEL
               || moveState == MoveStates.FINAL_DECEL || moveState == MoveStates.FINAL_MOVE)
            {
                // The start is recorded only if it is still below the window start, that is, still
                // unset.
                if (m_wasIdle && m_moveStart < m_displayPreMax)
                {
                    m_moveStart = xValue;
                }
            }
            else if (!m_wasIdle)
            {
                m_wasIdle = true;
            }
            else if (m_moveStart >= m_displayPreMax && m_moveEnd < m_displayPreMax)
            {
                m_moveEnd = xValue;
            }
        }

        public void PlotDataPoints(float ioState, ExceptionStates exceptionState, MoveStates moveState, OpModeEnum opMode)
        {
            // Next x is one sample after the newest point. It comes from the staging series when
            // full buffering is on or staging has data, otherwise from the displayed series, or
            // from 0 if both are empty. Example: staging XMax 3 with 0.5 ms samples gives 3.5.
            var xValue = AcqSampleTimeMs + (!(m_useFullBufferedTraces || m_lineDataIoTraceBuffers[(int) IoTraces.ENABLE].HasValues)
                                            ? m_lineDataIoTraces[(int) IoTraces.ENABLE].HasValues ? (double) m_lineDataIoTraces[(int) IoTraces.ENABLE].XMax : 0
                                            : (double) m_lineDataIoTraceBuffers[(int) IoTraces.ENABLE].XMax);
            UpdateMeasureMoveParams(xValue, moveState);
            // Copied every sample so MeasureMove reflects the move measured so far.
            m_lastMoveStart = m_moveStart;
            m_lastMoveEnd = m_moveEnd;
            var yValue = 0.0;
            // Indices 0 to 2 are the digital lanes; ENABLE, INPUTA and INPUTB test bit masks 2, 4
            // and 8 of the io state.
            for (int ioTrace = 0; ioTrace < 3; ioTrace++)
            {
                int ioStateInt = (int)ioState;
                int highBitTest = (int)Math.Pow(2, ioTrace + 1);

                yValue = Convert.ToBoolean(ioStateInt & highBitTest) ?
                    GetTraceValueAsserted(ioTrace) : GetTraceValueDeAsserted(ioTrace);
                if (ioTrace == (int)IoTraces.INPUTB)
                {
                    // The step flag (mask 16) is attached as metadata on INPUTB only for
                    // quadrature or step-and-direction modes.
                    bool highStepInput = (opMode == OpModeEnum.QUADRATURE_A_B || opMode == OpModeEnum.STEP_AND_DIRECTION)
                                         && Convert.ToBoolean(ioStateInt & (int)Math.Pow(2, 4));
                    m_lineDataIoTraceBuffers[ioTrace].Append(xValue, yValue, new InputStepMetaData(highStepInput));
                }
                else
                {
                    m_lineDataIoTraceBuffers[ioTrace].Append(xValue, yValue);
                }
            }
            yValue = GetDriveStatusYValue(exceptionState);
            // The first NO_EXCEPTION sample after a different state is tagged with the previous
            // exception, while its y value is already the zero level.
            if (m_lastExceptionState != null && m_lastExceptionState != exceptionState && exceptionState == ExceptionStates.NO_EXCEPTION)
            {
                m_lineDataIoTraceBuffers[(int)IoTraces.DRIVE].Append(xValue, yValue, new DriveStateMetaData((ExceptionStates)m_lastExceptionState));
            }
            else
            {
                m_lineDataIoTraceBuffers[(int)IoTraces.DRIVE].Append(xValue, yValue, new DriveStateMetaData(exceptionState));
            }
            m_lastExceptionState = exceptionState;

            yValue = GetMoveStatusYValue(moveState);
            m_lineDataIoTraceBuffers[(int)IoTraces.MOVE].Append(xValue, yValue, new MoveStateMetaData(moveState));
            // In non-buffered mode, staging is flushed to the display every 50 samples inside one
            // suspended update, so the chart redraws once per batch.
            if (!m_useFullBufferedTraces && m_lineDataIoTraceBuffers[(int)IoTraces.ENABLE].Count >= 50)
            {
                using (StripSurface.SuspendUpdates())
                {
                    for (int traceIndex = 0; traceIndex < m_lineDataIoTraces.Count(); traceIndex++)
                    {
                        m_lineDataIoTraces[traceIndex].Append(m_lineDataIoTraceBuffers[traceIndex].XValues, m_lineDataIoTraceBuffers[traceIndex].YValues, m_lineDataIoTraceBuffers[traceIndex].Metadata);
                        m_lineDataIoTraceBuffers[traceIndex].Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Like PlotDataPoints, but stores into the pre-trigger queues. X here is a local counter
        /// starting at 0 and stepping by AcqSampleTimeMs; it is only used later to recognise
        /// duplicate transition points.
        /// </summary>
        public void AddDataPointsToPretriggerBuffer(float ioState, ExceptionStates exceptionState, MoveStates moveState, OpModeEnum opMode)
        {
            double xValue = m_lineDataIoPreTriggerBuffers[0].Count == 0
                ? 0
                : (double) m_lineDataIoPreTriggerBuffers[0].Last().X + AcqSampleTimeMs;

            double yValue = 0.0;
            for (int ioTrace = 0; ioTrace < 3; ioTrace++)
            {
                int ioStateInt = (int)ioState;
                int highBitTest = (int)Math.Pow(2, ioTrace + 1);

                yValue = Convert.ToBoolean(ioStateInt & highBitTest) ?
                    GetTraceValueAsserted(ioTrace) : GetTraceValueDeAsserted(ioTrace);
                if (ioTrace == (int)IoTraces.INPUTB)
                {
                    // The step flag counts for every op mode except software command, unlike in
                    // PlotDataPoints.
                    if (opMode != OpModeEnum.SOFTWARE_COMMAND && Convert.ToBoolean(ioStateInt & (int)Math.Pow(2, 4)))
                    {
                        m_stepsSeenBuffer.Enqueue(true);
                    }
                    else
                    {
                        m_stepsSeenBuffer.Enqueue(false);
                    }
                }
                m_lineDataIoPreTriggerBuffers[ioTrace].Enqueue(new Point(xValue, yValue));
            }
            yValue = GetDriveStatusYValue(exceptionState);
            // Same rule as in PlotDataPoints: the sample that returns to NO_EXCEPTION is tagged
            // with the previous exception.
            if (m_lastBufferExceptionState != null && m_lastBufferExceptionState != exceptionState && exceptionState == ExceptionStates.NO_EXCEPTION)
            {
                m_exceptionBuffer.Enqueue((ExceptionStates) m_lastBufferExceptionState);
            }
            else
            {
                m_exceptionBuffer.Enqueue(exceptionState);
            }

            // The drive point is queued after its exception entry, keeping the two queues the same
            // length.
            m_lineDataIoPreTriggerBuffers[(int)IoTraces.DRIVE].Enqueue(new Point(xValue, yValue));
            m_lastBufferExceptionState = exceptionState;

            yValue = GetMoveStatusYValue(moveState);
            m_lineDataIoPreTriggerBuffers[(int)IoTraces.MOVE].Enqueue(new Point(xValue, yValue));
            m_moveStatusBuffer.Enqueue(moveState);
        }

        // plot all the data in the buffers to the XYData series
        internal void ShowBufferedData()
        {
            // Replaces the displayed traces with the whole staging content and removes any FIFO
            // limit left from continuous mode. The staging series themselves are not cleared here.
            using (StripSurface.SuspendUpdates())
            {
                for (int ioTrace = 0; ioTrace < 5; ioTrace++)
                {
                    ((DataSeries<double, double>) m_lineDataIoTraces[ioTrace]).Clear();
                    ((DataSeries<double, double>)m_lineDataIoTraces[ioTrace]).FifoCapacity = null;
                    m_lineDataIoTraces[ioTrace].Append(((DataSeries<double, double>)m_lineDataIoTraceBuffers[ioTrace]).XValues, ((DataSeries<double, double>)m_lineDataIoTraceBuffers[ioTrace]).YValues, ((DataSeries<double, double>)m_lineDataIoTraceBuffers[ioTrace]).Metadata);
                }
            }
        }

        // Y values for digital input
        internal double GetTraceValueAsserted(int traceIndex )
        {
            // Lanes are 4.125 apart and the asserted level sits 1.5 above the de-asserted one; the
            // values for traces 0, 1 and 2 are 1, 5.125 and 9.25.
            return ((2 + (traceIndex * 2.75)) * 1.5) - 2;
        }

        // Y values for digital input
        internal double GetTraceValueDeAsserted(int traceIndex)
        {
            // De-asserted levels for traces 0, 1 and 2 are -0.5, 3.625 and 7.75.
            return ((1 + (traceIndex * 2.75)) * 1.5) - 2;
        }

        // get Y value according to the exception state
        private double GetDriveStatusYValue(ExceptionStates exception)
        {
            // Limit and stop exceptions map to the high level and reset or queue errors to the mid
            // level; anything else, including NO_EXCEPTION, maps to zero.
            double yValue;
            switch (exception)
            {
                case ExceptionStates.NEG_HWINH_INPUT:
                case ExceptionStates.NEG_SW_LIMIT:
                case ExceptionStates.NEG_STOPCONDITION:
                case ExceptionStates.POS_HWINH_INPUT:
                case ExceptionStates.POS_SW_LIMIT:
                case ExceptionStates.POS_STOPCONDITION:
                    yValue = DRIVE_STATE_HIGH;
                    break;
                case ExceptionStates.BLANK_QUEUE:
                case ExceptionStates.HARDWARE_RESET:
                case ExceptionStates.ILLEGAL_MOVE:
                case ExceptionStates.SCURVE_OVRCONV:
                case ExceptionStates.SW_RESET:
                    yValue = DRIVE_STATE_MID;
                    break;
                default:
                    yValue = DRIVE_STATE_ZERO;
                    break;
            }

            return yValue;
        }

        // Get the Y value according to the move state
        private double GetMoveStatusYValue(MoveStates moveState)
        {
            // Accelerating or final-move states draw high, decelerating states draw low, and all
            // others draw the middle level.
            double yValue;
            switch (moveState)
            {
                case MoveStates.FINAL_DECEL:
                case MoveStates.MAIN_DECEL:
                    yValue = MOVE_STATE_LOW;
                    break;
                case MoveStates.INITIAL_ACCEL:
                case MoveStates.FINAL_MOVE:
                    yValue = MOVE_STATE_HIGH;
                    break;
                default:
                    yValue = MOVE_STATE_ZERO;
                    break;
            }

            return yValue;
        }

        // parse pre bufferred data to get the move state of different time stamps
        private void ParsePreTriggerData(FixedSizeQueue<MoveStates> moveStates)
        {
            // Dequeues, so it drains the move queue; it must run after the move trace has been
            // built from the same queue. X uses the same mapping as ScaleAndAppendPreTriggerData,
            // with the last of P entries at 0.
            var index = 0;
            while (moveStates.TryDequeue(out MoveStates moveState))
            {
                var xValue = (double)(index - PreTriggerCount + 1) * AcqSampleTimeMs;
                UpdateMeasureMoveParams(xValue, moveState);
                index++;
            }
        }

       // This resets the scope when different trigger mode is selected from the UI 
       internal void RedrawScope(TriggerModeEnum triggerMode, bool triggered=false)
        {
            // Null-conditional so it can run before the template has created the surface.
            using (StripSurface?.SuspendUpdates())
            {
                for (int traceIndex = 0; traceIndex < m_lineDataIoTraces.Length; traceIndex++)
                {
                    // A triggered redraw in full-buffered mode keeps the displayed capture on
                    // screen; only the staging series are cleared until ShowBufferedData replaces
                    // it.
                    if (!triggered || (triggered && !m_useFullBufferedTraces))
                    {
                        m_lineDataIoTraces[traceIndex].Clear();
                    }
                    m_lineDataIoTraceBuffers[traceIndex].Clear();
                    if (!triggered)
                    {
                        // An untriggered redraw also forgets the last measured move; a triggered
                        // one keeps it until a new move is found.
                        ResetMeasureMoveParams(true);
                    }
                    else
                    {
                        ResetMeasureMoveParams();
                    }

                    switch (triggerMode)
                    {
                        case TriggerModeEnum.CONTINUOUS:
                            // Continuous mode keeps a rolling window of pre-trigger plus
                            // post-trigger samples, for example 101 + 900 = 1001 at 1 ms.
                            m_lineDataIoTraces[traceIndex].FifoCapacity = PreTriggerCount + PostTriggerCount;
                            break;
                        default:
                            // In full-buffered mode the existing capacity is left as it is,
                            // because ShowBufferedData clears it anyway.
                            if (!m_useFullBufferedTraces)
                            {
                                m_lineDataIoTraces[traceIndex].FifoCapacity = null;
                            }
                            break;
                    }
                }
                DoubleRange rangeX;
                // Continuous view ends at 0 and reaches 10 time bases back; triggered view goes
                // from -PreTriggerSize to PostTriggerSize.
                if (m_continuousPlot || TriggerMode == TriggerModeEnum.CONTINUOUS)
                {
                    rangeX = new DoubleRange(-10d * TimeBase, 0);
                }
                else
                {
                    rangeX = new DoubleRange(-PreTriggerSize, PostTriggerSize);
                }
                SetXAxisRange(rangeX);
                // Clears exception history so the first new sample is not tagged as the end of an
                // old exception.
                m_lastExceptionState = null;
                m_lastBufferExceptionState = null;
                ZoomResetModifier?.SaveInitialZoom();
            }   
        }

        // plot values in the pre data trigger buffers
        public void PlotPreTriggerData()
        {
            using (StripSurface.SuspendUpdates())
            {
                // The destination must match where PlotDataPoints appends next: the displayed
                // series when flushing in batches, the staging series when buffering fully.
                XyDataSeries<double, double>[] lineDataSeries = !m_useFullBufferedTraces
                    ? m_lineDataIoTraces
                    : m_lineDataIoTraceBuffers;
                for (int ioTrace = 0; ioTrace < 3; ioTrace++)
                {
                    if (ioTrace == (int)IoTraces.INPUTB)
                    {
                        // Only INPUTB carries step metadata, taken from m_stepsSeenBuffer.
                        ScaleAndAppendPreTriggerData(m_lineDataIoPreTriggerBuffers[ioTrace], lineDataSeries[ioTrace], stepsBuffer: m_stepsSeenBuffer);
                    }
                    else
                    {
                        ScaleAndAppendPreTriggerData(m_lineDataIoPreTriggerBuffers[ioTrace], lineDataSeries[ioTrace]);
                    }
                }
                ScaleAndAppendPreTriggerData(m_lineDataIoPreTriggerBuffers[(int)IoTraces.DRIVE],
                    lineDataSeries[(int)IoTraces.DRIVE], m_exceptionBuffer);
                ScaleAndAppendPreTriggerData(m_lineDataIoPreTriggerBuffers[(int)IoTraces.MOVE],
                    lineDataSeries[(int)IoTraces.MOVE], null, m_moveStatusBuffer);

                 // Must come after the move trace is built, because it empties m_moveStatusBuffer,
                 // which the move trace also reads.
                 ParsePreTriggerData(m_moveStatusBuffer);
            }
        }

        // append the pre triggered data to the m_lineDataIoTraceBuffers
        private void ScaleAndAppendPreTriggerData(FixedSizeQueue<Point> buffer, XyDataSeries<double, double> lineData,
            FixedSizeQueue<ExceptionStates> exceptionBuffer = null, FixedSizeQueue<MoveStates> moveBuffer = null,
            FixedSizeQueue<bool> stepsBuffer = null)
        {
            // Maps queued points to x = (index - PreTriggerCount + 1) * AcqSampleTimeMs, so with P
            // = 101 at 1 ms the points run from -100 to 0. A point with the same queued X as the
            // previous one is a transition point. It gets (index - PreTriggerCount) *
            // AcqSampleTimeMs, which equals the previous point's x, so the trace draws a vertical
            // edge.
            var index = 0;
            double xValue;
            var lastXValue = double.NaN;
            if ((exceptionBuffer != null && moveBuffer != null)
                || (exceptionBuffer != null && stepsBuffer != null)
                || (moveBuffer != null && stepsBuffer != null))
            {
                // do nothing if there is more than one extra buffer
            }
            else if (exceptionBuffer != null)
            {
                // Zip pairs points and metadata by position and stops at the shorter sequence, so
                // the queues must stay aligned.
                foreach (var (point, exceptionState) in buffer.Zip(exceptionBuffer))
                {
                    if (point.X == lastXValue)
                    {
                        // The index is not advanced here, so a duplicate takes the previous
                        // point's x.
                        xValue = (index - PreTriggerCount) * AcqSampleTimeMs;
                    }
                    else
                    {
                        xValue = (double)(index - PreTriggerCount + 1) * AcqSampleTimeMs;
                        index++;
                    }

                    lineData.Append(xValue, point.Y, new DriveStateMetaData(exceptionState));
                    lastXValue = point.X;
                }
            }
            else if (moveBuffer != null)
            {
                foreach (var (point, moveState) in buffer.Zip(moveBuffer))
                {
                    if (point.X == lastXValue)
                    {
                        xValue = (index - PreTriggerCount) * AcqSampleTimeMs;
                    }
                    else
                    {
                        xValue = (double)(index - PreTriggerCount + 1) * AcqSampleTimeMs;
                        index++;
                    }

                    lineData.Append(xValue, point.Y, new MoveStateMetaData(moveState));
                    lastXValue = point.X;
                }
            }
            else if (stepsBuffer != null)
            {
                foreach (var (point, stepSeen) in buffer.Zip(stepsBuffer))
                {
                    if (point.X == lastXValue)
                    {
                        xValue = (index - PreTriggerCount) * AcqSampleTimeMs;
                    }
                    else
                    {
                        xValue = (double)(index - PreTriggerCount + 1) * AcqSampleTimeMs;
                        index++;
                    }

                    lineData.Append(xValue, point.Y, new InputStepMetaData(stepSeen));
                    lastXValue = point.X;
                }
            }
            else
            {
                foreach (var point in buffer)
                {
                    if (point.X == lastXValue)
                    {
                        xValue = (index - PreTriggerCount) * AcqSampleTimeMs;
                    }
                    else
                    {
                        xValue = (double)(index - PreTriggerCount + 1) * AcqSampleTimeMs;
                        index++;
                    }

                    lineData.Append(xValue, point.Y);
                    lastXValue = point.X;
                }
            }
        }

        // update the capacity of each of the pre trigger buffers
        public void UpdateBufferCapacity(int capacity)
        {
            // Replaces every pre-trigger queue, discarding queued samples, so all six queues share
            // one capacity and stay aligned.
            for (int ioTrace = 0; ioTrace < m_lineDataIoPreTriggerBuffers.Length; ioTrace++)
            {
                m_lineDataIoPreTriggerBuffers[ioTrace] = new FixedSizeQueue<Point>(capacity);
            }
            m_exceptionBuffer = new FixedSizeQueue<ExceptionStates>(capacity);
            m_moveStatusBuffer = new FixedSizeQueue<MoveStates>(capacity);
            m_stepsSeenBuffer = new FixedSizeQueue<bool>(capacity);
        }
        // clear all the pretrigger buffers
        public void ClearBuffers()
        {
            // Keeps the capacities and empties the contents of every pre-trigger and metadata
            // queue.
            foreach (var buffer in m_lineDataIoPreTriggerBuffers)
            {
                buffer.Clear();
            }
            m_exceptionBuffer.Clear();
            m_moveStatusBuffer.Clear();
            m_stepsSeenBuffer.Clear();
        }
        public void SetXAxisRange(DoubleRange range)
        {
            if (m_xAxesDict != null)
            {
                foreach (var entry in m_xAxesDict)
                {
                    // Panning and zooming are limited to four range widths on each side of 0; a
                    // range of -100..900 (width 1000) gives -4000..4000.
                    entry.Value.VisibleRangeLimit = new DoubleRange(-range.Diff * 4, range.Diff * 4);
                    entry.Value.VisibleRange = range;
                }
            }
        }
        public void SaveInitialZoom()
        {
            ZoomResetModifier?.SaveInitialZoom();
        }

        public void ResetZoom()
        {
            if (ZoomResetModifier != null)
            {
                DoubleRange range;
                if (TriggerMode == TriggerModeEnum.CONTINUOUS)
                {
                    range = new DoubleRange(-10d * TimeBase, 0);
                }
                else if (m_continuousPlot && TriggerMode == TriggerModeEnum.STOP)
                {
                    // After stopping a continuous plot, the view shows the last 10 time bases
                    // ending at trace 0's newest x.
                    var lastXIndex = m_lineDataIoTraces[0].XValues.Any()
                        ? m_lineDataIoTraces[0].XValues.Last()
                        : 0;
                    range = new DoubleRange(-10d * TimeBase + lastXIndex, lastXIndex);
                }
                else
                {
                    range = new DoubleRange(-PreTriggerSize, PostTriggerSize);
                }

                SetXAxisRange(range);
                ZoomResetModifier.SaveInitialZoom();
            }
        }

        /// <summary>
        /// If the new y differs from the last one, it appends the old y at the new x. A point then
        /// appended at the same x draws a vertical step instead of a slope. The first non-null
        /// metadata argument decides which metadata the extra point carries.
        /// </summary>
        public void CheckAndApplySquareTraceTransition(XyDataSeries<double, double> lineData, double newValue, double xValue,
            bool? stepSeen = null, MoveStates? moveState = null, ExceptionStates? exception = null)
        {
            if (lineData.XValues.Count > 0)
            {
                var lastYValue = lineData.YValues.Last();
                if (lastYValue != newValue)
                {
                    if (stepSeen != null)
                    {
                        lineData.Append(xValue, lastYValue, new InputStepMetaData((bool)stepSeen));
                    }
                    else if (moveState != null)
                    {
                        lineData.Append(xValue, lastYValue, new MoveStateMetaData((MoveStates)moveState));
                    }
                    else if (exception != null)
                    {
                        lineData.Append(xValue, lastYValue, new DriveStateMetaData((ExceptionStates)exception));
                    }
                    else
                    {
                        lineData.Append(xValue, lastYValue);
                    }
                }
            }
        }

        /// <summary>
        /// Queue counterpart of the trace method. The transition point reuses xValue, so
        /// ScaleAndAppendPreTriggerData treats a following point with the same X as a duplicate.
        /// The matching metadata goes into the shared member queue, whichever point queue was
        /// passed, so the Zip alignment holds only when the queue matches the metadata kind.
        /// </summary>
        public void CheckAndApplySquareBufferTransition(FixedSizeQueue<Point> buffer, double newValue, double xValue,
            bool? stepSeen = null, MoveStates? moveState = null, ExceptionStates? exception = null)
        {
            if (buffer.Count > 0)
            {
                var lastYValue = buffer.Last().Y;
                if (lastYValue != newValue)
                {
                    var transitionPoint = new Point(xValue, lastYValue);
                    buffer.Enqueue(transitionPoint);
                    if (stepSeen != null)
                    {
                        m_stepsSeenBuffer.Enqueue((bool)stepSeen);
                    }
                    else if (moveState != null)
                    {
                        m_moveStatusBuffer.Enqueue((MoveStates)moveState);
                    }
                    else if (exception != null)
                    {
                        m_exceptionBuffer.Enqueue((ExceptionStates)exception);
                    }
                }
            }
        }

        #endregion
    }
}
