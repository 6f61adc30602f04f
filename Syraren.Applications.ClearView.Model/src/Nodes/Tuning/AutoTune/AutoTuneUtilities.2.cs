/*
 * Drives automatic servo tuning test moves and analyses the traces they capture. The public step
 * methods (TestPosnStep, IncreaseUntilRinging and TuneKpZero) are called again and again by the
 * caller. Each call advances a small state machine held in Inputs flags and private fields, sends
 * moves through the motion generator or a relative move, and returns early while it waits.
 * PosnStep starts a scope capture whose completion continuation runs ProcessScopeData, which
 * filters the trace, finds the reference position, overshoots, settle time and resonances, stops
 * the stimulus and raises the plot events. The results go back into Inputs, where the next call
 * reads them to choose the next gain change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DataAcquisition;
using SciChart.Data.Model;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.SignalProcessing;
using Syraren.Utilities.WeakEvents;
using static Syraren.Applications.ClearView.Model.Nodes.Scope.ScopeVariablesEnum;
using hwPlatform = sFndCLIWrapper.cliMNOptionReg._hwPlatforms;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune {
    //
    //  Some Utilities for AutoTune
    //
    internal class AutoTuneUtilities : IDisposable {
        #region Constants

        /// <summary>
        /// Number of synthetic samples TestFft builds for its two-tone FFT check.
        /// </summary>
        public const int MAX_SCOPE_TRACKING_RES = 512;
        public const int MAX_MOVE_TIME = 1000;    // Max 1 sec per stim move
        public const int MAX_FF_REFINEMENT = 2;
        /// <summary>
        /// Lowest resonance cutoff in Hz that FindMinResonanceFreq can return; DetectResonance only
        /// searches bins above the cutoff.
        /// </summary>
        private const double MIN_RESON_FREQ = 50.0;

        // On entry, go back in to overshot the desired value so that we can more
        // accurately find our way out; on exit use a more relaxed criteria, since
        // our overshoot will be smaller
        public const double OS_ENTRY_LEVEL = 0.015;  // At entry we go three time further than the rev cmd
        /// <summary>
        /// Both levels are fractions of the step size, because AnalyzeStepResponse scales the trace
        /// so that 1.0 is one full step; for example 0.01 of a 400-count step is 4 counts.
        /// </summary>
        public const double OS_EXIT_LEVEL = 0.01;   // At exit we go two times further than the rev cmd - somewhat empiric

        /// <summary>
        /// Number of consecutive qualifying results that IncreaseUntilRinging and TuneKpZero need
        /// before they finish, and also the number of contrary results that resets their exit
        /// count.
        /// </summary>
        public const int TRANSITION_COUNT_NEEDED = 2;
        public const double BASE_KV_INCR = 0.2;
        #endregion

        #region Helper Variables
        // Core objects
        private readonly sFndCLIWrapper.cliINode m_node;
        private readonly IParamCollection m_paramCollection;
        private readonly ISwScope m_scope;
        private readonly Inputs m_inputs;
        private readonly IAutoTuneLogger m_atLogger;

        // Commands
        private readonly MotionGenerator m_motionGen;
        private readonly RelativePositionMove m_relativeMove;
        private readonly NodeStop m_nodeStop;
        private readonly IRelayCommand m_syncPosition;

        // Tuning adjuster
        private readonly ITuningAdjuster m_tuningAdjuster;

        // Parameters
        private readonly IParameter<double> m_rmsLevel;
        private readonly IParameter<int> m_kv, m_ki, m_kiZero, m_knv, m_kfa, m_kfv, m_kfj;
        private readonly IParameter<int> m_kip, m_kii;
        private readonly IParameter<double> m_kr;
        /// <summary>
        /// Optional: stays null when the alert register has neither field, and AlertPresent then
        /// relies on the shutdown state alone.
        /// </summary>
        private readonly IParamField m_alertPresentField;
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameter<int> m_posnCmd;
        private readonly IParameter<double> m_velLim, m_accLim;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IParameter<double> m_speedLim;
        private readonly IParameter<ushort> m_monVar;
        private readonly IParameter<double> m_monAmp;
        private readonly IParameter<double> m_ke;
        private readonly IParameter<double> m_motorOhms;
        private readonly IParameter<double> m_rmsLimit;
        private readonly IParameter<double> m_busAtEnable;
        private readonly IParameter<int> m_encoderDensity;   // Needed only for 3.0 tuning
        /// <summary>
        /// May be null; SpeedMax then skips the user velocity cap.
        /// </summary>
        private readonly IParameter<double> m_atMaxVel; // Needed to adjust acceleration for users
        private readonly IParamField m_statusShutdownField;
        private readonly IParameter<int> m_kp, m_kpZero;
        private readonly IParamField m_statusRtMoveCmdComplete;
        /// <summary>
        /// Rising-edge status register; ClearLastMove refreshes it until its MoveDone and
        /// MoveCmdComplete fields both read zero.
        /// </summary>
        private readonly IBitFieldParam m_statusAttnRiseReg;
        private readonly IParamField m_moveDone, m_moveCmdComplete;
        /// <summary>
        /// Latched flags: the ValueChanged handlers set them, and reading MoveWentDone or
        /// MoveWentIdle clears them. Each flag is guarded by its own lock object.
        /// </summary>
        private bool m_moveWentDone = false;
        private bool m_moveWentIdle = false;
        private readonly IParamField m_fldCfgAntiHunt;
        private readonly IParamField m_trackGainsFld;
        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_disableNonLinear;
        private readonly IParameter<double> m_torqueBias;
        private readonly IParameter<int> m_trackingErrLim;
        private readonly IParamField m_opModeFld;
        private readonly IParamField m_inOptFld;
        private readonly IParamField m_enabledFld;

        // DataAcquisition stuff
        private Task<List<IDataAcqPoint>> m_dataAcqTask;
        /// <summary>
        /// Given to the scope with each capture; its callback sets ScopeTriggerArmed when the
        /// acquisition reports its trigger state. Progress&lt;T&gt; posts the callback to the
        /// synchronization context captured at construction, so the flag changes asynchronously to
        /// the step methods.
        /// </summary>
        private readonly IProgress<bool> m_taskReadyToTrigger;

        // FFT Magnitude data - In case we need to plot it again
        private IList<double> m_fftMagPts;
        /// <summary>
        /// Each refresh flag is set when its array is recomputed during a capture. ProcessScopeData
        /// consumes the flag, and if it was not set it empties the array, so data from an earlier
        /// capture is never plotted a second time.
        /// </summary>
        private bool m_refreshFft = false;
        // Filtered points - In case we need to plot them again
        private bool m_refreshFilt = false;
        private double[] m_filteredPts;
        // Filtered FFT points - In case we need to plot them again
        private bool m_refreshFiltFft = false;
        private double[] m_filteredFftPts;

        // StepResponse analysis results to help define next actions
        private double m_overshoot2time;
        /// <summary>
        /// Overshoot timestamps in ms from the start of the trace, or -1 when not found; they only
        /// place plot cursors.
        /// </summary>
        private double m_overshoot3time;
        /// <summary>
        /// Length in ms of the most recent capture, used to judge whether the settle time falls in
        /// the middle third of the window.
        /// </summary>
        private double m_lastCaptureTime;
        /// <summary>
        /// Kp saved when TuneKpZero starts, restored when it finishes.
        /// </summary>
        private double m_entryKpOut;
        #endregion

        #region Members Used for State-Machinish Actions
        /// <summary>
        /// Step flags read by PosnStep across calls: m_startStep comes from TestPosnStep; the
        /// stimulus, logging, home move and home wait flags are handled by PosnStep in that order.
        /// </summary>
        private bool m_startStep = false;
        private bool m_sendStimMove = false;
        private bool m_sendHomeMove = false;
        private bool m_logStepResults = false;
        private bool m_waitForHome = false;
        /// <summary>
        /// Timeout in ms for the return move: the drive's estimated duration plus 2000 ms.
        /// </summary>
        private double m_moveTimeout = 0.0;
        private bool m_triedRefresh = false;
        private double m_stepStartRMS;
        /// <summary>
        /// Positive-direction results saved before the reverse capture overwrites RefCrossTime and
        /// SettleTime.
        /// </summary>
        private double m_refCrossPosTime;   // To remember ref cross timestamp on pos direction
        private double m_settlePosTime;     // To remember settle timestamp on pos direction
        /// <summary>
        /// IncreaseUntilRinging and TuneKpZero both use these counters and both reset them on their
        /// first call.
        /// </summary>
        private int m_exitCnt = 0;          // Will be used to implement transition conditions
        private int m_continueCnt = 0;
        /// <summary>
        /// m_testResonanceITR chooses whether the next IncreaseUntilRinging call runs a torque
        /// resonance step; m_resonTestOption keeps the caller's testStepResonance choice so it can
        /// be evaluated again after each gain change.
        /// </summary>
        private bool m_testResonanceITR;
        private bool m_resonTestOption;
        #endregion

        #region Initializer
        /// <summary>
        /// Resolves every command and parameter up front. If any required one is missing, the
        /// nested checks fall through to a plain Exception, so a constructed instance always holds
        /// non-null references for all required members. Kp and Ki accept either the PID key or the
        /// registered key. The alert field accepts either of two names, and both it and the user
        /// maximum velocity are optional.
        /// </summary>
        public AutoTuneUtilities(sFndCLIWrapper.cliINode node, IParamCollection paramCollection, ISwScope scope,
            ICommandShepherd commandShepherd, ITuningAdjuster tuningAdjuster, Inputs inputs, IAutoTuneLogger atLogger) {
            m_node = node;
            m_paramCollection = paramCollection;
            m_scope = scope;
            m_inputs = inputs;
            m_atLogger = atLogger;
            m_tuningAdjuster = tuningAdjuster;

            m_taskReadyToTrigger = new Progress<bool>(t => ScopeTriggerArmed = t);

            // Empty arrays let plotting and ProcessScopeData run before any capture has finished.
            m_fftMagPts = new double[0];
            m_filteredPts = new double[0];
            m_filteredFftPts = new double[0];

            if (!paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.node_AlertReg, "AlertPresent", out m_alertPresentField))
                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.node_AlertReg, "MotionBlocked", out m_alertPresentField);
            paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_AtMaxMoveVelLimit, out m_atMaxVel);

            // Try to get the commands
            var mgCmd = (MotionGenerator)commandShepherd.TryGetCommand(CommandKeysEnum.MotionGenerator);
            var rmCmd = (RelativePositionMove)commandShepherd.TryGetCommand(CommandKeysEnum.RelativePositionMove);
            var nsCmd = (NodeStop)commandShepherd.TryGetCommand(CommandKeysEnum.NodeStop);
            IRelayCommand spCmd = commandShepherd.TryGetCommandAsRelay(CommandKeysEnum.SyncPosition);

            // Try to get the parameters
            if (mgCmd != null && rmCmd != null && nsCmd != null && spCmd != null &&
                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_DynamicRmsLevel, out IParameter<double> rms) &&
                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.vel_VelocityLoopKFF, out IParameter<int> kv))
            {
                if (paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.pid_VelocityLoopKp, out IParameter<int> kp) ||
                    paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_RegisteredKp, out kp))
                {
                    if (paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_RegisteredKpZP, out IParameter<int> kpz))
                    {
                        if (paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.pid_VelocityLoopKi, out IParameter<int> ki) ||
                            paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_RegisteredKi, out ki))
                        {
                            if (paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_RegisteredKiZP, out IParameter<int> kiz) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.vel_VelocityLoopKNetVelFF, out IParameter<int> knv) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.vel_VelocityLoopKFeedForward, out IParameter<int> kfa) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.vel_VelocityLoopKFeedVelocity, out IParameter<int> kfv) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.vel_VelocityLoopKFeedAccel, out IParameter<int> kfj) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.pid_TrqLoopKp, out IParameter<int> kip) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.pid_TrqLoopKi, out IParameter<int> kii) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.tg_DcpiVelocityLp, out IParameter<double> kr) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "AntiHunt", out IParamField fldCfgAntiHunt) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.tg_UserMoveResolution, out IParameter<int> stepResActive) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.linsp_PositionCommand, out IParameter<int> pCmd) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_VelocityMoveLimit, out IParameter<double> velLim) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_AccelMoveLimit, out IParameter<double> accLim) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_SpeedLimit, out IParameter<double> speedLim) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.stat_MonitoredVariable, out IParameter<ushort> monVar) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.stat_MonitoredAmplitude, out IParameter<double> monAmp) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_EmfConstant, out IParameter<double> ke) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_Resistance, out IParameter<double> motorOhms) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_AmpCurrentLimit, out IParameter<double> rmsLimit) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.stat_HybridBusVoltageStart, out IParameter<double> busAtEnable) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.ft_EncoderResolution, out IParameter<int> encoderDensity) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.node_AlertReg, "ShutdownState", out IParamField statShutdown) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.node_AlertReg, "MoveCmdComplete", out IParamField statRtMoveCmdComplete) &&
                                paramCollection.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.rt_StatusAttnRisingEdgeReg, out IBitFieldParam statAttnRiseReg) &&
                                statAttnRiseReg.TryGetField("MoveDone", out IParamField moveDone) &&
                                statAttnRiseReg.TryGetField("MoveCmdComplete", out IParamField moveCmdComplete) &&
                                paramCollection.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.cmd_TuningCmd, out IBitFieldParam cmdTuningReg) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "OptimizerRunning", out IParamField inOptFld) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.node_AlertReg, "Enabled", out IParamField enabledFld) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "TrackGains", out IParamField trackGainsFld) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "EnableFineTuning", out IParamField fineTuneField) &&
                                paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "DisableNonLinearGains", out IParamField disableNonLinear) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.mtr_TorqueBias, out IParameter<double> torqueBias) &&
                                paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.pid_MoveSettlingAmpl, out IParameter<int> trackingErrLim))
                {
                    m_motionGen = mgCmd;
                    m_relativeMove = rmCmd;
                    m_nodeStop = nsCmd;
                    m_syncPosition = spCmd;
                    this.m_rmsLevel = rms;
                    this.m_kv = kv;
                    this.m_kp = kp;
                    this.m_kpZero = kpz;
                    this.m_ki = ki;
                    this.m_kiZero = kiz;
                    this.m_knv = knv;
                    this.m_kfa = kfa;
                    this.m_kfv = kfv;
                    this.m_kfj = kfj;
                    this.m_kip = kip;
                    this.m_kii = kii;
                    this.m_kr = kr;
                    this.m_fldCfgAntiHunt = fldCfgAntiHunt;
                    this.m_stepResActive = stepResActive;
                    this.m_posnCmd = pCmd;
                    this.m_velLim = velLim;
                    this.m_accLim = accLim;
                    this.m_cmdTuneReg = cmdTuningReg;
                    this.m_speedLim = speedLim;
                    this.m_monVar = monVar;
                    this.m_monAmp = monAmp;
                    this.m_ke = ke;
                    this.m_motorOhms = motorOhms;
                    this.m_rmsLimit = rmsLimit;
                    this.m_busAtEnable = busAtEnable;
                    this.m_encoderDensity = encoderDensity;
                    this.m_statusShutdownField = statShutdown;
                    this.m_statusRtMoveCmdComplete = statRtMoveCmdComplete;
                    this.m_statusAttnRiseReg = statAttnRiseReg;
                    this.m_moveDone = moveDone;
                    this.m_moveCmdComplete = moveCmdComplete;
                    this.m_inOptFld = inOptFld;
                    this.m_enabledFld = enabledFld;
                    this.m_trackGainsFld = trackGainsFld;
                    this.m_fineTuneField = fineTuneField;
                    this.m_disableNonLinear = disableNonLinear;
                    this.m_torqueBias = torqueBias;
                    this.m_trackingErrLim = trackingErrLim;

                    // Returning here skips the throw; every other path through the nested checks
                    // ends at it.
                    return;
                }
                        }
                    }
                }
            }
            throw new Exception();
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Returns factor by which gains must be adjusted
        /// to account for encoder resolution changes.
        /// Only adjusts for 3.0s, 4.8s
        /// </summary>
        public double ResolutionGainAdj {
            // On ClearPath 3.0 gains scale by 12800 divided by the encoder density, so a density
            // of 6400 doubles them and 12800 leaves them unchanged; every other platform gets 1.0.
            get {
                if (m_node.Info.Ex.HardwarePlatform != hwPlatform.ClearPath_3_0)
                    return 1.0;
                return 12800.0 / m_encoderDensity.Value;
            }
        }

        /// <summary>
        /// The optional alert field is refreshed before it is tested, but the shutdown field's
        /// current Value is used without a refresh; a shutdown state of 3 counts as an alert.
        /// </summary>
        public bool AlertPresent() {
            if (m_alertPresentField != null) {
                m_alertPresentField.Refresh();
                if (m_alertPresentField.Value == 1)
                    return true;
            }
            return ((m_statusShutdownField.Value == 3) ? true : false);
        }

        public void SetupOverSampleMode(bool useOverSampling) {
            // For 3.0 and 4.0 use Range resonance detection; for 8d use overSampling; for 4.5 oversampling
            m_scope.AcquisitionMode = (useOverSampling ? AcqMode.OverSampling : AcqMode.RangeResDetect);
        }

        /// <summary>
        /// The limit drops by twice the RMS rise recorded over recent steps: with a StepRmsIncrease
        /// of 5 it is 80, and with zero or less it stays 90. PosnStep waits while this returns true
        /// before it sends the next move.
        /// </summary>
        public bool RmsLevelTooHigh() {
            m_rmsLevel.Refresh();
            return (m_rmsLevel.Value > 90 - Math.Max(0, m_inputs.StepRmsIncrease * 2));
        }

        /// <summary>
        /// Does nothing when no tuning adjuster is ready. Otherwise it moves the torque table index
        /// by adjSteps and writes that entry's torque loop gains.
        /// </summary>
        public void AdjustTorqueGains(int adjSteps) {
            if (m_tuningAdjuster?.IsReady() != true)
                return;

            // Ensure that torque gains have correct values
            int idx = Math.Min(Math.Max(m_inputs.TorqueTableIndex + adjSteps, 0), m_tuningAdjuster.TorqueTableSize() - 1);
            // The index is clamped to the table: index 3 with adjSteps -5 gives 0, and +10 on an
            // eight-entry table gives 7. An empty table yields -1, so no gains are written but -1
            // is still stored.
            if (idx >= 0) {
                m_kip.ValueSetRequest(m_tuningAdjuster.DefaultKip(idx));
                m_kii.ValueSetRequest(m_tuningAdjuster.DefaultKii(idx));
                m_kr.ValueSetRequest(m_tuningAdjuster.DefaultKr(idx));
            }
            m_inputs.TorqueTableIndex = idx;

            // A torque loop Kp of 10 or less turns off low-amplitude resonance detection for later
            // DetectResonance calls.
            if (m_kip.Value <= 10)
                m_inputs.DetectLowResonances = false;
        }

        /// <summary>
        /// Meant to be called repeatedly. The first call, with MinorStateComplete true, only
        /// prepares the step and sets m_startStep. Later calls run PosnStep until it reports
        /// StepRespComplete, then set MinorStateComplete so the caller moves on. m_startStep forces
        /// the first PosnStep even though setup left StepRespComplete true.
        /// </summary>
        public void TestPosnStep(bool bidirectional = false) {
            if (m_inputs.MinorStateComplete) {
                m_inputs.MinorStateComplete = false;
                m_inputs.StepRespComplete = true;
                m_inputs.StepTimeBase = 500;
                PosnStepSetup();
                m_startStep = true;

            } else {
                if (m_startStep || !m_inputs.StepRespComplete) {
                    m_startStep = false;
                    PosnStep(bidirectional, false);
                    if (!m_inputs.StepRespComplete) {    // Means that we need next step(s)
                        m_inputs.MinorStateComplete = false;
                        return;
                    }
                }
                m_inputs.MinorStateComplete = true;     // Must be here since we are done with stepping
            }
        }


        public void PosnStepSetup() {
            // The step is 30/360 of the move resolution in integer arithmetic (6400 gives 533),
            // but at most a third of the stroke.
            m_inputs.PosnStepSize = Math.Min(m_stepResActive.Value * 30 / 360, (m_inputs.StrokeMax - m_inputs.StrokeMin) / 3);
            // In bidirectional mode the step heads toward the farther half of the stroke: a
            // command below the stroke midpoint steps positive.
            if (!m_inputs.Unidirectional) {
                m_posnCmd.Refresh();
                m_inputs.StepDirPositive = (m_posnCmd.Value < (m_inputs.StrokeMin + m_inputs.StrokeMax) / 2);
            }
            if (!m_inputs.StepDirPositive)
                m_inputs.PosnStepSize = -m_inputs.PosnStepSize;
            // Scope full scale starts at 4/3 of the step; AnalyzeStepResponse doubles or halves
            // this factor after each capture.
            m_inputs.ScopeRangeFactor = 4.0 / 3;
            // The velocity limit is 8 times the resolution times ScaleVelAccFactor, capped at 75%
            // of the speed limit. The acceleration limit is then five times the velocity limit's
            // Value. The tuning command register receives a raw mask.
            m_velLim.ValueSetRequest(Math.Min(8 * m_stepResActive.Value * m_inputs.ScaleVelAccFactor, m_speedLim.Value * 0.75));
            m_accLim.ValueSetRequest(5 * m_velLim.Value);
            m_cmdTuneReg.ValueSetRequest("0x4");
            m_inputs.StepRespComplete = true;     // Always clear this flag in the Setup function, since Setup may be called multiple times
        }

        /// <summary>
        /// Re-entrant step driver, called once per cycle; it returns early at each wait and resumes
        /// from its flags. Order: on first entry set flags, limits and monitoring; start the
        /// capture and stimulus; wait for the scope; log the result; send the return move, or in
        /// bidirectional mode a captured reverse stimulus; wait for the return move; finally set
        /// StepRespComplete. trqResponse selects a torque trace checked for resonance instead of a
        /// tracking trace analysed for settling.
        /// </summary>
        public void PosnStep(bool bidirectionalStep = false, bool trqResponse = false) {
            // StepRespComplete true means a new step is starting; it is cleared at once, so later
            // calls skip this block.
            bool firstIter = m_inputs.StepRespComplete;
            // These are on the first entry every time the move direction changes
            if (firstIter) {
                m_inputs.StepRespComplete = false;
                // Unidirectional steps never move back, so no home move is scheduled.
                m_sendHomeMove = !m_inputs.Unidirectional;
                m_sendStimMove = true;
                m_waitForHome = false;
                m_inputs.SetupTrigger = true;

                // Set Velocity and Acceleration Moving Limits
                m_velLim.ValueSetRequest(Math.Min(4 * m_stepResActive.Value * m_inputs.ScaleVelAccFactor, m_speedLim.Value * 0.75));
                m_accLim.ValueSetRequest(5 * m_velLim.Value);

                // Set Scope monitoring
                if (trqResponse) {
                    SetupOverSampleMode(m_inputs.UseOverSampling);
                    // If the scope is not already on the wanted variable and full scale, request
                    // the change and return. The next call skips this block, because
                    // StepRespComplete is already false, and goes on to the stimulus.
                    if (m_monVar.Value != (ushort)EnumExtension.GetAttrCode(TrqMeas) || m_monAmp.Value != 100.0) {
                        ChangeMonState(TrqMeas, 100.0);
                        return;
                    }
                } else {
                    // Full scale is the step times ScopeRangeFactor, so a 533-count step at 4/3
                    // asks for about 710.7.
                    if (m_monVar.Value != (ushort)EnumExtension.GetAttrCode(DirectionalTracking) || m_monAmp.Value != Math.Abs(m_inputs.PosnStepSize) * m_inputs.ScopeRangeFactor) {
                        ChangeMonState(DirectionalTracking, Math.Abs(m_inputs.PosnStepSize) * m_inputs.ScopeRangeFactor);
                        return;
                    }
                }
            }

            // The capture length is the step time base rounded by CalculateFftTimebase.
            // StartDataAcqTask ignores the request while an earlier capture is still running.
            if (m_sendStimMove) {
                if (m_inputs.SetupTrigger) {
                    StartDataAcqTask(CalculateFftTimebase(m_inputs.StepTimeBase));
                    m_inputs.SetupTrigger = false;
                }
                // Waits for RMS headroom, the move-complete status and an armed trigger before
                // moving, so the capture covers the whole step.
                if (NotReadyForNextMove())
                    return;

                m_sendStimMove = false;
                StartPosnStim(m_inputs.PosnStepSize, trqResponse);
            }

            // StartPosnStim sets WaitForScope; the end of ProcessScopeData clears it, and so does
            // a faulted or cancelled capture, after which the step throws.
            if (m_inputs.WaitForScope) {
                return;
            }
            if (m_dataAcqTask != null && m_dataAcqTask.IsCompleted && !m_dataAcqTask.IsCompletedSuccessfully) {
                m_atLogger.LogStatus("PosnStep Error", "Scope data capture did not complete.");
                throw new Exception("Scope data capture did not complete.", m_dataAcqTask.Exception);
            }

            if (m_logStepResults) {
                if (ScopeData == null)
                    return;

                // StepMotion is the peak-to-peak trace span from sample 1 on, in counts, divided
                // by the step size; 1.0 means the trace spanned exactly one step.
                m_inputs.StepMotion = GetValueRange(ScopeData, 1, ScopeData.Count) / Math.Abs(m_inputs.PosnStepSize);
                m_atLogger.LogStatus($"Posn Step", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {m_inputs.PosnStepSize}");
                m_logStepResults = false;
                m_rmsLevel.Refresh();
                // Running average of the RMS rise per step, floored at zero: a previous value of 4
                // and a rise of 6 give 5.
                m_inputs.StepRmsIncrease = Math.Max(0, (m_inputs.StepRmsIncrease + m_rmsLevel.Value - m_stepStartRMS) / 2);
            }



            // Waits for RMS headroom and the move-complete status, but not for a scope trigger,
            // before going back.
            if (m_sendHomeMove) {
                if (NotReadyForNextMove_NoDataCapture())
                    return;

                // In bidirectional mode the way back is itself a captured step. A new capture with
                // the plain step time base starts, and once its trigger is armed the
                // positive-direction RefCross and Settle times are saved before the reverse
                // stimulus. Later calls pass through the scope wait and logging above for this
                // reverse capture.
                if (bidirectionalStep) {
                    // First setup the Data Acquire, since we need the trigger
                    if (m_inputs.SetupTrigger) {
                        StartDataAcqTask(m_inputs.StepTimeBase);
                        m_inputs.SetupTrigger = false;
                    }
                    // DataAcqTask and GetEvent must be preceded with move command
                    if (ScopeTriggerArmed) {
                        m_refCrossPosTime = m_inputs.RefCrossTime;
                        m_settlePosTime = m_inputs.SettleTime;

                        m_sendHomeMove = false;
                        StartPosnStim(-m_inputs.PosnStepSize, trqResponse);
                    }
                    return;
                } else {
                    // Plain return move: clear the latched done and idle flags, start the relative
                    // move, then start the timeout stopwatch with the idle timer stopped.
                    m_moveTimeout = CalculateMoveTimeout(-m_inputs.PosnStepSize, false);
                    m_triedRefresh = false;
                    ClearLastMove();
                    m_relativeMove.Execute(-m_inputs.PosnStepSize);
                    m_stopwatch.Restart();
                    m_moveWentIdleTimer.Reset();

                    m_sendHomeMove = false;
                    m_waitForHome = true;
                }
            }

            // The return move ends when the drive reports done, or once the idle timer, started by
            // an idle edge, passes SettleTime plus 250 ms. Reading MoveWentDone and MoveWentIdle
            // clears them, so each edge counts once.
            if (m_waitForHome) {
                const double SETTLE_TIME_BUFFER = 250.0;
                if (MoveWentDone || m_moveWentIdleTimer.ElapsedMilliseconds > m_inputs.SettleTime + SETTLE_TIME_BUFFER) {
                    m_waitForHome = false;
                    m_moveWentIdleTimer.Reset();
                    m_stopwatch.Reset();
                } else {
                    // An idle edge starts the settle timer and stops the timeout stopwatch, so the
                    // timeout only covers the motion itself.
                    if (MoveWentIdle) {
                        m_moveWentIdleTimer.Restart();
                        m_stopwatch.Reset();
                    } else if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout) {
                        // On the first timeout both status fields are read again once, so a missed
                        // edge can still set the flags; a second timeout throws.
                        if (!m_triedRefresh) {
                            m_triedRefresh = true;
                            RefreshMoveWentIdle();
                            RefreshMoveWentDone();
                        } else {
                            m_stopwatch.Reset();
                            m_atLogger.LogStatus("PosnStep Error", "Spent too much time waiting for move idle/done.");
                            throw new Exception("Spent too much time waiting for move idle/done.");
                        }
                    }
                    return;
                }
            }

            // Unidirectional steps keep the new position and resynchronize to it instead of moving
            // back.
            if (m_inputs.Unidirectional)
                m_syncPosition.Execute(null);
            // Keeps the worse of the two directions: a settle time of 120 ms forward and 150 ms in
            // reverse gives 150 ms.
            if (bidirectionalStep && !m_inputs.Unidirectional) {
                m_inputs.RefCrossTime = Math.Max(m_refCrossPosTime, m_inputs.RefCrossTime);
                m_inputs.SettleTime = Math.Max(m_settlePosTime, m_inputs.SettleTime);
            }

            m_inputs.StepRespComplete = true;

            // For torque signal resolution detection we need to revert back to 25 ms time base
            SetupOverSampleMode(false);
            // Returns the scope to range resonance detection, then blocks the calling thread for
            // 100 ms.
            Task.Delay(100).Wait();
        }

        /// <summary>
        /// Previously this called StartDataAcqTask each time a position move was made which would block for the duration of the data acquisition.
        /// The method has now been changed to a continuation passing style instead, so the code continues immediately and the consuming code must wait on the resulting
        /// data acqisition task which is now held as a class member.
        /// </summary>
        /// <param name="stepSize"></param>
        /// <param name="trqResponse"></param>
        private void StartPosnStim(int stepSize, bool trqResponse) {
            // Position steps are logged and analysed for settling; torque steps are checked for
            // resonance. The RMS level at the start is kept for the rise computed after logging.
            m_logStepResults = !trqResponse;
            m_inputs.AnalyzeSettling = !trqResponse;
            m_inputs.CheckResonance = trqResponse;
            m_inputs.WaitForScope = true;
            m_inputs.StopStimAfterAcq = true;
            m_stepStartRMS = m_rmsLevel.Value;
            // The motion generator makes the step with amplitude |stepSize| and a fixed period,
            // with the sign passed to Execute. ProcessScopeData stops it after the capture because
            // StopStimAfterAcq is set.
            m_motionGen.PosnAmplitude.ValueSetRequest(Math.Abs(stepSize));
            m_motionGen.PosnPeriod.ValueSetRequest(9000.0);
            m_motionGen.Execute(stepSize < 0 ? -1 : 1);
            // Sets SetupTrigger again so the bidirectional return branch starts a fresh capture.
            m_inputs.SetupTrigger = true;
        }

        public void ChangeMonState(ScopeVariablesEnum newVar, double fullScale, double filterTC = 0.0) {
            m_scope.ChangeMonState(0, newVar, fullScale, filterTC);
        }


        /// <summary>
        ///     Helper function to find the min and max values and return the difference
        /// </summary>
        /// <param name="points">list of points to search</param>
        /// <param name="minIndex">index to start at</param>
        /// <param name="maxIndex">index to stop at</param>
        public double GetValueRange(IList<IDataAcqPoint> points, int minIndex, int maxIndex) {
            // Indices are clamped, and a maxIndex past the end becomes Count-1, so callers may
            // pass Count. An empty or inverted range returns 0. The result is peak-to-peak in
            // trace units times the monitor full scale: trace values from -0.2 to 0.55 at full
            // scale 710 give 532.5.
            if (minIndex < 0)
                minIndex = 0;
            if (points.Count <= maxIndex)
                maxIndex = points.Count - 1;
            if (minIndex > maxIndex || points.Count < minIndex)
                return 0.0;

            // Find max and min in that range
            double maxValue = points[minIndex].TraceValue(0);
            double minValue = maxValue;
            // One point cannot both raise the maximum and lower the minimum, so else-if is enough
            // once both start at the first point.
            for (int i = minIndex; i <= maxIndex; i++) {
                if (points[i].TraceValue(0) > maxValue)
                    maxValue = points[i].TraceValue(0);
                else if (points[i].TraceValue(0) < minValue)
                    minValue = points[i].TraceValue(0);
            }

            // Return the difference times the scaling
            return (maxValue - minValue) * m_monAmp.Value;
        }

        public double SpeedMax(bool considerUser, double speedLimScaleFactor) {
            // Starts from the speed limit times the scale factor. When the back-EMF constant is
            // positive, it caps that by the speed reachable with 75% of the bus voltage left after
            // the resistive drop at the current limit. That speed is converted through the encoder
            // density, a division by 60, ServoCntsPerCmdCnt and the scale factor. When
            // considerUser is set, a positive user maximum caps it again.
            double speedMax = m_speedLim.Value * speedLimScaleFactor;
            if (m_ke.Value > 0) {
                double dynamicVoltageLimit = m_motorOhms.Value * m_rmsLimit.Value;
                speedMax = Math.Min(0.75 * (m_busAtEnable.Value - dynamicVoltageLimit) / m_ke.Value * 1000 * m_encoderDensity.Value / 60 / m_inputs.ServoCntsPerCmdCnt * m_inputs.ScaleVelAccFactor, speedMax);
            }
            if (m_atMaxVel != null & considerUser) {
                double limit = m_atMaxVel.Value;
                if (limit > 0)
                    speedMax = Math.Min(speedMax, limit);
            }
            return speedMax;
        }


        /// <summary>
        ///     Helper function to get the average of data points
        /// </summary>
        /// <param name="points">list of points to search</param>
        /// <param name="minIndex">index to start at</param>
        /// <param name="maxIndex">index to stop at</param>
        public double GetDataAverage(IList<IDataAcqPoint> points, int minIndex, int maxIndex) {
            // Same index clamping as GetValueRange; returns the mean trace value times full scale,
            // or 0 when the range is empty.
            if (minIndex < 0)
                minIndex = 0;
            if (points.Count <= maxIndex)
                maxIndex = points.Count - 1;

            double avgValue = 0.0;
            double pointsAveraged = 0.0;
            for (int i = minIndex; i <= maxIndex; i++) {
                avgValue += points[i].TraceValue(0);
                pointsAveraged++;
            }
            if (pointsAveraged <= 0.0)
                return 0;

            return (avgValue / pointsAveraged) * m_monAmp.Value;
        }

        /// <summary>
        ///     Helper function to observe if the data points are saturated
        /// </summary>
        public bool GetDataSaturated(IList<IDataAcqPoint> points) {
            // Saturation means four or more consecutive samples flagged with a data or
            // both-trigger exception; any unflagged sample resets the run.
            int consecutiveExceptions = 0;
            foreach (var pt in points) {
                if (pt.Exception == ExceptionStates.PositiveDataException ||
                    pt.Exception == ExceptionStates.NegativeDataException ||
                    pt.Exception == ExceptionStates.BothDataException ||
                    pt.Exception == ExceptionStates.BothTrigException)
                {
                    consecutiveExceptions++;
                    if (consecutiveExceptions >= 4)
                        return true;
                } else
                    consecutiveExceptions = 0;
            }

            return false;
        }

        /// <summary>
        ///     Helper function to find and return the max data point magnitude
        /// </summary>
        public double GetMaxValue(IList<IDataAcqPoint> points) {
            // Largest absolute trace value in normalized units, not scaled by full scale; 0 for an
            // empty list. AnalyzeStepResponse compares it with 0.95 and 0.4.
            double value = 0.0;
            foreach (var pt in points) {
                double ptVal = Math.Abs(pt.TraceValue(0));
                if (ptVal > value)
                    value = ptVal;
            }

            return value;
        }

        /// <summary>
        ///     Helper function to start measuring the result with the scope
        /// </summary>
        public void StartDataAcqTask(double captureTimeMs, bool waitForMotion = true) {
            // Only one capture runs at a time: while the previous task is still running, the call
            // is ignored, including its capture time.
            if (m_dataAcqTask?.IsCompleted == false)
                return;
            m_lastCaptureTime = captureTimeMs;
            m_dataAcqTask = m_scope.StartDataAcqTask(m_lastCaptureTime, m_taskReadyToTrigger, waitForMotion);
            // The continuation runs ProcessScopeData only when the capture succeeded; a faulted or
            // cancelled capture only clears WaitForScope.
            m_dataAcqTask.GetAwaiter().OnCompleted(() => {
                if (m_dataAcqTask.IsCompletedSuccessfully) {
                    ProcessScopeData();
                } else {
                    m_inputs.WaitForScope = false;
                }
            });
        }

        #region Events
        /// <summary>
        /// PauseAutoTune is raised by PlotDacqPts and PlotFft when their pause options are on. The
        /// three plot events carry the line series and axis ranges for the raw, filtered and FFT
        /// plots.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_pauseAutoTune = new WeakEvent<EventArgs>();
        internal IWeakEvent<EventArgs> PauseAutoTune => m_pauseAutoTune;

        private readonly WeakEvent<ScopeDataEventArgs> m_scopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateScopeDataPlotEvent => m_scopeDataPlotUpdate;

        private readonly WeakEvent<ScopeDataEventArgs> m_filteredScopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateFilteredScopeDataPlotEvent => m_filteredScopeDataPlotUpdate;

        private readonly WeakEvent<ScopeDataEventArgs> m_fftScopeDataPlotUpdate = new WeakEvent<ScopeDataEventArgs>();
        public IWeakEvent<ScopeDataEventArgs> UpdateFftScopeDataPlotEvent => m_fftScopeDataPlotUpdate;

        #endregion

        /// <summary>
        ///     Processes scope data that has been captured
        /// </summary>
        private void ProcessScopeData() {
            // Runs in the capture task's continuation. Without data it zeroes VarPtsCount and
            // returns, leaving WaitForScope set.
            m_inputs.WaitForTrigger = false;
            IList<IDataAcqPoint> scopeData = new List<IDataAcqPoint>();

            if (ScopeDataAvailable && ScopeData != null) {
                scopeData = ScopeData;
                m_inputs.VarPtsCount = scopeData.Count;
            } else {
                m_inputs.VarPtsCount = 0;
                return;
            }

            // If a plot comes back with "only" 10V amplitude then switch to Range Resonance detection mode
            // By default (if we are using OverSampling for Torque signal detection), we need to switch back
            m_inputs.CheckResonance = (m_inputs.CheckResonance || m_inputs.AnalyzeSettling) && m_inputs.EnableResonanceTest;

            // Analyze Step Response only if needed, it should be known in advance
            AnalyzeStepResponse(scopeData);

            // Plotted after the analysis so the settle and overshoot cursors use this capture's
            // results.
            PlotDacqPts();

            // ForceFft runs the resonance search on every capture for display, even when no check
            // was requested.
            if (m_inputs.ForceFft) {
                DetectResonance(scopeData);
                m_refreshFft = true;
            }
            if (m_inputs.CheckResonance) {
                // Perform resonance detection
                DetectResonance(scopeData);
                // Resonance checks on a position-step stimulus that is stopped after the capture
                // are logged under a separate label from other checks.
                if (m_inputs.StopStimAfterAcq && m_motionGen.MotionType == MotionTypes.Position)
                    m_atLogger.LogStatus("StepResonChk", "");
                else
                    m_atLogger.LogStatus("ResonChk", "");
                m_refreshFft = true;

                m_inputs.CheckResonance = false;
            }

            // Stops the stimulus with a zero command once the capture is in, but only while
            // EnableReq returns true; otherwise StopStimAfterAcq stays set.
            if (m_inputs.StopStimAfterAcq && m_node.EnableReq()) {
                m_motionGen.Execute(0);
                m_inputs.StopStimAfterAcq = false;
            }

            // Arrays not recomputed during this capture are emptied before they are plotted, and
            // each refresh flag is consumed.
            if (m_refreshFft)
                m_refreshFft = false;
            else
                m_fftMagPts = new double[0];

            if (m_refreshFiltFft)
                m_refreshFiltFft = false;
            else
                m_filteredFftPts = new double[0];

            PlotFft(m_fftMagPts, m_filteredFftPts);

            if (m_refreshFilt)
                m_refreshFilt = false;
            else
                m_filteredPts = new double[0];

            PlotFilteredScopeData(m_filteredPts);

            DisplayAutotuneResults();

            // Clearing WaitForScope last lets PosnStep continue only after all results and plots
            // are ready.
            m_inputs.WaitForScope = false;
        }

        /// <summary>
        /// Works on entire data set (n >= 3 recommended)
        /// </summary>
        private void AnalyzeStepResponse(IList<IDataAcqPoint> scopeData) {
            // Results are first reset to -1 or false, so a skipped analysis reads as nothing
            // found. The settle time is scanned backward on the filtered trace. Overshoots are
            // found by a forward state machine on the raw trace, normalized so that 1.0 is one
            // step; for example a trace value of 0.75 at full scale 710.67 with a 533-count step
            // gives 1.0.
            m_inputs.Overshoot1Time = -1.0;
            m_overshoot2time = -1.0;
            m_overshoot3time = -1.0;
            m_inputs.SettleTime = -1.0;
            m_inputs.RefCrossTime = -1.0;
            m_inputs.Ringing = false;

            if (!m_inputs.AnalyzeSettling && !m_inputs.ForceSettleCalc)
                return;

            // The previous first-overshoot amplitude is kept in LastOs1Ampl for comparison.
            m_inputs.LastOs1Ampl = m_inputs.Os1Ampl;
            m_inputs.Os1Ampl = -1.0;
            m_inputs.Os2Ampl = -1.0;

            // A zero step size falls back to the motion generator's amplitude.
            if (m_inputs.PosnStepSize == 0)
                m_inputs.PosnStepSize = m_motionGen.PosnAmplitude.Value;

            // Needs at least three samples: FindRefPosn indexes its filtered output, and a trace
            // shorter than the minimum filter length yields an empty array. Returns before the
            // overshoot search when full scale is zero.
            FindRefPosn(scopeData);
            if (m_monAmp.Value == 0.0)
                return;

            double SettlingBand = OS_EXIT_LEVEL;
            // Settle band in trace units: 1% of the step divided by full scale, so a 533-count
            // step at full scale 710.67 gives 0.0075.
            double settleLimits = SettlingBand * Math.Abs(m_inputs.PosnStepSize) / m_monAmp.Value;

            // Find Settle time from the end of the data trace
            m_inputs.SettleTime = 0;
            // The last filtered point outside the band sets the settle time, interpolated toward
            // the next point. A point 0.0095 from the reference, with a 0.004 change to its
            // neighbour, gives a factor of (0.0095-0.0075)/0.004 = 0.5, so the settle time is
            // (i+0.5) samples. If no point is outside, the settle time stays 0.
            for (int i = m_filteredPts.Length - 1; i >= 0; i--) {
                if (Math.Abs(m_filteredPts[i] - m_inputs.RefPosition) > settleLimits) {
                    double settleFactor;
                    if (i == m_filteredPts.Length - 1)
                        settleFactor = 1.0;
                    else
                        settleFactor = (Math.Abs(m_filteredPts[i] - m_inputs.RefPosition) - settleLimits) / 
                            Math.Abs(m_filteredPts[i] - m_filteredPts[i + 1]);
                    m_inputs.SettleTime = (i + settleFactor) * m_scope.SampleTimeMs;
                    break;
                }
            }
            if (m_inputs.AnalyzeSettling) {
                // A settle time outside the middle third of the capture resets the next time base
                // to twice the settle time, clamped to 75..2000 ms: a 100 ms settle in a 520 ms
                // capture gives 200.
                if (m_inputs.SettleTime > m_lastCaptureTime * 2.0 / 3.0 || m_inputs.SettleTime < m_lastCaptureTime * 1.0 / 3.0) {
                    m_inputs.StepTimeBase = (int)Math.Max(Math.Min(m_inputs.SettleTime * 2.0, 2000), 75);
                }
            }

            // Now we are going to use the point with index 'NumPts' - the last in the array
            // Unfortunately, we need to scale this according to the amplitude of the move
            m_inputs.RefPosition = m_inputs.RefPosition * m_monAmp.Value / Math.Abs(m_inputs.PosnStepSize);

            // See if there was an Undershoot (Overshoot1) and what was its time (on entry we need bigger Os2 and Os3 thresholds to avoid cues from settling)
            double step2Thresh = m_inputs.RefPosition - (m_inputs.NumOvershoots > 0 ? OS_EXIT_LEVEL : OS_ENTRY_LEVEL);

            // Find if the move started going below 0 (ref point); if we start below ref point, then have to ignore first track part
            bool findRefCross = true;
            // Check if we are saturated at start of the step (from previous move)
            m_inputs.TrqSatAtRefCross = false;
            // Sample 1 is checked rather than 0, matching the loop below, which starts at 1.
            m_inputs.TrqSatAtStimStart = scopeData[1].Exception == ExceptionStates.PositiveDataException ||
                scopeData[1].Exception == ExceptionStates.NegativeDataException;

            // Find max overshoot & dwell time 
            int searchMode = 0;  // 0: Below RefPosn 1st time, 1: Overshoot1, 2..: looking for 1..3 Overshoots
            // searchMode counts band crossings. Mode 0 waits for the trace to drop below the
            // reference minus the band, mode 1 for it to rise above the reference plus the band
            // plus Os2Tare, and mode 2 for it to drop again; mode 3 ends the search. The final
            // mode becomes NumOvershoots, and each band uses the exit level only when the previous
            // analysis already counted that many crossings.
            for (int i = 1; i < scopeData.Count; i++) {
                double testVal = scopeData[i].TraceValue(0) * m_monAmp.Value / Math.Abs(m_inputs.PosnStepSize);
                switch (searchMode) {
                    case 0:
                        if (findRefCross && testVal <= m_inputs.RefPosition) {
                            findRefCross = false;
                            m_inputs.RefCrossTime = scopeData[i].TimeStamp - scopeData[0].TimeStamp;
                            m_inputs.TrqSatAtRefCross = scopeData[i].Exception == ExceptionStates.PositiveDataException ||
                                scopeData[i].Exception == ExceptionStates.NegativeDataException;
                        }
                        m_inputs.Os1Ampl = Math.Max(m_inputs.Os1Ampl, m_inputs.RefPosition - testVal);
                        // Then see if we stepped above the first overshoot band
                        if (testVal < step2Thresh) {
                            searchMode = 1;
                            m_inputs.Overshoot1Time = i * m_scope.SampleTimeMs;
                            // Next overshoot is samller - reduce the next band
                            step2Thresh = m_inputs.RefPosition + (m_inputs.NumOvershoots > 1 ? OS_EXIT_LEVEL : OS_ENTRY_LEVEL) + m_inputs.Os2Tare;
                        }
                        break;
                    case 1:
                        m_inputs.Os1Ampl = Math.Max(m_inputs.Os1Ampl, m_inputs.RefPosition - testVal);
                        m_inputs.Os2Ampl = Math.Max(m_inputs.Os2Ampl, testVal - m_inputs.RefPosition);
                        if (testVal > step2Thresh) {
                            searchMode = 2;               // Next islook for step up now
                            m_overshoot2time = i * m_scope.SampleTimeMs;
                            // A second crossing more than 3% of the step above the reference, plus
                            // Os2Tare, is flagged as ringing and ends the search at once;
                            // otherwise the next band lies below the reference again.
                            if (testVal > m_inputs.RefPosition + 0.03 + m_inputs.Os2Tare) {
                                // Shouldn't be seen - this would be ringing
                                m_inputs.Ringing = true;
                                i = scopeData.Count;        // Finish the for loop
                            } else {
                                step2Thresh = m_inputs.RefPosition - (m_inputs.NumOvershoots > 2 ? OS_EXIT_LEVEL : OS_ENTRY_LEVEL);
                            }
                        }
                        break;
                    default:
                        if (searchMode == 2 || searchMode == 3) {
                            // Find Os3 max
                            m_inputs.Os2Ampl = Math.Max(m_inputs.Os2Ampl, testVal - m_inputs.RefPosition);
                            // Any point more than 3% above the reference here counts as ringing,
                            // even without a further crossing.
                            if (testVal > m_inputs.RefPosition + 0.03)
                                m_inputs.Ringing = true;
                            if (testVal < step2Thresh) {
                                m_overshoot3time = i * m_scope.SampleTimeMs;
                                searchMode = 3;
                                // Stop here and discard the rest since at this point the 3rd overshoot is finished
                                m_inputs.Ringing = true;
                                i = scopeData.Count;
                            }
                        }
                        break;
                }
            }
            // Full scale adapts for the next capture. A peak above 0.95 of scale doubles the range
            // factor. A peak below 0.4 halves it only while the factor exceeds 1.5, so the
            // starting 4/3 is never halved.
            double maxPosn = GetMaxValue(scopeData);

            // We don't have a check whether anybody is still done here or not - assume yes
            // Check the range and re-scale if needed
            if (maxPosn > 0.95)
                m_inputs.ScopeRangeFactor *= 2.0;
            else if (maxPosn < 0.4 && m_inputs.ScopeRangeFactor > 1.5)
                m_inputs.ScopeRangeFactor /= 2.0;

            m_inputs.NumOvershoots = searchMode;
            // Clearing AnalyzeSettling makes later captures skip this analysis until a new step or
            // ForceSettleCalc asks for it again.
            m_inputs.AnalyzeSettling = false;
        }

        // Helper function to emulate the first-order low-pass filter algo
        private void FindRefPosn(IList<IDataAcqPoint> scopeData) {
            // Filter length is 6 ms worth of samples, at most a twentieth of the trace and at
            // least 4: at 0.5 ms per sample that is 12, reduced to 10 for a 200-sample trace.
            int firLen = (int)(6.0 / m_scope.SampleTimeMs);
            if (firLen > m_inputs.VarPtsCount / 20)
                firLen = m_inputs.VarPtsCount / 20;
            firLen = Math.Max(firLen, 4);

            m_filteredPts = ApplyFIR(scopeData, firLen);
            m_refreshFilt = true;
            // Settled test: the filtered values in the last quarter must lie within OS_EXIT_LEVEL
            // of each other in trace units; if they do, the last filtered value becomes the
            // reference.
            int testIdx = (int)(0.75 * m_filteredPts.Length);
            double min = m_filteredPts[testIdx], max = m_filteredPts[testIdx];
            // Find Min & Max across last 25% of the move
            for (int i = testIdx + 1; i < m_filteredPts.Length; i++) {
                min = Math.Min(min, m_filteredPts[i]);
                max = Math.Max(max, m_filteredPts[i]);
            }
            if (max - min <= OS_EXIT_LEVEL) {
                // We assume it's settled, so take 1d from end
                m_inputs.RefPosition = m_filteredPts.Last();
                return;
            }

            // Now calculate FFT
            m_fftMagPts = FFT.CalcMagnitude(scopeData.Select(x => x.TraceValue(0)).ToList(), (uint)(scopeData.Count / 2), (uint)(scopeData.Count - 1), true);
            m_refreshFft = true;

            // Find the lowest resonant frequency (first above 5% point)
            int minResonSpikeBufferLen = 0;
            int numPtsInFft = m_fftMagPts.Count;
            // The first bin above 0.05 gives that oscillation's period in samples as the bin count
            // divided by the bin index: 512 bins with the first hit at bin 8 gives 64 samples.
            for (int i = 1; i <= numPtsInFft / 2; i++) {
                double ptVal = m_fftMagPts[i];
                if (ptVal > 0.05) {
                    minResonSpikeBufferLen = numPtsInFft / i;   // Wavelength (number of points representing complete sine wave)
                    break;
                }
            }

            bool refined = false;
            try {
                // The wider window is at least one such period and at least ten base filter
                // lengths, so the oscillation averages out in m_filteredFftPts.
                minResonSpikeBufferLen = Math.Max(minResonSpikeBufferLen, 10 * firLen);
                m_filteredFftPts = ApplyFIR(scopeData, minResonSpikeBufferLen);

                // Was almost settled, so adjust trace value to match that
                for (int i = m_filteredFftPts.Length - 1; i >= 0; i--) {
                    if (Math.Abs(m_filteredFftPts[i] - m_filteredPts[i]) < 5e-3) {
                        m_inputs.RefPosition = m_filteredFftPts[i];
                        refined = true;
                        return;
                    }
                }
            } finally {
                if (!refined)
                    m_inputs.RefPosition = m_filteredPts.Last();
            }
        }

        /// <summary>
        /// Computes the FFT over the whole trace, rescales it and smooths it with a centred moving
        /// average. It then searches the bins above the cutoff for peaks standing out from the
        /// smoothed curve in dB. Tracking traces only keep the highest dB level. Other traces
        /// record the strongest peak over ResonThreshDb and, when enabled, narrower low-amplitude
        /// spikes. ResonanceDetected then compares the levels with their thresholds.
        /// </summary>
        internal void DetectResonance(IList<IDataAcqPoint> scopeData) {
            // An empty trace gives an empty spectrum, so the search loop below runs no bins.
            if (scopeData.Count > 0)
                m_fftMagPts = FFT.CalcMagnitude(scopeData.Select(x => x.TraceValue(0)).ToList(), 0, (uint)(scopeData.Count - 1), true);
            else
                m_fftMagPts = new double[0];

            // Make it consistent with the old VIEW code
            if (m_monVar.Value == (ushort)EnumExtension.GetAttrCode(DirectionalTracking)) {
                // Tracking spectra are scaled by full scale divided by 30/360 of the resolution.
                for (int i = 0; i < m_fftMagPts.Count; i++)
                    m_fftMagPts[i] = m_fftMagPts[i] * (m_monAmp.Value / (m_stepResActive.Value * 30.0 / 360));
            } else if (Math.Round(m_monAmp.Value, 2) != 25.0) {
                // Other traces are rescaled to a full scale of 25, so a full scale of 50 doubles
                // every magnitude.
                for (int i = 0; i < m_fftMagPts.Count; i++)
                    m_fftMagPts[i] = m_fftMagPts[i] * (m_monAmp.Value / 25.0);
            }

            m_refreshFft = true;

            // Hz per bin is the Nyquist frequency over half the bin count, using integer halving:
            // at 0.5 ms per sample with 512 points, 1000/256 is about 3.9 Hz. The FftFiltLen
            // setting is divided by this to get the smoothing length in bins.
            double freqMultip = 1000 / m_scope.SampleTimeMs / 2 / ((m_fftMagPts.Count + 1) / 2);
            // The cutoff comes from the step's first crossing, so slow step motion is not reported
            // as resonance.
            double resonFreqCutoff = FindMinResonanceFreq(scopeData);

            // Helper FIR calculation -- Filter with length corresponding to 200Hz frequency (note that FIR length is uint16)
            ApplyFftFIR(m_fftMagPts.ToArray(), out m_filteredFftPts, (int)(m_inputs.Settings.FftFiltLen / freqMultip));
            m_refreshFiltFft = true;

            // Detect Level/amplitude & frequency; both must be above their thresholds simultaneously
            m_inputs.ResonLevel = 0.0;
            m_inputs.ResonLowLevel = 0.0;
            m_inputs.ResonFrequency = -1;
            m_inputs.ResonAmpl = 0.0;
            m_inputs.ResonFIR = 0.0;
            int spikeWidth = 0;
            double lowResonAmpl = double.MinValue;  // Low-level resonance amplitude
            double lowResonLevel = double.MinValue;        // Low-level resonance in dB (FIR-subtracted)
            int lowResonSpikeEndIdx = 0;
            double lowResonFreq = 0;
            double freqWithMaxLevelDB = -1;
            double lastFreqAmpl = double.NaN;
            bool leftEdgeFound = false;
            bool anyMax = false;
            // Only bins below half the FFT length are searched. ampl is 20·log10 of the bin over
            // its smoothed value, so a bin twice its neighbourhood scores about 6 dB.
            for (int i = 1; i < (m_fftMagPts.Count + 1) / 2; i++) {
                if (double.IsNaN(lastFreqAmpl))
                    lastFreqAmpl = m_fftMagPts[i];
                double currentFreq = i * freqMultip;
                // Above 1000 Hz, amplitudes from non-tracking traces are boosted by
                // ResonHighFreqAmplAdj dB before they are compared with the amplitude thresholds.
                double amplAdj = (currentFreq < 1000.0 || m_monVar.Value == (ushort)EnumExtension.GetAttrCode(DirectionalTracking) ? 1.0 :
                    Math.Pow(10, m_inputs.Settings.ResonHighFreqAmplAdj / 20));
                double amplAdjF = m_fftMagPts[i] * amplAdj;
                anyMax = anyMax || m_filteredFftPts[i] > m_fftMagPts[i];
                if (currentFreq > resonFreqCutoff) {
                    // leftEdgeFound latches once a bin rises above the previous bin after the
                    // smoothed curve has exceeded the raw curve somewhere; from then on, bins with
                    // positive values are scored.
                    leftEdgeFound = leftEdgeFound || (lastFreqAmpl < amplAdjF && anyMax);
                    if (leftEdgeFound && m_filteredFftPts[i] > 0 && m_fftMagPts[i] > 0) {
                        var ampl = Math.Log10(m_fftMagPts[i] / m_filteredFftPts[i]) * 20;
                        if (m_monVar.Value == (ushort)EnumExtension.GetAttrCode(DirectionalTracking)) {
                            // For Torque Tracking Autotune - track only amplitude (in both dB and normalized units)
                            if (amplAdjF > m_inputs.Settings.ResonMinTrackAmplThresh && m_inputs.ResonLevel < ampl) {
                                m_inputs.ResonLevel = ampl;
                                m_inputs.ResonAmpl = amplAdjF;      // Not very important
                                m_inputs.ResonFIR = m_filteredFftPts[i];
                                freqWithMaxLevelDB = currentFreq;
                            }
                        } else if (amplAdjF > m_inputs.Settings.ResonMinAmplThresh) {
                            // For Regular Autotune - more complicated logic
                            if (m_inputs.ResonAmpl < amplAdjF && ampl > m_inputs.Settings.ResonThreshDb) {
                                // New highest resonance amplitude recorded - record it
                                m_inputs.ResonAmpl = amplAdjF;
                                m_inputs.ResonFIR = m_filteredFftPts[i];
                                m_inputs.ResonFrequency = currentFreq;
                            }
                            // -- New logic: detect max res amplitude and record corresponding frequency --
                            if (m_inputs.ResonLevel < ampl) {
                                m_inputs.ResonLevel = ampl;
                                freqWithMaxLevelDB = currentFreq;
                            }

                        } else if (m_inputs.DetectLowResonances && amplAdjF > m_inputs.Settings.ResonLowMinAmplThresh) {
                            // Detect low-amplitude resonances, going left to right for local max
                            spikeWidth++;
                            // Consecutive bins above the low threshold form one spike; the bin
                            // with the highest dB level inside it is remembered.
                            if (ampl > lowResonLevel) {
                                lowResonAmpl = amplAdjF;
                                lowResonLevel = ampl;
                                lowResonSpikeEndIdx = i;
                                lowResonFreq = currentFreq;
                            }
                        } else {
                            // Detect low-amplitude resonances, going left to right for local max
                            // Use the same criteria as for higher amplitude resonances to change detection and to change level
                            if (spikeWidth >= m_inputs.MinResonSpikeWidth) {
                                if (m_inputs.ResonAmpl < lowResonAmpl && lowResonLevel > m_inputs.Settings.ResonLowThreshDb) {
                                    m_inputs.ResonAmpl = lowResonAmpl;
                                    m_inputs.ResonFIR = m_filteredFftPts[lowResonSpikeEndIdx];
                                    m_inputs.ResonFrequency = lowResonFreq;
                                }

                                if (m_inputs.ResonLowLevel < lowResonLevel) {
                                    m_inputs.ResonLowLevel = lowResonLevel;
                                }
                            }
                            spikeWidth = 0;
                            lowResonLevel = double.MinValue;
                        }
                    }
                }
                lastFreqAmpl = amplAdjF;
            }
            // Without a qualifying peak, the frequency of the highest dB level is reported, or -1
            // if no bin was scored. Tracking traces use only the tracking threshold for the final
            // flag; other traces pass on either the main or the low threshold.
            if (m_inputs.ResonFrequency < 0)
                m_inputs.ResonFrequency = freqWithMaxLevelDB;

            // Flag new resonance condition
            m_inputs.ResonanceDetected = (m_monVar.Value == (ushort)EnumExtension.GetAttrCode(DirectionalTracking) ? m_inputs.ResonLevel > m_inputs.Settings.ResonTrackingThreshDb : 
                (m_inputs.ResonLevel > m_inputs.Settings.ResonThreshDb || m_inputs.ResonLowLevel > m_inputs.Settings.ResonLowThreshDb));
        }

        // Helper function to Map (similar to Arduino) from one range to another
        double Map(double value, double fromMin, double fromMax, double toMin, double toMax) {
            // Figure out how 'wide' each range is
            double fromSpan = value - fromMin;
            // Linear mapping: Map(0.5, -1, 1, -400, 400) gives (1.5/2)·800 - 400 = 200. fromSpan
            // holds the offset of value and toSpan the width of the source range.
            double toSpan = fromMax - fromMin;

            // Convert the left range into a 0-1 range (float)
            double valueScaled = fromSpan / toSpan;

            // Convert the 0-1 range into a value in the right range.
            return (toMax - toMin) * valueScaled + toMin;
        }

        /// <summary>
        ///     Helper function to plot fft data
        /// </summary>
        /// <param name="fftPoints">Fft data to plot</param>
        /// <param name="filteredFftPoints">Filtered fft data to plot in second trace</param>
        /// <remarks>Plots to the existing plot</remarks>
        private void PlotFft(IList<double> fftPoints, IList<double> filteredFftPoints) {
            // The x axis is frequency: the sample rate in Hz divided by the point count minus one
            // gives the step per bin, and bins 1 to half the count are plotted.
            double totalTimeMs = 1000.0 / m_scope.SampleTimeMs;
            int maxValue = fftPoints.Count() - 1;
            double timeIndex = Math.Abs(totalTimeMs / maxValue);

            // A marker appears only when a resonance was detected; it also raises PauseAutoTune
            // when PauseOnResonance is set.
            double? marker = (m_inputs.ResonanceDetected ? m_inputs.ResonFrequency : -1);
            if (marker >= 0) {
                if (m_inputs.PauseOnResonance)
                    m_pauseAutoTune.Invoke(this, EventArgs.Empty);
            } else
                marker = null;

            // Now plot the Path from flux points
            var lineSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            for (int i = 1; i <= maxValue / 2; ++i) {
                double step = i * timeIndex;
                lineSeries.Append(step, fftPoints[i]);
            }

            // Make a series for points
            var lineSeries2 = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            // The threshold curve shows, for each bin, the level a peak must exceed: the smoothed
            // value times 10^(dB/20), divided by the high-frequency boost. With ResonThreshDb at 6
            // it lies at about twice the smoothed curve.
            double timeIndex2 = 1000.0 / m_scope.SampleTimeMs / (2 * filteredFftPoints.Count + 1);
            var linePoints3 = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            double freqMultip = 1000 / m_scope.SampleTimeMs / 2 / ((m_fftMagPts.Count + 1) / 2);
            for (int i = 0; i < filteredFftPoints.Count(); ++i) {
                double step = i * timeIndex2;
                lineSeries2.Append(step, filteredFftPoints[i]);

                double f = 1.0;  // In case of Variable first-order filter need to adjust amplitude along the frequency axis
                double normLimit = 100.0;           // By default dB amplitude thresholds; for Torque Tracking Autotune - linear normalized units on Importance curve
                if (m_monVar.Value == (ushort)EnumExtension.GetAttrCode(DirectionalTracking))
                    normLimit = m_inputs.Settings.ResonTrackingThreshDb;
                else {
                    if (i * freqMultip >= 1000.0)
                        f = Math.Pow(10, m_inputs.Settings.ResonHighFreqAmplAdj / 20);
                    // Reads m_fftMagPts at the same index, so the FFT array must be at least as
                    // long as the filtered one, as DetectResonance produces it.
                    if (m_fftMagPts[i] * f > m_inputs.Settings.ResonMinAmplThresh)
                        normLimit = m_inputs.Settings.ResonThreshDb;
                    else if (m_inputs.DetectLowResonances)
                        normLimit = m_inputs.Settings.ResonLowThreshDb;
                }
                linePoints3.Append(step, Math.Pow(10, normLimit / 20) * filteredFftPoints[i] / f);
            }

            var lineSettings = new[]{
                new LineSettings(lineSeries),
                new LineSettings(lineSeries2, Colors.Red),
                new LineSettings(linePoints3, Colors.Pink)
            };

            var cursorSettings = (marker.HasValue
                ? new List<CursorSettings> {
                    new CursorSettings(marker.Value, Orientation.Vertical, Brushes.Pink)
                }
                : null);

            // The y axis runs from 10^FftMinExponent to 10^FftMaxExponent.
            m_fftScopeDataPlotUpdate.Invoke(this, new ScopeDataEventArgs(lineSettings,
                new DoubleRange(1.0 * Math.Pow(10, m_inputs.FftMinExponent), 1.0 * Math.Pow(10, m_inputs.FftMaxExponent)),
                cursorSettings));
        }

        /// <summary>
        ///     Helper function to plot scope data
        /// </summary>
        public void PlotDacqPts() {
            // Plots normalized trace values mapped from -1..1 to plus or minus full scale, against
            // time in ms; with no capture an empty series is sent.
            IList<IDataAcqPoint> points = ScopeData ?? new List<IDataAcqPoint>();
            double timeIndex = m_scope.SampleTimeMs;
            double maxValue = m_monAmp.Value * 1.0;
            double minValue = m_monAmp.Value * -1.0;
            double m = m_inputs.SettleTime;
            bool findSettlePoint = (m < 0);
            var lineSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            var cursorSettings = new List<CursorSettings>();
            for (int i = 0; i < points.Count; i++) {
                double step = i * timeIndex;    // Time stamp
                double traceValue = Map(points[i].TraceValue(0), -1, 1, minValue, maxValue);
                lineSeries.Append(step, traceValue);

                // Find the moment, where we will be in the settle band for the last time to set the settle cursor location
                if (!findSettlePoint && step + OS_EXIT_LEVEL > m) {
                    cursorSettings.Add(new CursorSettings(step, Orientation.Vertical));
                    cursorSettings.Add(new CursorSettings(traceValue, Orientation.Horizontal));
                    findSettlePoint = true;
                }
            }

            // Overshoot cursors are drawn red, green and blue, and only when they were found.
            if (m_inputs.Overshoot1Time >= 0.0)
                cursorSettings.Add(new CursorSettings(m_inputs.Overshoot1Time, Orientation.Vertical, Brushes.Red));
            if (m_overshoot2time >= 0.0)
                cursorSettings.Add(new CursorSettings(m_overshoot2time, Orientation.Vertical, Brushes.Green));
            if (m_overshoot3time >= 0.0)
                cursorSettings.Add(new CursorSettings(m_overshoot3time, Orientation.Vertical, Brushes.Blue));

            // Raises the pause event before the new plot is sent when PauseOnPlotChange is set.
            if (m_inputs.PauseOnPlotChange) {
                m_pauseAutoTune.Invoke(this, EventArgs.Empty);
            }
            m_scopeDataPlotUpdate.Invoke(this, new ScopeDataEventArgs(
                new[] {new LineSettings(lineSeries),},
                new DoubleRange(minValue, maxValue),
                cursorSettings));
        }

        /// <summary>
        ///     Helper function to plot scope data that went through a FIR filter
        /// </summary>
        /// <param name="points">points to plot</param>
        public void PlotFilteredScopeData(IList<double> points) {
            // Same mapping as PlotDacqPts; ApplyFIR leaves its first filtLen-1 values at zero, so
            // this plot starts at zero.
            double maxValue = m_monAmp.Value * 1.0;
            double minValue = m_monAmp.Value * -1.0;
            double timeIndex = m_scope.SampleTimeMs;
            var lineSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            for (int i = 0; i < points.Count; i++) {
                double step = i * timeIndex;    // Time stamp
                double traceValue = Map(points[i], -1, 1, minValue, maxValue);
                lineSeries.Append(step, traceValue);
            }
            m_filteredScopeDataPlotUpdate.Invoke(this, new ScopeDataEventArgs(
                new[] { new LineSettings(lineSeries) },
                new DoubleRange(minValue, maxValue)));
        }

        /// <summary>
        ///     Helper function to dispay autotune results for tuning parameters
        /// </summary>
        private void DisplayAutotuneResults() {
        }
        
        /// <summary>
        ///     Helper function to apply first-order low-pass FIR FIltering with length in timePeriods samples
        /// </summary>
        /// <param name="srcPts">Input Data Points</param>
        /// <param name="filtLen">Filter length in samples</param>
        /// <returns>Filtered pts, same size as input</returns>
        double[] ApplyFIR(IList<IDataAcqPoint> srcPts, int filtLen) {
            // Trailing moving average: dst[i] is the mean of the filtLen samples ending at i, so
            // with filtLen 4, dst[3] averages samples 0 to 3 and dst[0..2] stay 0. A non-positive
            // length, or one more than a sample longer than the trace, returns an empty array.
            if (filtLen <= 0 || filtLen - 1 > srcPts.Count)
                return new double[0];

            double[] dstPts = new double[srcPts.Count];

            double avg = 0;
            for(int i = 0; i < srcPts.Count; ++i) {
                avg += srcPts[i].TraceValue(0);
                if(i >= filtLen - 1) {
                    dstPts[i] = avg / filtLen;
                    // Sliding sum: the oldest sample leaves after each output, so each step costs
                    // constant time.
                    avg -= srcPts[i - filtLen + 1].TraceValue(0);
                }
            }
            return dstPts;
        }

        /// <summary>
        /// Apply FIR (Finite Impulse Response, or Rectangle) filter over 2x bigger input (old code)
        /// </summary>
        /// <param name="srcPts">Source points (it's 2X longer, because it's FFT)</param>
        /// <param name="dstPts">Destination points (corresponds to srcPts.Length / 2)</param>
        void ApplyFftFIR(double[] srcPts, out double[] dstPts, int filtLen) {
            // The output is half the input length, matching the one-sided spectrum, and a window
            // longer than that shrinks to a quarter of the input. Each output is the mean of
            // filtLen inputs centred on it, and both ends copy the nearest full average. With 1024
            // inputs and filtLen 20, dst[0..9] get the mean of inputs 0 to 19 and dst[501..511]
            // the mean of inputs 492 to 511.
            if (srcPts.Length / 2 < filtLen)
                filtLen = srcPts.Length / 4;
            dstPts = new double[srcPts.Length / 2];

            double val = 0;
            for (int i = 0; i < dstPts.Length; ++i) {
                val += srcPts[i];
                if (i == filtLen - 1) {
                    for (int j = 0; j <= Math.Min(dstPts.Length - 1, i - filtLen / 2); j++)
                        dstPts[j] = val / filtLen;
                    val -= srcPts[i - filtLen + 1];
                } else if (i == dstPts.Length - 1) {
                    for (int j = i - filtLen / 2; j < dstPts.Length; j++)
                        dstPts[j] = val / filtLen;
                } else if (i > filtLen - 1) {
                    dstPts[i - filtLen / 2] = val / filtLen;
                    val -= srcPts[i - filtLen + 1];
                }
            }
        }

        /// <summary>
        /// For a position step stopped after the capture, the cutoff follows the step's first
        /// crossing. testLvl is sample 2 minus the mean. The scan from sample 2 finds the first
        /// sample whose comparison with (avgLevel + testLvl) / 2 disagrees with the sign of
        /// testLvl. Other stimuli, or no crossing, keep 50 Hz. Needs at least three samples, since
        /// it reads sample 2.
        /// </summary>
        private double FindMinResonanceFreq(IList<IDataAcqPoint> points) {
            double minResonFreq = MIN_RESON_FREQ;
            if (m_inputs.StopStimAfterAcq && m_motionGen.MotionType == MotionTypes.Position) {
                double avgLevel = GetDataAverage(points, 2, points.Count) / m_monAmp.Value;
                double testLvl = points[2].TraceValue(0) - avgLevel;
                for (int i = 2; i < points.Count; i++) {
                    if ((testLvl < 0.0) != points[i].TraceValue(0) < (avgLevel + testLvl) / 2.0) {
                        // With crossing index i, the cutoff is 4000/(3·(i+1)·SampleTimeMs) Hz,
                        // never below 50: index 39 at 0.5 ms gives about 66.7 Hz.
                        minResonFreq = Math.Max(MIN_RESON_FREQ, 4000.0 / ((i + 1) * m_scope.SampleTimeMs * 3.0));
                        break;
                    }
                }
            }
            return minResonFreq;
        }

        /// <summary>
        /// Checks the FFT and plots with a synthetic trace: two sines at 100 and 200 Hz, the second
        /// at twice the amplitude, over 512 samples. It sets full scale to 5, plots the current
        /// scope data and shows the resulting FFT.
        /// </summary>
        internal void TestFft() {
            int nPts = MAX_SCOPE_TRACKING_RES;
            const double Amplitude1 = 1.1;
            const int Freq1 = 100;      // Hz
            const int Freq2 = 200;
            double[] tstPts = new double[nPts];
            double tstTimeBak = m_inputs.TotalTime;
            double time1 = 2 * Math.PI * Freq1 * (m_scope.SampleTimeMs / 1000);
            double time2 = 2 * Math.PI * Freq2 * (m_scope.SampleTimeMs / 1000);
            for (int i = 0; i < tstPts.Length - 1; ++i)
                tstPts[i] = Amplitude1 * Math.Sin(time1 * i) + Amplitude1 * 2 * Math.Sin(time2 * i);

            m_inputs.VarPtsCount = nPts;
            m_monAmp.ValueSetRequest(5);

            m_fftMagPts = FFT.CalcMagnitude(tstPts, 0, (uint)(tstPts.Length - 1), true);
            tstTimeBak = m_inputs.TotalTime - tstTimeBak;

            double fftTime = m_inputs.TotalTime;
            PlotDacqPts();
            PlotFft(m_fftMagPts, m_filteredFftPts);
            fftTime = m_inputs.TotalTime - fftTime;
        }

        /// <summary>
        /// Raises param after each completed position step until ringing is seen, or until param
        /// reaches its maximum, on TRANSITION_COUNT_NEEDED results in a row; then it sets
        /// MinorStateComplete. The first call only resets the counters and flags and starts a step.
        /// When requested, a torque resonance step runs before a position step, and a resonance
        /// found there also ends the search.
        /// </summary>
        internal void IncreaseUntilRinging(Inputs inputs, IParameter<int> param, double incrPct, bool testStepResonance = false) {
            if (inputs.MinorStateComplete) {
                // Should ressolve to False
                inputs.MinorStateComplete = false;
                m_resonTestOption = testStepResonance;
                // A resonance step is tried first only when asked for and when the reference
                // crossing has become faster than StepResonStartRefCrossPct percent of the initial
                // crossing time.
                m_testResonanceITR = m_resonTestOption && inputs.RefCrossTime < m_inputs.InitRefCrossTime * inputs.Settings.StepResonStartRefCrossPct / 100.0;
                inputs.ResonanceDetected = false;
                inputs.ResonanceMoveComplete = true;
                m_exitCnt = 0;
                m_continueCnt = 0;
                inputs.StepRespComplete = true;
                if (!m_testResonanceITR) {
                    PosnStep();
                    return;
                }
            }
            if (m_testResonanceITR) {
                ResonanceStep(inputs);
                // Once the resonance step is done, the position step starts, unless ResonanceStep
                // already ended the search.
                m_testResonanceITR = !inputs.ResonanceMoveComplete;
                if (inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                    PosnStep();         // Start the first time step
            } else {
                if (!inputs.StepRespComplete) {
                    PosnStep();
                } else {
                    // A ringing or maxed-out result adds to the exit count. Two clean results
                    // after that reset both counters, so the search only ends after two ringing
                    // results that are not interrupted by two clean ones.
                    if (inputs.Ringing || param.Value == param.MaxValue) {
                        // Entry-counter
                        m_exitCnt++;
                        if (m_exitCnt >= TRANSITION_COUNT_NEEDED) {
                            m_atLogger.LogStatus("Transition", $"Ringing: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                    } else if (m_exitCnt > 0) {
                        m_continueCnt++;
                        if (m_continueCnt >= TRANSITION_COUNT_NEEDED) {
                            m_exitCnt = 0;
                            m_continueCnt = 0;
                        }
                    }
                    // The gain rises only while no exit is pending: 5000 with incrPct 0.1 requests
                    // 5500. With fewer than two overshoots the increase is requested a second
                    // time, reading param.Value again.
                    if (m_exitCnt == 0) {
                        // Kp must be integer (round potentially float value)
                        param.ValueSetRequest((int)(param.Value * (1 + incrPct)));
                        if (inputs.NumOvershoots < 2)     // OS1 & OS2
                            param.ValueSetRequest((int)(param.Value * (1 + incrPct)));
                    }
                    // Re-evaluated after each gain change, so a faster reference crossing can
                    // trigger a resonance step before the next position step.
                    m_testResonanceITR = m_resonTestOption && inputs.RefCrossTime < m_inputs.InitRefCrossTime * inputs.Settings.StepResonStartRefCrossPct / 100.0;
                    if (!m_testResonanceITR)
                        PosnStep();
                }
            }
        }

        /// <summary>
        /// Runs one torque-response step through PosnStep(false, true). ResonanceMoveComplete true
        /// starts a new step; once the step has completed, a detected resonance sets
        /// MinorStateComplete, and ResonanceMoveComplete goes back to true either way.
        /// </summary>
        private void ResonanceStep(Inputs inputs) {
            if (inputs.ResonanceMoveComplete) {
                inputs.ResonanceMoveComplete = false;
                inputs.ResonanceDetected = false;
                inputs.StepRespComplete = true;
                PosnStep(false, true);

            } else {
                if (!inputs.StepRespComplete) {
                    PosnStep(false, true);
                } else {
                    if (inputs.ResonanceDetected) {
                        m_atLogger.LogStatus("Transition", "Step resonance detected");
                        inputs.MinorStateComplete = true;
                    }
                    inputs.ResonanceMoveComplete = true;
                }
            }
        }

        /// <summary>
        /// Lowers Kp step by step until TRANSITION_COUNT_NEEDED steps show no overshoot. That Kp
        /// then becomes KpZero, and the Kp saved on entry is requested again. The counters follow
        /// the same exit and continue rule as IncreaseUntilRinging.
        /// </summary>
        internal void TuneKpZero() {
            if (m_inputs.MinorStateComplete) {
                // Should ressolve to False
                m_inputs.MinorStateComplete = false;
                m_entryKpOut = m_kp.Value;
                // Kp is divided by 1 + KpIncrPct each round: 6000 with 0.2 gives 5000, then 4166.
                m_kp.ValueSetRequest((int)(m_kp.Value / (1 + m_inputs.KpIncrPct)));
                m_exitCnt = 0;
                m_continueCnt = 0;
                m_inputs.StepRespComplete = true;
                PosnStep();
            } else {
                if (!m_inputs.StepRespComplete) {
                    PosnStep();
                } else {
                    if (m_inputs.NumOvershoots == 0) {
                        // Entry-counter
                        m_exitCnt++;
                        if (m_exitCnt >= TRANSITION_COUNT_NEEDED) {
                            m_atLogger.LogStatus("Transition", $"No OS seen: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                            // KpZero takes the last Kp that showed no overshoot before the entry
                            // Kp is restored.
                            m_kpZero.ValueSetRequest(m_kp.Value);
                            m_kp.ValueSetRequest((int)m_entryKpOut);
                            m_inputs.MinorStateComplete = true;
                            return;
                        }
                    } else if (m_exitCnt > 0) {
                        m_continueCnt++;
                        if (m_continueCnt >= TRANSITION_COUNT_NEEDED) {
                            m_exitCnt = 0;
                            m_continueCnt = 0;
                        }
                    }
                    if (m_exitCnt == 0) {
                        m_kp.ValueSetRequest((int)(m_kp.Value / (1 + m_inputs.KpIncrPct)));
                    }
                    // Setting this onto OS1 to ensure entering band is 6.6*step size (actually, testing at just 4*step size)
                    m_inputs.NumOvershoots = 1;
                    // The next step is analysed with NumOvershoots forced to 1, which selects the
                    // exit level for the first band.
                    PosnStep();
                }
            }
        }

        /// <summary>
        /// Rounds the capture to a power-of-two number of samples, then to whole 10 ms. At 1 ms per
        /// sample, 500 ms is 500 points; log2 gives 8, and 450 is not below 256, so 512 points are
        /// used and the result is (51+1)·10 = 520 ms. The power below is kept only when it is more
        /// than 90% of the estimate.
        /// </summary>
        public int CalculateFftTimebase(double targetMs) {
            double estPts = (targetMs / m_scope.SampleTimeMs);
            // Estimate log (base 2) of number of points for calculating the Capture time for the FFT
            int log2Est = (int)(Math.Log(estPts) / Math.Log(2));
            // When log2 value is marginal - need to decide if we want to round up or down to ensure FFT time >= settle time
            if (estPts * 0.9 < Math.Pow(2, log2Est)) {
                estPts = Math.Pow(2, log2Est);
            } else {
                estPts = Math.Pow(2, (int)(log2Est + 1));
            }
            // Now round number of points calculated on number of points in each dataset we want to capture
            return ((int)(estPts * m_scope.SampleTimeMs / 10) + 1) * 10;
        }

        /// <summary>
        /// Read-and-clear: returns whether a done edge was latched since the last read, then resets
        /// it; the private setter can only set the flag, never clear it.
        /// </summary>
        public bool MoveWentDone {
            get {
                lock (m_moveDoneLock) {
                    var retVal = m_moveWentDone;
                    m_moveWentDone = false;
                    return retVal;
                }
            }
            private set => m_moveWentDone |= value;
        }
        private readonly object m_moveDoneLock = new object();

        /// <summary>
        /// One-shot handler: a nonzero value latches the flag and detaches the handler, so
        /// ClearLastMove must reattach it before the next move. A zero value is ignored.
        /// </summary>
        private void MoveWentDone_ValueChanged(object sender, Events.ValueChangedEventArgs<uint> args) {
            lock (m_moveDoneLock) {
                if (args.NewValue == 0)
                    return;

                MoveWentDone = true;
                m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);
            }
        }

        internal void RefreshMoveWentDone() {
            m_moveDone.Refresh();
        }

        public bool MoveWentIdle {
            get {
                lock (m_moveIdleLock) {
                    var retVal = m_moveWentIdle;
                    m_moveWentIdle = false;
                    return retVal;
                }
            }
            private set => m_moveWentIdle |= value;
        }
        private readonly object m_moveIdleLock = new object();
        
        private void MoveWentIdle_ValueChanged(object sender, Events.ValueChangedEventArgs<uint> args) {
            lock (m_moveIdleLock) {
                if (args.NewValue == 0)
                    return;

                MoveWentIdle = true;
                m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
            }
        }

        internal void RefreshMoveWentIdle() {
            m_moveCmdComplete.Refresh();
        }

        /// <summary>
        /// m_stopwatch times the return move against m_moveTimeout; m_moveWentIdleTimer times the
        /// settle wait after the idle edge.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        private readonly Stopwatch m_moveWentIdleTimer = new Stopwatch();

        /// <summary>
        /// 0 when there is no tuning adjuster.
        /// </summary>
        public int TorqueTableIndex => m_tuningAdjuster?.TrqTableIndex ?? 0;

        /// <summary>
        /// Detaches both handlers and clears the latched flags, then re-reads the rising-edge
        /// register until both fields read zero, blocking for as long as that takes. The handlers
        /// are reattached only afterwards, so an edge from the previous move cannot set the flags;
        /// the final assignments seed the flags from the fields' current values.
        /// </summary>
        public void ClearLastMove() {
            // We need a clean status reg to check move done, and we clear it by reading it
            m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
            m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);
            var dummy = MoveWentIdle;
            dummy = MoveWentDone;

            do {
                m_statusAttnRiseReg.Refresh();
            } while (m_moveCmdComplete.Value != 0 || m_moveDone.Value != 0);

            m_moveDone.ValueChanged.AddHandler(MoveWentDone_ValueChanged);
            m_moveCmdComplete.ValueChanged.AddHandler(MoveWentIdle_ValueChanged);
            lock (m_moveIdleLock) {
                MoveWentIdle = m_moveCmdComplete.Value != 0;
            }
            lock (m_moveDoneLock) {
                MoveWentDone = m_moveDone.Value != 0;
            }
        }

        /// <summary>
        /// True while the RMS level is too high, a move is still running, or the scope trigger is
        /// not armed yet.
        /// </summary>
        public bool NotReadyForNextMove() {
            return NotReadyForNextMove_NoDataCapture() || !ScopeTriggerArmed;
        }

        /// <summary>
        /// Reads the real-time move-complete field's current Value without a refresh; zero means a
        /// move is still running.
        /// </summary>
        public bool NotReadyForNextMove_NoDataCapture() {
            return RmsLevelTooHigh() || m_statusRtMoveCmdComplete.Value == 0;
        }

        /// <summary>
        ///     Calculates the how long the move could possibly take
        /// </summary>
        /// <param name="target">move size</param>
        /// <param name="targetIsAbsolute">Is move absolute</param>
        public double CalculateMoveTimeout(int target, bool targetIsAbsolute) {
            // The drive's duration estimate for the move plus 2000 ms of margin.
            return m_node.Motion.Adv.MovePosnAsymDurationMsec(target, targetIsAbsolute) + 2000.0;
        }

        /// <summary>
        /// Prepares the node for tuning: it sets the optimizer, tuning configuration and mode
        /// flags, stops the node quietly, then writes the starting gains. The velocity-loop gains
        /// scale with ResolutionGainAdj, so a factor of 2 requests 20000 instead of 10000. Kp 5000
        /// and Ki 10 also become the zero-point values, and the feedforward gains are zeroed.
        /// </summary>
        public void SetInitGains(Inputs inputs) {
            // With our faster time step, we need to adjust down our entry/exit criteria
            // before the tuning process begins
            // -----
            // Setting the ReqOptRunning bit /BEFORE/ changing modes is a key part of this
            // process.  It causes the 'optimizer' to start running when Enabled goes high
            // from our mode change.  When the motor is enabled this way, the IdleMode should
            // be set to 'Limp' and the gains should be set to safe values.  What we're doing
            // is working around that by calling the OptEnable bit field and then changing to
            // the socantuneMode mode.  We do have to keep the tuning alg in mind through, so
            // that the tuning algorithm knows the motor was enabled with the OptRunning flag
            // set and disables it when our mode change completes.
            m_inOptFld.ValueSetRequest(1u);
            // Since opt running field is going to force a mode change, wait for enable to be
            // complete before setting mode to autotune
            if (m_opModeFld != null && m_enabledFld.Value == 0)
                m_opModeFld.ValueSetRequest(20u);       // Mode 20 = ClearView
            // A quiet node stop is issued after the optimizer flag and before any gain is written.
            m_nodeStop.Execute(NodeStopTypeEnum.Quiet);

            m_fldCfgAntiHunt.ValueSetRequest(0u);
            // Flag 'TrackGains' =  1  |  'DisableTorqueLimit' =  0  |  'TrackDirection' =  0
            m_trackGainsFld.ValueSetRequest(1u);
            // Flag 'EnableFineTuning' (3.0 only) = 0 (zero off; set to 1 on FineTune finish)
            m_fineTuneField.ValueSetRequest(0u);
            // Flag 'DisableNonLinearGains' (3.0 only) = 1
            m_disableNonLinear.ValueSetRequest(1u);

            // Set 'AsymTrqLimit' field to zero, since we are "unstable" and tune for various conditions
            if (m_paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.mtr_HwTuneCfg, "FLD_TUNE_CFG_ASYM_TRQ_LIMIT", 
                out IParamField asymTrqFld)) {
                asymTrqFld.ValueSetRequest(0u);
            }

            //Initial Condition settings
            m_kv.ValueSetRequest((int)Math.Round(10000 * ResolutionGainAdj, MidpointRounding.AwayFromZero));
            // KpZero and KiZero copy the Kp and Ki Values read right after their requests.
            m_kp.ValueSetRequest(5000);
            m_kpZero.ValueSetRequest(m_kp.Value);
            m_ki.ValueSetRequest(10);
            m_kiZero.ValueSetRequest(m_ki.Value);
            m_knv.ValueSetRequest((int)Math.Round(10000 * ResolutionGainAdj, MidpointRounding.AwayFromZero));
            m_torqueBias.ValueSetRequest(0.0);
            inputs.PendingTorqueBias = 0.0;
            // Torque gains come from table entry 0 unless the torque loop is already tuned, in
            // which case only the adjuster's current index is recorded.
            if (!inputs.PretunedTrqLoop) {
                inputs.TorqueTableIndex = 0;
                AdjustTorqueGains(0);
            } else {
                inputs.TorqueTableIndex = TorqueTableIndex;
            }
            m_trackingErrLim.ValueSetRequest(m_stepResActive.Value);  //Set the motorError limit to a level the motor should never pass through
            m_kfa.ValueSetRequest(0);
            m_kfv.ValueSetRequest(0);
            m_kfj.ValueSetRequest(0);
        }
        #endregion
        #region IDisposable Support

        private bool m_disposedValue = false;
        public bool ScopeTriggerArmed { get; private set; } = false;
        /// <summary>
        /// True only for a capture that ran to completion without a fault or cancellation.
        /// </summary>
        private bool ScopeDataAvailable => m_dataAcqTask?.IsCompletedSuccessfully ?? false;

        /// <summary>
        /// Null while a capture runs or after a failed capture; callers check for null before use.
        /// </summary>
        public IList<IDataAcqPoint> ScopeData => ScopeDataAvailable ? m_dataAcqTask?.Result : null;

        /// <summary>
        /// Detaches the move handlers and disposes the sync-position command and the four events
        /// the first time; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!m_disposedValue) {
                if (disposing) {
                    // Remove event call back
                    m_moveDone.ValueChanged.RemoveHandler(MoveWentDone_ValueChanged);
                    m_moveCmdComplete.ValueChanged.RemoveHandler(MoveWentIdle_ValueChanged);
                    m_syncPosition.Dispose();
                    m_pauseAutoTune.Dispose();
                    m_scopeDataPlotUpdate.Dispose();
                    m_filteredScopeDataPlotUpdate.Dispose();
                    m_fftScopeDataPlotUpdate.Dispose();
                }

                m_disposedValue = true;
            }
        }


        #region IDisposable Support

        // This code added to correctly implement the disposable pattern.
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion


    }
}
