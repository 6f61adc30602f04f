/*
 * Tunes the drive's rotor offset (RO) angle with a state machine that is polled on a background
 * task. StartSetup picks a starting state and launches RoSetupTask, which calls Update every 10 ms
 * until the state returns to Idle. Update enables the motor in sensorless mode and makes a
 * one-step move to compute a coarse RO from position and mechanical angle. It then repeats paired
 * forward and backward moves while the scope captures the VoltsD trace, and drives the averaged
 * voltage difference between the two directions toward zero with secant steps on RO. Cleanup,
 * AbortSetup and FailSetup all return the state to Idle and disable the motor, while Cleanup and
 * AbortSetup also write back the scope and motion settings saved by SetupMoveParams.
 */
using DataAcquisition;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>
    /// This class implements RO setup.
    /// </summary>
    public class ROSetup : ITuningSetup, IDisposable
    {
        private readonly INodeCommand m_disableMotor;

        private readonly INodeCommand m_enableMotor;

        private  readonly cliINode m_node;

        private readonly IParameterTable m_paramTable;

        private readonly ISwScope m_scope;

        private readonly ICommandFactory m_commandFactory;

        private readonly INodeAccessLevel m_accessLevel;

        /// <summary>
        /// Capture task started by StartDataAcq for the current move; Update takes its points only
        /// once it has completed and motion has stopped.
        /// </summary>
        private Task<List<IDataAcqPoint>> m_dataAcqTask;

        /// <summary>
        /// Progress object handed to every acquisition task started by StartDataAcq.
        /// </summary>
        private readonly IProgress<bool> m_taskReadyToTrigger;

        /// <summary>
        /// Raised from InitiateMove as soon as the first one-step move is commanded, before that
        /// move finishes.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_initialMoveComplete = new WeakEvent<EventArgs>();

        /// <summary>
        /// Raised by SetRunState on every actual state change.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_runningStateChanged = new WeakEvent<EventArgs>();

        /// <summary>
        /// Raised only from the Cleanup state, not from FailSetup or AbortSetup.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_setupComplete = new WeakEvent<EventArgs>();

        /// <summary>
        /// Times each move against MOVE_DONE_TIMEOUT; restarted when a move starts and reset when
        /// the next move state is chosen.
        /// </summary>
        private readonly Stopwatch m_stateTimer = new Stopwatch();

        /// <summary>
        /// Milliseconds to wait for MoveDone in SetInitialRO, and the elapsed time after which a
        /// forward or backward move is retried at lower speed.
        /// </summary>
        private const int MOVE_DONE_TIMEOUT = 3000;

        /// <summary>
        /// Scope time base applied by SetScopeVariables; SetupMoveParams divides by it for
        /// acceleration and uses six times it for the move distance.
        /// </summary>
        private const int TARGET_TIMEBASE = 100;

        /// <summary>
        /// Number of time-base subdivisions each acceleration takes, and also the run of
        /// consecutive saturated samples that marks a capture as saturated.
        /// </summary>
        private const int ACCEL_DIVS = 4;

        /// <summary>
        /// The speed factor starts here and is halved on each retry, so it goes 0.25, 0.125, 0.0625
        /// and is then held at MIN_SPEED_FACTOR.
        /// </summary>
        private const double MAX_SPEED_FACTOR = 0.25;

        private const double MIN_SPEED_FACTOR = 0.05;

        /// <summary>
        /// Fixed first step in degrees, taken before two measurements exist to interpolate between.
        /// </summary>
        private const int INIT_RO_ADJ = 5;

        /// <summary>
        /// Largest change in degrees written to RO in one refinement, measured from m_roPrev.
        /// </summary>
        private const int MAX_RO_ADJ = 30;

        /// <summary>
        /// A proposed RO closer than this to m_roPrev ends the search as a pass.
        /// </summary>
        private const double MIN_RO_ADJ = 0.50;

        /// <summary>
        /// Number of refinements allowed before setup fails.
        /// </summary>
        private const int MAX_REFINEMENTS = 8;

        /// <summary>
        /// A first interpolated step larger than this fails setup; the size of that step also caps
        /// all later steps through m_interpDeg.
        /// </summary>
        private const double FIRST_REFINEMENT_LIMIT = 90.0;

        /// <summary>
        /// MFD value read once at construction; SetupMoveParams divides speed limits by it and
        /// multiplies back to get the velocity request.
        /// </summary>
        private readonly double m_velRes;

        private readonly bool m_logging = true;

        /// <summary>
        /// Scale on the BAE/KE velocity cap, kept between MIN_SPEED_FACTOR and MAX_SPEED_FACTOR.
        /// </summary>
        private double m_speedFactor;

        /// <summary>
        /// Message of the last failure; cleared on a pass or a new start, and logged by Cleanup
        /// when set.
        /// </summary>
        private string m_lastErr = string.Empty;

        /// <summary>
        /// Monitor settings captured by SaveScopeState; created empty so RestoreScopeState never
        /// reads a null reference.
        /// </summary>
        private IMonitorState m_monstatePrev;

        /// <summary>
        /// This field and the next three hold the scope time base, trigger position, mode and
        /// source, and the acquisition mode is kept alongside them, all read by SaveScopeState and
        /// written back by RestoreScopeState.
        /// </summary>
        private int m_timeBasePrev;

        private int m_trigPosnPrev;

        private AcqMode m_acqModePrev;

        private int m_triggerModePrev;

        private int m_triggerSourcePrev;

        /// <summary>
        /// Points from the most recently finished capture; WaitForPosMove and WaitForNegMove test
        /// and average it.
        /// </summary>
        private IList<IDataAcqPoint> m_varPts = new List<IDataAcqPoint>();

        /// <summary>
        /// Velocity and acceleration limits read by the first SetupMoveParams call of a run, just
        /// before it writes its own; RestoreMoveParams writes them back.
        /// </summary>
        private double m_velocityOriginal;

        private double m_accelOriginal;

        /// <summary>
        /// True while a move and its capture are in flight; Update skips the state machine until
        /// the capture task has completed and motion has stopped.
        /// </summary>
        private bool m_waitForScope;

        /// <summary>
        /// True once SetupMoveParams has saved the scope state and motion limits for the current
        /// run; StartSetup clears it.
        /// </summary>
        private bool m_originalsSaved;

        /// <summary>
        /// Held by the polling loop around each Update tick and by AbortSetup.
        /// </summary>
        private readonly object m_updateLock = new object();

        /// <summary>
        /// the RO setup state enum
        /// </summary>
        public enum ROSetupState
        {
            /// <summary>
            /// Update normally runs these states in order, with three exceptions. A retry jumps
            /// back to StartPosMove, and an unconverged refinement loops from CalcRefinedAngle to
            /// StartPosMove. Reaching Idle ends the polling loop. Idle shares
            /// ForceSensorlessStart's case in Update.
            /// </summary>
            Idle,
            ForceSensorlessStart,
            Enabling,
            InitiateMove,
            SetInitialRO,
            StartPosMove,
            WaitForPosMove,
            StartNegMove,
            WaitForNegMove,
            CalcRefinedAngle,
            Cleanup
        }

        private ROSetupState m_runState;

        /// <summary>
        /// the RO setup result enum
        /// </summary>
        public enum ROSetupResult
        {
            /// <summary>
            /// Running is set by StartSetup, Pass only by CalcRefinedAngle, Fail by FailSetup and
            /// CalcRefinedAngle, and Cancelled only by AbortSetup.
            /// </summary>
            Pass,
            Fail,
            Running,
            Cancelled
        }

        private ROSetupResult m_result;

        private readonly bool m_initROSet;

        /// <summary>
        /// Polling loop from RoSetupTask; StartSetup treats a task that has not completed as a run
        /// in progress.
        /// </summary>
        private Task m_setupTask;

        // setup values in calculations
        private double m_avgDVoltsNeg;

        /// <summary>
        /// Gain-scaled average of the whole forward capture; m_avgDVoltsNeg holds the same for the
        /// backward capture.
        /// </summary>
        private double m_avgDVoltsPos;

        /// <summary>
        /// Forward minus backward average; CalcRefinedAngle tries to bring this to zero.
        /// </summary>
        private double m_avgDVoltsDiff;

        /// <summary>
        /// Difference measured at m_roPrev, which after the first interpolation is the RO with the
        /// smallest absolute difference seen.
        /// </summary>
        private double m_avgDVoltsDiffPrev;

        /// <summary>
        /// Reference RO for the interpolation and for the step-size, clamp and convergence tests.
        /// </summary>
        private double m_roPrev;

        /// <summary>
        /// Size of the first interpolated step; later proposals farther than this from m_roPrev are
        /// rejected.
        /// </summary>
        private double m_interpDeg;

        /// <summary>
        /// Move distance in counts from SetupMoveParams, at least 1; truncated to int when
        /// requested.
        /// </summary>
        private double m_moveDist;

        /// <summary>
        /// Count of CalcRefinedAngle passes: 0 selects the fixed first step and 1 the first
        /// interpolation.
        /// </summary>
        private int m_refinementNum;

        /// <summary>
        /// RO Setup Constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="paramTable"></param>
        /// <param name="scope"></param>
        /// <param name="commandFactory"></param>
        /// <param name="motionGen"></param>
        public ROSetup(cliINode node, IParameterTable paramTable, ISwScope scope, ICommandFactory commandFactory,
            MotionGenerator motionGen, INodeAccessLevel accessLevel)
        {
            m_node = node;
            m_paramTable = paramTable;
            m_commandFactory = commandFactory;
            m_accessLevel = accessLevel;
            m_taskReadyToTrigger = new Progress<bool>();
            m_monstatePrev = new MonitorState();
            Settings = new ScopeSettings();

            // Every parameter and field in this chain must exist, and scope and motionGen must be
            // non-null; the first missing item stops the chain and the constructor throws, so all
            // these references are set afterwards. ForceMagAlign is a field of the CFG1 bit-field
            // parameter.
            if (scope != null
                && motionGen != null
                && m_paramTable.TryGetField(ParameterKeys.Status1Rt, "ShutdownState", out IParamField shutdownStatusField)
                && m_paramTable.TryGetField(ParameterKeys.Status1Rt, "MoveDone", out IParamField moveDoneField)
                && m_paramTable.TryGetParam(ParameterKeys.StepResActive, out IParameter<int> resActiveParam)
                && m_paramTable.TryGetParam(ParameterKeys.PositionMotor, out IParameter<int> motorPositionParam)
                && m_paramTable.TryGetParam(ParameterKeys.PositionMotorIndex, out IParameter<int> motorIndexParam)
                && m_paramTable.TryGetParam<int>(ParameterKeys.EncoderDensity, out IParameter<int> encDensParam)
                && m_paramTable.TryGetParam<int>(ParameterKeys.Poles, out IParameter<int> polesParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.Ro, out IParameter<double> roParam)
                && m_paramTable.TryGetBitFieldParam(ParameterKeys.RuntimeFlags, out IBitFieldParam config1Param)
                && m_paramTable.TryGetBitFieldParam(ParameterKeys.SetFlags, out IBitFieldParam configParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.MotorKe, out IParameter<double> keParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.BusAtEnable, out IParameter<double> baeParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.CmdTuneDelay, out IParameter<double> tuneDelayParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.MechanicalAngle, out IParameter<double> angleParam)
                && m_paramTable.TryGetParam<double>(ParameterKeys.SpeedLimit, out IParameter<double> speedLimitParam)
                && config1Param.TryGetField("ForceMagAlign", out IParamField forceMagAlignParam))
            {
                m_scope = scope;
                m_shutdownStatusField = shutdownStatusField;
                m_moveDone = moveDoneField;
                m_stepResActive = resActiveParam;
                m_motorPosition = motorPositionParam;
                m_positionMotorIndex = motorIndexParam;
                m_mechanicalAngle = angleParam;
                m_encDens = encDensParam;
                m_poles = polesParam;
                m_ro = roParam;
                m_setFlags = configParam;
                m_motorKe = keParam;
                m_busAtEnable = baeParam;
                m_cmdTuneDelay = tuneDelayParam;
                m_speedLimit = speedLimitParam;
                m_forceMagAlign = forceMagAlignParam;
                m_motionGen = motionGen;
            }
            else
            {
                throw new InvalidOperationException("Error initializing ROSetup: Node Parameter or Command missing.");
            }

            // RLS is optional; when absent m_recSpeedLimit stays null and SetupMoveParams skips
            // that limit.
            m_paramTable.TryGetParam(ParameterKeys.MlRecSpeedLimit, out m_recSpeedLimit);

            // Enable Commands
            INodeCommand disableCommand = m_commandFactory.TryGetCommand(CommandKey.EnableRequestClear);
            // Both enable commands are required; a missing one throws NotImplementedException
            // named after the command key.
            if (disableCommand == null)
            {
                throw new NotImplementedException(CommandKey.EnableRequestClear.ToString());
            }

            m_disableMotor = disableCommand;

            INodeCommand enableCommand = m_commandFactory.TryGetCommand(CommandKey.EnableRequestSet);
            if (enableCommand == null)
            {
                throw new NotImplementedException(CommandKey.EnableRequestSet.ToString());
            }

            m_enableMotor = enableCommand;

            // m_runState already holds its default Idle, so this call changes nothing and raises
            // no event.
            SetRunState(ROSetupState.Idle);
            m_initROSet = false;
            m_velRes = m_stepResActive.Value;
            // Clears points left in the scope before setup uses it.
            m_scope.ClearDataPoints();
        }

        /// <summary>
        /// Invoked on initial move completion.
        /// </summary>
        public IWeakEvent<EventArgs> InitialMoveComplete => m_initialMoveComplete;

        /// <summary>
        /// Invoked when the running state changes.
        /// </summary>
        public IWeakEvent<EventArgs> RunningStateChanged => m_runningStateChanged;

        /// <summary>
        /// Invoked when setup succeeds or fails
        /// </summary>
        public IWeakEvent<EventArgs> SetupComplete => m_setupComplete;

        /// <summary>
        /// Gets true if RO setup is in progress.
        /// </summary>
        public bool Running
        {
            get;
            private set;
        }

        /// <summary>
        /// ROSetup scope settings
        /// </summary>
        public ScopeSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Monitor channel 0, which SetScopeVariables points at VoltsD; it may be null, and
        /// SaveScopeState, RestoreScopeState and GetDataAverage each handle that.
        /// </summary>
        private IMonitorState MonState => m_scope.GetMonitorState(0);

        private bool HasAccess()
        {
            // Update runs state steps only while this holds; with lower access the loop keeps
            // ticking without progressing.
            if (m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE)
            {
                return true;
            }

            return false;
        }

        private void SetRunState(ROSetupState state)
        {
            // Events fire only on a real change; Running is true in every state except Idle.
            if (m_runState != state)
            {
                m_runState = state;
                Running = m_runState != ROSetupState.Idle;
                m_runningStateChanged.Invoke(this, EventArgs.Empty);
            }

        }

        private bool IsDriveShutdown()
        {
            // Reads the shutdown state fresh on each call; a missing field counts as not shut
            // down.
            if (m_shutdownStatusField != null)
            {
                m_shutdownStatusField.Refresh();
                // This value means we hit shutdown trip level 3
                if (m_shutdownStatusField.Value == 3)
                {
                    return true;
                }
            }

            return false;
        }

        private static double Max(double a, double b) => (a > b) ? a : b;

        private static double Min(double a, double b) => (a < b) ? a : b;

        private static bool GetDataSaturated(IList<IDataAcqPoint> points)
        {
            // Counts consecutive saturated samples, and any unsaturated sample resets the count.
            // Only ACCEL_DIVS in a row return true, so four scattered saturated samples do not. An
            // empty list returns false.
            int satCount = 0;
            foreach (var dataAcqPoint in points)
            {
                if (dataAcqPoint.Exception == ExceptionStates.DACQ_EXCP_POS_LIMIT
                   || dataAcqPoint.Exception == ExceptionStates.DACQ_EXCP_NEG_LIMIT
                   || dataAcqPoint.Exception == ExceptionStates.DACQ_EXCP_OVER_SPEED
                   || dataAcqPoint.Exception == ExceptionStates.DACQ_EXCP_OVER_SPEED)
                {
                    satCount++;
                    if (satCount >= ACCEL_DIVS)
                    {
                        return true;
                    }
                }
                else
                {
                    satCount = 0;
                }
            }

            return false;
        }

        public double GetDataAverage(IList<IDataAcqPoint> points, int minIndex, int maxIndex)
        {
            // Clamps the range to the list: a negative minIndex becomes 0 and a maxIndex past the
            // end becomes the last index. For an empty list maxIndex becomes -1, the loop does not
            // run and 0 is returned.
            if (minIndex < 0)
            {
                minIndex = 0;
            }

            if (points.Count <= maxIndex)
            {
                maxIndex = points.Count - 1;
            }

            double sum = 0;
            double count = 0;
            for (int i = minIndex; i <= maxIndex; i++)
            {
                sum += points[i][0];
                count++;
            }

            if (count <= 0)
            {
                return 0;
            }

            // Mean of TraceA over the inclusive range times the channel gain, e.g. values 1, 2, 3
            // with gain 0.5 give 1.0; with no monitor state the product is null and 0 is returned.
            double avgTrace = sum / count;
            double? value = MonState?.Gain * avgTrace;

            return value.GetValueOrDefault();
        }

        private void SetupMoveParams(double speedLimScaleFactor)
        {
            if (m_node != null && m_scope != null)
            {
                // On the first call of a run, saves the scope state, then applies the capture
                // settings; TimeBase must be TARGET_TIMEBASE before the acceleration and distance
                // lines below read it.
                if (!m_originalsSaved)
                {
                    SaveScopeState();
                }
                SetScopeVariables();
                m_motionGen.MotionType = MotionTypes.SingleProfiled;
                // Single profiled moves with zero dwell, so each Execute makes exactly one move.
                m_motionGen.Dwell.ValueSetRequest(0);

                // Velocity candidate in resolution units: 75% of LS divided by m_velRes, lowered
                // by the back-EMF and RLS caps below.
                double moveVelocityCalc = ((0.75) * m_speedLimit.Value) / m_velRes;
                // if motor KE value has been read then use it
                if (m_motorKe.Value != 0)
                {
                    // Applied only when KE is nonzero, which keeps the division defined; the cap
                    // is factor × BAE / KE × 1000 / 60, so halving the factor halves this cap.
                    moveVelocityCalc = Min(moveVelocityCalc, speedLimScaleFactor * m_busAtEnable.Value / m_motorKe.Value * 1000.0 / 60.0);
                }

                if (m_recSpeedLimit != null)
                {
                    moveVelocityCalc = Min(moveVelocityCalc, (0.75) * m_recSpeedLimit.Value / m_velRes);
                }
                
                // Converts back through m_velRes. For example, LS 1000 and m_velRes 10 give
                // candidate 75 and velocity 750, and acceleration is 750·1000/(100·4) = 1875. With
                // MFD still 10 and CTD 50, the distance is 75·10·(600−50)/1000 = 412.5 counts.
                double moveVelocity = moveVelocityCalc * m_velRes;
                // The first call of a run saves the limits in force at that moment, before
                // writing new ones.
                if (!m_originalsSaved)
                {
                    m_velocityOriginal = m_motionGen.VelLimit.Value;
                    m_accelOriginal = m_motionGen.AccelLimit.Value;
                    m_originalsSaved = true;
                }
                m_motionGen.VelLimit.ValueSetRequest(moveVelocity);
                // ACCEL_DIVS determines how many subdivisions of the scope timebase each acceleration should take
                m_motionGen.AccelLimit.ValueSetRequest((moveVelocity * 1000.0) / (Settings.TimeBase * ACCEL_DIVS));

                // ->position change(cnt) = moveVelocity(Res(cnt / sec))*[(tGoal - cmdTUneDelay - accTime) / 1000]
                // accTime = 2 * timeBase * 3
                m_moveDist = ((moveVelocityCalc) * m_stepResActive.Value * (Settings.TimeBase * 6 - m_cmdTuneDelay.Value)) / 1000.0;
                // At least one count, so a very low velocity still commands a move.
                m_moveDist = Max(m_moveDist, 1);
            }
        }

        private void RestoreMoveParams()
        {
            // Writes back the pair saved by the first SetupMoveParams call of the run.
            m_motionGen.VelLimit.ValueSetRequest(m_velocityOriginal);
            m_motionGen.AccelLimit.ValueSetRequest(m_accelOriginal);
        }

        private void StartDataAcq(int target)
        {
            LogMsg("Starting DataAqc");
            // If a capture is already running nothing starts, and m_dataAcqTask keeps the previous
            // task.
            if (!m_scope.DataAcqRunning)
            {
                m_scope.StartDataAcquisition();
                // The duration comes from the motion generator's current settings, so callers
                // request Distance before calling this.
                double duration = m_motionGen.MeasureMoveDuration();
                LogMsg($"Target distance: {target} Target time: {duration}");
                // The task is not awaited here; Update polls IsCompleted while m_waitForScope is
                // set.
                m_dataAcqTask = m_scope.StartDataAcqTask(duration, m_taskReadyToTrigger, true);
            }
        }

        private void SetScopeVariables()
        {
            // Single-shot capture at TARGET_TIMEBASE with trigger position 0%; channel 0 is
            // switched to VoltsD, the trace GetDataAverage reads as TraceA.
            m_scope.AcquisitionMode = AcqMode.SingleChannel;
            Settings.TimeBase = TARGET_TIMEBASE;
            Settings.TriggerPosnPercent = 0;
            Settings.TriggerMode = 0; //hold off
            Settings.Trigger = 2;
            m_scope.ClearDataPoints();
            m_scope.ChangeMonState(0, ScopeVariable.VoltsD, TARGET_TIMEBASE);
        }

        private void SaveScopeState()
        {
            // Without a monitor state nothing is saved and the earlier saved values stay in place.
            if (MonState == null)
            {
                LogMsg($"No value for MonState in function SaveScopeState");
                return;
            }
            var monState = MonState;
            m_monstatePrev = new MonitorState(ref monState);
            m_acqModePrev = m_scope.AcquisitionMode;
            m_timeBasePrev = Settings.TimeBase;
            m_trigPosnPrev = Settings.TriggerPosnPercent;
            m_triggerModePrev = Settings.TriggerMode;
            m_triggerSourcePrev = Settings.Trigger;
        }

        private void RestoreScopeState()
        {
            // Also skipped when channel 0 has no monitor state, leaving the scope as setup left
            // it.
            if (MonState == null)
            {
                LogMsg($"No value for MonState in function SaveScopeState");
                return;
            }
            // Restores channel 0's variable, gain and filter time constant, then the acquisition
            // and trigger settings SaveScopeState captured.
            m_scope.ChangeMonState(0, (ScopeVariable)m_monstatePrev.MonitorVariable,
                m_monstatePrev.Gain, m_monstatePrev.FilterTC);
            m_scope.AcquisitionMode = m_acqModePrev;
            Settings.TimeBase = m_timeBasePrev;
            Settings.TriggerPosnPercent = m_trigPosnPrev;
            Settings.TriggerMode = m_triggerModePrev;
            Settings.Trigger = m_triggerSourcePrev;
        }

        /// <summary>
        /// Update method for running a state machine that performs RO setup.
        /// </summary>
        private void Update()
        {
            try
            {
                // Checked on every tick before anything else, including while a capture is
                // pending.
                if (IsDriveShutdown())
                {
                    FailSetup("Drive is in a Shutdown State");
                    return;
                }

                if (m_waitForScope)
                {
                    // Both the capture and the motion must be done; until then the state machine
                    // below stays paused.
                    if (m_dataAcqTask?.IsCompleted == true
                        && m_motionGen.MotionActive == false)
                    {
                        // The buffer is storing collected data
                        LogMsg("Buffer complete");
                        // Read only after IsCompleted is true, so this does not block the polling
                        // thread.
                        var result = m_dataAcqTask?.Result;
                        if (result == null)
                        {
                            FailSetup("Data acquisition task did not return datapoints");
                            return;
                        }
                        m_varPts = result;
                        m_waitForScope = false;
                    }
                }

                // Without tuning access the tick does nothing and the loop tries again 10 ms
                // later.
                if (!m_waitForScope 
                    && HasAccess())
                {
                    // State machine for RO setup
                    switch (m_runState)
                    {
                        case ROSetupState.Idle:
                        case ROSetupState.ForceSensorlessStart:
                            // Turns on forced magnetic alignment and writes a configuration byte
                            // holding the sensorless flag, then requests enable; Enabling waits
                            // for the drive to report ready.
                            m_forceMagAlign?.ValueSetRequest(1u);
                            m_setFlags.ValueSetRequest(new byte[] { (int)MotConfigFlagBits.fMFBSensorless });
                            m_enableMotor.Execute();
                            SetRunState(ROSetupState.Enabling);
                            break;

                        case ROSetupState.Enabling:
                            // wait here until drive is enabled before executing initial move
                            if (m_node.Status.IsReady() && m_motionGen.CanExecute(1))
                            {
                                // Runs once the drive is ready and the motion generator accepts a
                                // positive move, starting at the full speed factor and refinement
                                // 0. This timer restart is what SetInitialRO's timeout counts
                                // from.
                                m_roPrev = m_ro.Value;
                                m_refinementNum = 0;
                                m_speedFactor = MAX_SPEED_FACTOR;
                                SetupMoveParams(m_speedFactor);
                                m_stateTimer.Restart();
                                SetRunState(ROSetupState.InitiateMove);
                            }
                            break;

                        case ROSetupState.InitiateMove:
                            // Move is one resolution step
                            m_waitForScope = true;
                            // The wait flag makes later ticks hold until the capture finishes.
                            // Distance is requested before StartDataAcq so the measured duration
                            // matches this one-step move.
                            SetRunState(ROSetupState.SetInitialRO);
                            m_initialMoveComplete.Invoke(this, EventArgs.Empty);
                            m_motionGen.Distance.ValueSetRequest(m_stepResActive.Value);
                            StartDataAcq(m_stepResActive.Value);
                            m_motionGen.Execute(1);
                            break;

                        case ROSetupState.SetInitialRO:
                            // ROInit = (CPP - (PO * (ED/(MP/2)) * (360/ED))) MOD 360
                            // ROInit is derived from divisors of the drive encoder and poles. This results in a bias.
                            // We can use the MA parameter to add to the result, equaling an estimation of the bias.

                            // Wait for the drive to ack that the motor has stopped
                            m_moveDone.Refresh();
                            // Proceeds once MoveDone is nonzero or 3000 ms have passed since the
                            // restart in Enabling; on timeout it continues with whatever position
                            // is read.
                            if (m_moveDone.Value == 0 && m_stateTimer.ElapsedMilliseconds <= MOVE_DONE_TIMEOUT)
                            {
                                // Do not continue until an MD or timeout
                                break;
                            }

                            // Fetch necessary variables:
                            m_motorPosition.Refresh();
                            m_positionMotorIndex.Refresh();
                            m_mechanicalAngle.Refresh();

                            // Calc
                            double drivePosPerRev = m_encDens.Value * 2.0 / m_poles.Value;
                            // RO is the mechanical angle minus the electrical angle travelled
                            // since the index, with drivePosPerRev = ED·2/MP counts per electrical
                            // cycle. For example, ED 4000 and MP 8 give 1000 counts. MA 10 with
                            // CPP−PO 2500 gives 10 − 900 = −890, and C#'s % keeps the sign, giving
                            // −170.
                            double roVal = (m_mechanicalAngle.Value - (m_motorPosition.Value - m_positionMotorIndex.Value) * 360 / drivePosPerRev) % 360.0;
                            // % leaves a value in (−360, 360); these two steps map it into [−180,
                            // 180), e.g. 250 becomes −110 and −200 becomes 160.
                            if (roVal < -180)
                            {
                                roVal += 360;
                            }

                            if (roVal >= 180)
                            {
                                roVal -= 360;
                            }

                            m_ro.ValueSetRequest(roVal);
                            LogMsg($"Initial RO: {m_ro.Value}");
                            // Forced alignment is switched off before refinement; the timer is
                            // reset here and StartPosMove restarts it.
                            m_forceMagAlign?.ValueSetRequest(0u);
                            SetRunState(ROSetupState.StartPosMove);
                            m_stateTimer.Reset();
                            break;

                        case ROSetupState.StartPosMove:
                            // Start the positive move of one step resolution
                            m_waitForScope = true;
                            // Same order as InitiateMove: wait flag, next state, distance,
                            // capture, then move. The timer restarts after Execute, so the timeout
                            // covers the move plus the capture wait.
                            SetRunState(ROSetupState.WaitForPosMove);
                            m_motionGen.Distance.ValueSetRequest((int)m_moveDist);
                            StartDataAcq((int)m_moveDist);
                            m_motionGen.Execute(1);
                            m_stateTimer.Restart();
                            break;

                        case ROSetupState.WaitForPosMove:
                            // Wait for the positive move to complete
                            if (((GetDataSaturated(m_varPts) && m_speedFactor > MIN_SPEED_FACTOR) || m_stateTimer.ElapsedMilliseconds > MOVE_DONE_TIMEOUT))
                            {
                                // Data went into saturation or move timed out. Halve the speed limit and try again.
                                m_speedFactor = Max((0.5) * m_speedFactor, MIN_SPEED_FACTOR);
                                // At the 0.05 floor saturation is accepted, but a timeout still
                                // retries at 0.05. SetupMoveParams recomputes velocity,
                                // acceleration and distance for the new factor.
                                SetupMoveParams(m_speedFactor);
                                SetRunState(ROSetupState.StartPosMove);
                                m_stateTimer.Reset();
                                break;
                            }

                            // Calculate average of pos move
                            m_avgDVoltsPos = GetDataAverage(m_varPts, 0, (m_varPts.Count - 1));
                            // Reached only after the wait flag cleared, so m_varPts holds this
                            // forward capture.
                            SetRunState(ROSetupState.StartNegMove);
                            break;

                        case ROSetupState.StartNegMove:
                            // Start the negative move of one step resolution
                            m_waitForScope = true;
                            SetRunState(ROSetupState.WaitForNegMove);
                            // Same distance as the forward move, executed in the negative
                            // direction.
                            m_motionGen.Distance.ValueSetRequest((int)m_moveDist);
                            StartDataAcq((int)m_moveDist);
                            m_motionGen.Execute(-1);
                            m_stateTimer.Restart();
                            break;

                        case ROSetupState.WaitForNegMove:
                            // Wait for the negative move to complete
                            if (((GetDataSaturated(m_varPts) && m_speedFactor > MIN_SPEED_FACTOR) || m_stateTimer.ElapsedMilliseconds > MOVE_DONE_TIMEOUT))
                            {
                                // Data went into saturation or move timed out. Halve the speed limit and try again.
                                m_speedFactor = Max((0.5) * m_speedFactor, MIN_SPEED_FACTOR);
                                // A backward retry also restarts from the forward move, so both
                                // averages in a pair come from the same speed.
                                SetupMoveParams(m_speedFactor);
                                SetRunState(ROSetupState.StartPosMove);
                                m_stateTimer.Reset();
                                break;
                            }

                            m_avgDVoltsNeg = GetDataAverage(m_varPts, 0, (m_varPts.Count - 1));
                            SetRunState(ROSetupState.CalcRefinedAngle);
                            break;

                        case ROSetupState.CalcRefinedAngle:
                            // Using AvgDVoltsPos and AvgDVoltsNeg, calc refined angle
                            m_stateTimer.Reset();
                            // Positive when the forward average exceeds the backward one; the sign
                            // picks the direction of the first step.
                            m_avgDVoltsDiff = m_avgDVoltsPos - m_avgDVoltsNeg;
                            LogMsg($"RO: {m_ro.Value} Pos: {m_avgDVoltsPos} Neg: {m_avgDVoltsNeg} Diff: {m_avgDVoltsDiff}");
                            double roNext;
                            if (m_refinementNum == 0)
                            {
                                if (m_avgDVoltsDiff < 0)
                                {
                                    // A negative difference raises RO by 5 and any other value
                                    // lowers it by 5; the current RO and difference become the
                                    // reference point.
                                    roNext = m_ro.Value + INIT_RO_ADJ;
                                }
                                else
                                {
                                    roNext = m_ro.Value - INIT_RO_ADJ;
                                }

                                m_interpDeg = INIT_RO_ADJ;
                                m_roPrev = m_ro.Value;
                                m_avgDVoltsDiffPrev = m_avgDVoltsDiff;
                            }
                            else
                            {
                                // Secant step through (m_roPrev, previous diff) and (current RO,
                                // diff), solved for zero diff. For example, RO 10 with diff 2 and
                                // RO 5 with diff −1 give (2·5 − (−1)·10)/(2 − (−1)) ≈ 6.67.
                                roNext = (m_avgDVoltsDiffPrev * m_ro.Value - m_avgDVoltsDiff * m_roPrev) / (m_avgDVoltsDiffPrev - m_avgDVoltsDiff);

                                // RONext exceptions
                                if ((m_avgDVoltsDiffPrev == 0) || (m_avgDVoltsDiff == 0) || double.IsNaN(roNext))
                                {
                                    // A zero difference on either side or a NaN result fails the
                                    // run and stops the tick immediately.
                                    FailSetup("RO setup failed: RoNext is NaN");
                                    return;
                                }

                                // Keeps whichever point has the smaller absolute difference as the
                                // reference, so m_roPrev tracks the best RO seen.
                                if (Math.Abs(m_avgDVoltsDiff) < Math.Abs(m_avgDVoltsDiffPrev))
                                {
                                    m_roPrev = m_ro.Value;
                                    m_avgDVoltsDiffPrev = m_avgDVoltsDiff;
                                }

                                // Distance from the reference to the proposal the short way round
                                // the circle, e.g. 350 becomes 10.
                                double tempDegAdj = Math.Abs(m_roPrev - roNext);
                                if (tempDegAdj > 180)
                                {
                                    tempDegAdj = Math.Abs(tempDegAdj - 360);
                                }

                                if (m_refinementNum == 1)// First Refinement
                                {
                                    m_interpDeg = tempDegAdj;
                                    // The first interpolated step fixes the allowed step size;
                                    // over 90 degrees the run fails.
                                    if (m_interpDeg > FIRST_REFINEMENT_LIMIT)
                                    {
                                        FailSetup($"Next RO value ({roNext}) greater than {FIRST_REFINEMENT_LIMIT} degrees from current setting ({m_roPrev}).");
                                        break;
                                    }
                                }
                                else // Second and onward Refinements
                                {
                                    // The second set of voltage averages will typically indicate a solution slightly worse than what we started with.
                                    // This happens due to problems with transitioning from our saturated start move to the transition move. We must
                                    // start a small distance from the limit with a lower speed limit while the transition move represents a non-saturated condition.
                                    // It is thus, falsely indicating a less optimal solution. Since we are improving in the required direction only begin
                                    // to accept the averaging as more accurate on the third iteration.
                                    if (m_interpDeg < tempDegAdj)
                                    {
                                        // A step larger than the first interpolated one is
                                        // replaced by the best RO so far; roNext then equals
                                        // m_roPrev, so the convergence test below passes at once.
                                        roNext = m_roPrev;
                                        m_interpDeg = 0;
                                    }
                                }
                            }

                            // Also covers the fixed first step, which skips the earlier NaN check.
                            if (double.IsNaN(roNext))
                            {
                                FailSetup("RO setup failed: RoNext is NaN");
                                return;
                            }

                            LogMsg($"RefineNum: {m_refinementNum} RoPrev: {m_roPrev} RONext: {roNext}");
                            m_refinementNum++;
                            // Convergence is measured against m_roPrev, the best point, not the
                            // current RO; a step under 0.5 degrees passes, and the proposal is
                            // still written below.
                            if (Math.Abs(m_roPrev - roNext) < MIN_RO_ADJ)
                            {
                                SetRunState(ROSetupState.Cleanup);
                                m_result = ROSetupResult.Pass;
                                m_lastErr = string.Empty;
                            }
                            else if (m_refinementNum >= MAX_REFINEMENTS)
                            {
                                // Cleanup then logs the message, disables the motor and restores
                                // the saved settings; the best RO seen is written instead.
                                SetRunState(ROSetupState.Cleanup);
                                m_result = ROSetupResult.Fail;
                                m_lastErr = "Max Refinements Reached";
                                roNext = m_roPrev;
                            }
                            else
                            {
                                SetRunState(ROSetupState.StartPosMove);
                                m_stateTimer.Reset();
                            }

                            // Clamps the step to 30 degrees from m_roPrev, e.g. m_roPrev 0 with
                            // roNext 45 writes 30 and with −40 writes −30. The result is not
                            // wrapped here; Cleanup wraps it.
                            if (Math.Abs(m_roPrev - roNext) > MAX_RO_ADJ)
                            {
                                if (roNext < m_roPrev)
                                {
                                    roNext = m_roPrev - MAX_RO_ADJ;
                                }
                                else
                                {
                                    roNext = m_roPrev + MAX_RO_ADJ;
                                }
                            }

                            // Written on every outcome of this tick, so a pass leaves the last
                            // proposal as the final RO.
                            m_ro.ValueSetRequest(roNext);
                            break;

                        case ROSetupState.Cleanup:
                            // Keep the RO value in the appropriate range (-180 -> 180)
                            if (m_ro.Value < -180 || m_ro.Value > 180)
                            {
                                // Brings an out-of-range RO back into range while keeping its
                                // fraction. The ceiling is shifted by 180, taken mod 360 and made
                                // non-negative, then shifted back with the fraction added. For
                                // example, 190.3 gives (191+180)%360 = 11 and 11 − 180 − 0.7 =
                                // −169.7, and −190.5 gives −10 → 350, then 350 − 180 − 0.5 =
                                // 169.5.
                                double _roCheck = ((Math.Ceiling(m_ro.Value)) + 180d) % 360;
                                if (_roCheck < 0)
                                {
                                    _roCheck = 360 + _roCheck;
                                }

                                _roCheck = _roCheck - 180 + (m_ro.Value - Math.Ceiling(m_ro.Value));
                                LogMsg($"RO: {m_ro.Value} has been scaled to {_roCheck}");
                                m_ro.ValueSetRequest(_roCheck);
                            }

                            LogMsg($"Final RO: {m_ro.Value}");
                            if (m_lastErr != string.Empty)
                            {
                                LogMsg("Failure: " + m_lastErr);
                            }

                            // The loop checks the state only after Update returns, so the restores
                            // below still run in this tick even though Idle is set first.
                            m_disableMotor.Execute();
                            SetRunState(ROSetupState.Idle);
                            m_setupComplete.Invoke(this, EventArgs.Empty);
                            RestoreMoveParams();
                            RestoreScopeState();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from a parameter, scope or motion call ends the run as a failure
                // with its message.
                FailSetup($"RO setup failed: {e.Message}");
            }

        }

        /// <summary>
        /// Starts RO setup execution.
        /// </summary>
        /// <param name="msgBoxCreator">Result of a message box prompt to the user.</param>
        public void StartSetup(MessageBoxCreator msgBoxCreator)
        {
            // Refuses to start when RO is not writable; the message box is the only feedback and
            // no state changes.
            if (!m_ro.WriteAccess)
            {
                msgBoxCreator(new MessageBoxParamGroup
                (
                    "Drive must have access to the RO parameter before RO Setup can be started.",
                    "RO Setup",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK
                ));
                return;
            }

            // An unfinished loop task blocks a new start; a task that was never started or has
            // finished allows one.
            if (m_setupTask?.IsCompleted == false)
            {
                msgBoxCreator(new MessageBoxParamGroup
                (
                    "RO Setup is already running.",
                    "RO Setup",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK
                ));
                return;
            }

            m_lastErr = string.Empty;
            m_originalsSaved = false;
            if (m_initROSet)
            {
                // There is no bias to estimate, so start the refining process
                m_roPrev = m_ro.Value;
                m_refinementNum = 0;
                m_speedFactor = MAX_SPEED_FACTOR;
                m_stateTimer.Restart();
                SetRunState(ROSetupState.StartPosMove);
                LogMsg($"Starting with RO: {m_roPrev}");
            }
            else
            {
                // The RO Value shold be coarsely initialized (including ORe bias), so set RO = 0
                // and find something close by that still resutls in a unique low point on the FET signal
                SetRunState(ROSetupState.ForceSensorlessStart);
                LogMsg("Find initial RO");
            }
            // The state is already non-Idle here, which the loop needs, since RoSetupTask exits at
            // once on Idle.
            m_result = ROSetupResult.Running;
            m_setupTask = RoSetupTask();
        }

        // Repeat the Update cycle if the setup process is running
        private Task RoSetupTask()
        {
            // Polls on a thread-pool thread; each Update runs to completion before the 10 ms
            // delay, so ticks never overlap, and the loop ends when any path sets Idle.
            return Task.Run(async  () =>
            {
                while (m_runState != ROSetupState.Idle)
                {
                    lock (m_updateLock)
                    {
                        if (m_runState != ROSetupState.Idle)
                        {
                            Update();
                        }
                    }
                    await Task.Delay(10);
                }
            });
        }

        /// <summary>
        /// Aborts the RO setup.
        /// </summary>
        public void AbortSetup()
        {
            // Only a Running result can be aborted; after a pass, failure or earlier abort this
            // does nothing.
            lock (m_updateLock)
            {
                if (m_result == ROSetupResult.Running)
                {
                    m_disableMotor.Execute();
                    m_result = ROSetupResult.Cancelled;
                    SetRunState(ROSetupState.Idle);
                    // Cleared so a later start does not begin by waiting on this run's capture.
                    m_waitForScope = false;
                    LogMsg("AbortSetup");
                    RestoreMoveParams();
                    RestoreScopeState();
                }
            }
        }

        /// <summary>
        /// Fails the RO setup.
        /// </summary>
        /// <param name="errStr"></param>
        public void FailSetup(string errStr)
        {
            // Setting Idle ends the polling loop after the current tick; the message stays in
            // m_lastErr for Cleanup and logging.
            SetRunState(ROSetupState.Idle);
            m_result = ROSetupResult.Fail;
            m_lastErr = errStr;
            LogMsg("FailSetup: " + m_lastErr);
            m_disableMotor.Execute();

        }

        /// <summary>
        /// These references are set only by the constructor; all except m_recSpeedLimit are
        /// non-null once it returns.
        /// </summary>
        private readonly IParamField m_shutdownStatusField;

        /// <summary>
        /// Nonzero once the drive reports the move done; SetInitialRO refreshes it before reading.
        /// </summary>
        private readonly IParamField m_moveDone;

        private readonly IParameter<int> m_stepResActive;

        private readonly IParameter<int> m_motorPosition;

        private readonly IParameter<int> m_positionMotorIndex;

        private readonly IParameter<double> m_mechanicalAngle;

        private readonly IParameter<int> m_encDens;

        private readonly IParameter<int> m_poles;

        /// <summary>
        /// The RO value being tuned, written by SetInitialRO, by each refinement and by Cleanup's
        /// range wrap.
        /// </summary>
        private readonly IParameter<double> m_ro;

        private readonly IBitFieldParam m_setFlags;

        private readonly IParameter<double> m_motorKe;

        private readonly IParameter<double> m_busAtEnable;

        private readonly IParameter<double> m_cmdTuneDelay;

        private readonly IParameter<double> m_speedLimit;

        private readonly IParameter<double> m_recSpeedLimit;

        /// <summary>
        /// Set to 1 while the initial RO is found and to 0 before refinement starts.
        /// </summary>
        private readonly IParamField m_forceMagAlign;

        private readonly MotionGenerator m_motionGen;

        private void LogMsg(string msg)
        {
            // Every log line carries the node serial number and the current state, so messages can
            // be matched to steps.
            string logmsg = $"{m_node.Info.SerialNumber.Value()} {msg}: Current State: {m_runState}";
            if (m_logging)
            {
                TekLogger.LogInfo(logmsg);
            }
        }

        private bool m_disposed;

        /// <summary>
        /// A run still in progress is failed first, so the motor is disabled before its commands
        /// are disposed. The node passed to the constructor is disposed as well, so the caller must
        /// not use it afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_runState != ROSetupState.Idle)
                    {
                        FailSetup("Window Closed During Setup");
                    }
                    m_initialMoveComplete.Dispose();
                    m_runningStateChanged.Dispose();
                    m_setupComplete.Dispose();
                    m_enableMotor.Dispose();
                    m_disableMotor.Dispose();
                    ((IDisposable)m_node).Dispose();
                }

                // Later Dispose calls do nothing.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
