/*
 * Runs an automatic tuning sequence for a drive node as a state machine of stage objects that
 * share one Inputs and one Outputs. The constructor finds the parameters and commands it needs and
 * builds every stage. SetupForAutoTune then caches the user's settings, and StartTuning moves from
 * Idle into Init and starts a background loop that calls Update until the run timer stops. Update
 * watches the current stage's status, and on completion asks NextMajorState for the next enabled
 * stage. A normal run ends in CompleteTuning, while errors and aborts go through StopWithError and
 * StopTuning; both paths write the cached settings back. Progress is estimated from fixed
 * per-stage times, and separate helpers run a single profiled move with a scope capture or a
 * repeating scope acquisition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using DataAcquisition;
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune {
    /// <summary>
    /// Holds one object per stage and the values cached for restore. m_state is the stage being
    /// run, and Inputs and m_outputs are handed to every stage call, so stages pass results to each
    /// other through them.
    /// </summary>
    public class AutoTuner : ObservableObject, IAutoTuner {
        /// <summary>
        /// Estimated seconds for each tuning stage; CalcTuneProgress adds up the current and later
        /// enabled stages to turn elapsed time into a percentage.
        /// </summary>
        private const int TRQ_BIAS_TUNE_TIME_SEC = 10;
        private const int KV_KP_TUNE_TIME_SEC = 600;
        private const int KI_KNV_TUNE_TIME_SEC = 180;
        private const int KFA_TUNE_TIME_SEC = 10;
        private const int RESON_TUNE_TIME_SEC = 600;
        private const int KFV_TUNE_TIME_SEC = 18;
        private const int KFJ_TUNE_TIME_SEC = 60;
        /// <summary>
        /// Error text used when an alert appears during Init, or when the drive reports not ready
        /// during a later stage.
        /// </summary>
        private const string MSG_SHUTDOWN = "Drive has shutdown, disabled, or blocked subsequent moves";

        private readonly ILogger<AutoTuner> m_logger = LoggerFactorySingleton.Instance.CreateLogger<AutoTuner>();
        private readonly IParamCollection m_paramCollection;
        private readonly ISwScope m_scope;
        private readonly ICommandShepherd m_commandShepherd;
        private readonly ITuningAdjuster m_tuningAdjuster;
        private readonly cliIInfo._nodeTypes m_nodeType;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        /// <summary>
        /// The stage driven by Update; it is replaced by NextMajorState results, by CompleteTuning
        /// and by TorqueTune.
        /// </summary>
        private IAutoTuneState<Inputs, Outputs> m_state;
        private Outputs m_outputs;
        /// <summary>
        /// Measures tuning time, and its running flag keeps the background Update loop alive, so
        /// stopping it also ends the loop.
        /// </summary>
        private readonly Stopwatch m_runTimer;
        /// <summary>
        /// Set after a pause, stop or completion; StartTuning resumes instead of pausing when it is
        /// set and a stage is active, and StartAutoTuneStateMachine uses it to continue rather than
        /// restart the timer.
        /// </summary>
        private bool m_paused;
        /// <summary>
        /// Progress percent and whole seconds of run time recorded when NextMajorState picks a
        /// stage; CalcTuneProgress measures the current stage's share from these baselines.
        /// </summary>
        private int m_tuneStateStartPct;
        private long m_tuneStateStartTime;
        /// <summary>
        /// Filled by TestAndSetParam in the constructor; SaveTuning turns non-volatile writing back
        /// on for these first.
        /// </summary>
        private readonly IList<IParameterBase> m_tuneParams = new List<IParameterBase>();
        
        // atm state machines
        private readonly IAutoTuneState<Inputs, Outputs> m_eStop;
        private readonly IAutoTuneState<Inputs, Outputs> m_error;
        private readonly IAutoTuneState<Inputs, Outputs> m_idle;
        private readonly IAutoTuneState<Inputs, Outputs> m_init;
        private readonly IAutoTuneState<Inputs, Outputs> m_torqueTune;
        private readonly IAutoTuneState<Inputs, Outputs> m_findSpecMove;
        private readonly IAutoTuneState<Inputs, Outputs> m_capPosnStim;
        private readonly IAutoTuneState<Inputs, Outputs> m_capProfMove;
        private readonly IAutoTuneState<Inputs, Outputs> m_torqueBias;
        private readonly IAutoTuneState<Inputs, Outputs> m_kvkp;
        private readonly IAutoTuneState<Inputs, Outputs> m_resonanceTune;
        private readonly IAutoTuneState<Inputs, Outputs> m_kiKnv;
        private readonly IAutoTuneState<Inputs, Outputs> m_kfa;
        private readonly IAutoTuneState<Inputs, Outputs> m_kfv;
        private readonly IAutoTuneState<Inputs, Outputs> m_kfj;
        private readonly IAutoTuneLogger m_atLogger;
        private AutoTuneRunState m_runState;

        // temporary cached values
        private readonly IParameter<int> m_trackingErrLim;
        /// <summary>
        /// Each nullable cached value below stays null until it is captured, mostly in
        /// SetupForAutoTune, and the restore code in StopTuning and CompleteTuning skips a value
        /// that is still null.
        /// </summary>
        private int? m_initTrkErrLim;
        private readonly IParamField m_vrsEnable;
        private uint? m_initVrs;
        private readonly IParameter<double> m_trqLim;
        private double? m_initTrqLim;
        private readonly IParameter<int> m_stepResActive;
        private readonly IBitFieldParam m_statusRtReg;
        private readonly IParamField m_fldNotReady;
        private readonly IParameter<double> m_watchdogTime;
        private readonly IParameter<double> m_velLimit;
        private readonly IParameter<double> m_accelLimit;
        private readonly IBitFieldParam m_cmdTuneReg;
        /// <summary>
        /// Null until SetupForAutoTune; CompleteTuning writes it back only when it is set.
        /// </summary>
        private string m_initCmdTuneReg;
        private readonly IParamField m_expertRas;
        private uint? m_initExpertRas;
        private AcqMode? m_initDataAcqModeIn = null;    // Used to cache the scope data acquisition mode prior to tuning

        // state box parameters/commands
        private readonly IParameter<ushort> m_monVar;
        private ushort? m_initMonVar;
        private readonly IParameter<double> m_monAmp;
        private double? m_initMonAmpl;
        private readonly IParameter<double> m_monFilt;
        private double? m_initMonFilter;
        private readonly MotionGenerator m_motionGen;
        private MotionTypes? m_initStimType;
        /// <summary>
        /// Enable-clear command; StopTuning runs it when the drive was not enabled at the start of
        /// tuning.
        /// </summary>
        private readonly IRelayCommand m_disableCommand;
        private readonly NodeStop m_nodeStop;
        private readonly IRelayCommand m_alertsClear;
        private int? m_initStimAmpl;
        private double? m_initStimPeriod;
        private double? m_initVelLim;
        private double? m_initAccLim;
        private int m_progressPercent;
        /// <summary>
        /// Both toggles the continuous scope loop and ends it; StartTuning and PerformResonMove
        /// clear it.
        /// </summary>
        private bool m_continuousScopeProcessing;
        /// <summary>
        /// Acquisition time passed to each StartDataAcqTask call of the continuous scope loop;
        /// starts at 800.
        /// </summary>
        private uint m_continuousScopeProcessingTime = 800;
        private bool m_continuousScopeProcessingWaitForMove;

        /// <summary>
        /// Looks up the parameters and commands the stages need and throws when a required one is
        /// missing. It derives stroke and count scaling into Inputs, then builds the stage objects,
        /// which share the same utilities and logger, and leaves the tuner in the Idle stage.
        /// </summary>
        public AutoTuner(IParamCollection paramCollection, ISwScope scope, ICommandShepherd commandShepherd, ITuningAdjuster tuningAdjuster, AutoTuneSettings settings, sFndCLIWrapper.cliINode node) {
            m_paramCollection = paramCollection;
            m_scope = scope;
            m_commandShepherd = commandShepherd;
            m_tuningAdjuster = tuningAdjuster;
            m_nodeType = node.Info.NodeType();
            m_runTimer = new Stopwatch();
            // Inputs gets the settings and the run timer, and the same Inputs object goes to the
            // logger, the utilities and every stage call.
            Inputs = new Inputs(settings, m_runTimer);
            m_outputs = new Outputs();
            m_atLogger = new AutoTuneLogger(m_paramCollection, Inputs);

            // Controller Parameters
            TestAndSetParam<int>(ParameterKeys.KpPos);
            TestAndSetParam<int>(ParameterKeys.KvPos);
            TestAndSetParam<int>(ParameterKeys.KfvPos);
            TestAndSetParam<int>(ParameterKeys.KaPos);
            TestAndSetParam<int>(ParameterKeys.JrkPos);
            TestAndSetParam<int>(ParameterKeys.KiPos);
            TestAndSetParam<int>(ParameterKeys.Kp1ErrPos);
            TestAndSetParam<int>(ParameterKeys.Kv1ErrPos);
            TestAndSetParam<int>(ParameterKeys.Kv2ErrPos);
            TestAndSetParam<int>(ParameterKeys.Kv3ErrPos);
            TestAndSetParam<int>(ParameterKeys.Kv4ErrPos);
            TestAndSetParam<double>(ParameterKeys.KnvPos);
            TestAndSetParam<int>(ParameterKeys.KiClampPos);
            TestAndSetParam<int>(ParameterKeys.KfaModPos);
            TestAndSetParam<int>(ParameterKeys.Stroke);
            TestAndSetParam<int>(ParameterKeys.KnotchFreqPos);
            TestAndSetParam<double>(ParameterKeys.TrqAmplitudePos);
            TestAndSetParam<double>(ParameterKeys.TrqFrequencyPos);
            TestAndSetParam<double>(ParameterKeys.VBiasPos);
            TestAndSetParam<uint>(ParameterKeys.TuneConfigReg);

            TestAndSetParam(ParameterKeys.ExpertCompMode);
            TestAndSetParam(ParameterKeys.MotionLimits);
            TestAndSetParam(ParameterKeys.TuneOptions);
            TestAndSetParam<double>(ParameterKeys.VelLimit);
            TestAndSetParam<double>(ParameterKeys.AccelLimit);

            // Must-have Parameters (exceptions thrown if missing)
            m_cmdTuneReg = TestAndSetParam(ParameterKeys.CmdTuneReg) ?? throw new ArgumentNullException("Could not find parameter CmdTuneReg");
            m_trackingErrLim = TestAndSetParam<int>(ParameterKeys.TrackingErrorLimit) ?? throw new ArgumentNullException("Could not find parameter TrackingErrorLimit");
            m_trqLim = TestAndSetParam<double>(ParameterKeys.TorqueLimit) ?? throw new ArgumentNullException("Could not find parameter TorqueLimit");
            TestAndSetParam<double>(ParameterKeys.TorqueAfterBootCurr);
            m_velLimit = TestAndSetParam<double>(ParameterKeys.VelLimit) ?? throw new ArgumentNullException("Could not find parameter VelLimit");
            m_accelLimit = TestAndSetParam<double>(ParameterKeys.AccelLimit) ?? throw new ArgumentNullException("Could not find parameter AccelLimit");

            // When the TuneOptions field exists its value is cached now; SetupForAutoTune caches
            // it again before tuning.
            if (m_paramCollection.TryGetField(ParameterKeys.TuneOptions, "VRSEnable", out m_vrsEnable)) {
                m_initVrs = m_vrsEnable.Value;
            }

            //ResDegPosn
            if (!m_paramCollection.TryGetParam(ParameterKeys.StepResActive, out m_stepResActive)) {
                throw new ArgumentNullException("Could not find parameter StepResActive");
            }
            // The StepResActive != 0 guard prevents a division by zero. Integer division
            // truncates, so 6400 / 800 gives 8 and 1000 / 800 gives 1.
            if (m_paramCollection.TryGetParam(ParameterKeys.ResDegPosn, out IParameter<int> resDegPosn) && m_stepResActive.Value != 0) {
                Inputs.ServoCntsPerCmdCnt = resDegPosn.Value / m_stepResActive.Value;   // ResDegPosn / StepResActive = 360 deg/rev / x cnts/cmd pulse
            }
            else {
                // Zero means no ratio could be worked out, either because ResDegPosn was not found
                // or because StepResActive is zero.
                Inputs.ServoCntsPerCmdCnt = 0;
            }

            // StatusRT Bits
            // We always want to know the current drive status, pull from device instead of relying on cache
            m_statusRtReg = TestAndSetParam(ParameterKeys.StatusBits);
            // If StatusBits or its NotReady field is not found, m_fldNotReady stays null and
            // IsDriveNotReady then always reports not ready.
            m_statusRtReg?.TryGetField("NotReady", out m_fldNotReady);

            // State Monitor Params
            m_paramCollection.TryGetParam(ParameterKeys.MonitorVariable, out m_monVar);
            m_paramCollection.TryGetParam(ParameterKeys.MonitorAmplitude, out m_monAmp);
            m_paramCollection.TryGetParam(ParameterKeys.MonitorFilter, out m_monFilt);
            m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "ExpertRAS", out m_expertRas);

            // State Monitor Commands
            MotionGenerator motGen = (MotionGenerator)m_commandShepherd.TryGetCommand<int>(CommandKeysEnum.MotionGenerator);
            if (motGen == null) { throw new NotImplementedException(CommandKeysEnum.MotionGenerator.ToString()); }
            else { m_motionGen = motGen; }
            //Misc Commands
            IRelayCommand disableCommand = m_commandShepherd.TryGetCommandAsRelay(CommandKeysEnum.EnableRequestClear);
            if (disableCommand is null) { throw new NotImplementedException(CommandKeysEnum.EnableRequestClear.ToString()); }
            else { m_disableCommand = disableCommand; }
            NodeStop nodeStop = (NodeStop)m_commandShepherd.TryGetCommand(CommandKeysEnum.NodeStop);
            if (nodeStop == null) { throw new NotImplementedException(CommandKeysEnum.NodeStop.ToString()); }
            else { m_nodeStop = nodeStop; }
            IRelayCommand statusClear = m_commandShepherd.TryGetCommandAsRelay(CommandKeysEnum.StopStatusClear);
            if (statusClear is null) { throw new NotImplementedException(CommandKeysEnum.StopStatusClear.ToString()); }
            else { m_alertsClear = statusClear; }
            // Optional; StopTuning and CompleteTuning write 2000 to it only when it was found.
            m_paramCollection.TryGetParam(ParameterKeys.WatchdogTime, out m_watchdogTime);

            m_autoTuneUtils = new AutoTuneUtilities(node, m_paramCollection, m_scope, m_commandShepherd, m_tuningAdjuster, Inputs, m_atLogger);
            // Lets the utilities ask for a pause; Dispose removes the handler again.
            m_autoTuneUtils.PauseAutoTune.AddHandler(PauseTuningEvent);

            m_paramCollection.TryGetParam(ParameterKeys.Stroke, out IParameter<int> stroke);
            // Stroke window from Stroke and StepResActive. With Stroke 0 and StepResActive 1000,
            // StrokeMin = 0 - 1250 = -1250 and StrokeMax = -1250 + 27500 = 26250; a Stroke that is
            // not found counts as 0.
            Inputs.StrokeMin = (stroke?.Value ?? 0) - (int)(m_stepResActive.Value * 1.25);
            Inputs.StrokeMax = Inputs.StrokeMin + (int)(m_stepResActive.Value * 27.5);

            // Initialize state machines
            m_eStop = new EStop();
            m_error = new Error();
            m_idle = new Idle();
            m_init = new Init(m_paramCollection, m_autoTuneUtils, m_scope, m_commandShepherd, m_nodeType, m_atLogger);
            m_torqueTune = new TorqueTune();
            m_findSpecMove = new FindSpecMove();
            m_capPosnStim = new CapturePosnStim();
            m_capProfMove = new CaptureProfMove();
            m_torqueBias = new TorqueBiasTune(m_paramCollection, m_autoTuneUtils, m_atLogger);
            m_kvkp = new KvKpTune(m_paramCollection, m_autoTuneUtils, m_commandShepherd, m_tuningAdjuster, m_atLogger);
            m_resonanceTune = new ResonanceTune(m_paramCollection, m_autoTuneUtils, m_commandShepherd, m_atLogger);
            m_kiKnv = new KiKnvTune(m_paramCollection, m_autoTuneUtils, m_atLogger);
            m_kfa = new KfaTune(m_paramCollection, m_autoTuneUtils, m_commandShepherd, m_scope, m_atLogger);
            m_kfv = new KfvTune(m_paramCollection, m_autoTuneUtils, m_commandShepherd, m_scope, m_atLogger);
            m_kfj = new KfjTune(m_paramCollection, m_autoTuneUtils, m_commandShepherd, m_atLogger);

            // Starting in Idle lets the first StartTuning pass the active-stage check and go
            // through NextMajorState(Idle) into Init.
            m_state = m_idle;
            State = AutoTuneRunState.Idle;
        }

        private void PauseTuningEvent(object sender, EventArgs e){
            PauseTuning();
        }

        /// <summary>
        /// Adds the parameter to m_tuneParams when the lookup succeeds, and returns whatever
        /// TryGetParam left in param, which the constructor tests with ?? for a failed lookup.
        /// </summary>
        private IParameter<T> TestAndSetParam<T>(ParameterKeys key) where T : IComparable, IConvertible {
            if (m_paramCollection.TryGetParam<T>(key, out IParameter<T> param)) {
                m_tuneParams.Add(param);
            }
            return param;
        }

        /// <summary>
        /// Bit-field version; it returns null explicitly when the lookup fails.
        /// </summary>
        private IBitFieldParam TestAndSetParam(ParameterKeys key) {
            if (m_paramCollection.TryGetBitFieldParam(key, out IBitFieldParam param)) {
                m_tuneParams.Add(param);
                return param;
            }

            return null;
        }

        /// <summary>
        /// Raised through SetProperty. It is capped at 95 during gain stages, lifted to at least
        /// 85, 88 and 90 when the last three stages begin, set to 100 by CompleteTuning and to 0 on
        /// stop and in Idle, Error, EStop and Init.
        /// </summary>
        public int ProgressPercent {
            get => m_progressPercent;
            private set => SetProperty(ref m_progressPercent, value);
        }

        /// <summary>
        /// Run state seen by observers; Update runs stage actions only while it is Running.
        /// </summary>
        public AutoTuneRunState State {
            get => m_runState;
            private set => SetProperty(ref m_runState, value);
        }

        /// <summary>
        /// Should be called before StartTuning. It turns off non-volatile writes, so tuning changes
        /// are not persisted until SaveTuning turns them back on, and it caches the settings that
        /// StopTuning and CompleteTuning restore; without it, most restores are skipped by their
        /// HasValue checks.
        /// </summary>
        public void SetupForAutoTune() {
            // Stop writing to NVM before changing any settings
            foreach(IParameterBase p in m_paramCollection.Parameters) {
                if(p.WriteAccess) {
                    p.WriteNonVolatile = false;
                }
            }

            // User might have changed the Data acquisition mode before AT, so cache the used mode
            m_initDataAcqModeIn = m_scope.AcquisitionMode;

            // cache the StateBox command/parameters
            m_initMonVar = m_monVar?.Value;
            m_initMonAmpl = m_monAmp?.Value;
            m_initMonFilter = m_monFilt?.Value;
            // Only the four profiled motion types are kept; any other type is replaced by
            // SingleProfiled, so that is the type restored after tuning.
            m_initStimType = m_motionGen.MotionType;
            if (m_initStimType != MotionTypes.BackAndForthProfiled &&
                m_initStimType != MotionTypes.ConstantVelocityProfiled &&
                m_initStimType != MotionTypes.RepeatingProfiled &&
                m_initStimType != MotionTypes.SingleProfiled)
            {
                m_initStimType = MotionTypes.SingleProfiled;
            }
            m_initStimAmpl = m_motionGen.PosnAmplitude.Value;
            m_initStimPeriod = m_motionGen.PosnPeriod.Value;
            m_initVelLim = m_velLimit.Value;
            m_initAccLim = m_accelLimit.Value;
            m_initTrqLim = m_trqLim.Value;
            m_initTrkErrLim = m_trackingErrLim.Value;
            // Falls back to 0 so m_initVrs always has a value; when the field was not found, the
            // restore still writes nothing because of the null-conditional call.
            m_initVrs = m_vrsEnable?.Value ?? 0;
            m_initCmdTuneReg = m_cmdTuneReg.Value;
            m_initExpertRas = m_expertRas?.Value;
            SetRunState(AutoTuneRunState.Idle);
            m_autoTuneUtils.SetInitGains(Inputs);
        }

        /// <summary>
        /// Works as a start, pause and resume button. With a stage active, it resumes when paused
        /// and pauses otherwise; from Idle, Error or EStop it checks the stroke, clears alerts and
        /// starts a new run at Init.
        /// </summary>
        public void StartTuning() {
            m_continuousScopeProcessing = false; //Make sure the trqmeas scope isn't still running from a profiled move test.
            AtMajorState currState = m_state.AutoTuneState();
            if (currState != AtMajorState.EStop && currState != AtMajorState.Error && currState != AtMajorState.Idle) {
                if (m_paused) {
                    m_logger.LogInformation(" ----- Auto-tune Resume ---- ");
                    StartAutoTuneStateMachine();
                    return;
                }

                PauseTuning();
                return;
            }

            // Integer arithmetic: with StepResActive 1000 the required span is 1000 * 45 / 360 =
            // 125 counts, compared with StrokeMax - StrokeMin.
            if ((m_stepResActive.Value * 45 / 360) > (Inputs.StrokeMax - Inputs.StrokeMin)) {
                m_logger.LogError("Error: At least 45 degrees of rotation must be available for tuning");
                return;
            }

            m_logger.LogInformation(" ----- Auto-tune Start ---- ");
            // Cleared so that StartAutoTuneStateMachine restarts the timer from zero instead of
            // resuming.
            m_paused = false;
            ClearAlert();
            // NextMajorState(Idle) normally returns Init, but returns the Error stage if an alert
            // is still present after ClearAlert.
            m_state = NextMajorState(AtMajorState.Idle);
            m_state.TransitionInto(Inputs, ref m_outputs);
            StartAutoTuneStateMachine();
        }

        /// <summary>
        /// Clears alerts, refreshes the status register, and returns true if the drive still
        /// reports not ready after the clear.
        /// </summary>
        private bool ClearAlert() {
            m_alertsClear.Execute(null);
            m_statusRtReg?.Refresh();
            return IsDriveNotReady();
        }

        /// <summary>
        /// Marks the run Running, then starts the timer and a background loop that calls Update
        /// until the timer stops. If the timer is already running, a loop already exists, so no
        /// second one is started.
        /// </summary>
        private void StartAutoTuneStateMachine() {
            SetRunState(AutoTuneRunState.Running);
            if (m_runTimer.IsRunning) {
                return;
            } else if (m_paused) {          // We are resuming autotune
                m_paused = false;
                m_runTimer.Start();
            } else {
                m_runTimer.Restart();
            }

            // Update is called back to back with no delay; PauseTuning, StopWithError, completion
            // and caught exceptions end the loop by stopping m_runTimer.
            System.Threading.Tasks.Task.Run(() => {
                while (m_runTimer.IsRunning) {
                    Update();
                }
            });
        }
        
        /// <summary>
        /// One tick: handle the stage's status (failed, completed or still going), then, only while
        /// Running, perform the stage's actions, update progress and check the drive. Any exception
        /// stops the run with an error message.
        /// </summary>
        private void Update() {
            try {
                // During Init an alert ends the run at once; later stages are covered by the
                // not-ready check at the end of this method.
                if (m_state.AutoTuneState() == AtMajorState.Init && m_autoTuneUtils.AlertPresent()) {
                    StopWithError(MSG_SHUTDOWN);
                }

                StateStatus status = m_state.Status();
                if (status == StateStatus.Failed) {
                    // The failing stage cleans up before StopWithError switches to the Error
                    // stage.
                    m_state.TransitionOutOf(Inputs, ref m_outputs);
                    StopWithError($"{m_state.AutoTuneState()} Failed!!!");
                }
                else if (status == StateStatus.Completed) {
                    m_state.TransitionOutOf(Inputs, ref m_outputs);
                    // The outgoing stage's TransitionOutOf runs before the next stage's
                    // TransitionInto, both with the shared Inputs and m_outputs. The log line
                    // reads m_state before it is replaced.
                    IAutoTuneState<Inputs, Outputs> next = NextMajorState(m_state.AutoTuneState());
                    next.TransitionInto(Inputs, ref m_outputs);
                    m_logger.LogInformation($"{DateTime.Now}: Auto-Tune: {m_state.AutoTuneState()} -> {next.AutoTuneState()}");
                    m_state = next;
                }
                else if(status != StateStatus.Idle && status != StateStatus.InProgress) {
                    StopWithError($"Missing State Handler for state={m_state.AutoTuneState()} status={status}");
                }


                // Completion inside NextMajorState sets State to Complete, and errors set Error,
                // so in those cases the new stage's actions are not run.
                if (State != AutoTuneRunState.Running) {
                    return;
                }

                m_state.PerformActions(Inputs, ref m_outputs);
                CalcTuneProgress();
                // Idle and Init are left out of this check; alerts during Init are caught at the
                // top of Update.
                if (m_state.AutoTuneState() != AtMajorState.Idle && m_state.AutoTuneState() != AtMajorState.Init &&
                         IsDriveNotReady()) {
                    StopWithError(MSG_SHUTDOWN);
                }
            }
            catch (Exception e) {
                StopWithError("Run-time error: " + e.Message);
                m_logger.LogError(e.Message);
                m_logger.LogError(e.StackTrace);
                m_runTimer.Stop();
            }
        }

        /// <summary>
        /// Picks the stage that follows prevState and updates Inputs.MajorState. A disabled stage
        /// is skipped by recursing with that stage's own value: from Init with only TuneKfa set,
        /// the calls go TorqueBiasTune, KvKpTune, ResonanceTune, KiKnvTune and return Kfa. An
        /// alert, checked on every call, overrides all of this and returns the Error stage.
        /// </summary>
        private IAutoTuneState<Inputs, Outputs> NextMajorState(AtMajorState prevState) {
            if (m_autoTuneUtils.AlertPresent()) {
                m_atLogger.LogStatus("Error", "Alert Present");
                return m_error;
            }

            IAutoTuneState<Inputs, Outputs> state;
            switch (prevState) {
                case AtMajorState.EStop:
                    // EStop and Error map to their own stages, which is how StopTuning and
                    // StopWithError move the machine there.
                    state = m_eStop;
                    break;
                case AtMajorState.Error:
                    state = m_error;
                    break;
                case AtMajorState.Idle:
                    state = m_init;
                    Inputs.MajorState = "INIT";
                    break;
                case AtMajorState.Init: {
                    // Counts each pass that leaves Init, including the repeats started from the
                    // Kfj stage.
                    Inputs.TuneIteration++;
                    // The single-shot tests are checked first, in this order, and each flag is
                    // cleared when its test is chosen so it does not run again on the next pass;
                    // TuneTrqBias is not cleared.
                    if (Inputs.TuneTorque) {
                        state = m_torqueTune;
                        Inputs.MajorState = "TRQ";
                        Inputs.TuneTorque = false;
                    }
                    else if (Inputs.FindSpecMove) {
                        state = m_findSpecMove;
                        Inputs.MajorState = "SPEC_MOVE";
                        Inputs.FindSpecMove = false;
                    }
                    else if (Inputs.CapturePosnStim) {
                        state = m_capPosnStim;
                        Inputs.MajorState = "POSN_STIM";
                        Inputs.CapturePosnStim = false;
                    }
                    else if (Inputs.CaptureProfMove) {
                        state = m_capProfMove;
                        Inputs.MajorState = "PROF_MOVE";
                        Inputs.CaptureProfMove = false;
                    }
                    else if (Inputs.TuneTrqBias) {
                        state = m_torqueBias;
                        Inputs.MajorState = "TRQ_BIAS";
                    }
                    else {
                        return NextMajorState(AtMajorState.TorqueBiasTune);
                    }

                    break;
                }
                case AtMajorState.TorqueBiasTune: {
                    if (Inputs.TuneKvKp) {
                        state = m_kvkp;
                        Inputs.MajorState = "KV_KP";
                    }
                    else {
                        return NextMajorState(AtMajorState.KvKpTune);
                    }

                    break;
                }
                case AtMajorState.ResonanceTune: {
                    // A resonance found here sends the run back to the KvKp stage, and KvKp's
                    // completion leads back to this stage when TuneResonanceStroke is still set.
                    if (Inputs.ResonanceDetected) {
                        state = m_kvkp;
                        Inputs.MajorState = "KV_KP_RETUNE";
                    }
                    else if (Inputs.TuneKiKnv) {
                        state = m_kiKnv;
                        Inputs.MajorState = "KI_KNV";
                    }
                    else {
                        return NextMajorState(AtMajorState.KiKnvTune);
                    }

                    break;
                }
                case AtMajorState.KvKpTune: {
                    if (Inputs.TuneResonanceStroke) {
                        state = m_resonanceTune;
                        Inputs.MajorState = "RESON";
                    }
                    else {
                        return NextMajorState(AtMajorState.ResonanceTune);
                    }

                    break;
                }
                case AtMajorState.KiKnvTune: {
                    if (Inputs.ResonanceDetected && Inputs.TuneKvKp) { //if we detected a resonance during KI/KNV tuning... go retune KV/KP again
                        state = m_kvkp;
                        Inputs.MajorState = "KV_KP_RETUNE";
                    }
                    else if (Inputs.TuneKfa) {
                        state = m_kfa;
                        Inputs.MajorState = "KFA";
                        // Math.Max keeps progress from going backwards if the estimate had already
                        // passed 85.
                        ProgressPercent = Math.Max(ProgressPercent, 85);
                    }
                    else {
                        return NextMajorState(AtMajorState.KfaTune);
                    }

                    break;
                }
                case AtMajorState.KfaTune: {
                    if (Inputs.TuneKfv) {
                        state = m_kfv;
                        Inputs.MajorState = "KFV";
                        ProgressPercent = Math.Max(ProgressPercent, 88);
                    }
                    else {
                        return NextMajorState(AtMajorState.KfvTune);
                    }

                    break;
                }
                case AtMajorState.KfvTune: {
                    if (Inputs.TuneKfj) {
                        state = m_kfj;
                        Inputs.MajorState = "KFJ";
                        ProgressPercent = Math.Max(ProgressPercent, 90);
                    }
                    else {
                        return NextMajorState(AtMajorState.KfjTune);
                    }

                    break;
                }
                case AtMajorState.KfjTune: {
                    // With RepeatTest, the tuning is saved and the run goes back to Init for
                    // another pass; otherwise CompleteTuning finishes the run and the machine goes
                    // to Idle.
                    if (Inputs.RepeatTest) {
                        SaveTuning();
                        state = m_init;
                        Inputs.MajorState = "INIT";
                    }
                    else {
                        state = m_idle;
                        CompleteTuning();
                    }

                    break;
                }

                // A finished profiled-move capture, and any other stage value including Idle and
                // the other single-shot tests, ends the run through CompleteTuning.
                case AtMajorState.CaptureProfMove:
                default: { // IDLE = completed
                    state = m_idle;
                    CompleteTuning();
                    break;
                }
            }

            // Every chosen stage starts with MinorState INIT and with the progress and
            // whole-second baselines that CalcTuneProgress measures from; this also happens for
            // EStop and Error.
            Inputs.MinorState = "INIT";
            m_tuneStateStartPct = ProgressPercent;
            m_tuneStateStartTime = m_runTimer.ElapsedMilliseconds / 1000;

            return state;
        }

        /// <summary>
        /// Sets State and recomputes progress, so observers see both change together.
        /// </summary>
        private void SetRunState(AutoTuneRunState state) {
            State = state;
            CalcTuneProgress();
        }

        /// <summary>
        /// Estimates progress for the gain stages only. tuningSec is the fixed time of the current
        /// stage plus every later enabled stage, thisStateSec is the time spent in this stage
        /// capped at its fixed time, and progress is the start percent plus that share. Idle,
        /// Error, EStop and Init reset progress to 0, and the single-shot test stages leave it
        /// unchanged.
        /// </summary>
        private void CalcTuneProgress() {
            // Calculate total tuning time and true index within overall tuning --> static
            double tuningSec;
            double thisStateSec;
            switch (m_state.AutoTuneState()) {
                case AtMajorState.TorqueBiasTune:
                    tuningSec = TRQ_BIAS_TUNE_TIME_SEC;
                    if (Inputs.TuneKvKp) { tuningSec += KV_KP_TUNE_TIME_SEC; }
                    if (Inputs.TuneResonanceStroke) { tuningSec += RESON_TUNE_TIME_SEC; }
                    if (Inputs.TuneKiKnv) { tuningSec += KI_KNV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfa) { tuningSec += KFA_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfv) { tuningSec += KFV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = TRQ_BIAS_TUNE_TIME_SEC;

                    break;
                case AtMajorState.KvKpTune:
                    tuningSec = KV_KP_TUNE_TIME_SEC;
                    if (Inputs.TuneResonanceStroke) { tuningSec += RESON_TUNE_TIME_SEC; }
                    if (Inputs.TuneKiKnv) { tuningSec += KI_KNV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfa) { tuningSec += KFA_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfv) { tuningSec += KFV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = KV_KP_TUNE_TIME_SEC;

                    break;
                case AtMajorState.ResonanceTune:
                    tuningSec = RESON_TUNE_TIME_SEC;
                    if (Inputs.TuneKiKnv) { tuningSec += KI_KNV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfa) { tuningSec += KFA_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfv) { tuningSec += KFV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = RESON_TUNE_TIME_SEC;

                    break;
                case AtMajorState.KiKnvTune:
                    tuningSec = KI_KNV_TUNE_TIME_SEC;
                    if (Inputs.TuneKfa) { tuningSec += KFA_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfv) { tuningSec += KFV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = KI_KNV_TUNE_TIME_SEC;

                    break;
                case AtMajorState.KfaTune:
                    tuningSec = KFA_TUNE_TIME_SEC;
                    if (Inputs.TuneKfv) { tuningSec += KFV_TUNE_TIME_SEC; }
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = KFA_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KfvTune:
                    tuningSec = KFV_TUNE_TIME_SEC;
                    if (Inputs.TuneKfj) { tuningSec += KFJ_TUNE_TIME_SEC; }

                    thisStateSec = KFV_TUNE_TIME_SEC;
                    break;
                case AtMajorState.KfjTune:
                    tuningSec = KFJ_TUNE_TIME_SEC;

                    thisStateSec = KFJ_TUNE_TIME_SEC;
                    break;

                case AtMajorState.Idle:
                case AtMajorState.Error:
                case AtMajorState.EStop:
                case AtMajorState.Init:
                    ProgressPercent = 0;
                    return;

                case AtMajorState.TorqueTune:
                case AtMajorState.FindSpecMove:
                case AtMajorState.CapturePosnStim:
                case AtMajorState.CaptureProfMove:
                    return;

                default:
                    return;
            }

            // Calculate Actual elapsed tuning time within overall tuning
            thisStateSec = Math.Min(thisStateSec, m_runTimer.ElapsedMilliseconds / 1000 - m_tuneStateStartTime);
            // Convert to percentage complete;

            ProgressPercent = Math.Min(95, (int)(m_tuneStateStartPct + thisStateSec / tuningSec * 100));
        }

        /// <summary>
        /// Pauses only a running timer, which also ends the background Update loop; the stage and
        /// its data stay in place for a later resume.
        /// </summary>
        public void PauseTuning() {
            if (m_runTimer.IsRunning) {
                m_runTimer.Stop();
                m_paused = true;
                SetRunState(AutoTuneRunState.Paused);
            }
        }

        /// <summary>
        /// Aborts a run and restores the user's settings. It returns early when the stage is
        /// already Idle, and again after moving to EStop if State is Idle. Otherwise it restores
        /// monitor and scope settings and the cached parameters, stops the node, and disables the
        /// drive if it was disabled before tuning.
        /// </summary>
        public void StopTuning() {
            // Cancel any ongoing acquisition
            m_scope.CancelDataAcqTask();
            m_runTimer.Stop();
            if(m_state.AutoTuneState() == AtMajorState.Idle)
                return;

            // NextMajorState(EStop) returns the EStop stage, or the Error stage if an alert is
            // present.
            m_state = NextMajorState(AtMajorState.EStop);
            m_paused = true;
            m_logger.LogDebug($"Stop Tuning. Tuning time = {m_runTimer.Elapsed:c}");
            m_autoTuneUtils.SetupOverSampleMode(false);

            if (State == AutoTuneRunState.Idle)
                return;

            // An Error run state set by StopWithError is kept, so callers still see the failure.
            if (State != AutoTuneRunState.Error) {
                SetRunState(AutoTuneRunState.Idle);
            }

            // Don't restore mon config for profiled move or spec move testing.  We want the user to be able to view their results.
            // This makes a nice single test experience.
            if (!Inputs.FindSpecMove && !Inputs.CapturePosnStim && !Inputs.CaptureProfMove) {
                if (m_initMonVar.HasValue && m_initMonAmpl.HasValue && m_initMonFilter.HasValue && m_initDataAcqModeIn.HasValue) {
                    m_autoTuneUtils.ChangeMonState((ScopeVariablesEnum)m_initMonVar.Value, m_initMonAmpl.Value, m_initMonFilter.Value);
                    m_scope.AcquisitionMode = (AcqMode)m_initDataAcqModeIn;
                }
            }
            //If we're still running a data aq (this may be a capture posn stim test) wait for that test to end...
            //This should be fixed with the cancel above... but just in case
            m_scope.StopDataAcquisition();
            // Blocks the caller, polling every 10 ms, until the scope reports no acquisition
            // running.
            while (m_scope.DataAcqRunning) {
                System.Threading.Thread.Sleep(10);
            }
            // Acquisition is restarted only when something still listens for data points.
            if (m_scope.DataPointEventHasHandlers) {
                m_scope.StartDataAcquisition();
            }
            else {
                m_scope.StopDataAcquisition();
            }

            // Restore Params
            if (m_outputs.SoftLimAtStart && m_paramCollection.TryGetField(ParameterKeys.MotionLimits, "LimitMode", out IParamField limits)) {
                uint val = limits.Value;
                // OR-ing 4 sets bit 2 of LimitMode again when m_outputs.SoftLimAtStart is true,
                // leaving the other bits unchanged.
                val |= 4;
                limits.ValueSetRequest(val);
            }
            if (m_initTrqLim.HasValue) {
                m_trqLim.ValueSetRequest(m_initTrqLim.Value);
            }

            // The quiet stop is skipped while an alert is present.
            if (!m_autoTuneUtils.AlertPresent()) {
                m_nodeStop.Execute(NodeStopTypeEnum.Quiet);
            }

            if (m_initTrkErrLim.HasValue) {
                m_trackingErrLim?.ValueSetRequest(m_initTrkErrLim.Value);
            }

            // Watch Dog Time reset to default
            m_watchdogTime?.ValueSetRequest(2000);

            if (m_initStimAmpl.HasValue) {
                m_motionGen.PosnAmplitude.ValueSetRequest(m_initStimAmpl.Value);
            }

            if (m_initStimPeriod.HasValue) {
                m_motionGen.PosnPeriod.ValueSetRequest(m_initStimPeriod.Value);
            }

            if (m_initStimType.HasValue) {
                m_motionGen.MotionType = m_initStimType.Value;
            }

            if (m_initVelLim.HasValue) {
                m_velLimit.ValueSetRequest(m_initVelLim.Value);
            }

            if (m_initAccLim.HasValue) {
                m_accelLimit.ValueSetRequest(m_initAccLim.Value);
            }
            if (m_initVrs.HasValue) {
                m_vrsEnable?.ValueSetRequest(m_initVrs.Value);
            }

            ProgressPercent = 0;
            Inputs.MajorState = "IDLE";
            Inputs.MinorState = "IDLE";

            // Runs the enable-clear command only when m_outputs shows the drive was not enabled at
            // the start of tuning.
            if(!m_outputs.EnabledAtStart) {
                m_disableCommand.Execute(null);
            }

        }

        /// <summary>
        /// Normal end of a run, reached from NextMajorState. It stops the timer, marks the run
        /// Complete, and restores limits, motion generator settings and cached registers. It then
        /// resets a set of ExpertCompMode fields, stops the node, restores the monitor and scope,
        /// and persists through SaveTuning.
        /// </summary>
        private void CompleteTuning() {
            m_atLogger.LogStatus("Complete", "");
            // NextMajorState also returns m_idle after calling this, so the caller's assignment of
            // m_state matches.
            m_state = m_idle;
            m_paused = true;
            m_logger.LogDebug($"Completed Tuning. Tuning time = {m_runTimer.Elapsed:c}");
            m_runTimer.Stop();
            SetRunState(AutoTuneRunState.Complete);

            // Restore Params
            if (m_outputs.SoftLimAtStart && m_paramCollection.TryGetField(ParameterKeys.MotionLimits, "LimitMode", out IParamField limits)) {
                uint val = limits.Value;
                val |= 4;
                limits.ValueSetRequest(val);
            }

            if (m_initTrkErrLim.HasValue) {
                m_trackingErrLim?.ValueSetRequest(m_initTrkErrLim.Value);
            }

            // Watch Dog Time reset to default
            m_watchdogTime?.ValueSetRequest(2000);

            m_nodeStop.Execute(NodeStopTypeEnum.Quiet);//stop but leave enabled... we may have set this beneath the software limit that we need to restore

            if (m_initStimAmpl.HasValue) {
                m_motionGen.PosnAmplitude.ValueSetRequest(m_initStimAmpl.Value);
            }

            if (m_initStimPeriod.HasValue) {
                m_motionGen.PosnPeriod.ValueSetRequest(m_initStimPeriod.Value);
            }

            if (m_initStimType.HasValue) {
                m_motionGen.MotionType = m_initStimType.Value;
            }

            if (m_initVelLim.HasValue) {
                m_velLimit.ValueSetRequest(m_initVelLim.Value);
            }

            if (m_initAccLim.HasValue) {
                m_accelLimit.ValueSetRequest(m_initAccLim.Value);
            }
            if (m_initVrs.HasValue) {
                m_vrsEnable?.ValueSetRequest(m_initVrs.Value);
            }

            if (m_initCmdTuneReg != null) {
                //It's critical to return to the original cmd tune_reg value (we want to disable the profiled move test dacq task)
                m_cmdTuneReg.ValueSetRequest(m_initCmdTuneReg);
            }

            if (m_initExpertRas.HasValue) {
                m_expertRas?.ValueSetRequest(m_initExpertRas.Value);
            }

            if(m_paramCollection.TryGetParam(ParameterKeys.OverrideSeverity, out IParameter<int> sev)) {
                sev.ValueSetRequest(-1);
            }

            m_autoTuneUtils.SetupOverSampleMode(false);

            // Each ExpertCompMode field is written only when it is found; fields that are not
            // found are skipped without error.
            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "OptimizerRunning", out IParamField rStat)) {
                rStat.ValueSetRequest(0);
            }

            if(m_initTrqLim.HasValue)
            {
                m_trqLim.ValueSetRequest(m_initTrqLim.Value);
            }

            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "EnableFineTuning", out IParamField fine)) {
                fine.ValueSetRequest(0);
            }

            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "DisableNonLinearGains", out IParamField nonlin)) {
                nonlin.ValueSetRequest(0);
            }

            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "AntiHunt", out IParamField antiHunt)) {
                antiHunt.ValueSetRequest(1);
            }

            ProgressPercent = 100;
            Inputs.MajorState = "COMPLETE";
            Inputs.MinorState = "COMPLETE";

            // stop again... make sure the drive comes to a stop
            m_nodeStop.Execute(NodeStopTypeEnum.Quiet);

            // Restore StateBox
            if (m_initMonVar.HasValue && m_initMonAmpl.HasValue && m_initMonFilter.HasValue) {
                // Unlike StopTuning, the monitor is restored here whichever tests ran, and the
                // acquisition mode is restored only if it was cached.
                m_autoTuneUtils.ChangeMonState((ScopeVariablesEnum)m_initMonVar.Value, m_initMonAmpl.Value, m_initMonFilter.Value);
                if (m_initDataAcqModeIn.HasValue) {
                    m_scope.AcquisitionMode = (AcqMode)m_initDataAcqModeIn;
                }
            }

            if (m_scope.DataPointEventHasHandlers) {
                m_scope.StartDataAcquisition();
            }
            else {
                m_scope.StopDataAcquisition();
            }
            SaveTuning();
            // OptimizerRunning is written 0 both before and after SaveTuning.
            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "OptimizerRunning", out IParamField optimizer)) {
                optimizer.ValueSetRequest(0);
            }
            if (m_paramCollection.TryGetField(ParameterKeys.ExpertCompMode, "ConfigFileSource", out IParamField configFileSource)) {
                configFileSource.ValueSetRequest(1);
            }
        }

        /// <summary>
        /// Marks the collected tuning parameters for non-volatile writes. Then every other writable
        /// parameter except MotionToleranceRad gets RestoreNvmValue followed by the same flag,
        /// undoing the suppression set up in SetupForAutoTune. It is also called between passes
        /// when RepeatTest is set.
        /// </summary>
        public void SaveTuning() {
            foreach (IParameterBase param in m_tuneParams) {
                if (param.WriteAccess)
                    param.WriteNonVolatile = true;
            }

            // Write all other uninitialized parameters.
            // If we have communicated an incorrectly sized param of some type, then we can get an index out of
            // range exception here if we're still trying to pull in newly supported params. We can just ignore
            // the current reqParam failure here because the following periodic param refresh should pick up the
            // params we had not been tracking before.
            try {
                foreach (IParameterBase param in m_paramCollection.Parameters) {
                    if (!(param.WriteAccess && param.ParameterKey != ParameterKeys.MotionToleranceRad))
                        continue;

                    param.RestoreNvmValue();
                    param.WriteNonVolatile = true;
                }
            } catch (Exception) {
            }

            m_atLogger.LogStatus("Tuning Saved", "");
        }

        /// <summary>
        /// Shared stage inputs, created once in the constructor and passed to the logger, the
        /// utilities and each stage.
        /// </summary>
        public Inputs Inputs { get; }

        /// <summary>
        /// Reports true when the status field was not found, when NotReady is non-zero, or when the
        /// utilities see an alert. A non-zero NotReady triggers a refresh, so the next call reads
        /// the drive's current value rather than the cached one.
        /// </summary>
        private bool IsDriveNotReady() {
            if (m_fldNotReady == null) {
                return true;
            }

            if (m_fldNotReady.Value != 0) {
                m_fldNotReady.Refresh();
                return true;
            }

            if (m_autoTuneUtils.AlertPresent()) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the timer first so the Update loop ends, records the Error stage and run state,
        /// logs the message, then runs StopTuning for the restores. StopTuning moves m_state on to
        /// EStop but leaves State as Error.
        /// </summary>
        public void StopWithError(string messageByRef) {
            m_runTimer.Stop();
            m_state = NextMajorState(AtMajorState.Error);
            Inputs.MajorState = "ERROR";
            SetRunState(AutoTuneRunState.Error);
            m_atLogger.LogStatus("Error", messageByRef);
            StopTuning();
        }

        // Debug Functions
        public void TestFft()
        {
            // Passes straight through to the utilities' FFT routine.
            m_autoTuneUtils.TestFft();
        }

        /// <summary>
        /// Runs only the torque test. m_state is set to Idle so StartTuning takes the start path,
        /// Init's completion then leads to the torque stage because TuneTorque is set, and that
        /// stage's completion ends the run.
        /// </summary>
        public void TorqueTune() {
            m_state = m_idle;
            Inputs.TuneTorque = true;
            StartTuning();
        }

        /// <summary>
        /// Runs one back-and-forth profiled move for resonance inspection outside the state
        /// machine. It needs an enabled motor, pauses any run, and sets up oversampling, torque
        /// monitoring, motion limits and a scope capture that waits for the move, then starts the
        /// move once the drive is ready.
        /// </summary>
        public void PerformResonMove(MessageBoxCreator msgBoxCreator) {
            if (m_paramCollection.TryGetField(ParameterKeys.StatusBits, "Enabled", out var motorEnabled) && motorEnabled.Value == 0) {
                MessageBoxParamGroup mbpg = new MessageBoxParamGroup("Please Enable your motor before trying this.",
                    "Motor Disabled", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                msgBoxCreator(mbpg);
                return;
            }

            m_continuousScopeProcessing = false;

            if (!m_paused) {
                PauseTuning();
            }
            m_autoTuneUtils.SetupOverSampleMode(Inputs.UseOverSampling);

            // Make sure that the step of the select tuning isn't bigger than the stroke...
            Inputs.PosnStepSize = Math.Min( ((m_stepResActive.Value * 30) / 360), ((Inputs.StrokeMax - Inputs.StrokeMin) / 3) );

            // Positive Move Direction
            if (!Inputs.StepDirPositive) {
                Inputs.PosnStepSize *= -1;
            }

            // TrqMeas is monitored with amplitude 25 and filter 0 for this capture.
            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, 25.0, 0.0);

            var timebase = m_autoTuneUtils.CalculateFftTimebase(250);

            // Enable Antihunt (anti overshoot)
            ((IBitFieldParam)m_paramCollection[ParameterKeys.CmdTuneReg]).ValueSetRequest("0x4");


            // acceleration = (delta pos / dt) => the provided dt is only appropriate for compiance, calc the opt limit given a 90% of len move
            // converts counts to RPS/RPS
            double sVal = Math.Abs(Inputs.PosnStepSize) * Inputs.ScaleVelAccFactor / (timebase - ((IParameter<double>)m_paramCollection[ParameterKeys.BootOffset]).Value) * 1e3 / 0.9;

            // Still cap the values with the drive?
            sVal = Math.Min(sVal, ((IParameter<double>)m_paramCollection[ParameterKeys.MaxVelLimit]).Value * 0.75);
            m_velLimit.ValueSetRequest(sVal);
            // If the velocity limit reads back 368.9 with timebase 250, this gives 368.9 / 25 *
            // 1000, about 14 756.
            m_accelLimit.ValueSetRequest(m_velLimit.Value / (timebase / 10) * 1e3);	//Approximate accel limit given atleast three settle out time constsants has elapsed

            //Start the data aq task (stop condition after the move)

            Inputs.StopStimAfterAcq = true;
            m_autoTuneUtils.StartDataAcqTask(timebase, waitForMove: true);
            Inputs.ForceFft = true;
            // blocking call to check if drive is in motion or otherwise disabled
            while (m_autoTuneUtils.NotReadyForNextMove()) {
                System.Threading.Tasks.Task.Delay(500).Wait();
            }

            m_autoTuneUtils.ClearLastMove();
            m_motionGen.MotionType = MotionTypes.BackAndForthProfiled;
            // Acceleration and velocity are copied from the drive limits just written, so the move
            // uses those same values.
            m_motionGen.AccelLimit.ValueSetRequest(m_accelLimit.Value);
            m_motionGen.VelLimit.ValueSetRequest(m_velLimit.Value);
            m_motionGen.Distance.ValueSetRequest(Inputs.PosnStepSize);
            m_motionGen.Dwell.ValueSetRequest(1000);
            m_motionGen.Execute(1);
        }

        /// <summary>
        /// Toggles a background loop that repeatedly starts a scope acquisition with the current
        /// time and wait-for-move settings, then polls every 100 ms until Inputs.WaitForScope is
        /// cleared. Turning it off ends the loop after the current wait finishes.
        /// </summary>
        public void ContinuouslyProcessScopeData() {
            m_continuousScopeProcessing = !m_continuousScopeProcessing;
            if(m_continuousScopeProcessing) {
                System.Threading.Tasks.Task.Run(() => {
                    while(m_continuousScopeProcessing) {
                        Inputs.WaitForScope = true;
                        m_autoTuneUtils.StartDataAcqTask(ContinuousScopeProcessingTime, ContinuousScopeProcessingWaitForMove);
                        while(Inputs.WaitForScope) {
                            System.Threading.Tasks.Task.Delay(100).Wait();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Read on each pass of the loop, so a change applies to the next acquisition.
        /// </summary>
        public uint ContinuousScopeProcessingTime { get => m_continuousScopeProcessingTime;  set => SetProperty(ref m_continuousScopeProcessingTime, value); }
        public bool ContinuousScopeProcessingWaitForMove { get => m_continuousScopeProcessingWaitForMove; set => SetProperty(ref m_continuousScopeProcessingWaitForMove, value); }
        public void AdjustTorqueGains(int adjSteps) {
            m_autoTuneUtils.AdjustTorqueGains(adjSteps);
        }

        public void RollLogs() {
            m_atLogger.RollLogs();
        }

        public void PrintWaitConditions() {

        }

        /// <summary>
        /// The cast requires that MaxVelLimit be an IParameter&lt;double&gt;.
        /// </summary>
        public double DefaultMaxSpeed() {
            return ((IParameter<double>)m_paramCollection[ParameterKeys.MaxVelLimit]).Value;
        }

        /// <summary>
        /// Plot events are forwarded from the utilities, so subscribers attach directly to their
        /// weak events.
        /// </summary>
        public Utilities.WeakEvents.IWeakEvent<Nodes.Scope.ScopeDataEventArgs> UpdateScopeDataPlotEvent => m_autoTuneUtils.UpdateScopeDataPlotEvent;
        public Utilities.WeakEvents.IWeakEvent<Nodes.Scope.ScopeDataEventArgs> UpdateFilteredScopeDataPlotEvent => m_autoTuneUtils.UpdateFilteredScopeDataPlotEvent;
        public Utilities.WeakEvents.IWeakEvent<Nodes.Scope.ScopeDataEventArgs> UpdateFftScopeDataPlotEvent => m_autoTuneUtils.UpdateFftScopeDataPlotEvent;


        /// <summary>
        /// Detaches the pause handler before disposing the utilities that raise it, then disposes
        /// the two relay commands the tuner looked up.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                base.Dispose(disposing);
                if (disposing) {
                    m_autoTuneUtils.PauseAutoTune.RemoveHandler(PauseTuningEvent);
                    m_autoTuneUtils.Dispose();
                    m_disableCommand.Dispose();
                    m_alertsClear.Dispose();
                }
            }
        }
    }
}
