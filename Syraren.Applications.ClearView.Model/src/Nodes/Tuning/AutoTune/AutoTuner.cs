/*
 * Runs automatic gain tuning for one servo node as a polled state machine. StartTuning picks the
 * first stage, then a background task calls Update until the shared Stopwatch stops, and
 * NextMajorState chooses each next stage from the Inputs flags. SetupForAutoTune must run first:
 * it snapshots scope, motion-generator, limit and register values and turns off non-volatile
 * writes, and StopTuning, StopWithError and CompleteTuning put those snapshots back. The Stopwatch
 * is both the loop condition and the progress clock, so stopping it ends the worker loop and
 * pausing freezes elapsed time. PerformResonMove and ContinuouslyProcessScopeData run one-off
 * acquisitions outside the stage sequence.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DataAcquisition;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States;
using EStop = Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States.EStop;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Every stage object is created once in the constructor and reused across runs, so per-run
    /// data lives in Inputs and m_outputs, which each stage's TransitionInto, PerformActions and
    /// TransitionOutOf receive, m_outputs by reference.
    /// </summary>
    public class AutoTuner : ObservableObject, IAutoTuner, IDisposable
    {
        /// <summary>
        /// Estimated seconds per stage, used only by CalcTuneProgress to weight progress; they
        /// never limit how long a stage actually runs.
        /// </summary>
        private const int TRQ_BIAS_TUNE_TIME_SEC = 10;
        private const int KV_KP_TUNE_TIME_SEC = 600;
        private const int KI_KNV_TUNE_TIME_SEC = 180;
        private const int KFA_TUNE_TIME_SEC = 10;
        private const int RESON_TUNE_TIME_SEC = 600;
        private const int KFV_TUNE_TIME_SEC = 18;
        private const int KFJ_TUNE_TIME_SEC = 60;
        /// <summary>
        /// Reported when the drive stops being ready or an alert appears mid-run; see Update.
        /// </summary>
        private const string MSG_SHUTDOWN = "Drive has shutdown, disabled, or blocked subsequent moves";

        private readonly IParameterTable m_paramTable;
        private readonly ISwScope m_scope;
        private readonly ICommandFactory m_commandFactory;
        private readonly ITuningAdjuster m_tuningAdjuster;
        private readonly cliIInfo._nodeTypes m_nodeType;

        private readonly AutoTuneUtilities m_autoTuneUtils;
        /// <summary>
        /// Current stage, replaced by NextMajorState results, CompleteTuning, TorqueTune and the
        /// stop paths; it is read both on the worker task and from caller threads.
        /// </summary>
        private IAutoTuneState<Inputs, Outputs> m_state;
        /// <summary>
        /// Result block the stages fill in; EnabledAtStart and SoftLimAtStart are read later when a
        /// stop or completion restores the setup.
        /// </summary>
        private Outputs m_outputs;
        private readonly Stopwatch m_runTimer;

        /// <summary>
        /// True after a pause, stop or completion; StartTuning uses it to tell resume from pause
        /// while a run is active, and StartAutoTuneStateMachine uses it to continue rather than
        /// reset the Stopwatch.
        /// </summary>
        private bool m_paused;
        /// <summary>
        /// Progress percent and whole-second elapsed time captured by NextMajorState when a stage
        /// begins; CalcTuneProgress adds the current stage's share on top of these.
        /// </summary>
        private int m_tuneStateStartPct;
        private long m_tuneStateStartTime;
        private readonly IAutoTuneState<Inputs, Outputs> m_eStop, m_error, m_idle, m_init, m_torqueTune, m_findSpecMove, m_capPosnStim, m_capProfMove;
        private readonly IAutoTuneState<Inputs, Outputs> m_torqueBias, m_kvkp, m_resonanceTune, m_kiKnv, m_kfa, m_kfv, m_kfj;
        private readonly AutoTuneLogger m_atLogger;

        #region Parameter Declaration
        /// <summary>
        /// Parameters found by TestAndSetParam; SaveTuning flags these for non-volatile writing
        /// before it handles the rest of the table.
        /// </summary>
        private readonly IList<INodeParameterBase> m_tuneParams = new List<INodeParameterBase>();
        private AutoTuneRunState m_runState;

        private readonly INodeParameter<int> m_trackingErrLim;
        /// <summary>
        /// The m_init snapshot fields stay null until SetupForAutoTune captures them, and
        /// ResetCommonParameters and ResetTrackingError restore only those that are non-null.
        /// </summary>
        private int? m_initTrkErrLim;

        private readonly IParamField m_vrsEnable;
        private uint? m_initVrs;

        private readonly IParameter<double> m_trqLim;
        private double? m_initTrqLim;

        private readonly IParameter<int> m_stepResActive;
        private readonly IBitFieldParam m_statusRtReg;
        private readonly IParamField m_fldNotReady;

        private readonly IParameter<double> m_watchdogTime, m_velLimit, m_accelLimit;

        private readonly IBitFieldParam m_cmdTuneReg;
        /// <summary>
        /// Raw byte snapshot of the whole tune command register, written back as one block rather
        /// than field by field.
        /// </summary>
        private byte[] m_initCmdTuneReg;

        private readonly IParamField m_expertRas;
        private uint? m_initExpertRas;

        private AcqMode? m_initDataAcqModeIn;
        private readonly IParameter<ushort> m_monVar;
        private ushort? m_initMonVar;
        private readonly IParameter<double> m_monAmp;
        private double? m_initMonAmpl;
        private readonly IParameter<double> m_monFilt;
        private double? m_initMonFilter;

        private readonly IParameter<double> m_followingErrorTimeOut;
        private double? m_initFollowingErrorTimeOut;

        private readonly MotionGenerator m_motionGen;
        private MotionTypes? m_initStimType;

        private readonly INodeCommand m_disableCommand;
        private readonly NodeStop m_nodeStop;
        private readonly INodeCommand m_alertsClear;

        private int? m_initStimAmpl;
        private double? m_initStimPeriod;
        private double? m_initVelLim;
        private double? m_initAccLim;
        #endregion

        private int m_progressPercent;
        private bool m_continuousScopeProcessing;
        /// <summary>
        /// Acquisition length passed to each continuous-processing cycle; 800 until
        /// ContinuousScopeProcessingTime is set.
        /// </summary>
        private uint m_continuousScopeProcessingTime = 800;
        private bool m_continuousScopeProcessingWaitForMove;
        /// <summary>
        /// Looks up every parameter and command the run needs, failing fast on the required ones,
        /// then builds the helper, logger and stage objects. scope, motionGen and tuningAdjuster
        /// are null-checked; node is dereferenced directly, and ecParamTable is optional, supplying
        /// only the following-error timeout and being handed to Init.
        /// </summary>
        public AutoTuner(
            IParameterTable paramTable,
            ISwScope scope,
            ICommandFactory commandFactory,
            MotionGenerator motionGen,
            ITuningAdjuster tuningAdjuster,
            AutoTuneSettings settings,
            cliINode node,
            IEcParameterTable ecParamTable = null)
        {
            m_paramTable = paramTable;
            m_scope = scope ?? throw new ArgumentNullException(nameof(scope));
            m_commandFactory = commandFactory;
            m_motionGen = motionGen ?? throw new ArgumentNullException(nameof(motionGen));
            m_tuningAdjuster = tuningAdjuster ?? throw new ArgumentNullException(nameof(tuningAdjuster));

            m_nodeType = node.Info.NodeType();

            m_runTimer = new Stopwatch();
            // Inputs is built around m_runTimer so the stages read the same clock that drives the
            // worker loop and progress.
            Inputs = new Inputs(settings, m_runTimer);
            m_outputs = new Outputs();
            m_atLogger = new AutoTuneLogger(m_paramTable, Inputs);

            #region Get parameters from param table
            // Each lookup also registers the parameter for SaveTuning; a parameter this node lacks
            // is skipped without error.
            TestAndSetParam<int>(ParameterKeys.AutoTuneGainScaleVel);
            TestAndSetParam<int>(ParameterKeys.AutoTuneGainScaleTrq);
            TestAndSetParam<int>(ParameterKeys.AutoTuneGainScaleDis);
            TestAndSetParam<int>(ParameterKeys.AutoTuneSettlingTime);
            TestAndSetParam<int>(ParameterKeys.AutoTuneFeedTime);
            TestAndSetParam<int>(ParameterKeys.AutoTuneSearchFltPeriod);
            TestAndSetParam<int>(ParameterKeys.AutoTuneSearchSens);
            TestAndSetParam<int>(ParameterKeys.KnvFilterPeriod);
            TestAndSetParam<int>(ParameterKeys.AutoTuneMinTrqResAllowed);
            TestAndSetParam<int>(ParameterKeys.AutoTuneKffFilterBw);
            TestAndSetParam<int>(ParameterKeys.AutoTuneKffeMin);
            TestAndSetParam<double>(ParameterKeys.AutoTuneJerkLimit);
            TestAndSetParam<int>(ParameterKeys.AutoTuneMinSearchBw);
            TestAndSetParam<int>(ParameterKeys.AutoTuneMaxSearchBw);
            TestAndSetParam<int>(ParameterKeys.AutoTuneStrokeMin);
            TestAndSetParam<int>(ParameterKeys.KnvFilterBw);
            TestAndSetParam<double>(ParameterKeys.KfaFilterInertiaCutoffPcnt);
            TestAndSetParam<double>(ParameterKeys.KfaFilterGainCutoffPcnt);
            TestAndSetParam<double>(ParameterKeys.KfaFilterBwLink);
            TestAndSetParam<uint>(ParameterKeys.AutoTuneBehaviorFlags);
            TestAndSetParam(ParameterKeys.ConfigTune);
            TestAndSetParam(ParameterKeys.ConfigApp);
            TestAndSetParam(ParameterKeys.ConfigHardware);
            TestAndSetParam<double>(ParameterKeys.Sys_Ts);
            TestAndSetParam<double>(ParameterKeys.Sys_Kn);
            TestAndSetParam<double>(ParameterKeys.Sys_Fn);
            TestAndSetParam<int>(ParameterKeys.KfaFilterDepth);
            TestAndSetParam<int>(ParameterKeys.KfaFilterNotchFreqHz);
            TestAndSetParam<int>(ParameterKeys.KfaFilterNotchDepth);
            TestAndSetParam<double>(ParameterKeys.VelocityLimit);
            TestAndSetParam<double>(ParameterKeys.AccelLimit);
            // Required parameters throw ArgumentNullException naming paramTable when absent; for
            // the EtherNet/IP and EtherNet/IP native node ids the message calls the tracking limit
            // FollowingErrorWindow.
            m_cmdTuneReg = TestAndSetParam(ParameterKeys.CmdTuneRegister) ?? throw new ArgumentNullException(nameof(paramTable), $"Could not find parameter CmdTuneReg");
            m_trackingErrLim = TestAndSetParam<int>(ParameterKeys.TrackingErrorLimit) ??
                throw new ArgumentNullException(nameof(paramTable),
                    $"Could not find parameter {((node.Info.Ex.NodeID == cliNodeIds.NODEID_IP) || (node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE) ? "FollowingErrorWindow" : "TrackingErrorLimit")}");
            m_trqLim = TestAndSetParam<double>(ParameterKeys.TorqueLimit) ?? throw new ArgumentNullException(nameof(paramTable), "Could not find parameter TorqueLimit");
            _ = TestAndSetParam<double>(ParameterKeys.TorqueLimitCurrentSrc);
            m_velLimit = TestAndSetParam<double>(ParameterKeys.VelocityLimit) ?? throw new ArgumentNullException(nameof(paramTable), "Could not find parameter VelLimit");
            m_accelLimit = TestAndSetParam<double>(ParameterKeys.AccelLimit) ?? throw new ArgumentNullException(nameof(paramTable), "Could not find parameter AccelLimit");
            // m_initVrs is captured here and again in SetupForAutoTune, where a missing field
            // yields 0 instead of null.
            if (m_paramTable.TryGetField(ParameterKeys.ConfigHardware, "VRSEnable", out m_vrsEnable))
            {
                m_initVrs = m_vrsEnable.Value;
            }
            if (!m_paramTable.TryGetParam(ParameterKeys.StepResActive, out m_stepResActive))
            {
                throw new ArgumentNullException(nameof(paramTable), "Could not find parameter StepResActive");
            }
            // Integer ratio of encoder counts per revolution to step resolution: EncoderResolution
            // 12800 with StepResActive 6400 gives 2, while 6000 with 6400 truncates to 0. It is also
            // 0 when EncoderResolution is absent or the resolution is zero, which keeps the division
            // from running on zero.
            if (m_paramTable.TryGetParam(ParameterKeys.EncoderResolution, out IParameter<int> encoderRes) && m_stepResActive.Value != 0)
            {
                Inputs.ServoCntsPerCmdCnt = encoderRes.Value / m_stepResActive.Value;
            }
            else
            {
                Inputs.ServoCntsPerCmdCnt = 0;
            }
            m_statusRtReg = TestAndSetParam(ParameterKeys.Status1Rt);
            // If NotReady cannot be found, m_fldNotReady stays null and IsDriveNotReady always
            // reports not ready, so any run that gets past Init stops with MSG_SHUTDOWN.
            m_statusRtReg?.TryGetField("NotReady", out m_fldNotReady);
            _ = m_paramTable.TryGetParam(ParameterKeys.MonitorVariable, out m_monVar);
            _ = m_paramTable.TryGetParam(ParameterKeys.MonitorAmplitude, out m_monAmp);
            _ = m_paramTable.TryGetParam(ParameterKeys.MonitorFiltered, out m_monFilt);
            _ = m_paramTable.TryGetField(ParameterKeys.ConfigTune, "ExpertRAS", out m_expertRas);
            // Without an EtherCAT table this stays null, and every later use is skipped through ?.
            // or a null snapshot.
            _ = ecParamTable?.TryGetParam(0x6066, 0, out m_followingErrorTimeOut);// following error time out
            #endregion

            // Missing commands throw NotImplementedException; the NodeStop cast expects the
            // factory to return that concrete type for CommandKey.NodeStop.
            m_disableCommand = m_commandFactory.TryGetCommand(CommandKey.EnableRequestClear) ??
                throw new NotImplementedException($"{nameof(CommandKey.EnableRequestClear)}");
            m_nodeStop = (NodeStop)m_commandFactory.TryGetCommand(CommandKey.NodeStop) ??
                throw new NotImplementedException($"{nameof(CommandKey.NodeStop)}");
            m_alertsClear = m_commandFactory.TryGetCommand(CommandKey.StopStatusClear) ??
                throw new NotImplementedException($"{nameof(CommandKey.StopStatusClear)}");

            _ = m_paramTable.TryGetParam(ParameterKeys.WatchdogTime, out m_watchdogTime);

            // create util class
            m_autoTuneUtils = new AutoTuneUtilities(node, m_paramTable, m_scope, m_commandFactory, m_motionGen, m_tuningAdjuster, Inputs, m_atLogger);
            // A pause raised by the helper goes through the same PauseTuning path as a user pause;
            // Dispose removes this handler.
            m_autoTuneUtils.AutoTunePaused.AddHandler(Utils_AutoTunePaused);

            _ = m_paramTable.TryGetParam(ParameterKeys.AutoTuneStrokeMin, out IParameter<int> strokeMin);
            // Stroke window derived from the step resolution: with StrokeMin 0 and StepResActive
            // 6400, StrokeMin becomes 0 - 8000 = -8000 and StrokeMax -8000 + 176000 = 168000. A
            // missing StrokeMin counts as 0.
            Inputs.StrokeMin = (strokeMin?.Value ?? 0) - (int)(m_stepResActive.Value * 1.25);
            Inputs.StrokeMax = Inputs.StrokeMin + (int)(m_stepResActive.Value * 27.5);

            m_eStop = new EStop();
            m_error = new Error();
            m_idle = new Idle();
            m_init = new Init(m_paramTable, m_autoTuneUtils, m_scope, m_commandFactory, m_motionGen, m_nodeType, node.Info.Ex.NodeID, m_atLogger, ecParamTable);
            m_torqueTune = new TorqueTune();
            m_findSpecMove = new FindSpecMove();
            m_capPosnStim = new CapturePosnStim();
            m_capProfMove = new CaptureProfMove();
            m_torqueBias = new TorqueBiasTune(m_paramTable, m_autoTuneUtils, m_atLogger);
            m_kvkp = new KvKpTune(m_paramTable, m_autoTuneUtils, m_commandFactory, m_tuningAdjuster, m_atLogger);
            m_resonanceTune = new ResonanceTune(m_paramTable, m_autoTuneUtils, m_commandFactory, m_atLogger);
            m_kiKnv = new KiKnvTune(m_paramTable, m_autoTuneUtils, m_atLogger);
            m_kfa = new KfaTune(m_paramTable, m_autoTuneUtils, m_commandFactory, m_scope, m_atLogger);
            m_kfv = new KfvTune(m_paramTable, m_autoTuneUtils, m_commandFactory, m_scope, m_atLogger);
            m_kfj = new KfjTune(m_paramTable, m_autoTuneUtils, m_commandFactory, m_atLogger);

            // Starting at Idle makes the first StartTuning call take the fresh-start branch.
            m_state = m_idle;
            State = AutoTuneRunState.Idle;
        }

        /// <summary>
        /// Stops the Stopwatch and worker loop exactly as a user pause would, so StartTuning can
        /// later resume the run.
        /// </summary>
        private void Utils_AutoTunePaused(object sender, EventArgs e)
        {
            PauseTuning();
        }

        /// <summary>
        /// Returns the parameter, or null when absent, and adds it to m_tuneParams only when found,
        /// leaving the caller to decide whether absence is fatal.
        /// </summary>
        private INodeParameter<T> TestAndSetParam<T>(ParameterKeys key) where T : IComparable, IConvertible
        {
            if (m_paramTable.TryGetParam<T>(key, out INodeParameter<T> param))
            {
                m_tuneParams.Add(param);
            }
            return param;
        }

        /// <summary>
        /// Bit-field counterpart of the generic lookup: registers the register for SaveTuning when
        /// found and returns null otherwise.
        /// </summary>
        private INodeBitFieldParam TestAndSetParam(ParameterKeys key)
        {
            if (m_paramTable.TryGetBitFieldParam(key, out INodeBitFieldParam param))
            {
                m_tuneParams.Add(param);
                return param;
            }
            return null;
        }

        /// <summary>
        /// Also set from the worker task inside Update and NextMajorState, so SetProperty raises
        /// its change notification on that thread.
        /// </summary>
        public int ProgressPercent
        {
            get => m_progressPercent;
            private set => SetProperty(ref m_progressPercent, value);
        }

        /// <summary>
        /// Run state seen by callers, kept apart from the stage object in m_state; Update stops
        /// performing stage actions as soon as this leaves Running.
        /// </summary>
        public AutoTuneRunState State
        {
            get => m_runState;
            private set => SetProperty(ref m_runState, value);
        }

        /// <summary>
        /// Must be called before StartTuning. It turns off non-volatile writes on every writable
        /// parameter so tuning changes stay volatile until SaveTuning, then captures the values the
        /// stop and complete paths restore. Calling it again overwrites the snapshot with whatever
        /// is current.
        /// </summary>
        public void SetupForAutoTune()
        {
            foreach (var param in m_paramTable.NodeParameters)
            {
                if (param.WriteAccess)
                {
                    param.WriteNonVolatile = false;
                }
            }

            m_initDataAcqModeIn = m_scope.AcquisitionMode;

            m_initMonVar = m_monVar?.Value;
            m_initMonAmpl = m_monAmp?.Value;
            m_initMonFilter = m_monFilt?.Value;

            // Only profiled motion types are kept; any other type is recorded as SingleProfiled,
            // so a later restore always leaves the generator on a profiled type.
            m_initStimType = m_motionGen.MotionType;
            switch (m_initStimType)
            {
                case MotionTypes.BackAndForthProfiled:
                case MotionTypes.ConstantVelocityProfiled:
                case MotionTypes.RepeatingProfiled:
                case MotionTypes.SingleProfiled:
                    break;
                default:
                    m_initStimType = MotionTypes.SingleProfiled;
                    break;
            }
            m_initStimAmpl = m_motionGen.PosnAmplitude.Value;
            m_initStimPeriod = m_motionGen.PosnPeriod.Value;
            m_initVelLim = m_velLimit.Value;
            m_initAccLim = m_accelLimit.Value;

            m_trqLim.Refresh();
            m_initTrqLim = m_trqLim.Value;

            m_trackingErrLim.Refresh();
            m_initTrkErrLim = m_trackingErrLim.Value;

            m_initVrs = m_vrsEnable?.Value ?? 0;
            m_initCmdTuneReg = m_cmdTuneReg.ValueRaw;
            m_initExpertRas = m_expertRas?.Value;

            m_initFollowingErrorTimeOut = m_followingErrorTimeOut?.Value;
            SetRunState(AutoTuneRunState.Idle);

            // Init the TuningAdjuster's gain values to the node's gains
            m_autoTuneUtils.SetInitGains(Inputs);

            // Disable Profile Based on Following Error
            m_followingErrorTimeOut?.ValueSetRequest(0);
        }

        /// <summary>
        /// One entry point for start, resume and pause: from Idle, Error or EStop it begins a new
        /// run at Init; otherwise it resumes when paused and pauses when running. Continuous scope
        /// processing is switched off first so its loop ends.
        /// </summary>
        public void StartTuning()
        {
            m_continuousScopeProcessing = false;
            var autoTuneState = m_state.AutoTuneState();
            if ((autoTuneState == AtMajorState.Idle) || (autoTuneState == AtMajorState.Error) || (autoTuneState == AtMajorState.EStop))
            {
                // At least an eighth of a revolution of stroke is required: with StepResActive
                // 6400 that is 6400 * 45 / 360 = 800 counts, compared against StrokeMax -
                // StrokeMin (176000 with the constructor's values).
                if ((m_stepResActive.Value * 45) / 360 > (Inputs.StrokeMax - Inputs.StrokeMin))
                {
                    TekLogger.LogError($"Error: At least 45 degrees of rotation must be available for tuning");
                    return;
                }
                TekLogger.LogInfo(" ----- Auto-Tune Start ---- ");
                m_paused = false;
                // Alerts are cleared before NextMajorState runs, because an alert there would send
                // the run straight to Error; the returned not-ready result is not used.
                _ = ClearAlert();
                m_state = NextMajorState(AtMajorState.Idle);
                // TransitionInto for Init runs on the calling thread, before the worker task
                // exists.
                m_state.TransitionInto(Inputs, ref m_outputs);
                StartAutoTuneStateMachine();
            }
            else
            {
                if (m_paused)
                {
                    TekLogger.LogInfo(" ----- Auto-Tune Resume ---- ");
                    StartAutoTuneStateMachine();
                }
                else
                {
                    PauseTuning();
                }
            }
        }

        private bool ClearAlert()
        {
            m_alertsClear.Execute();
            m_statusRtReg?.Refresh();
            return IsDriveNotReady();
        }

        /// <summary>
        /// Sets Running before checking the Stopwatch, so a resume while the old loop is still
        /// alive only flips the run state. A resumed run continues the Stopwatch, which keeps the
        /// stage start times used for progress valid; a new run restarts it from zero.
        /// </summary>
        private void StartAutoTuneStateMachine()
        {
            SetRunState(AutoTuneRunState.Running);

            if (m_runTimer.IsRunning)
            {
                return;
            }

            if (m_paused)
            {
                m_paused = false;
                m_runTimer.Start();
            }
            else
            {
                m_runTimer.Restart();
            }
            // Calls Update back to back on a thread-pool task until a pause, stop, error or
            // completion stops the Stopwatch.
            Task.Run(() =>
            {
                while (m_runTimer.IsRunning)
                {
                    Update();
                }
            });
        }

        /// <summary>
        /// One step of the machine: check for an early alert, act on the stage status, then run the
        /// stage's actions and update progress. Any exception ends the run with an error and stops
        /// the Stopwatch, which ends the worker loop.
        /// </summary>
        private void Update()
        {
            try
            {
                // While Init runs only alerts are checked here; the broader NotReady check at the
                // end covers only the stages after Idle and Init.
                if ((m_state.AutoTuneState() == AtMajorState.Init) && m_autoTuneUtils.AlertPresent())
                {
                    StopWithError(MSG_SHUTDOWN);
                }

                var status = m_state.Status();
                switch (status)
                {
                    case StateStatus.Failed:
                        m_state.TransitionOutOf(Inputs, ref m_outputs);
                        StopWithError($"{m_state.AutoTuneState()} Failed!!!");
                        break;
                    // The order is needed: the finished stage leaves first, NextMajorState then
                    // picks the next one and may save or complete the run as a side effect, the
                    // new stage enters, and only then is m_state replaced, so the log line names
                    // the old stage before the new.
                    case StateStatus.Completed:
                        m_state.TransitionOutOf(Inputs, ref m_outputs);
                        IAutoTuneState<Inputs, Outputs> nextState = NextMajorState(m_state.AutoTuneState());
                        nextState.TransitionInto(Inputs, ref m_outputs);
                        TekLogger.LogInfo($"{DateTime.Now}: Auto-Tune: {m_state.AutoTuneState()} -> {nextState.AutoTuneState()}");
                        m_state = nextState;
                        break;
                    case StateStatus.Idle:
                    case StateStatus.InProgress:
                        // no special handling needed
                        break;
                    default:
                        StopWithError($"Missing State Handler for state={m_state.AutoTuneState()} status={status}");
                        break;
                }

                // After a completion, pause or error during this pass, the stage actions and
                // progress update are skipped.
                if (State != AutoTuneRunState.Running)
                {
                    return;
                }


                m_state.PerformActions(Inputs, ref m_outputs);

                CalcTuneProgress();

                // From the first stage after Init on, a set NotReady flag or an alert stops the
                // run.
                if (m_state.AutoTuneState() != AtMajorState.Idle && m_state.AutoTuneState() != AtMajorState.Init &&
                    IsDriveNotReady())
                {
                    StopWithError(MSG_SHUTDOWN);
                }
            }
            catch (Exception e)
            {
                StopWithError($"Run-time error: {e.Message}");
                TekLogger.LogError(e);
                m_runTimer.Stop();
            }
        }

        /// <summary>
        /// Chooses the stage after prevState and records its start percent and time. A disabled
        /// stage is skipped by recursing as if it had completed: with only TuneKfa set and
        /// ResonanceDetected clear, Init chains through TorqueBiasTune, KvKpTune, ResonanceTune and
        /// KiKnvTune to Kfa. Its side effects (saving, completing, progress floors, Inputs flags)
        /// mean it must not be called just to look ahead.
        /// </summary>
        private IAutoTuneState<Inputs, Outputs> NextMajorState(AtMajorState prevState)
        {
            // An alert overrides the sequence and selects Error, returning before the minor-state
            // and start bookkeeping below.
            if (m_autoTuneUtils.AlertPresent())
            {
                m_atLogger.LogStatus("Error", "Alert Present");
                return m_error;
            }

            IAutoTuneState<Inputs, Outputs> newState;
            switch (prevState)
            {
                case AtMajorState.EStop:
                    newState = m_eStop;
                    break;
                case AtMajorState.Error:
                    newState = m_error;
                    break;
                case AtMajorState.Idle:
                    newState = m_init;
                    Inputs.MajorState = "INIT";
                    break;
                case AtMajorState.Init:
                    // Counts every pass through Init, including repeat passes started by
                    // RepeatTest.
                    ++Inputs.TuneIteration;
                    // The diagnostic captures clear their own flag, so each runs once per request,
                    // while TuneTrqBias is left set and used again on repeat passes.
                    if (Inputs.TuneTorque)
                    {
                        newState = m_torqueTune;
                        Inputs.MajorState = "TRQ";
                        Inputs.TuneTorque = false;
                    }
                    else if (Inputs.FindSpecMove)
                    {
                        newState = m_findSpecMove;
                        Inputs.MajorState = "SPEC_MOVE";
                        Inputs.FindSpecMove = false;
                    }
                    else if (Inputs.CapturePosnStim)
                    {
                        newState = m_capPosnStim;
                        Inputs.MajorState = "POSN_STIM";
                        Inputs.CapturePosnStim = false;
                    }
                    else if (Inputs.CaptureProfMove)
                    {
                        newState = m_capProfMove;
                        Inputs.MajorState = "PROF_MOVE";
                        Inputs.CaptureProfMove = false;
                    }
                    else if (Inputs.TuneTrqBias)
                    {
                        newState = m_torqueBias;
                        Inputs.MajorState = "TRQ_BIAS";
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.TorqueBiasTune);
                    }
                    break;
                case AtMajorState.TorqueBiasTune:
                    if (Inputs.TuneKvKp)
                    {
                        newState = m_kvkp;
                        Inputs.MajorState = "KV_KP";
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.KvKpTune);
                    }
                    break;
                case AtMajorState.ResonanceTune:
                    // A detected resonance sends the run back to Kv/Kp, which leads to
                    // ResonanceTune again when TuneResonanceStroke is set; the loop continues
                    // while ResonanceDetected stays set.
                    if (Inputs.ResonanceDetected)
                    {
                        newState = m_kvkp;
                        Inputs.MajorState = "KV_KP_RETUNE";
                    }
                    else if (Inputs.TuneKiKnv)
                    {
                        newState = m_kiKnv;
                        Inputs.MajorState = "KI_KNV";
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.KiKnvTune);
                    }
                    break;
                case AtMajorState.KvKpTune:
                    if (Inputs.TuneResonanceStroke)
                    {
                        newState = m_resonanceTune;
                        Inputs.MajorState = "RESON";
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.ResonanceTune);
                    }
                    break;
                case AtMajorState.KiKnvTune:
                    if (Inputs.TuneKfa)
                    {
                        newState = m_kfa;
                        Inputs.MajorState = "KFA";
                        // Progress floors: entering Kfa, Kfv or Kfj lifts ProgressPercent to at
                        // least 85, 88 or 90 whether or not the earlier stages ran.
                        ProgressPercent = Math.Max(ProgressPercent, 85);
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.KfaTune);
                    }
                    break;
                case AtMajorState.KfaTune:
                    if (Inputs.TuneKfv)
                    {
                        newState = m_kfv;
                        Inputs.MajorState = "KFV";
                        ProgressPercent = Math.Max(ProgressPercent, 88);
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.KfvTune);
                    }
                    break;
                case AtMajorState.KfvTune:
                    if (Inputs.TuneKfj)
                    {
                        newState = m_kfj;
                        Inputs.MajorState = "KFJ";
                        ProgressPercent = Math.Max(ProgressPercent, 90);
                    }
                    else
                    {
                        return NextMajorState(AtMajorState.KfjTune);
                    }
                    break;
                case AtMajorState.KfjTune:
                    if (Inputs.RepeatTest)
                    {
                        // The current results are saved before another pass starts at Init.
                        SaveTuning();
                        newState = m_init;
                        Inputs.MajorState = "INIT";
                    }
                    else
                    {
                        newState = m_idle;
                        CompleteTuning();
                    }
                    break;
                // Any stage not listed, including the diagnostic captures, finishes the run
                // through CompleteTuning.
                case AtMajorState.CaptureProfMove:
                default:
                    newState = m_idle;
                    CompleteTuning();
                    break;
            }

            // Every new stage starts in minor state INIT; all paths reach this except the alert
            // shortcut.
            Inputs.MinorState = "INIT";

            m_tuneStateStartPct = ProgressPercent;
            // Whole seconds, truncated by integer division, in the same form CalcTuneProgress uses
            // for elapsed time.
            m_tuneStateStartTime = m_runTimer.ElapsedMilliseconds / 1000;

            return newState;
        }

        private void SetRunState(AutoTuneRunState state)
        {
            State = state;
            CalcTuneProgress();
        }

        /// <summary>
        /// Estimates progress as the current stage's start percent plus its elapsed time as a share
        /// of its own budget and all enabled later budgets, capped at 95 so only CompleteTuning
        /// shows 100. In KvKpTune with resonance and Ki/Knv enabled and the feed-forward stages
        /// off, maxTime is 600 + 600 + 180 = 1380; a stage that began at 10 percent and has run 300
        /// s shows 10 + 300/1380*100 = 31.
        /// </summary>
        private void CalcTuneProgress()
        {
            double maxTime, acqTime;

            // Idle, Error, EStop and Init reset progress to 0, while the diagnostic captures and
            // unlisted states leave it unchanged.
            switch (m_state.AutoTuneState())
            {
                default:
                    return;
                case AtMajorState.Idle:
                case AtMajorState.Error:
                case AtMajorState.EStop:
                case AtMajorState.Init:
                    ProgressPercent = 0;
                    return;
                case AtMajorState.TorqueBiasTune:
                    maxTime = TRQ_BIAS_TUNE_TIME_SEC;
                    if (Inputs.TuneKvKp)
                    {
                        maxTime += KV_KP_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneResonanceStroke)
                    {
                        maxTime += RESON_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKiKnv)
                    {
                        maxTime += KI_KNV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfa)
                    {
                        maxTime += KFA_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfv)
                    {
                        maxTime += KFV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = TRQ_BIAS_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KvKpTune:
                    maxTime = KV_KP_TUNE_TIME_SEC;
                    if (Inputs.TuneResonanceStroke)
                    {
                        maxTime += RESON_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKiKnv)
                    {
                        maxTime += KI_KNV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfa)
                    {
                        maxTime += KFA_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfv)
                    {
                        maxTime += KFV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = KV_KP_TUNE_TIME_SEC;
                    break;
                case AtMajorState.ResonanceTune:
                    maxTime = RESON_TUNE_TIME_SEC;
                    if (Inputs.TuneKiKnv)
                    {
                        maxTime += KI_KNV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfa)
                    {
                        maxTime += KFA_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfv)
                    {
                        maxTime += KFV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = RESON_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KiKnvTune:
                    maxTime = KI_KNV_TUNE_TIME_SEC;
                    if (Inputs.TuneKfa)
                    {
                        maxTime += KFA_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfv)
                    {
                        maxTime += KFV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = KI_KNV_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KfaTune:
                    maxTime = KFA_TUNE_TIME_SEC;
                    if (Inputs.TuneKfv)
                    {
                        maxTime += KFV_TUNE_TIME_SEC;
                    }
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = KFA_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KfvTune:
                    maxTime = KFV_TUNE_TIME_SEC;
                    if (Inputs.TuneKfj)
                    {
                        maxTime += KFJ_TUNE_TIME_SEC;
                    }
                    acqTime = KFV_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KfjTune:
                    maxTime = KFJ_TUNE_TIME_SEC;
                    acqTime = KFJ_TUNE_TIME_SEC;
                    break;
                case AtMajorState.TorqueTune:
                case AtMajorState.FindSpecMove:
                case AtMajorState.CapturePosnStim:
                case AtMajorState.CaptureProfMove:
                    return;
            }

            // Elapsed stage time is clamped to the stage's own budget, so a slow stage stalls at
            // its share instead of running into the next stage's share.
            acqTime = Math.Min(acqTime, (double)(m_runTimer.ElapsedMilliseconds / 1000 - m_tuneStateStartTime));
            ProgressPercent = (int)Math.Min(95, m_tuneStateStartPct + (acqTime / maxTime) * 100.0);
        }

        /// <summary>
        /// Acts only while the Stopwatch runs; stopping it lets the worker loop exit after its
        /// current Update, and m_paused lets StartTuning resume.
        /// </summary>
        public void PauseTuning()
        {
            if (m_runTimer.IsRunning)
            {
                m_runTimer.Stop();
                m_paused = true;
                SetRunState(AutoTuneRunState.Paused);
            }
        }

        /// <summary>
        /// Aborts the run and restores the setup. Acquisition is cancelled and the Stopwatch
        /// stopped before anything else, so the worker loop stops issuing updates; nothing more
        /// happens when the current stage is already Idle.
        /// </summary>
        public void StopTuning()
        {
            m_scope.CancelDataAcqTask();
            m_runTimer.Stop();

            if (m_state.AutoTuneState() == AtMajorState.Idle)
            {
                return;
            }

            // Moves to EStop, or to Error when an alert is present.
            m_state = NextMajorState(AtMajorState.EStop);
            m_paused = true;
            m_scope.StopDataAcquisition();
            // Blocks the caller in 10 ms steps until acquisition reports stopped, before the scope
            // settings are restored.
            while (m_scope.DataAcqRunning)
            {
                Thread.Sleep(10);
            }

            ResetScopeParameters();

            // With the run state already Idle, only the scope reset above is done and the motion
            // and limit values are not restored.
            if (State == AutoTuneRunState.Idle)
            {
                return;
            }

            if (State != AutoTuneRunState.Error)
            {
                SetRunState(AutoTuneRunState.Idle);
            }

            if (!m_autoTuneUtils.AlertPresent())
            {
                m_nodeStop.Execute(NodeStopType.Quiet);
            }

            ResetCommonParameters();
            ResetTrackingError();

            ProgressPercent = 0;

            Inputs.MajorState = "IDLE";
            Inputs.MinorState = "IDLE";

            // prevent auto-tune run->disable->run->disable
            if (!m_outputs.EnabledAtStart)
            {
                // Only disables when the drive was not enabled when the run started; the m_outputs
                // flag records that.
                m_disableCommand.Execute();
            }
        }

        /// <summary>
        /// Ends a finished run on the worker task: stops the loop, restores scope and motion
        /// settings, writes fixed values to AutoTuning and four ExpertFlags fields when they exist,
        /// and only then calls SaveTuning. The tracking error limit is not restored here;
        /// ResetTrackingError does that.
        /// </summary>
        private void CompleteTuning()
        {
            m_atLogger.LogStatus("Complete", "");

            // m_state is set here, and Update afterwards assigns the same m_idle that
            // NextMajorState returns.
            m_state = m_idle;
            m_paused = true;
            m_runTimer.Stop();
            SetRunState(AutoTuneRunState.Complete);

            m_nodeStop.Execute(NodeStopType.Quiet);
            ResetScopeParameters();
            ResetCommonParameters();

            if (m_paramTable.TryGetParam(ParameterKeys.AutoTuning, out INodeParameter<int> resAtState))
            {
                ((IParameter<int>)resAtState).ValueSetRequest(-1);
            }

            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out IParamField fineTuningField))
            {
                fineTuningField.ValueSetRequest(0);
            }

            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out IParamField nonLinearGainField))
            {
                nonLinearGainField.ValueSetRequest(0);
            }


            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "AntiHunt", out IParamField antiHuntField))
            {
                antiHuntField.ValueSetRequest(1);
            }

            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "ConfigFileSource", out IParamField configBindField))
            {
                configBindField.ValueSetRequest(1);
            }


            SaveTuning();

            ProgressPercent = 100;

            Inputs.MajorState = "COMPLETE";
            Inputs.MinorState = "COMPLETE";
        }

        /// <summary>
        /// Oversampling is always turned off. The monitor variable, amplitude, filter and
        /// acquisition mode are restored only when all three monitor values were captured and no
        /// diagnostic capture flag is set; acquisition is then left running only if something
        /// subscribes to data points.
        /// </summary>
        private void ResetScopeParameters()
        {
            m_autoTuneUtils.SetupOverSampleMode(false);

            if (!Inputs.FindSpecMove && !Inputs.CapturePosnStim && !Inputs.CaptureProfMove)
            {
                if (m_initMonVar != null && m_initMonAmpl != null && m_initMonFilter != null)
                {
                    m_autoTuneUtils.ChangeMonState((ScopeVariable)m_initMonVar, (double)m_initMonAmpl, (double)m_initMonFilter);
                    if (m_initDataAcqModeIn != null)
                    {
                        m_scope.AcquisitionMode = (AcqMode)m_initDataAcqModeIn;
                    }
                }
            }

            if (m_scope.DataPointEventHasHandlers)
            {
                m_scope.StartDataAcquisition();
            }
            else
            {
                m_scope.StopDataAcquisition();
            }
        }

        /// <summary>
        /// Puts back each captured motion-generator, limit and register value whose snapshot is
        /// non-null, so nothing is restored when SetupForAutoTune never ran.
        /// </summary>
        private void ResetCommonParameters()
        {
            if (m_initStimType != null)
            {
                m_motionGen.MotionType = (MotionTypes)m_initStimType;
            }
            if (m_initStimAmpl != null)
            {
                ((IParameter<int>)m_motionGen.PosnAmplitude).ValueSetRequest((int)m_initStimAmpl);
            }
            if (m_initStimPeriod != null)
            {
                ((IParameter<double>)m_motionGen.PosnPeriod).ValueSetRequest((double)m_initStimPeriod);
            }
            if (m_initVelLim != null)
            {
                m_velLimit.ValueSetRequest((double)m_initVelLim);
            }
            if (m_initAccLim != null)
            {
                m_accelLimit.ValueSetRequest((double)m_initAccLim);
            }
            if (m_initTrqLim != null)
            {
                m_trqLim.ValueSetRequest((double)m_initTrqLim);
            }
            if (m_initVrs != null)
            {
                m_vrsEnable?.ValueSetRequest((uint)m_initVrs);
            }
            if (m_initCmdTuneReg != null)
            {
                m_cmdTuneReg.ValueSetRequest(m_initCmdTuneReg);
            }
            if (m_initExpertRas != null)
            {
                m_expertRas?.ValueSetRequest((uint)m_initExpertRas);
            }
            if (m_initFollowingErrorTimeOut != null)
            {
                m_followingErrorTimeOut?.ValueSetRequest((double)m_initFollowingErrorTimeOut);
            }
            // When soft limits were on at the start, bit 2 (value 4) of LimitMode is set again and
            // the other bits are kept.
            if (m_outputs.SoftLimAtStart && m_paramTable.TryGetField(ParameterKeys.ConfigApp, "LimitMode", out IParamField limitMode))
            {
                limitMode.ValueSetRequest(limitMode.Value | (1 << 2));
            }
            // Written as 2000 every time rather than restored from a snapshot.
            m_watchdogTime?.ValueSetRequest(2000);
        }

        /// <summary>
        /// Restores the captured limit and then marks it for non-volatile storage; SaveTuning skips
        /// this parameter in both passes, so in the code here this is the only place its flag is
        /// set to true.
        /// </summary>
        public void ResetTrackingError()
        {
            if (m_initTrkErrLim != null)
            {
                ((IParameter<int>)m_trackingErrLim).ValueSetRequest((int)m_initTrkErrLim);
            }
            m_trackingErrLim.WriteNonVolatile = true;
        }

        /// <summary>
        /// Clears OptimizerRunning in ExpertFlags when the node has that field; does nothing
        /// otherwise.
        /// </summary>
        public void DoneOptimizing()
        {
            if (m_paramTable.TryGetField(ParameterKeys.ConfigTune, "OptimizerRunning", out IParamField optimize))
            {
                optimize.ValueSetRequest(0);
            }
        }

        /// <summary>
        /// Two passes: first each registered tuning parameter with write access is flagged, then
        /// each writable node parameter except TrackingErrorLimit and SystemReset gets
        /// RestoreNvmValue and the flag. An exception in the second pass stops that pass partway
        /// and is only logged as a warning; the first pass is not guarded. Called on completion and
        /// before each repeat pass.
        /// </summary>
        public void SaveTuning()
        {
            // Tuning changes take priority! Let's write the tuned values to NVM...
            foreach (var param in m_tuneParams)
            {
                // only save tuning values that are writable for this node/param
                if (param.WriteAccess && param.ParamKey != ParameterKeys.TrackingErrorLimit)
                {
                    param.WriteNonVolatile = true;
                }
            }

            // Save user values for everything else...
            try
            {
                foreach (var param in m_paramTable.NodeParameters)
                {
                    // no need to write the Reset parameter to NVM
                    if (param.WriteAccess && param.ParamKey != ParameterKeys.TrackingErrorLimit && param.ParamKey != ParameterKeys.SystemReset)
                    {
                        param.RestoreNvmValue();
                        param.WriteNonVolatile = true;
                    }
                }
            }
            catch (Exception e)
            {
                TekLogger.LogWarn(e.Message);
            }

            m_atLogger.LogStatus("Tuning Saved", "");
        }

        public Inputs Inputs { get; }

        /// <summary>
        /// A missing NotReady field counts as not ready. A set field is read from its cached value
        /// and refreshed afterwards, so the next call sees the new state; otherwise an alert still
        /// reports not ready.
        /// </summary>
        private bool IsDriveNotReady()
        {
            if (m_fldNotReady == null)
            {
                return true;
            }
            if (m_fldNotReady.Value != 0)
            {
                m_fldNotReady.Refresh();
                return true;
            }
            if (m_autoTuneUtils.AlertPresent())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// StopTuning runs first, restoring parameters and setting the run state Idle while it is
        /// still Running. This method then replaces the stage with Error, sets major state ERROR
        /// and the Error run state, and logs the message.
        /// </summary>
        public void StopWithError(string messageByRef)
        {
            m_runTimer.Stop();
            StopTuning();
            m_state = NextMajorState(AtMajorState.Error);
            Inputs.MajorState = "ERROR";
            SetRunState(AutoTuneRunState.Error);
            m_atLogger.LogStatus("Error", messageByRef);
        }

        public void TestFft()
        {
            m_autoTuneUtils.TestFft();
        }

        /// <summary>
        /// Forcing m_state to Idle makes StartTuning take the fresh-start branch even mid-run, and
        /// the flag makes NextMajorState pick the torque stage after Init.
        /// </summary>
        public void TorqueTune()
        {
            m_state = m_idle;
            Inputs.TuneTorque = true;
            StartTuning();
        }

        /// <summary>
        /// Runs one back-and-forth profiled move with an acquisition armed for an FFT of the
        /// measured torque, outside the stage sequence. It pauses any running tune and blocks the
        /// calling thread until the helper is ready for a move. The node velocity and acceleration
        /// limits and the motion type it writes stay in place until ResetCommonParameters runs on a
        /// stop or completion.
        /// </summary>
        public void PerformResonMove(MessageBoxCreator msgBoxCreator)
        {
            // Checked only when the Enabled field exists; the dialog result is ignored.
            if (m_paramTable.TryGetField(ParameterKeys.Status1Rt, "Enabled", out IParamField enabled) && enabled.Value == 0)
            {
                _ = msgBoxCreator(new MessageBoxParamGroup("Please Enable your motor before trying this.", "Motor Disabled", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK));
                return;
            }
            m_continuousScopeProcessing = false;
            if (!m_paused)
            {
                PauseTuning();
            }

            m_autoTuneUtils.SetupOverSampleMode(Inputs.UseOverSampling);
            // The step is the smaller of 30 degrees of rotation and a third of the stroke: with
            // StepResActive 6400 and a 176000-count stroke that is min(533, 58666) = 533 counts,
            // negated when StepDirPositive is false.
            Inputs.PosnStepSize = Math.Min((m_stepResActive.Value * 30) / 360, (Inputs.StrokeMax - Inputs.StrokeMin) / 3);
            if (!Inputs.StepDirPositive)
            {
                Inputs.PosnStepSize = -Inputs.PosnStepSize;
            }

            m_autoTuneUtils.ChangeMonState(ScopeVariable.TrqMeas, 25.0, 0);
            int fftTimeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
            ((INodeBitFieldParam)m_paramTable[ParameterKeys.CmdTuneRegister]).ValueSetRequest(new byte[] { 0x04 });
            // Velocity that covers the step within the FFT time base less the filter settling
            // time, raised by 1/0.9 and capped at 75 percent of VelMax: step 533,
            // ScaleVelAccFactor 1, time base 250 and settling 50 give 533 / 200 * 1000 / 0.9 ≈
            // 2961.
            double maxResoVel = Math.Abs(Inputs.PosnStepSize) * Inputs.ScaleVelAccFactor / (fftTimeBase - ((INodeParameter<double>)m_paramTable[ParameterKeys.Fltr2SettlingTime]).Value) * 1000.0 / 0.9;
            maxResoVel = Math.Min(maxResoVel, ((INodeParameter<double>)m_paramTable[ParameterKeys.VelocityLimit]).Value * 0.75);

            m_velLimit.ValueSetRequest(maxResoVel);
            // fftTimeBase / 10 is integer division: a time base of 250 gives 25, so 2961 / 25 *
            // 1000 = 118440.
            m_accelLimit.ValueSetRequest(m_velLimit.Value / (fftTimeBase / 10) * 1000.0);

            // The acquisition is armed and ForceFft set before the move is configured and
            // executed.
            Inputs.StopStimAfterAcq = true;
            m_autoTuneUtils.StartDataAcqTask(fftTimeBase, true);
            Inputs.ForceFft = true;
            // Blocks the caller, polling every 500 ms.
            while (m_autoTuneUtils.NotReadyForNextMove())
            {
                Thread.Sleep(500);
            }
            m_autoTuneUtils.ClearLastMove();

            m_motionGen.MotionType = MotionTypes.BackAndForthProfiled;
            ((IParameter<double>)m_motionGen.AccelLimit).ValueSetRequest(m_accelLimit.Value);
            ((IParameter<double>)m_motionGen.VelLimit).ValueSetRequest(m_velLimit.Value);
            ((IParameter<int>)m_motionGen.Distance).ValueSetRequest(Inputs.PosnStepSize);
            ((IParameter<double>)m_motionGen.Dwell).ValueSetRequest(1000);

            try
            {
                // An exception from the move is shown to the user rather than rethrown, and the
                // changed limits and generator settings stay in place.
                m_motionGen.Execute(1);
            }
            catch (Exception e)
            {
                _ = msgBoxCreator(new MessageBoxParamGroup(
                    "Unable to perform resonance move due to exception.\n\n" + e.Message,
                    "Motor Exception",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK));
            }
        }

        /// <summary>
        /// Toggles repeated acquisitions on a thread-pool task; calling it again, or calling
        /// StartTuning or PerformResonMove, clears the flag, and the loop ends after its current
        /// cycle. Each cycle reads the current ContinuousScopeProcessingTime and
        /// ContinuousScopeProcessingWaitForMove values.
        /// </summary>
        public void ContinuouslyProcessScopeData()
        {
            m_continuousScopeProcessing = !m_continuousScopeProcessing;
            if (m_continuousScopeProcessing)
            {
                Task.Run(() =>
                {
                    while (m_continuousScopeProcessing)
                    {
                        Inputs.WaitForScope = true;
                        m_autoTuneUtils.StartDataAcqTask(ContinuousScopeProcessingTime, ContinuousScopeProcessingWaitForMove);

                        // Waits until something else clears WaitForScope after it was set
                        // above.
                        while (Inputs.WaitForScope)
                        {
                            Thread.Sleep(100);
                        }
                    }
                });
            }
        }
        public uint ContinuousScopeProcessingTime 
        { 
            get => m_continuousScopeProcessingTime; 
            set => SetProperty(ref m_continuousScopeProcessingTime, value);
        }
        public bool ContinuousScopeProcessingWaitForMove 
        { 
            get => m_continuousScopeProcessingWaitForMove;
            set => SetProperty(ref m_continuousScopeProcessingWaitForMove, value);
        }

        public void AdjustTorqueGains(int adjSteps)
        {
            m_autoTuneUtils.AdjustTorqueGains(adjSteps);
        }

        public void RollLogs()
        {
            AutoTuneLogger.RollLogs();
        }

        public void PrintWaitConditions()
        {
        }

        /// <summary>
        /// Reads VelMax through the table indexer and a cast, with no existence check.
        /// </summary>
        public double DefaultMaxSpeed()
        {
            INodeParameter<double> velMax = (INodeParameter<double>)m_paramTable[ParameterKeys.VelocityLimit];
            return velMax.Value;
        }

        /// <summary>
        /// These plot events belong to the helper, so subscribers attach directly to
        /// AutoTuneUtilities' events.
        /// </summary>
        public IWeakEvent<ScopeDataEventArgs> UpdateScopeDataPlotEvent => m_autoTuneUtils.UpdateScopeDataPlotEvent;

        public IWeakEvent<ScopeDataEventArgs> UpdateFilteredScopeDataPlotEvent => m_autoTuneUtils.UpdateFilteredScopeDataPlotEvent;

        public IWeakEvent<ScopeDataEventArgs> UpdateFftScopeDataPlotEvent => m_autoTuneUtils.UpdateFftScopeDataPlotEvent;

        #region Implementation of IDisposable

        private bool m_disposed;

        /// <summary>
        /// Unhooks the pause handler before disposing the helper, then disposes the three commands;
        /// m_disposed makes repeat calls do nothing. A run in progress is not stopped here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_autoTuneUtils.AutoTunePaused.RemoveHandler(Utils_AutoTunePaused);
                    m_autoTuneUtils.Dispose();
                    m_disableCommand.Dispose();
                    m_nodeStop.Dispose();
                    m_alertsClear.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
