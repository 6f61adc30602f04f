/*
 * Runs the step-response and resonance measurements behind servo auto-tuning, and adjusts drive
 * gains from the results. Callers call tuning methods such as IncreaseUntilRinging, TuneKpZero and
 * TestPosnStep repeatedly. Each call moves a small state machine forward through flags kept in the
 * shared Inputs object (MinorStateComplete, StepRespComplete, WaitForScope), and returns early
 * until the next phase can run. PosnStep arms a scope capture and commands a motion-generator
 * step; when the capture finishes, ProcessScopeData measures reference crossing, overshoots,
 * settling and ringing, runs an FFT resonance check when asked, and raises plot events for the
 * raw, filtered and frequency views. Move completion is tracked by handlers on drive status
 * fields, which latch read-and-clear flags, so ClearLastMove must run before each relative move.
 * Gains are written through parameter set requests, and the constructor throws if any required
 * parameter, field or command is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataAcquisition;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using System.Windows;
using System.Windows.Media;
using Syraren.Controls.Scope;
using Syraren.Utilities.Logging;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Syraren.Utilities.SignalProcessing;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Owns the three node commands it gets from the command factory and disposes them, along with
    /// its weak events, in Dispose. The parameter table, scope, motion generator, logger and Inputs
    /// are used here but never disposed here.
    /// </summary>
    internal class AutoTuneUtilities : IDisposable
    {
        #region Constants
        /// <summary>
        /// Used by TestFft as the point count of its synthetic signal.
        /// </summary>
        public const int MAX_SCOPE_TRACKING_RES = 512;
        public const int MAX_MOVE_TIME = 1000;
        public const int MAX_FF_REFINEMENT = 2;
        /// <summary>
        /// Overshoot bands are fractions of the commanded step, because AnalyzeStepResponse
        /// rescales the trace so a full step measures 1.0. The wider 1.5% entry band applies until
        /// a previous analysis counted that many overshoots; after that the 1% exit band applies.
        /// OS_EXIT_LEVEL also sets the settle band and the flatness test in FindRefPosn.
        /// </summary>
        public const double OS_ENTRY_LEVEL = 0.015;
        public const double OS_EXIT_LEVEL = 0.01;
        public const int TRANSITION_COUNT_NEEDED = 2;
        public const double BASE_KV_INCR = 0.2;
        #endregion

        #region Private Variables
        private bool m_disposed = false;
        private readonly cliINode m_node = null;
        private readonly IParameterTable m_paramTable = null;
        private readonly ISwScope m_scope;
        private readonly Inputs m_inputs;
        private readonly AutoTuneLogger m_atLogger;
        private readonly WeakEvent<EventArgs> m_pauseAutoTune = new WeakEvent<EventArgs>();
        private readonly MotionGenerator m_motionGen = null;
        private readonly INodeCommand<int> m_relativeMove = null;
        private readonly INodeCommand<NodeStopType> m_nodeStop;
        private readonly INodeCommand m_syncPosition = null;
        private readonly ITuningAdjuster m_tuningAdjuster;
        private readonly IParameter<double> m_rmsLevel = null;
        private readonly IParameter<double> m_rmsLimit = null;
        private readonly IParameter<int> m_encoderDensity = null;
        /// <summary>
        /// Optional: it is not part of the constructor's required check, and SpeedMax tests it for
        /// null before use.
        /// </summary>
        private readonly IParameter<double> m_atMaxVel = null;
        /// <summary>
        /// Optional: AlertPresent tests it for null and falls back to the shutdown state field.
        /// </summary>
        private readonly IParamField m_alertPresentField;
        private readonly IParamField m_statusShutdownField;
        private readonly IParameter<int> m_kv = null;
        private readonly IParameter<int> m_ki = null;
        private readonly IParameter<int> m_kp = null;
        private readonly IParameter<int> m_kpZero = null;
        private readonly IParameter<int> m_kiZero = null;
        private readonly IParameter<int> m_knv = null;
        private readonly IParameter<int> m_kfa = null;
        private readonly IParameter<int> m_kfv = null;
        private readonly IParameter<int> m_kfj = null;
        private readonly IParameter<int> m_kip = null;
        private readonly IParameter<int> m_kii = null;
        private readonly IParameter<double> m_kr = null;
        private readonly IParamField m_statusRtMoveCmdComplete;
        private readonly IParameter<int> m_stepResActive = null;
        private readonly IParameter<int> m_posnCmd = null;
        private readonly IParameter<double> m_velLim = null;
        private readonly IParameter<double> m_accLim = null;
        private readonly IParameter<double> m_speedLim = null;
        private readonly IParameter<ushort> m_monVar = null;
        private readonly IParameter<double> m_monAmp = null;
        private readonly IParameter<double> m_ke = null;
        private readonly IParameter<double> m_motorOhms = null;
        private readonly IParameter<double> m_busAtEnable = null;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IBitFieldParam m_statusAttnRiseReg;
        /// <summary>
        /// Latched by the ValueChanged handlers on the two attention fields and cleared only when
        /// read through MoveWentDone or MoveWentIdle. Each flag has its own lock so handler writes
        /// and reads do not interleave.
        /// </summary>
        private bool m_moveWentDone = false;
        private bool m_moveWentIdle = false;
        private readonly IParamField m_moveDone;
        private readonly IParamField m_moveCmdComplete;

        private readonly IParamField m_fldCfgAntiHunt = null;
        private readonly IParamField m_trackGainsFld = null;
        private readonly IParamField m_fineTuneField = null;
        private readonly IParamField m_disableNonLinear = null;
        private readonly IParameter<double> m_torqueBias = null;
        private readonly IParameter<int> m_trackingErrLim = null;
        /// <summary>
        /// Looked up after the required-parameter check, so a node without a mode field still
        /// constructs; SetInitGains skips the mode write when it is null.
        /// </summary>
        private readonly IParamField m_opModeFld = null;
        private readonly IParamField m_inOptFld;
        private readonly IParamField m_enabledFld;
        private const double MIN_RESON_FREQ = 50; //Hz
        #endregion

        #region Private Members
        /// <summary>
        /// Holds the current scope capture. StartDataAcqTask starts a new one only after this one
        /// has completed, so at most one capture runs at a time.
        /// </summary>
        private Task<List<IDataAcqPoint>> m_dataAcqTask;
        /// <summary>
        /// Handed to the scope so it can report when the trigger is armed. Through the Progress
        /// callback, that report lands in ScopeTriggerArmed.
        /// </summary>
        private readonly IProgress<bool> m_taskReadyToTrigger;
        private bool ScopeDataAvailable => m_dataAcqTask?.IsCompletedSuccessfully ?? false;
        
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Each plot buffer is paired with a refresh flag that its producer raises during a capture
        /// pass. ProcessScopeData keeps a buffer for plotting only if its flag was raised in that
        /// pass, and empties it otherwise so an old trace is not redrawn.
        /// </summary>
        private IList<double> m_fftMagPts;
        private bool m_refreshFft = false;
        private bool m_refreshFilt = false;
        private double[] m_filteredPts;
        private bool m_refreshFiltFft = false;
        private double[] m_filteredFftPts;
        /// <summary>
        /// Times in ms from capture start of the second and third overshoot crossings, or -1 when
        /// not reached. Only the plot cursors use them.
        /// </summary>
        private double m_overshoot2time = 0;
        private double m_overshoot3time = 0;
        /// <summary>
        /// Length of the last capture actually started. AnalyzeStepResponse uses it to decide
        /// whether the settle time fell in the middle third of the window.
        /// </summary>
        private double m_lastCaptureTime = 0;
        /// <summary>
        /// Kp as it was when TuneKpZero began, restored when that search finishes.
        /// </summary>
        private double m_entryKpOut = 0.0f;

        /// <summary>
        /// Phase flags for PosnStep and TestPosnStep. They let each call pick up where the previous
        /// call returned.
        /// </summary>
        private bool m_startStep = false;
        private bool m_sendStimMove = false;
        private bool m_sendHomeMove = false;
        private bool m_logStepResults = false;
        private bool m_waitForHome = false;
        private readonly Stopwatch m_moveWentIdleTimer = new Stopwatch();
        private readonly Object m_moveDoneLock = new Object();
        private readonly Object m_moveIdleLock = new Object();
        /// <summary>
        /// Deadline in ms for the home move, measured by m_stopwatch from the moment the move is
        /// executed.
        /// </summary>
        private double m_moveTimeout = 0;
        private bool m_triedRefresh = false;
        /// <summary>
        /// RMS level read just before the stimulus. It is compared with the level after the step to
        /// update StepRmsIncrease.
        /// </summary>
        private double m_stepStartRMS = 0;
        /// <summary>
        /// Forward-step reference-crossing and settle times, kept while the reverse step of a
        /// bidirectional test overwrites the Inputs values. The worse of the two is kept at the
        /// end.
        /// </summary>
        private double m_refCrossPosTime = 0;
        private double m_settlePosTime = 0;

        /// <summary>
        /// Shared by IncreaseUntilRinging and TuneKpZero, which both reset them on entry. m_exitCnt
        /// counts steps that met the exit condition; m_continueCnt counts steps that did not meet
        /// it after an exit had begun.
        /// </summary>
        private int m_exitCnt = 0;
        private int m_continueCnt = 0;

        // Resonance test mode.
        private bool m_testResonanceITR = false;
        // Testing a positional step to detect resonance and/or determine RMS increase + settling time.
        // If false, just determining RMS increase and settling time for gain increase terminal condition.
        private bool m_resonTestOption = false;
        #endregion Private Members

        #region Properties
        //public return values
        public bool ScopeTriggerArmed
        {
            get; private set;
        }
        
        /// <summary>
        /// Result is read only after the task completed successfully, so the getter never blocks.
        /// It returns null before the first capture, while a new capture is running, or after a
        /// failed one.
        /// </summary>
        public IList<IDataAcqPoint> ScopeData => ScopeDataAvailable ? m_dataAcqTask?.Result : null;

        #endregion

        #region Events
        /// <summary>
        /// Raised when resonance is found or a plot changes and the matching Pause option in Inputs
        /// is set.
        /// </summary>
        internal IWeakEvent<EventArgs> AutoTunePaused => m_pauseAutoTune;
        private readonly WeakEvent<ScopeDataEventArgs> m_scopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateScopeDataPlotEvent => m_scopeDataPlotUpdate;
        private readonly WeakEvent<ScopeDataEventArgs> m_filteredScopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateFilteredScopeDataPlotEvent => m_filteredScopeDataPlotUpdate;
        private readonly WeakEvent<ScopeDataEventArgs> m_fftScopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateFftScopeDataPlotEvent => m_fftScopeDataPlotUpdate;
        #endregion
        #region Constructor(s)
        public AutoTuneUtilities(cliINode node, IParameterTable paramTable,
            ISwScope scope, ICommandFactory commandFactory,
            MotionGenerator motionGen, ITuningAdjuster tuningAdjuster, Inputs inputs,
            AutoTuneLogger atLogger)
        {
            m_node = node;
            m_paramTable = paramTable;
            m_scope = scope;
            m_motionGen = motionGen;
            m_tuningAdjuster = tuningAdjuster;
            m_inputs = inputs;
            m_atLogger = atLogger;

            // Progress<T> posts its callback to the SynchronizationContext present when it is
            // created. ScopeTriggerArmed is therefore set on the constructing context, not on the
            // scope's acquisition thread.
            Progress<bool> asyncProgress = new Progress<bool>(t => ScopeTriggerArmed = t);
            m_taskReadyToTrigger = asyncProgress;

            // Buffers start empty rather than null, so plotting before any capture draws nothing
            // instead of failing.
            m_fftMagPts = Array.Empty<double>();
            m_filteredPts = Array.Empty<double>();
            m_filteredFftPts = Array.Empty<double>();
            
            // Initialize node parameter table values
            if (!m_paramTable.TryGetField(ParameterKeys.Status1Rt, "AlertPresent", out m_alertPresentField))
            {
                // Falls back to MotionBlocked when the node has no AlertPresent field. If neither
                // exists, the field stays null.
                m_paramTable.TryGetField(ParameterKeys.Status1Rt, "MotionBlocked", out m_alertPresentField);
            }
            m_paramTable.TryGetParam(ParameterKeys.AutoTuneMaxVelocity, out m_atMaxVel);
            m_paramTable.TryGetParam(ParameterKeys.RmsLevel, out m_rmsLevel);
            m_paramTable.TryGetParam(ParameterKeys.Kv, out m_kv);
            // Kp and Ki each try the primary key first and then the Out variant, so nodes with
            // either naming work.
            if (!m_paramTable.TryGetParam(ParameterKeys.Kp, out m_kp))
            {
                m_paramTable.TryGetParam(ParameterKeys.KpOut, out m_kp);
            }
            m_paramTable.TryGetParam(ParameterKeys.KpZero, out m_kpZero);
            if (!m_paramTable.TryGetParam(ParameterKeys.Ki, out m_ki))
            {
                m_paramTable.TryGetParam(ParameterKeys.KiOut, out m_ki);
            }
            m_paramTable.TryGetParam(ParameterKeys.KiZero, out m_kiZero);
            m_paramTable.TryGetParam(ParameterKeys.Knv, out m_knv);
            m_paramTable.TryGetParam(ParameterKeys.Kfa, out m_kfa);
            m_paramTable.TryGetParam(ParameterKeys.Kfv, out m_kfv);
            m_paramTable.TryGetParam(ParameterKeys.Kfj, out m_kfj);
            m_paramTable.TryGetParam(ParameterKeys.Kip, out m_kip);
            m_paramTable.TryGetParam(ParameterKeys.Kii, out m_kii);
            m_paramTable.TryGetParam(ParameterKeys.Kr, out m_kr);
            m_paramTable.TryGetParam(ParameterKeys.TrackingErrorLimit, out m_trackingErrLim);
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "AntiHunt", out m_fldCfgAntiHunt);
            m_paramTable.TryGetField(ParameterKeys.Status1Rt, "ShutdownState", out m_statusShutdownField);
            m_paramTable.TryGetBitFieldParam(ParameterKeys.CmdTuneRegister, out m_cmdTuneReg);
			m_paramTable.TryGetParam(ParameterKeys.StepResActive, out m_stepResActive);
            m_paramTable.TryGetParam(ParameterKeys.PositionCmd, out m_posnCmd);
            m_paramTable.TryGetParam(ParameterKeys.VelocityLimit, out m_velLim);
            m_paramTable.TryGetParam(ParameterKeys.AccelLimit, out m_accLim);
            m_paramTable.TryGetParam(ParameterKeys.SpeedLimit, out m_speedLim);
            m_paramTable.TryGetParam(ParameterKeys.MonitorVariable, out m_monVar);
            m_paramTable.TryGetParam(ParameterKeys.MonitorAmplitude, out m_monAmp);
            m_paramTable.TryGetParam(ParameterKeys.MotorKe, out m_ke);
            m_paramTable.TryGetParam(ParameterKeys.MotorOhms, out m_motorOhms);
            m_paramTable.TryGetParam(ParameterKeys.RmsLimit, out m_rmsLimit);
            m_paramTable.TryGetParam(ParameterKeys.BusAtEnable, out m_busAtEnable);
            m_paramTable.TryGetParam(ParameterKeys.EncoderDensity, out m_encoderDensity);
            m_paramTable.TryGetField(ParameterKeys.Status1Rt, "MoveCmdComplete", out m_statusRtMoveCmdComplete);
            m_paramTable.TryGetBitFieldParam(ParameterKeys.Status1AttnRise, out m_statusAttnRiseReg);
            // Both move trackers are fields of the StatusRtAttn bit-field register; ClearLastMove
            // refreshes the whole register to update them.
            if (m_statusAttnRiseReg != null)
            {
                m_statusAttnRiseReg.TryGetField("MoveDone", out m_moveDone);
                m_statusAttnRiseReg.TryGetField("MoveCmdComplete", out m_moveCmdComplete);
            }
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "OptimizerRunning", out m_inOptFld);
            m_paramTable.TryGetField(ParameterKeys.Status1Rt, "Enabled", out m_enabledFld);
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "TrackGains", out m_trackGainsFld);
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out m_fineTuneField);
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out m_disableNonLinear);
            m_paramTable.TryGetParam(ParameterKeys.TorqueBias, out m_torqueBias);

            // Initialize node commands
            m_relativeMove = commandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);
            m_nodeStop = commandFactory.TryGetCommand<NodeStopType>(CommandKey.NodeStop);
            m_syncPosition = commandFactory.TryGetCommand(CommandKey.SyncPosition);

            // Every lookup above is required except m_atMaxVel and m_alertPresentField. One
            // missing item throws, so no later method has to check these fields for null.
            if (m_relativeMove == null
                || m_nodeStop == null
                || m_syncPosition == null
                || m_rmsLevel == null
                || m_kv == null
                || m_kp == null
                || m_kpZero == null
                || m_ki == null
                || m_kiZero == null
                || m_knv == null
                || m_kfa == null
                || m_kfv == null
                || m_kfj == null
                || m_kip == null
                || m_kii == null
                || m_kr == null
                || m_fldCfgAntiHunt == null
                || m_statusShutdownField == null
                || m_posnCmd == null
                || m_velLim == null
                || m_accLim == null
                || m_cmdTuneReg == null
				|| m_stepResActive == null
                || m_speedLim == null
                || m_monVar == null
                || m_monAmp == null
                || m_ke == null
                || m_motorOhms == null
                || m_rmsLimit == null
                || m_busAtEnable == null
                || m_encoderDensity == null
                || m_statusRtMoveCmdComplete == null
                || m_statusAttnRiseReg == null
                || m_moveDone == null
                || m_moveCmdComplete == null
                || m_inOptFld == null
                || m_enabledFld == null 
                || m_trackGainsFld == null
                || m_fineTuneField == null
                || m_disableNonLinear == null
                || m_torqueBias == null
                || m_trackingErrLim == null)
            {
                m_relativeMove?.Dispose();
                m_nodeStop?.Dispose();
                m_syncPosition?.Dispose();
                throw new InvalidOperationException("Error initializing AutoTuneUtilities: Node Parameter or Command missing.");
            }

            // Fetched after the check, so a null result is allowed here.
            m_paramTable.TryGetField(ParameterKeys.ConfigApp, "Mode", out m_opModeFld);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// On the two ClearPath-SC node IDs this returns 12800 divided by the encoder density; every
        /// other node returns 1.0. For example, a density of 6400 gives 2.0, which SetInitGains
        /// uses to scale the starting Kv and Knv. The division is done in floating point.
        /// </summary>
        public double ResolutionGainAdj {
            get {
                switch (m_node.Info.Ex.NodeID) {
                    case cliNodeIds.NODEID_CS:
                    case cliNodeIds.NODEID_CP: {
                        return 12800.0 / m_encoderDensity.Value;
                    }
                    default: {
                        return 1.0;
                    }
                }
            }
        }

        /// <summary>
        /// True if the refreshed alert field reads 1, or if the shutdown state field reads 3. The
        /// shutdown field is read without a refresh, so it reflects its last fetched value.
        /// </summary>
        public bool AlertPresent()
        {
            if(m_alertPresentField != null)
            {
                m_alertPresentField.Refresh();
                if (m_alertPresentField.Value == 1)
                {
                    return true;
                }
            }
            return m_statusShutdownField.Value == 3;
        }
        
        /// <summary>
        /// Oversampling is turned on only for torque-response steps and turned back off at the end
        /// of every PosnStep.
        /// </summary>
        public void SetupOverSampleMode(bool useOverSampling) {
            m_scope.AcquisitionMode = useOverSampling? AcqMode.SingleChannelOversampled : AcqMode.SingleChannel;
        }
        public bool RmsLevelTooHigh()
        {
            //check for RMS high 
            m_rmsLevel.Refresh();
            // The RMS ceiling is 90 minus twice the last measured per-step RMS increase, floored
            // so it never goes above 90. For example, an increase of 5 gives a ceiling of 80, so a
            // step is not started unless the next one can still fit under 90.
            return m_rmsLevel.Value > (90 - Math.Max(0, m_inputs.StepRmsIncrease * 2));
        }

        /// <summary>
        /// Moves the torque-table row by adjSteps and loads that row's Kip, Kii and Kr. The index
        /// is clamped to 0..TorqueTableSize()-1; for example, index 3 with adjSteps -5 becomes 0.
        /// </summary>
        public void AdjustTorqueGains(int adjSteps) {
            if (!m_tuningAdjuster.IsReady()) {
                return;
            }

            // With an empty table the upper clamp gives -1. The check below then skips the gain
            // writes, but the -1 is still stored in TorqueTableIndex.
            int aNewTrqTableInd = Math.Min(Math.Max(m_inputs.TorqueTableIndex + adjSteps, 0), m_tuningAdjuster.TorqueTableSize() - 1);
            // Adjust gains for all nodes if the new torque table index is valid.
            if (aNewTrqTableInd >= 0) {
                m_kip.ValueSetRequest(m_tuningAdjuster.DefaultKip(aNewTrqTableInd));
                m_kii.ValueSetRequest(m_tuningAdjuster.DefaultKii(aNewTrqTableInd));
                m_kr.ValueSetRequest(m_tuningAdjuster.DefaultKr(aNewTrqTableInd));
            }
            m_inputs.TorqueTableIndex = aNewTrqTableInd;

            // Don't detect resonances at low gains where notches modulate with KReaction and KiPreScaler
            if (m_kip.Value <= 10)
            {
                // Nothing in this class sets DetectLowResonances back to true once it has been
                // cleared here.
                m_inputs.DetectLowResonances = false;
            }
        }
        
        /// <summary>
        /// The first call, when MinorStateComplete is set, only configures the step and marks it
        /// pending. Later calls drive PosnStep until StepRespComplete returns, then set
        /// MinorStateComplete again so the caller knows the test is done.
        /// </summary>
        public void TestPosnStep(bool bidirectional = false) {
            if (m_inputs.MinorStateComplete) {
                m_inputs.MinorStateComplete = false;
                m_inputs.StepRespComplete = true;
                m_inputs.StepTimeBase = 500;
                PosnStepSetup();
                m_startStep = true;
            }
            else {
                // m_startStep forces one PosnStep call even though StepRespComplete is already
                // true. That call is what starts the step.
                if (m_startStep || !m_inputs.StepRespComplete) {
                    m_startStep = false;
                    PosnStep(bidirectional);
                    if (!m_inputs.StepRespComplete) {
                        m_inputs.MinorStateComplete = false;
                        return;
                    }
                }

                m_inputs.MinorStateComplete = true;
            }
        }

        /// <summary>
        /// Prepares a step test: sets its size and direction, the scope range factor, the velocity
        /// and acceleration limits, and the tune register. StepRespComplete is left true so the
        /// next PosnStep call starts a fresh step.
        /// </summary>
        public void PosnStepSetup() {
            // Step 30 degrees of a revolution, at most a third of the stroke
            m_inputs.PosnStepSize = Math.Min(m_stepResActive.Value * 30 / 360, (m_inputs.StrokeMax - m_inputs.StrokeMin) / 3);
            if(!m_inputs.Unidirectional) {
                m_posnCmd.Refresh();
                // When the direction may change, the step points toward the far side of the
                // stroke's midpoint, so it always heads away from the nearer end.
                m_inputs.StepDirPositive = m_posnCmd.Value < (m_inputs.StrokeMin + m_inputs.StrokeMax) / 2;
            }
            if(!m_inputs.StepDirPositive)
                m_inputs.PosnStepSize = -m_inputs.PosnStepSize;

            // The monitor full scale is set 4/3 of the step size, which leaves headroom above the
            // trace. AnalyzeStepResponse doubles or halves this factor when a capture is near full
            // scale or small.
            m_inputs.ScopeRangeFactor = 4.0 / 3.0;
            // The requested speed is capped at 75% of the speed limit and at SpeedMax(1.0).
            // Acceleration is then five times the velocity limit's value.
            double aSpeed = 8 * m_stepResActive.Value * m_inputs.ScaleVelAccFactor;
			aSpeed = Math.Min(aSpeed, m_speedLim.Value * 0.75);
            aSpeed = Math.Min(aSpeed, SpeedMax(1.0));
            m_velLim.ValueSetRequest(aSpeed);
			m_accLim.ValueSetRequest(5.0 * m_velLim.Value);

            m_cmdTuneReg.ValueSetRequest(new byte[] { 4 });
            m_inputs.StepRespComplete = true;
        }
        
        /// <summary>
        /// Called repeatedly; each call runs whichever phases are ready and returns early
        /// otherwise. The phases are: setup (while StepRespComplete is true), arming the scope and
        /// sending the stimulus, waiting for ProcessScopeData, logging the step, the reverse or
        /// home move, waiting for home, and finishing. Setting StepRespComplete back to true at the
        /// end is what signals completion to callers.
        /// </summary>
        public void PosnStep(bool bidirectionalStep = false, bool trqResponse = false) {
            if (m_inputs.StepRespComplete) {
                m_inputs.StepRespComplete = false;
                // A home move is planned only when travel in both directions is allowed;
                // unidirectional tests instead re-zero the position at the end.
                m_sendHomeMove = !m_inputs.Unidirectional;
                m_sendStimMove = true;
                m_waitForHome = false;
                m_inputs.SetupTrigger = true;
                m_posnCmd.Refresh();
                m_inputs.PosnStepStart = m_posnCmd.Value;

                // Uses half the speed factor of PosnStepSetup (4 against 8) with the same caps.
                double aSpeed = 4 * m_stepResActive.Value * m_inputs.ScaleVelAccFactor;
                aSpeed = Math.Min(aSpeed, m_speedLim.Value * 0.75);
                aSpeed = Math.Min(aSpeed, SpeedMax(1.0));
                m_velLim.ValueSetRequest(aSpeed);

                m_accLim.ValueSetRequest(5.0 * m_velLim.Value);

                // Determine what to monitor
                if (trqResponse) {
                    // For torque response the monitor is measured torque at full scale 100. Any
                    // other step monitors directional tracking at the step size times
                    // ScopeRangeFactor.
                    SetupOverSampleMode(m_inputs.UseOverSampling);
                    // Returning right after changing the monitor state is safe: StepRespComplete
                    // is now false, so the next call skips setup and goes on to the stimulus with
                    // the new monitor in place.
                    if (m_monVar.Value != (int)ScopeVariable.TrqMeas || m_monAmp.Value != 100) {
                        ChangeMonState(ScopeVariable.TrqMeas, 100);
                        return;
                    }
                }
                else {
                    if (m_monVar.Value != (int)ScopeVariable.DirectionalTracking
                        || m_monAmp.Value != Math.Abs(m_inputs.PosnStepSize) * m_inputs.ScopeRangeFactor) {
                        ChangeMonState(ScopeVariable.DirectionalTracking, Math.Abs(m_inputs.PosnStepSize) * m_inputs.ScopeRangeFactor);
                        return;
                    }
                }
            }

            if (m_sendStimMove) {
                if(m_inputs.SetupTrigger)
                {
                    // The forward capture length is rounded up by CalculateFftTimebase to cover a
                    // power-of-two number of samples. SetupTrigger ensures it is armed only once
                    // per stimulus.
                    StartDataAcqTask(CalculateFftTimebase(m_inputs.StepTimeBase), waitForMotion: true);
                    m_inputs.SetupTrigger = false;
                }

                // The stimulus waits until RMS is under its ceiling, the last move command has
                // completed and the scope trigger is armed. A capture that misses the step
                // therefore cannot happen.
                if (NotReadyForNextMove()) {
                    return;
                }

                m_sendStimMove = false;
                StartPosnStim(m_inputs.PosnStepSize, trqResponse);
            }

            // WaitForScope is set by StartPosnStim and cleared at the end of ProcessScopeData,
            // or when the capture fails. Nothing below runs until the capture has finished.
            if (m_inputs.WaitForScope) {
                return;
            }

            // A faulted or canceled capture has no step response to use, so the step ends with
            // an error.
            if (m_dataAcqTask != null && m_dataAcqTask.IsCompleted && !m_dataAcqTask.IsCompletedSuccessfully) {
                m_atLogger?.LogStatus("PosnStep Error", "Scope data capture did not complete.");
                throw new InvalidOperationException("Scope data capture did not complete.", m_dataAcqTask.Exception);
            }

            if (m_logStepResults) {
                if (ScopeData == null) {
                    return;
                }

                // Get motion done and rms from the step response
                m_inputs.StepMotion = GetValueRange(ScopeData, 1, ScopeData.Count) / Math.Abs(m_inputs.PosnStepSize);
                m_atLogger?.LogStatus("Posn Step", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {m_inputs.PosnStepSize}");
                m_logStepResults = false;
                m_rmsLevel.Refresh();
                // The RMS increase is averaged with its previous value and floored at zero. For
                // example, a previous 4, with RMS going from 24 to 30, gives (4 + 6) / 2 = 5.
                m_inputs.StepRmsIncrease = Math.Max(0, (m_inputs.StepRmsIncrease + m_rmsLevel.Value - m_stepStartRMS) / 2);
            }

            if (m_sendHomeMove) {
                // The home move does not require an armed trigger, so this check omits the scope.
                if (NotReadyForNextMove_NoDataCapture()) {
                    return;
                }

                // Bidirectional tests measure the return as a second, reversed step with its own
                // capture, instead of a plain relative move.
                if (bidirectionalStep){
                    if(m_inputs.SetupTrigger)
                    {
                        StartDataAcqTask(m_inputs.StepTimeBase, waitForMotion: true);
                        m_inputs.SetupTrigger = false;
                    }
                    // The forward times are saved before the reverse step, because its analysis
                    // overwrites RefCrossTime and SettleTime. StartPosnStim sets m_logStepResults
                    // again, so the reverse step is logged on a later call as well.
                    if(ScopeTriggerArmed)
                    {
                        m_refCrossPosTime = m_inputs.RefCrossTime;
                        m_settlePosTime = m_inputs.SettleTime;
                        m_sendHomeMove = false;
                        StartPosnStim(-m_inputs.PosnStepSize, trqResponse);
                    }
                    return;
                }

                // The timeout is the node's predicted move duration plus 2000 ms.
                m_moveTimeout = CalculateMoveTimeout(-m_inputs.PosnStepSize, false);
                m_triedRefresh = false;
                // ClearLastMove has to run before Execute, so that done and idle flags left over
                // from the stimulus are not taken as completion of this move.
                ClearLastMove();

                m_relativeMove.Execute(-m_inputs.PosnStepSize);
                m_stopwatch.Restart();
                m_moveWentIdleTimer.Reset();
                m_sendHomeMove = false;
                m_waitForHome = true;
            }

			if (m_waitForHome)
			{
				// MoveWentDone is read first, and reading it clears it. The home wait also ends
				// 250 ms past the settle time once the move went idle, or as soon as it went idle
				// if resonance was detected.
				if (MoveWentDone || m_moveWentIdleTimer.ElapsedMilliseconds > m_inputs.SettleTime + 250
					|| (m_moveWentIdleTimer.IsRunning && m_inputs.ResonanceDetected))
				{
					m_waitForHome = false;
					m_moveWentIdleTimer.Reset();
					m_stopwatch.Reset();
				}
				else
				{
					// Reading MoveWentIdle clears it, so the restart happens once per idle edge.
					// Resetting the stopwatch stops it, which keeps the timeout below from firing
					// while the idle timer runs.
					if (MoveWentIdle)
					{
						// In case we do not get a done (e.g., sine vibe scenario), keep looking for done 
						// for some random amount of small time beyond the reported overshoot time.  
						m_moveWentIdleTimer.Restart();
						m_stopwatch.Reset();
						return;
					}
					else if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
					{
						// Executed the move command, but still didn't go idle? Try updating moveCmdComplete
						if (!m_triedRefresh)
						{
							// The first timeout only refreshes both attention fields and keeps
							// waiting. A second timeout throws, which ends the tuning step.
							m_triedRefresh = true;
							RefreshMoveWentIdle();
							RefreshMoveWentDone();
							return;
						}

						m_stopwatch.Reset();
						m_atLogger?.LogStatus("PosnStep Error", "Spent too much time waiting for move idle/done.");
						TekLogger.LogError("AutoTune spent too much time waiting for move idle/done");

						// May need to throw a fatal error so we stop trying to send move commands
						throw new TimeoutException("Spent too much time waiting for move idle/done.");
					}
					return;
				}
			}

            // Reached only once the home wait, if any, is finished.
            if (m_inputs.Unidirectional) {
                //zero the position after a unidirectional move
                m_syncPosition.Execute();
            }
            // A bidirectional test reports the slower of the two directions. For example,
            // reference-crossing times of 12 ms forward and 15 ms reverse give 15.
            if(bidirectionalStep && !m_inputs.Unidirectional)
            {
                m_inputs.RefCrossTime = Math.Max(m_refCrossPosTime, m_inputs.RefCrossTime);
                m_inputs.SettleTime = Math.Max(m_settlePosTime, m_inputs.SettleTime);
            }
            // Marks the step finished for callers, turns oversampling off and blocks the calling
            // thread for 100 ms before returning.
            m_inputs.StepRespComplete = true;
            SetupOverSampleMode(false);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Starts the motion-generator step and sets up how the capture will be analysed. Position
        /// steps analyse settling and log the result; torque steps check for resonance. Either way,
        /// the stimulus is stopped after acquisition.
        /// </summary>
        private void StartPosnStim(int stepSize, bool trqResponse) {
            m_logStepResults = !trqResponse;
            m_inputs.AnalyzeSettling = !trqResponse;
            m_inputs.CheckResonance = trqResponse;
            m_inputs.WaitForScope = true;
            m_inputs.StopStimAfterAcq = true;

            // The RMS value is read without a refresh, so the baseline is whatever was last
            // fetched, usually by the ready check just before.
            m_stepStartRMS = m_rmsLevel.Value;
            m_motionGen.PosnAmplitude.ValueSetRequest(Math.Abs(stepSize));
            m_motionGen.PosnPeriod.ValueSetRequest(9000.0);
            // The sign of stepSize chooses the direction, and the amplitude is always its
            // magnitude.
            m_motionGen.Execute(stepSize < 0 ? -1 : 1);
            // Re-arming the trigger flag lets the reverse step of a bidirectional test start its
            // own capture.
            m_inputs.SetupTrigger = true;
        }

        /// <summary>
        /// Always changes scope channel 0.
        /// </summary>
        public void ChangeMonState(ScopeVariable newVar, double fullScale, double filterTC = 0) {
            m_scope.ChangeMonState(0, newVar, fullScale, filterTC);
        }

        /// <summary>
        /// Returns the peak-to-peak value of channel 0 over minIndex..maxIndex, scaled by the
        /// monitor full scale. Indices are clamped to the list, and an empty or inverted range
        /// gives 0. Inside the loop, minVal holds the running maximum and maxVal the running
        /// minimum.
        /// </summary>
        public double GetValueRange(IList<IDataAcqPoint> points, int minIndex, int maxIndex) {
            if (minIndex < 0) {
                minIndex = 0;
            }

            if (points.Count <= maxIndex) {
                maxIndex = points.Count - 1;
            }

            if (minIndex > maxIndex || points.Count < minIndex) {
                return 0;
            }

            double minVal = points[minIndex][0];
            double maxVal = minVal;
            for (int i = minIndex; i <= maxIndex; i++) {
                if (points[i][0] > minVal) {
                    minVal = points[i][0];
                }
                else if (points[i][0] < maxVal) {
                    maxVal = points[i][0];
                }
            }

            // Trace values are fractions of full scale, so multiplying by monAmp gives monitor
            // units. For example, a swing from -0.2 to 0.6 at monAmp 400 gives 320.
            return (minVal - maxVal) * m_monAmp.Value;
        }

        /// <summary>
        /// Starts from the speed limit times the scale factor. It then takes the minimum with the
        /// back-EMF speed when the motor constant is positive, with 99% of the AT max velocity's
        /// maximum, and with that parameter's value when it is positive.
        /// </summary>
        public double SpeedMax(double speedLimScaleFactor) {
            double maxVel = m_speedLim.Value * speedLimScaleFactor;
            if (m_ke.Value > 0) {
                // Volts available for velocity
                double voltsAvail = m_busAtEnable.Value - (m_motorOhms.Value * m_rmsLimit.Value);
                // Volts allocated for velocity
                double volts = 0.75 * voltsAvail;
                // Three quarters of the bus voltage left after the IR drop at the RMS limit is
                // divided by the motor constant. The result is then converted with the encoder
                // density, ServoCntsPerCmdCnt and ScaleVelAccFactor.
                double maxVelFrmBackEMF = (volts / m_ke.Value) * 1000.0 * m_encoderDensity.Value / 60.0 / m_inputs.ServoCntsPerCmdCnt * m_inputs.ScaleVelAccFactor;
                maxVel = Math.Min(maxVelFrmBackEMF, maxVel);
            }
            if (m_atMaxVel != null)
            {
                maxVel = Math.Min(maxVel, m_atMaxVel.MaxValue * 0.99);
                double atMaxVel = m_atMaxVel.Value;
                if (atMaxVel > 0)
                {
                    maxVel = Math.Min(maxVel, atMaxVel);
                }
            }
            return maxVel;
        }

        /// <summary>
        /// Mean of channel 0 over the clamped index range, times the monitor full scale. It returns
        /// 0 when the range has no points, including when minIndex is past maxIndex.
        /// </summary>
        public double GetDataAverage(IList<IDataAcqPoint> points, int minIndex, int maxIndex) {
            if (minIndex < 0) {
                minIndex = 0;
            }

            if (points.Count <= maxIndex) {
                maxIndex = points.Count - 1;
            }

            double tot = 0.0;
            double count = 0.0;
            for (int i = minIndex; i <= maxIndex; i++) {
                tot += points[i][0];
                count++;
            }

            if (count <= 0) {
                return 0;
            }

            return tot / count * m_monAmp.Value;
        }

        /// <summary>
        /// True once four saturated samples occur in a row; any other sample resets the count. For
        /// example, three saturated samples, one clean and three more saturated return false.
        /// </summary>
        public static bool GetDataSaturated(IList<IDataAcqPoint> points) {
            int saturatedCount = 0;
            foreach (IDataAcqPoint point in points) {
                if (point.Exception == ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT
                    || point.Exception == ExceptionStates.DACQ_EXCP_TRQ_SAT
                    || point.Exception == ExceptionStates.DACQ_EXCP_VOLT_SAT
                    || point.Exception == ExceptionStates.DACQ_EXCP_VOLT_SAT) {
                    ++saturatedCount;
                    if (saturatedCount >= 4) {
                        return true;
                    }
                }
                else {
                    saturatedCount = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Largest absolute channel-0 value. It returns 0 for an empty list.
        /// </summary>
        public static double GetMaxValue(IList<IDataAcqPoint> points) {
            double maxVal = 0;
            foreach (IDataAcqPoint dataPt in points) {
                double val = Math.Abs(dataPt[0]);
                if (val > maxVal) {
                    maxVal = val;
                }
            }
            return maxVal;
        }

        /// <summary>
        /// While the previous capture is still running this call does nothing, and the capture time
        /// of the running capture is kept.
        /// </summary>
        public void StartDataAcqTask(double captureTimeMs, bool waitForMotion = true) {
            if (m_dataAcqTask?.IsCompleted == false)
            {
                return;
            }

            m_lastCaptureTime = captureTimeMs;
           
            m_dataAcqTask = m_scope.StartDataAcqTask(m_lastCaptureTime, m_taskReadyToTrigger, waitForMotion);
            
			// ProcessScopeData runs as a continuation, and only when the capture succeeded. A
			// faulted or canceled capture is logged and only clears WaitForScope, so the states
			// waiting on it go on.
			m_dataAcqTask.GetAwaiter().OnCompleted(() =>
			{
				if (m_dataAcqTask.IsCompletedSuccessfully)
				{
                    ProcessScopeData();
				}
				else
				{
					m_atLogger?.LogStatus("ScopeCapture Error", m_dataAcqTask.Exception?.GetBaseException().Message ?? "Canceled");
					m_inputs.WaitForScope = false;
				}
			});
        }
        #endregion
        
        #region Plotting
        /// <summary>
        /// Analyses a finished capture and publishes all three plots. The settling analysis runs
        /// first because it produces the reference position, overshoot times and filtered trace
        /// that the plots and resonance check use. Clearing WaitForScope last releases PosnStep.
        /// </summary>
        private void ProcessScopeData()
        {
            m_inputs.WaitForTrigger = false;

            IList<IDataAcqPoint> scopeData;
            if (ScopeDataAvailable && ScopeData != null)
            {
                scopeData = ScopeData;
                m_inputs.VarPtsCount = scopeData.Count;
            }
            else
            {
                m_inputs.VarPtsCount = 0;
                return;
            }

            // Auto-reset this flag
            m_inputs.CheckResonance = (m_inputs.CheckResonance || m_inputs.AnalyzeSettling)
                && m_inputs.EnableResonanceTest;

            // Runs before the raw plot, so the settle and overshoot cursors belong to this
            // capture.
            AnalyzeStepResponse(scopeData);
            PlotDacqPts();

            // ForceFft runs the FFT without clearing CheckResonance. When both are set,
            // DetectResonance runs twice on the same data.
            if (m_inputs.ForceFft)
            {
                DetectResonance(scopeData);
                m_refreshFft = true;
            }
            if (m_inputs.CheckResonance)
            {
                DetectResonance(scopeData);
                // The log label tells a position-step resonance check apart from any other
                // stimulus.
                if (m_inputs.StopStimAfterAcq && m_motionGen.MotionType == MotionTypes.Position)
                {
                    m_atLogger?.LogStatus("StepResonChk", ""); // Throw in the "" for TimeMs column
                }
                else
                {
                    m_atLogger?.LogStatus("ResonChk", "");
                }
                m_refreshFft = true;
                m_inputs.CheckResonance = false;
            }

            // Stop stim
            if (m_inputs.StopStimAfterAcq
                && m_enabledFld.Value == 1)
            {
                // If stopping the stimulus throws, StopStimAfterAcq stays set, so the next
                // processed capture tries to stop it again.
                try
                {
                    m_motionGen.Execute(0);
                    m_inputs.StopStimAfterAcq = false;
                }
                catch
                {
                    m_atLogger?.LogStatus("StopStim Error", "");
                }
            }

            // Update data plots
            if (m_refreshFft)
            {
                m_refreshFft = false;
            }
            else
            {
                m_fftMagPts = Array.Empty<double>();
            }
            if (m_refreshFiltFft)
            {
                m_refreshFiltFft = false;
            }
            else
            {
                m_filteredFftPts = Array.Empty<double>();
            }
            // The FFT plot event is always raised, even with empty buffers, so a previous spectrum
            // is replaced.
            PlotFft(m_fftMagPts, m_filteredFftPts);
            
            if (m_refreshFilt)
            {
                m_refreshFilt = false;
            }
            else
            {
                m_filteredPts = Array.Empty<double>();
            }
            PlotFilteredScopeData(m_filteredPts);
            // Cleared last so PosnStep cannot move on before the results above are stored.
            m_inputs.WaitForScope = false;
        }
        
        /// <summary>
        /// Measures settle time, reference-crossing time, first and second overshoot amplitudes,
        /// the overshoot count and ringing from a step capture. It also retunes the next capture
        /// length and the scope range factor. All result fields are reset first, so a skipped
        /// analysis reports -1 or false, not old values.
        /// </summary>
        private void AnalyzeStepResponse(IList<IDataAcqPoint> scopeData)
        {
            m_inputs.Overshoot1Time = -1;
            m_overshoot2time = -1;
            m_overshoot3time = -1;
            m_inputs.SettleTime = -1;
            m_inputs.RefCrossTime = -1;
            m_inputs.Ringing = false;

            if (!m_inputs.AnalyzeSettling && !m_inputs.ForceSettleCalc)
            {
                return;
            }

            // The previous first-overshoot amplitude is kept before this capture replaces it.
            m_inputs.LastOs1Ampl = m_inputs.Os1Ampl;
            m_inputs.Os1Ampl = -1;
            m_inputs.Os2Ampl = -1;

            if (m_inputs.PosnStepSize == 0)
            {
                // Falls back to the motion generator's amplitude when no step size was set, for
                // example for stimuli not started by PosnStep.
                m_inputs.PosnStepSize = m_motionGen.PosnAmplitude.Value;
            }
            
            FindRefPosn(scopeData);

            // RefPosition has been found, but every later step divides by monAmp, so a zero full
            // scale stops the analysis here.
            if (m_monAmp.Value == 0)
            {
                return;
            }

            //Acknowledging and compensating for Viper ringing fix.  
            double initLevelUnits = OS_EXIT_LEVEL * Math.Abs(m_inputs.PosnStepSize) / m_monAmp.Value;

            // The settle band is 1% of the step in trace units. The scan runs backward over the
            // filtered trace to the last sample outside the band and interpolates within that
            // sample. For example, a deviation of 0.009 against a band of 0.0075, with the next
            // sample 0.003 away, gives fraction 0.5, so settle time is (i + 0.5) × SampleTimeMs. A
            // fully settled trace leaves it at 0.
            m_inputs.SettleTime = 0;

            // Find the settling time
            for (int i = (m_filteredPts.Length - 1); i >= 0; i--)
            {
                if (Math.Abs(m_filteredPts[i] - m_inputs.RefPosition) > initLevelUnits)
                {
                    //account for fractional time stamp offset
                    double fraction;
                    if (i == m_filteredPts.Length - 1)
                    {
                        fraction = 1.0;
                    }
                    else
                    {
                        fraction = (Math.Abs(m_filteredPts[i] - m_inputs.RefPosition) - initLevelUnits) / Math.Abs(m_filteredPts[i] - m_filteredPts[i + 1]);
                    }

                    m_inputs.SettleTime = (i + fraction) * m_scope.SampleTimeMs;
                    break;
                }
            }

            // The capture is resized only when settling falls outside the middle third of the
            // window. The new length is twice the settle time, limited to 75..2000 ms. For
            // example, settling at 100 ms in a 520 ms capture sets StepTimeBase to 200.
            if (m_inputs.AnalyzeSettling && (m_inputs.SettleTime > (m_lastCaptureTime * 2.0 / 3.0) || m_inputs.SettleTime < (m_lastCaptureTime * 1.0 / 3.0)))
            {
                m_inputs.StepTimeBase = (int)Math.Max(Math.Min(m_inputs.SettleTime  * 2.0, 2000), 75);
            }

            // Put the reference position in unitless terms again
            m_inputs.RefPosition *= m_monAmp.Value / Math.Abs(m_inputs.PosnStepSize);

            // Find overshoot
            double os = m_inputs.RefPosition - (m_inputs.NumOvershoots > 0 ? OS_EXIT_LEVEL : OS_ENTRY_LEVEL);
            // Thresholds alternate below and above the reference as each crossing is found. The
            // exit band is used only at crossings the previous analysis already counted. For
            // example, with NumOvershoots 1 the first threshold uses 1% and the next two use 1.5%.
            bool firstEntryIn = true;
            m_inputs.TrqSatAtRefCross = false;
            // Needs at least two samples, because index 0 is used only as the time origin.
            m_inputs.TrqSatAtStimStart = scopeData[1].Exception == ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT ||
                                         scopeData[1].Exception == ExceptionStates.DACQ_EXCP_TRQ_SAT;
            int settleState = 0;
            for (int i = 1; i < scopeData.Count; ++i) {
                double val = scopeData[i][0] * m_monAmp.Value / Math.Abs(m_inputs.PosnStepSize);
                switch (settleState) {
                    case 0: {
                        // The reference crossing is the first sample at or below the reference,
                        // timed from the first sample's time stamp.
                        if (firstEntryIn && val <= m_inputs.RefPosition) {
                            firstEntryIn = false;
                            m_inputs.RefCrossTime = scopeData[i].TimeStamp - scopeData[0].TimeStamp;
                            m_inputs.TrqSatAtRefCross = scopeData[i].Exception == ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT ||
                                                        scopeData[i].Exception == ExceptionStates.DACQ_EXCP_TRQ_SAT;
                        }
                        m_inputs.Os1Ampl = Math.Max(m_inputs.Os1Ampl, m_inputs.RefPosition - val);
                        if (val < os) {
                            settleState = 1;
                            // From here on, an overshoot back above the reference plus the band
                            // and Os2Tare moves the state to 1.
                            m_inputs.Overshoot1Time = i * m_scope.SampleTimeMs;

                            // Try to keep time to compare against zero in settling time
                            // calcs to avoid divide by zero.  Little impact to OS1 ampl.
                            os = m_inputs.RefPosition + (m_inputs.NumOvershoots > 1
                                                             ? OS_EXIT_LEVEL
                                                             : OS_ENTRY_LEVEL) + m_inputs.Os2Tare;
                        }
                        break;
                    }
                    case 1: {
                        m_inputs.Os1Ampl = Math.Max(m_inputs.Os1Ampl, m_inputs.RefPosition - val);
                        m_inputs.Os2Ampl = Math.Max(m_inputs.Os2Ampl, val - m_inputs.RefPosition);
                        if (val > os) {
                            settleState = 2;
                            m_overshoot2time = i * m_scope.SampleTimeMs;
                            // A second overshoot more than 3% above the reference (plus Os2Tare)
                            // counts as ringing and ends the scan at once.
                            if (val > m_inputs.RefPosition + 0.03 + m_inputs.Os2Tare) {
                                m_inputs.Ringing = true;
                                i = scopeData.Count;
                            } else {
                                os = m_inputs.RefPosition - (m_inputs.NumOvershoots > 2 ? OS_EXIT_LEVEL : OS_ENTRY_LEVEL);
                            }
                        }
                        break;
                    }
                    case 2: {
                        m_inputs.Os2Ampl = Math.Max(m_inputs.Os2Ampl, val - m_inputs.RefPosition);
                        if (val > m_inputs.RefPosition + 0.03) {
                            m_inputs.Ringing = true;
                        }
                        // Crossing back below in state 2 is a third overshoot, which always counts
                        // as ringing and ends the scan.
                        if (val < os) {
                            m_overshoot3time = i * m_scope.SampleTimeMs;
                            settleState = 3;
                            m_inputs.Ringing = true;
                            i = scopeData.Count;
                        }
                        break;
                    }
                }
            }

            // Check for saturation and adjust motion scaling appropriately
            double maxVal = GetMaxValue(scopeData);
            // Uses the largest absolute trace value, in fractions of full scale. Above 0.95 the
            // next monitor range is doubled. Below 0.4 it is halved, but only while the factor is
            // above 1.5, so the 4/3 starting value is never halved.
            if (maxVal > 0.95) {
                // Widen the scope range when the trace nears full scale
                m_inputs.ScopeRangeFactor *= 2;
            }
            else if (maxVal < 0.4 && m_inputs.ScopeRangeFactor > 1.5) {
                m_inputs.ScopeRangeFactor /= 2;
            }
            
            // The final state, 0 to 3, becomes the overshoot count that the next analysis uses to
            // pick its bands.
            m_inputs.NumOvershoots = settleState;
            m_inputs.AnalyzeSettling = false;
        }

        /// <summary>
        /// Finds the settled level of the step trace in trace units. A short moving average
        /// covering about 6 ms, with between 4 samples and 1/20 of the capture, fills
        /// m_filteredPts. If the last quarter of that is flat within 1%, its last point is the
        /// reference. Otherwise a longer average sized from the FFT of the second half is compared
        /// with the short one.
        /// </summary>
        private void FindRefPosn(IList<IDataAcqPoint> scopeData)
        {
            // For example, at 0.5 ms per sample this gives 12 points. With 512 captured points the
            // 1/20 cap of 25 does not apply.
            int filtLen = (int)(6.0 / m_scope.SampleTimeMs);
            
            // Use at most 1/20 of the data set
            if (filtLen > m_inputs.VarPtsCount / 20)
            {
                filtLen = m_inputs.VarPtsCount / 20;
            }

            filtLen = Math.Max(filtLen, 4);

            m_filteredPts = ApplyFIR(scopeData, filtLen);
            m_refreshFilt = true;

            // Only the last quarter of the filtered trace is checked for flatness.
            int endInd = (int)(m_filteredPts.Length * 0.75);
            double minVal = m_filteredPts[endInd];
            double maxVal = m_filteredPts[endInd];
            for (int i = endInd + 1; i < m_filteredPts.Length; ++i)
            {
                minVal = Math.Min(minVal, m_filteredPts[i]);
                maxVal = Math.Max(maxVal, m_filteredPts[i]);
            }

            if (maxVal - minVal <= OS_EXIT_LEVEL)
            {
                m_inputs.RefPosition = m_filteredPts.Last();
                return;
            }

            // The FFT covers only the second half of the capture, from Count/2 to the end.
            m_fftMagPts = FFT.CalcMagnitude(scopeData.Select(x => (double)x[0]).ToList(), (uint)scopeData.Count / 2,
                (uint)scopeData.Count - 1, true);
            m_refreshFft = true;

            int wantedFiltLen = 0;
            int midInd = m_fftMagPts.Count;
            // The first bin above 0.05 sets the longer window to the bin count divided by that bin
            // index. If no bin qualifies, the window stays 0 and the floor below decides.
            for (int i = 1; i <= midInd / 2; ++i)
            {
                if (m_fftMagPts[i] > 0.05)
                {
                    // Get a single window from the differentiation point - 1 stim cycle at most
                    wantedFiltLen = midInd / i;
                    break;
                }
            }

            // The long window is at least ten times the short one.
            wantedFiltLen = Math.Max(wantedFiltLen, 10 * filtLen);
            m_filteredFftPts = ApplyFIR(scopeData, wantedFiltLen);

            // Scans backward for the latest sample where the long and short averages agree within
            // 0.005, and takes the long average there as the reference.
            for (int i = m_filteredFftPts.Length - 1; i >= 0; --i) {
                if (Math.Abs(m_filteredFftPts[i] - m_filteredPts[i]) < 0.005) {
                    m_inputs.RefPosition = m_filteredFftPts[i];
                    return;
                }
            }

            // With no agreement anywhere, the last short-average point is used.
            m_inputs.RefPosition = m_filteredPts.Last();
        }

        /// <summary>
        /// Computes the FFT of the whole capture, scales it, smooths it with a centred moving
        /// average, and compares each bin with its smoothed value in dB. The loudest qualifying
        /// peak sets ResonLevel, ResonAmpl, ResonFIR and ResonFrequency, and ResonanceDetected is
        /// set from the dB thresholds. Tracking captures use a single amplitude floor and
        /// threshold; other captures have a high-amplitude band, a run-based low-amplitude band,
        /// and a gain applied above 1000 Hz.
        /// </summary>
        internal void DetectResonance(IList<IDataAcqPoint> scopeData) {
            m_fftMagPts = scopeData.Count <= 0 ? Array.Empty<double>() : 
                FFT.CalcMagnitude(scopeData.Select(x => (double)x[0]).ToList(), 0, (uint)(scopeData.Count - 1), true);

            if (m_monVar.Value == (int)ScopeVariable.DirectionalTracking) {
                // For step response, calculate the magnitude assuming the amplitude displayed refers to a single 
                // period meaning the integral of the step shapes is independent of frequency.  For other types
                // of stimulus, use the displayed val because we do not know the wavelength.
                for (int i = 0; i < m_fftMagPts.Count; ++i) {
                    // Tracking magnitudes are normalised to the 30-degree step size of
                    // PosnStepSetup, computed here in floating point.
                    m_fftMagPts[i] *= m_monAmp.Value / (m_stepResActive.Value * 30.0 / 360.0);
                }
            } else if (Math.Round(m_monAmp.Value, 2) != 25) {
                // Other monitors are rescaled by monAmp/25, so captures at different full scales
                // compare with one taken at 25. At 25 the values are left as they are.
                for (int i = 0; i < m_fftMagPts.Count; ++i) {
                    m_fftMagPts[i] *= m_monAmp.Value / 25;
                }
            }

            m_refreshFft = true;
            // Bin width is half the sample rate divided by half the bin count, using integer
            // division. For example, 0.5 ms samples and 512 bins give 1000 / 256 ≈ 3.9 Hz per bin.
            double freqRes = 1000.0 / m_scope.SampleTimeMs / 2 / ((m_fftMagPts.Count + 1) / 2);
            // Bins at or below this frequency are never taken as resonance.
            double minResonFreqHz = FindMinResonanceFreq(scopeData);

            // Determine the filter length in units of Hz/sample
            ApplyFftFIR(m_fftMagPts.ToArray(), out m_filteredFftPts, (int)(m_inputs.Settings.FftFiltLen / freqRes));
            m_refreshFiltFft = true;

            // All results are cleared first, so a capture with no qualifying peak reports level 0
            // and frequency -1 before the fallback below.
            m_inputs.ResonLevel = 0;
            m_inputs.ResonLowLevel = 0;
            m_inputs.ResonFrequency = -1;
            m_inputs.ResonAmpl = 0;
            m_inputs.ResonFIR = 0;

            // State for runs of low-amplitude bins. The highest dB bin in the current run is
            // remembered until the run ends.
            int consecCount = 0;
            double maxSpikeAmpl = double.MinValue;
            double maxSpikeMag = double.MinValue;
            int maxSpikeMagInd = 0;
            double maxSpikeLevelFreq = 0.0;
            // Despite its name, this holds the frequency of the highest dB level found, or -1.
            double maxFFTResonLvl = -1;
            bool initializeFFTResonLvl = false;
            double prevAmpl = double.NaN;
            bool isFirAmplHigherThanFFTAmpl = false;
            // Covers bins 1 up to half the spectrum; bin 0 is skipped.
            for (int i = 1; i < (m_fftMagPts.Count+1) / 2; ++i) {
                if (double.IsNaN(prevAmpl)) {
                    prevAmpl = m_fftMagPts[i];
                }

                double curFreq = (double)i * freqRes;
                // Above 1000 Hz, non-tracking amplitudes are multiplied by a gain of
                // ResonHighFreqAmplAdj dB. For example, an adjustment of 6 dB roughly doubles
                // them.
                var curFFTAmpl = curFreq < 1000.0 || m_monVar.Value == (int)ScopeVariable.DirectionalTracking
                    ? m_fftMagPts[i]
                    : m_fftMagPts[i] * Math.Pow(10, m_inputs.Settings.ResonHighFreqAmplAdj / 20.0);
                // Latches once any smoothed bin has exceeded its raw bin.
                isFirAmplHigherThanFFTAmpl |= m_filteredFftPts[i] > m_fftMagPts[i];
                if (curFreq > minResonFreqHz) {
                    // Detection turns on, and stays on, at the first rise in amplitude above the
                    // minimum frequency after that latch. The falling slope before the first
                    // valley is therefore ignored.
                    initializeFFTResonLvl |= (prevAmpl < curFFTAmpl) & isFirAmplHigherThanFFTAmpl;

                    if (initializeFFTResonLvl && m_filteredFftPts[i] > 0 && m_fftMagPts[i] > 0) {
                        // Level of a bin above its smoothed value in dB. For example, a bin of
                        // 0.02 over a smoothed 0.01 gives about 6 dB.
                        double maxCurResonLvl = Math.Log10(m_fftMagPts[i]/m_filteredFftPts[i]) * 20;
                        if (m_monVar.Value == (int)ScopeVariable.DirectionalTracking) {
                            // In tracking mode only the highest dB level among bins above the
                            // tracking floor is kept. ResonFrequency is then filled from the
                            // fallback below.
                            if (curFFTAmpl > m_inputs.Settings.ResonMinTrackAmplThresh
                                && m_inputs.ResonLevel < maxCurResonLvl) {
                                m_inputs.ResonLevel = maxCurResonLvl;
                                m_inputs.ResonAmpl = curFFTAmpl;
                                m_inputs.ResonFIR = m_filteredFftPts[i];
                                maxFFTResonLvl = curFreq;
                            }
                        }
                        else {
                            if (curFFTAmpl > m_inputs.Settings.ResonMinAmplThresh) {
                                // Among strong bins, the frequency goes to the largest amplitude
                                // that also clears the dB threshold, while ResonLevel follows the
                                // highest dB separately. The two can come from different bins.
                                if (m_inputs.ResonAmpl < curFFTAmpl && maxCurResonLvl > m_inputs.Settings.ResonThreshDb) {
                                    m_inputs.ResonAmpl = curFFTAmpl;
                                    m_inputs.ResonFIR = m_filteredFftPts[i];
                                    m_inputs.ResonFrequency = curFreq;
                                }

                                if (m_inputs.ResonLevel < maxCurResonLvl) {
                                    m_inputs.ResonLevel = maxCurResonLvl;
                                    maxFFTResonLvl = curFreq;
                                }
                            }
                            else if (m_inputs.DetectLowResonances && curFFTAmpl > m_inputs.Settings.ResonLowMinAmplThresh) {
                                // Weak bins above the low floor extend the current run, and the
                                // run's highest dB bin is remembered.
                                consecCount++;
                                if (maxCurResonLvl > maxSpikeMag) {
                                    maxSpikeAmpl = curFFTAmpl;
                                    maxSpikeMag = maxCurResonLvl;
                                    maxSpikeMagInd = i;
                                    maxSpikeLevelFreq = curFreq;
                                }
                            }
                            else {
                                // Ignore isolated spikes
                                if (consecCount >= m_inputs.MinResonSpikeWidth) {
                                    // A run is scored only when a bin outside both bands ends it
                                    // and the run was at least MinResonSpikeWidth bins wide.
                                    if (m_inputs.ResonAmpl < maxSpikeAmpl && maxSpikeMag > m_inputs.Settings.ResonLowThreshDb) {
                                        m_inputs.ResonAmpl = maxSpikeAmpl;
                                        m_inputs.ResonFIR = m_filteredFftPts[maxSpikeMagInd];
                                        m_inputs.ResonFrequency = maxSpikeLevelFreq;
                                    }

                                    if (m_inputs.ResonLowLevel < maxSpikeMag) {
                                        m_inputs.ResonLowLevel = maxSpikeMag;
                                    }
                                }

                                // Clear consecutive counter and low spike magnitude
                                consecCount = 0;
                                maxSpikeMag = double.MinValue;
                            }
                        }
                    }
                }

                prevAmpl = curFFTAmpl;
            }

            // If no bin set a frequency, the frequency of the highest dB level is used. It stays
            // -1 when no level was recorded.
            if (m_inputs.ResonFrequency < 0) {
                m_inputs.ResonFrequency = maxFFTResonLvl;
            }

            // Update resonance detected state
            m_inputs.ResonanceDetected = m_monVar.Value == (int)ScopeVariable.DirectionalTracking
                ? m_inputs.ResonLevel > m_inputs.Settings.ResonTrackingThreshDb
                : m_inputs.ResonLevel > m_inputs.Settings.ResonThreshDb || m_inputs.ResonLowLevel > m_inputs.Settings.ResonLowThreshDb;
        }

        /// <summary>
        /// Linear remap from one range to another. For example, a trace value of 0.5 from -1..1
        /// onto -400..400 gives 200. A zero-width source range divides by zero.
        /// </summary>
        private static double Map(double value, double fromMin, double fromMax, double toMin, double toMax) {
            // Figure out how 'wide' each range is
            double inPos = (value - fromMin);
            double inRange = fromMax - fromMin;

            // Convert the left range into a 0-1 range (float)
            double scale = inPos / inRange;

            // Convert the 0-1 range into a value in the right range.
            return (toMax - toMin) * scale + toMin;
        }

        /// <summary>
        /// Builds the spectrum, its smoothed curve, the dB threshold curve and the
        /// minimum-amplitude step line, then raises the FFT plot event. A vertical cursor marks the
        /// resonance frequency when ResonanceDetected is set.
        /// </summary>
        private void PlotFft(IList<double> fftPoints, IList<double> filteredFftPoints) {
            double minX = 1000 / m_scope.SampleTimeMs;
            int maxInd = fftPoints.Count - 1;
            // X spacing is the sample rate divided by the last bin index, and only the lower half
            // of the bins is plotted.
            double dX = Math.Abs(minX / maxInd);

            double resonSuspectFrequency = m_inputs.ResonanceDetected ? m_inputs.ResonFrequency : -1;
            double? resonFreqLine = null;
            if (resonSuspectFrequency >= 0) {
                resonFreqLine = resonSuspectFrequency;

                // Pausing is requested whenever a resonance is plotted and PauseOnResonance is
                // set.
                if (m_inputs.PauseOnResonance) {
                    m_pauseAutoTune.Invoke(this, EventArgs.Empty);
                }
            }

            // Create FFT Data
            XyDataSeries<double, double> fftData = new XyDataSeries<double, double>();
            for (int i = 1; i < (fftPoints.Count + 1) / 2; ++i) {
                fftData.Append(i * dX, fftPoints[i]);
            }

            // Create High Frequency Amplification Threshold Data
            XyDataSeries<double, double> filteredFftData = new XyDataSeries<double, double>();
            // The smoothed curve is spread over the sample rate divided by twice its length plus
            // one.
            double minFiltX = 1000 / m_scope.SampleTimeMs / (2 * filteredFftPoints.Count + 1);
            XyDataSeries<double, double> amplThreshData = new XyDataSeries<double, double>();
            double fftFreqRes = 1000.0 / m_scope.SampleTimeMs / 2 / ((fftPoints.Count + 1) / 2);
            double highFreqThreshFactor = Math.Pow(10, m_inputs.Settings.ResonHighFreqAmplAdj / 20.0);
            for (int i = 0; i < filteredFftPoints.Count; i++) {
                double curFreq = i * minFiltX;

                // Filtered FFT Points
                filteredFftData.Append(curFreq, filteredFftPoints[i]);

                // The ampl thresh settings are down levels, so lower dB values are
                // a higher threshold value.
                double curFreqFact = 1.0;
                // When no threshold applies to a bin, 100 dB puts the threshold curve 10^5 times
                // above the smoothed value.
                double curDbAmpl = 100.0;
                if (m_monVar.Value == (int)ScopeVariable.DirectionalTracking) {
                    curDbAmpl = m_inputs.Settings.ResonTrackingThreshDb;
                } else {
                    // Bins at 1000 Hz and above are compared using the same high-frequency gain as
                    // DetectResonance. The drawn threshold is divided by that gain so it lines up
                    // with the unscaled spectrum.
                    if (i * fftFreqRes >= 1000) {
                        curFreqFact = highFreqThreshFactor;
                    }

                    if (fftPoints[i] * curFreqFact > m_inputs.Settings.ResonMinAmplThresh) {
                        curDbAmpl = m_inputs.Settings.ResonThreshDb;
                    }
                    else if (m_inputs.DetectLowResonances) {
                        curDbAmpl = m_inputs.Settings.ResonLowThreshDb;
                    }
                }
                // For example, a 6 dB threshold over a smoothed value of 0.01 plots at about 0.02.
                amplThreshData.Append(curFreq, Math.Pow(10, (curDbAmpl / 20.0)) * filteredFftPoints[i] / curFreqFact);
            }

            var resonMinThreshData = new XyDataSeries<double, double>();

            // Min Amplitude Threshold
            if (fftData.Count > 0 && m_monVar.Value != (int)ScopeVariable.DirectionalTracking) {
                // Non-tracking captures get a horizontal minimum-amplitude line. When the spectrum
                // reaches 1000 Hz, the line steps down there by the high-frequency gain.
                if ((double)fftData.XMax >= 1000.0) {
                    resonMinThreshData.Append(0, m_inputs.Settings.ResonMinAmplThresh);
                    resonMinThreshData.Append(1000.0, m_inputs.Settings.ResonMinAmplThresh);
                    resonMinThreshData.Append(1000.0, m_inputs.Settings.ResonMinAmplThresh / highFreqThreshFactor);
                    resonMinThreshData.Append((double)fftData.XMax, m_inputs.Settings.ResonMinAmplThresh / highFreqThreshFactor);
                }
                else {
                    resonMinThreshData.Append(0, m_inputs.Settings.ResonMinAmplThresh);
                    resonMinThreshData.Append((double)fftData.XMax, m_inputs.Settings.ResonMinAmplThresh);
                }
            }

            var lineSettings = new[]
                { new LineSettings(fftData), 
                    new LineSettings(filteredFftData, Colors.Red), new LineSettings(amplThreshData, Colors.Pink), 
                    new LineSettings(resonMinThreshData, Colors.SkyBlue) };
            // The horizontal cursor always marks the tracking amplitude floor, even for
            // non-tracking captures.
            var cursorList = new List<CursorSettings>()
                { new CursorSettings(m_inputs.Settings.ResonMinTrackAmplThresh, Orientation.Horizontal, Brushes.PaleGreen) };
            if (resonFreqLine != null) {
                cursorList.Add(new CursorSettings(resonFreqLine.Value, Orientation.Vertical, Brushes.Pink));
            }

            // Plot the result
            m_fftScopeDataPlotUpdate.Invoke(this,
                new ScopeDataEventArgs(lineSettings,
                    new DoubleRange(1.0 * Math.Pow(10, m_inputs.FftMinExponent), 1.0 * Math.Pow(10, m_inputs.FftMaxExponent)), cursorList));
        }

        /// <summary>
        /// Plots the raw capture, mapped from fractions of full scale to ±monAmp, with cursors at
        /// the settle point and the three overshoot times. An empty capture still raises the event
        /// with no points.
        /// </summary>
        public void PlotDacqPts() {
            var points = ScopeData ?? new List<IDataAcqPoint>();

            double dX = m_scope.SampleTimeMs;
            double minY = -m_monAmp.Value;
            double maxY = m_monAmp.Value;
            double checkSettleTime = m_inputs.SettleTime;
            // A negative SettleTime, which means not analysed, suppresses the settle cursors.
            bool crossedSettled = checkSettleTime < 0;

            // Create a data series
            XyDataSeries<double, double> data = new XyDataSeries<double, double>();

            IList<CursorSettings> cursorList = new List<CursorSettings>();
            for (int i = 0; i < points.Count; i++) {
                double val = Map(points[i][0], -1, 1, minY, maxY);
                data.Append(i * dX, val);

                // The settle cursors go at the first sample whose time plus OS_EXIT_LEVEL passes
                // SettleTime: one vertical at that time and one horizontal at that sample's value.
                if (!crossedSettled && i * dX + OS_EXIT_LEVEL > checkSettleTime) {
                    cursorList.Add(new CursorSettings(i * dX, Orientation.Vertical, null));
                    cursorList.Add(new CursorSettings(val, Orientation.Horizontal, null));
                    crossedSettled = true;
                }
            }

            if (m_inputs.Overshoot1Time >= 0) {
                cursorList.Add(new CursorSettings(m_inputs.Overshoot1Time, Orientation.Vertical, Brushes.Red));
            }
            if (m_overshoot2time >= 0) {
                cursorList.Add(new CursorSettings(m_overshoot2time, Orientation.Vertical, Brushes.Green));
            }
            if (m_overshoot3time >= 0) {
                cursorList.Add(new CursorSettings(m_overshoot3time, Orientation.Vertical, Brushes.Blue));
            }
            // Raises the pause event on every raw plot when PauseOnPlotChange is set.
            if (m_inputs.PauseOnPlotChange) {
                m_pauseAutoTune.Invoke(this, EventArgs.Empty);
            }

            // Plot the result
            m_scopeDataPlotUpdate.Invoke(this,
                new ScopeDataEventArgs(new[] {new LineSettings(data) },
                    new DoubleRange(minY, maxY), cursorList));
        }

        /// <summary>
        /// Plots a trace in fractions of full scale, mapped to ±monAmp at the scope sample spacing,
        /// with no cursors.
        /// </summary>
        public void PlotFilteredScopeData(IList<double> points) {
            double minY = -m_monAmp.Value;
            double maxY = m_monAmp.Value;
            double dX = m_scope.SampleTimeMs;

            // Create a data series
            XyDataSeries<double, double> data = new XyDataSeries<double, double>();
            for (int i = 0; i < points.Count; i++) {
                double val = Map(points[i], -1, 1, minY, maxY);
                data.Append(i * dX, val);
            }

            // Plot the result
            m_filteredScopeDataPlotUpdate.Invoke(this,
                new ScopeDataEventArgs(new[] { new LineSettings(data) },
                    new DoubleRange(minY, maxY),
                    null));
        }
        
        /// <summary>
        /// Trailing moving average of channel 0 over filtLen samples. The first filtLen-1 outputs
        /// stay 0. For example, with filtLen 4, output 3 is the mean of samples 0..3 and output 4
        /// the mean of samples 1..4.
        /// </summary>
        private static double[] ApplyFIR(IList<IDataAcqPoint> srcPts, int filtLen) {
            // A non-positive length, or one more than a sample longer than the input, returns an
            // empty array.
            if (filtLen <= 0 || filtLen - 1 > srcPts.Count) {
                return Array.Empty<double>();
            }

            double[] dstPts = new double[srcPts.Count];
            double avg = 0;
            for (int i = 0; i < srcPts.Count; ++i) {
                avg += srcPts[i][0];
                if (i >= filtLen - 1) {
                    dstPts[i] = avg / filtLen;
                    avg -= srcPts[i - filtLen + 1][0]; // Drop the oldest sample from the window
                }
            }

            return dstPts;
        }

        /// <summary>
        /// Centred moving average over the first half of the spectrum, so the output is half the
        /// input length. A window longer than that half is cut to a quarter of the input. For
        /// example, with filtLen 8 the first average fills outputs 0..3, each later average lands 4
        /// points back, and the last one fills the tail.
        /// </summary>
        private static void ApplyFftFIR(double[] srcPts, out double[] dstPts, int filtLen) {
            if (srcPts.Length/2 < filtLen) {
                filtLen = srcPts.Length / 4;
            }

            dstPts = new double[srcPts.Length / 2];
            double avg = 0;
            for (int i = 0; i < dstPts.Length; ++i) {
                avg += srcPts[i];
                if (i == filtLen - 1) {
                    for (int j = 0; j <= Math.Min(dstPts.Length - 1, i - filtLen / 2); j++) {
                        dstPts[j] = avg / filtLen;
                    }

                    avg -= srcPts[i - filtLen + 1]; // Drop the oldest sample from the window
                } else if (i == dstPts.Length - 1) {
                    for (int j = (i - filtLen / 2); j < dstPts.Length; ++j) {
                        dstPts[j] = avg / filtLen;
                    }
                } else if (i > filtLen - 1) {
                    dstPts[i - filtLen / 2] = avg / filtLen;
                    avg -= srcPts[i - filtLen + 1]; // Drop the oldest sample from the window
                }
            }
        }

        /// <summary>
        /// For position steps that stop after acquisition, the search waits for the trace to first
        /// cross the level (dataAvg + searchDiff) / 2 from the start side. The time to that
        /// crossing then raises the minimum frequency to 8000 / ((i + 1) × SampleTimeMs × 6), never
        /// below 50 Hz. For example, a crossing at index 39 with 0.5 ms samples gives 8000 / 120 ≈
        /// 66.7 Hz. With no crossing the minimum stays at 50 Hz.
        /// </summary>
        private double FindMinResonanceFreq(IList<IDataAcqPoint> points) {
            double minResonFreqHz = MIN_RESON_FREQ;
            if (m_inputs.StopStimAfterAcq && m_motionGen.MotionType == MotionTypes.Position) {
                // Find avg over the step response wst when we started
                // Start at index 2 to eliminate bad data
                double dataAvg = GetDataAverage(points, 2, points.Count) / m_monAmp.Value;
                double searchDiff = points[2][0] - dataAvg;
                for (int i = 2; i < points.Count; ++i) {
                    if ((searchDiff < 0) != (points[i][0] < (dataAvg + searchDiff) / 2)) {
                        minResonFreqHz = Math.Max(MIN_RESON_FREQ, 
                                                  8000.0 / ((i + 1) * m_scope.SampleTimeMs * 6.0));
                        break;
                    }
                }
            }

            return minResonFreqHz;
        }

        /// <summary>
        /// Builds a two-tone sine signal, sets the monitor full scale to 5 on the node, takes its
        /// FFT and plots it.
        /// </summary>
        internal void TestFft() {
            int pts = MAX_SCOPE_TRACKING_RES;
            double amplitude = 1.1;
            int freqIndex1 = 100;
            int freqIndex2 = 200;
            double[] points = new double[pts];

            // Measure FFT speed
            double startTimer = m_inputs.TotalTime;

            // Fake up some data
            const double twoPi = 2.0 * Math.PI;
            double i1Rad = twoPi * (freqIndex1 * (m_scope.SampleTimeMs / 1000.0));
            double i2Rad = twoPi * (freqIndex2 * (m_scope.SampleTimeMs / 1000.0));
            for (int i = 0; i < points.Length - 1; ++i) {
                points[i] = amplitude * Math.Sin(i1Rad * i) + amplitude * 2 * Math.Sin(i2Rad * i);
            }

            // Fake up channel settings
            m_inputs.VarPtsCount = pts;
            m_monAmp.ValueSetRequest(5.0);

            // Do the FFT and the plotting
            m_fftMagPts = FFT.CalcMagnitude(points, 0, (uint)points.Length - 1, true);
            double fftTime = m_inputs.TotalTime - startTimer;
            startTimer = m_inputs.TotalTime;
            PlotDacqPts();
            PlotFft(m_fftMagPts, m_filteredFftPts);
            double plotTime = m_inputs.TotalTime - startTimer;
        }

        #endregion
        
        /// <summary>
        /// Raises a gain by incrPct once per step response until ringing or the gain's maximum
        /// shows on two steps in a row. Between gain changes it can insert a torque-response
        /// resonance step, which ends the sweep if resonance is found. Each call advances one phase
        /// and returns; MinorStateComplete reports the end.
        /// </summary>
        internal void IncreaseUntilRinging(Inputs inputs, IParameter<int> param, double incrPct, bool testStepResonance = false)
        {
            if (inputs.MinorStateComplete) {
                inputs.MinorStateComplete = false;
                // The resonance step is used only once the reference crossing is fast enough. For
                // example, an initial crossing of 20 ms with StepResonStartRefCrossPct 50 enables
                // it below 10 ms.
                m_resonTestOption = testStepResonance;
                // Test resonance with a step as the gain is increased.  
                // This will only affect the first iteration (terminal condition) below.
                m_testResonanceITR = m_resonTestOption
                            && inputs.RefCrossTime < m_inputs.InitRefCrossTime * inputs.Settings.StepResonStartRefCrossPct / 100.0;

                inputs.ResonanceDetected = false;
                inputs.ResonanceMoveComplete = true;

                m_exitCnt = 0;
                m_continueCnt = 0;

                inputs.StepRespComplete = true;
                // Without a resonance test the first position step starts right away. Otherwise
                // the resonance step runs first, on the next call.
                if (!m_testResonanceITR) {
                    PosnStep();
                    return;
                }
            }

            if (m_testResonanceITR) {
                ResonanceStep(inputs);
                m_testResonanceITR = !inputs.ResonanceMoveComplete;
                // After a resonance step that found nothing, a fresh position step begins.
                // StepRespComplete is true at that point, so PosnStep starts a new step rather
                // than continuing the old one.
                if(inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                {
                    PosnStep();
                }
                return;
            }

            if (!inputs.StepRespComplete) {
                PosnStep();
                return;
            }

            // For example, ringing on one step stops the gain increases. A second ringing step in
            // a row finishes the sweep, while two clean steps in a row reset both counters and
            // increases resume. A clean step between two ringing ones resets nothing, so the next
            // ringing step still finishes.
            if (inputs.Ringing || param.Value == param.MaxValue) {
                ++m_exitCnt;
                // Exit gracefully when we get 2 rings in a row
                if (m_exitCnt >= 2) {
                    m_atLogger?.LogStatus("Transition", $"Ringing: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                    inputs.MinorStateComplete = true;
                    return;
                }
            } else if (m_exitCnt > 0) {
                ++m_continueCnt;
                // Exit gracefully when we get 2 in a row
                if (m_continueCnt >= 2) {
                    m_exitCnt = 0;
                    m_continueCnt = 0;
                }
            }

            // Only increase the value to the point where we can still take one more step after this
            if (m_exitCnt == 0) {
                // The product is clamped to the int range before the cast, so a large gain cannot
                // wrap around.
                var value = param.Value * (1.0 + incrPct);
                value = Math.Clamp(value, int.MinValue, int.MaxValue);
                param.ValueSetRequest((int)value);
                // A second increase is requested when the last step showed fewer than two
                // overshoots, computed from param.Value as read at that moment.
                if (inputs.NumOvershoots < 2) {
                    value = param.Value * (1.0 + incrPct);
                    value = Math.Clamp(value, int.MinValue, int.MaxValue);
                    param.ValueSetRequest((int)value);
                }
            }

            // Test resonance at the new iterated value if we're supposed to.
            m_testResonanceITR = m_resonTestOption
                                 && inputs.RefCrossTime < m_inputs.InitRefCrossTime * inputs.Settings.StepResonStartRefCrossPct / 100.0;
            // The resonance decision is made again for the new gain. When the test applies, the
            // next call runs ResonanceStep instead of a position step.
            if(!m_testResonanceITR)
            {
                PosnStep();
            }
        }

        /// <summary>
        /// Runs one torque-response step through PosnStep, which makes ProcessScopeData check for
        /// resonance. When the step completes, ResonanceMoveComplete is set, and MinorStateComplete
        /// is set too if resonance was found.
        /// </summary>
        private void ResonanceStep(Inputs inputs) {
            if (inputs.ResonanceMoveComplete) {
                inputs.ResonanceMoveComplete = false;
                inputs.ResonanceDetected = false;
                inputs.StepRespComplete = true;
                PosnStep(false, true);
                return;
            }

            if (!inputs.StepRespComplete) {
                PosnStep(false, true);
                return;
            }

            if (inputs.ResonanceDetected) {
                m_atLogger?.LogStatus("Transition", "Step resonance detected");
                inputs.MinorStateComplete = true;
            }

            inputs.ResonanceMoveComplete = true;
        }

        /// <summary>
        /// Lowers Kp by dividing by 1 + KpIncrPct each step until two steps in a row show no
        /// overshoot. It then stores that Kp in KpZero and restores the entry Kp. For example, 5000
        /// with 10% becomes 4545, then 4132. The same counter rules as IncreaseUntilRinging allow
        /// one overshooting step to interrupt an exit run.
        /// </summary>
        internal void TuneKpZero() {
            if (m_inputs.MinorStateComplete) {
                m_inputs.MinorStateComplete = false;

                // Save off base gain for reversion
                m_entryKpOut = m_kp.Value;
                m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + m_inputs.KpIncrPct)));
                m_exitCnt = 0;
                m_continueCnt = 0;

                m_inputs.StepRespComplete = true;
                PosnStep();
                return;
            }

            if (!m_inputs.StepRespComplete) {
                // Step not done yet
                PosnStep();
                return;
            }

            // 'Done moving...  Response done'
            if (m_inputs.NumOvershoots == 0) {
                // Kp is not lowered again while a possible exit is being confirmed.
                ++m_exitCnt;
                // Exit gracefully when we get 2 in a row
                if (m_exitCnt >= 2) {
                    m_atLogger?.LogStatus("Transition", $"No OS seen: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                    // Save off Kp Output for use before KV settles
                    m_kpZero.ValueSetRequest(m_kp.Value);

                    // Revert to entry Kp
                    m_kp.ValueSetRequest((int)m_entryKpOut);

                    m_inputs.MinorStateComplete = true;
                    return;
                }
            } else if (m_exitCnt > 0) {
                ++m_continueCnt;
                // Exit gracefully when we get 2 in a row
                if (m_continueCnt >= 2) {
                    m_exitCnt = 0;
                    m_continueCnt = 0;
                }
            }

            // The division result is truncated by the int cast.
            if (m_exitCnt == 0) {
                m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + m_inputs.KpIncrPct)));
            }

            // We didn't exit this time, so there must have been an os, regardless of whether we detected it or not
            m_inputs.NumOvershoots = 1;

            PosnStep();
        }

        /// <summary>
        /// Rounds a target capture length up to a power-of-two sample count, unless the next lower
        /// power is within 10% of the target. It returns the result in ms, rounded up to a multiple
        /// of 10. For example, 500 ms at 0.5 ms per sample is 1000 samples, which becomes 1024
        /// samples, or 512 ms, and returns 520.
        /// </summary>
        public int CalculateFftTimebase(double targetMs) {
            double samples = targetMs / m_scope.SampleTimeMs;

            int log2 = (int)(Math.Log(samples) / Math.Log(2));
            if ((samples * 0.9) < Math.Pow(2.0, log2)) {
                samples = Math.Pow(2.0, log2);
            } else {
                samples = Math.Pow(2.0, log2 + 1);
            }

            // Return a 10ms multiple
            return ((int)(samples * m_scope.SampleTimeMs / 10.0) + 1) * 10;
        }

        /// <summary>
        /// Reading returns the latched flag and clears it, so each completion is seen by exactly
        /// one reader. The setter only ORs, so it can raise the flag but never clear it.
        /// </summary>
        public bool MoveWentDone {
            get {
                lock (m_moveDoneLock) {
                    bool retVal = m_moveWentDone;
                    m_moveWentDone = false;
                    return retVal;
                }
            }
            private set {
                m_moveWentDone |= value;
            }
        }
        
        /// <summary>
        /// Removes itself after the first non-zero value, so only one completion is latched per
        /// move until ClearLastMove re-attaches it.
        /// </summary>
        private void MoveWentDone_ValueChanged(object sender, ValueChangedEventArgs<uint> args) {
            lock (m_moveDoneLock) {
                if (args.NewValue != 0) {
                    MoveWentDone = true;
                    m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);
                }
            }
        }
        
        internal void RefreshMoveWentDone() {
            m_moveDone.Refresh();
        }

        /// <summary>
        /// Same read-and-clear latch as MoveWentDone, for the move-command-complete field.
        /// </summary>
        public bool MoveWentIdle {
            get {
                lock (m_moveIdleLock) {
                    bool retVal = m_moveWentIdle;
                    m_moveWentIdle = false;
                    return retVal;
                }
            }
            private set {
                m_moveWentIdle |= value;
            }
        }

        private void MoveWentIdle_ValueChanged(object sender, ValueChangedEventArgs<uint> args) {
            lock (m_moveIdleLock) {
                if (args.NewValue != 0) {
                    MoveWentIdle = true;
                    m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
                }
            }
        }

        internal void RefreshMoveWentIdle() {
            m_moveCmdComplete.Refresh();
        }

        public int TorqueTableIndex => m_tuningAdjuster.TrqTableIndex;

        /// <summary>
        /// Prepares for a new move. It detaches both handlers, clears both latches, then blocks,
        /// polling every 10 ms, until the drive reports both attention fields as zero. After that
        /// it re-attaches the handlers and seeds the latches from the current values, in case a
        /// change landed between the last poll and the re-attach.
        /// </summary>
        public void ClearLastMove()
        {
            // Clear out the move go-done trackers
            m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
            m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);

            bool dummy = MoveWentIdle;// Read to clear.
            dummy = MoveWentDone;

            // Wait for nodes to clear out 'move done' and 'move idle'
            // flags. 
            m_statusAttnRiseReg.Refresh();
            while (m_moveCmdComplete.Value != 0 || m_moveDone.Value != 0)
            {
                Thread.Sleep(10);
                m_statusAttnRiseReg.Refresh();
            }

            m_moveDone.ValueChanged.AddHandler(MoveWentDone_ValueChanged);
            m_moveCmdComplete.ValueChanged.AddHandler(MoveWentIdle_ValueChanged);

            // The latches are seeded under their locks, so a handler firing at the same time
            // cannot be overwritten.
            lock (m_moveIdleLock)
            {
                MoveWentIdle = m_moveCmdComplete.Value != 0;
            }
            lock (m_moveDoneLock)
            {
                MoveWentDone = m_moveDone.Value != 0;
            }
        }
        /// <summary>
        /// Adds an armed scope trigger to the move-ready conditions. Only moves that will be
        /// captured need it.
        /// </summary>
        public bool NotReadyForNextMove() {
            return NotReadyForNextMove_NoDataCapture() || !ScopeTriggerArmed;
        }

        /// <summary>
        /// Not ready while RMS is too high or the status field shows the last move command
        /// incomplete. The status field is read without a refresh.
        /// </summary>
        public bool NotReadyForNextMove_NoDataCapture() {
            return RmsLevelTooHigh() || m_statusRtMoveCmdComplete.Value == 0;
        }

        /// <summary>
        /// The node's asymmetric move duration for the target, plus a 2000 ms margin.
        /// </summary>
        public double CalculateMoveTimeout(int target, bool targetIsAbsolute) {
            return m_node.Motion.Adv.MovePosnAsymDurationMsec(target, targetIsAbsolute) + 2000.0;
        }
        /// <summary>
        /// Puts the drive into its auto-tune starting state: optimizer flag set, quiet stop,
        /// anti-hunt, fine tuning and non-linear gains off, and gain tracking on. It loads the
        /// starting gains and torque-loop gains and zeroes the feed-forwards. KpZero and KiZero are
        /// copied from the Kp and Ki values read just after their set requests.
        /// </summary>
        public void SetInitGains(Inputs inputs) {
            // Indicate we're optimizing
            m_inOptFld.ValueSetRequest(1);
            // Select general tuning mode while the drive is disabled
            if (m_opModeFld != null && m_enabledFld.Value == 0) {
                // The mode is written only when a mode field exists and the drive is disabled.
                m_opModeFld.ValueSetRequest((uint)DriveOperationMode.GeneralTuning);    // General tuning
            }

            // The quiet stop comes before the gain changes below.
            m_nodeStop.Execute(NodeStopType.Quiet);

            // Disable anti-hunt
            m_fldCfgAntiHunt.ValueSetRequest(0);
            // Enable track gains
            m_trackGainsFld.ValueSetRequest(1);
            // Disable fine tuning
            m_fineTuneField.ValueSetRequest(0);

            // Disable non-linear gains for knee detection
            m_disableNonLinear.ValueSetRequest(1);

            // Disable asymTrqLimiter
            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "FLD_TUNE_CFG_ASYM_TRQ_LIMIT", out IParamField asymFld)) {
                // Written only on nodes that have this field; elsewhere it is skipped.
                asymFld.ValueSetRequest(0);
            }

            // Base kv on encoder resolution
            m_kv.ValueSetRequest((int)Math.Round(10000.0 * ResolutionGainAdj, MidpointRounding.AwayFromZero));
            m_kp.ValueSetRequest(5000);
            m_kpZero.ValueSetRequest(m_kp.Value);
            m_ki.ValueSetRequest(10);
            m_kiZero.ValueSetRequest(m_ki.Value);
            // Kv and Knv start at 10000 scaled by ResolutionGainAdj, rounded away from zero. For
            // example, an adjustment of 2.0 gives 20000.
            m_knv.ValueSetRequest((int)Math.Round(10000.0 * ResolutionGainAdj, MidpointRounding.AwayFromZero));
            // Reset torque bias
            m_torqueBias.ValueSetRequest(0.0);
            // The torque bias is cleared both on the node and in the pending Inputs value, so the
            // two match.
            inputs.PendingTorqueBias = 0.0;
            
            // Set torque loop gains
            if(!inputs.PretunedTrqLoop)
            {
                // Without a pretuned torque loop, row 0 of the torque table is loaded. Otherwise
                // the adjuster's current row index is adopted.
                inputs.TorqueTableIndex = 0;
                AdjustTorqueGains(0);
            }
            else
            {
                inputs.TorqueTableIndex = TorqueTableIndex;
            }

            // Max tracking error to overshoot
            m_trackingErrLim.ValueSetRequest(m_stepResActive.Value);
            // Turn off feed forward
            m_kfa.ValueSetRequest(0);
            m_kfv.ValueSetRequest(0);
            m_kfj.ValueSetRequest(0);
        }
        #region IDisposable
        /// <summary>
        /// Detaches the move handlers and disposes the events and commands only once; further calls
        /// return at the m_disposed check.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (m_disposed)
                return;

            if (disposing) {
                m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);
                m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
                m_pauseAutoTune.Dispose();
                m_scopeDataPlotUpdate.Dispose();
                m_filteredScopeDataPlotUpdate.Dispose();
                m_fftScopeDataPlotUpdate.Dispose();
                m_relativeMove.Dispose();
                m_nodeStop.Dispose();
                m_syncPosition.Dispose();
            }

            m_disposed = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
