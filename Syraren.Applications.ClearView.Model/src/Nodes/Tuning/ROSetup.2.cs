/*
 * Drives a timer-paced state machine that tunes the drive parameter read through
 * kParam_MotorCommutationAngle (the RO value) on a connected node. The constructor resolves every
 * parameter and both motor commands up front. StartSetup picks the first state and enables a 100
 * ms timer whose callback runs Update under a lock. Update enables the motor and estimates an
 * initial RO from mechanical angle and position. It then alternates positive and negative moves,
 * averages scope trace 2 for each, and steps RO by secant refinement until it settles. Cleanup,
 * AbortSetup, FailSetup and Dispose share m_runState and m_result, and scope setup is handed to
 * event listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using DataAcquisition;
using sFndCLIWrapper;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>
    /// Implements ITuningSetup; the owner must call Dispose to release the update timer and both
    /// motor commands.
    /// </summary>
    internal class ROSetup : ITuningSetup, IDisposable
    {
        #region Internal Defintions

        /// <summary>
        /// Listed in the order Update normally walks them; IDLE is also the default value of
        /// m_runState, so Running is false until StartSetup picks another state.
        /// </summary>
        public enum RO_SETUP_STATES
        { 
            RO_SETUP_STATE_IDLE = 0,
            RO_FORCE_SENSORLESS_START = 1,
            RO_SETUP_STATE_ENABLING = 2,
            RO_SETUP_STATE_INITMOVE =3,
            RO_SETUP_STATE_SET_INIT_RO = 4,
            RO_START_POS_MOVE = 5,
            RO_WAIT_FOR_POS_MOVE = 6,
            RO_START_NEG_MOVE= 7,
            RO_WAIT_FOR_NEG_MOVE = 8,
            RO_CALC_REFINED_ANGLE = 9,
            RO_SETUP_STATE_CLEANUP = 10
        }

        /// <summary>
        /// RUNNING is set by StartSetup; PASS comes from the convergence branch of Update, FAIL
        /// from FailSetup or the refinement limit, and CANCELLED from AbortSetup.
        /// </summary>
        public enum RO_SETUP_RESULT
        {
            RO_SETUP_RESULT_PASS = 0,
            RO_SETUP_RESULT_FAIL = 1,
            RO_SETUP_RESULT_RUNNING = 2,
            RO_SETUP_RESULT_CANCELLED = 3
        }
        #endregion

        #region Members

        private readonly INodeCommand m_disableMotor;
        private readonly INodeCommand m_enableMotor;
        private readonly cliINode m_node;
        private readonly IParamCollection m_paramCollection;
        private readonly ISwScope m_scope;
        private readonly ICommandShepherd m_commandShepherd;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Raised from the INITMOVE state just before the initial move is started.
        /// </summary>
        private readonly IWeakEvent<EventArgs> m_initialMoveComplete = new WeakEvent<EventArgs>();
        private readonly IWeakEvent<EventArgs> m_runningStateChanged = new WeakEvent<EventArgs>();
        private readonly IWeakEvent<EventArgs> m_setupComplete = new WeakEvent<EventArgs>();
        /// <summary>
        /// The scope events carry no data; any saving, restoring or configuring of the scope
        /// happens in whatever handlers are attached to them.
        /// </summary>
        private readonly IWeakEvent<EventArgs> m_saveScope = new WeakEvent<EventArgs>();
        private readonly IWeakEvent<EventArgs> m_restoreScope = new WeakEvent<EventArgs>();
        private readonly IWeakEvent<EventArgs> m_setscope = new WeakEvent<EventArgs>();
        private readonly ILogger< ROSetup> m_logger = Logging.LoggerFactorySingleton.Instance.CreateLogger<ROSetup>();
        private readonly System.Threading.Tasks.Task<List<IDataAcqPoint>> m_dataAcqTask;
        private readonly IProgress<bool> m_taskReadyToTrigger;
        private const int READY_TIMEOUT = 2000;
        /// <summary>
        /// Milliseconds on m_stateTimer; past this, SET_INIT_RO proceeds without MoveDone and the
        /// move wait states retry at a lower speed factor.
        /// </summary>
        private const int MOVE_DONE_TIMEOUT = 5000;
        private const int TARGET_TIMEBASE = 100;
        /// <summary>
        /// SetupMoveParams sets the acceleration limit to the velocity limit times 1000 over four
        /// scope sample periods in ms.
        /// </summary>
        private const int ACCEL_DIVS = 4;
        /// <summary>
        /// Starting speed factor for the Ke-based cap; each saturated or timed-out move halves it
        /// down to MIN_SPEED_FACTOR: 0.25, 0.125, 0.0625, then 0.05.
        /// </summary>
        private const double MAX_SPEED_FACTOR = 0.25;
        private const double MIN_SPEED_FACTOR = 0.05;
        /// <summary>
        /// Degrees RO is nudged on the first refinement, when only one reading exists and no secant
        /// line can be formed yet.
        /// </summary>
        private const int INIT_RO_ADJ = 5;
        /// <summary>
        /// Largest change in degrees applied to RO in one refinement; larger computed steps are
        /// clamped to m_roPrev plus or minus 30.
        /// </summary>
        private const int MAX_RO_ADJ = 30;
        /// <summary>
        /// The run converges when the next RO differs from m_roPrev by less than this many degrees.
        /// </summary>
        private const double MIN_RO_ADJ = 0.5;
        /// <summary>
        /// Checked after the counter is incremented, so at most eight RO calculations happen before
        /// the run fails.
        /// </summary>
        private const int MAX_REFINEMENTS = 8;
        private const double FIRST_REFINEMENT_LIMIT = 90.0; // Don't trust large phase change on first refinement
        /// <summary>
        /// Period in ms of m_updateTimer, so Update runs at most ten times a second.
        /// </summary>
        private const int UPDATE_TIMER_TICK = 100;
        /// <summary>
        /// Floor for m_moveDist, so a tiny or negative computed distance never reaches MoveVelStart
        /// below 1.
        /// </summary>
        private const int NOMINAL_BUFFER = 1;
         
        /// <summary>
        /// Step resolution captured once in the constructor and used to convert the speed caps in
        /// SetupMoveParams; the move distance there reads the live value instead.
        /// </summary>
        private readonly double m_velRes;
        /// <summary>
        /// Times the move waits; Reset both stops and zeroes it, so each wait relies on the
        /// following Start to count again.
        /// </summary>
        private readonly Stopwatch m_stateTimer = new Stopwatch();

        /// <summary>
        /// Mirrors m_runState != IDLE and is updated only in SetRunState.
        /// </summary>
        private bool m_running = false;
        private readonly bool m_logging = true;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread pool threads, so callbacks can overlap;
        /// m_updateLock keeps Update single-entry.
        /// </summary>
        private readonly System.Timers.Timer m_updateTimer;
        /// <summary>
        /// Held by updateTimerElapsed around Update and by AbortSetup, so an abort never
        /// interleaves with a state step.
        /// </summary>
        private readonly object m_updateLock = new object();
        /// <summary>
        /// True from the first SetupMoveParams of a run until RestoreMoveParams; guards the
        /// one-time capture of the original limits and the scope save event.
        /// </summary>
        private bool m_moveParamsSaved;
        /// <summary>
        /// Scales the Ke-based speed cap; reset to MAX_SPEED_FACTOR whenever a run starts.
        /// </summary>
        private double m_speedFactor;
        private readonly bool m_stateComplete;
        private readonly int m_iterRemaining;
        /// <summary>
        /// While true, Update does only the shutdown check and a velocity refresh; the move states
        /// set it and AbortSetup clears it.
        /// </summary>
        private bool m_waitForScope;
        private RO_SETUP_STATES m_runState;
        private RO_SETUP_RESULT m_result;
        /// <summary>
        /// When true, StartSetup skips enabling and the initial RO estimate and refines from the
        /// current RO.
        /// </summary>
        private bool m_initROSet;
        private readonly long m_varPts_Cnt;
        /// <summary>
        /// Samples checked for saturation and averaged in the move wait states.
        /// </summary>
        private readonly IList<IDataAcqPoint> m_varPts = new List<IDataAcqPoint>();
        private double m_avgDVoltsNeg;
        private double m_avgDVoltsPos;
        /// <summary>
        /// Positive minus negative reading; its sign picks the first step direction and refinement
        /// drives it toward zero.
        /// </summary>
        private double m_avgDVoltsDiff;
        /// <summary>
        /// With m_roPrev, the best point so far: the RO tried and its difference, used as the
        /// second point of each secant step.
        /// </summary>
        private double m_avgDVoltsDiffPrev;
        private double m_roPrev;
        /// <summary>
        /// Step size recorded on the first refinement; later steps larger than it are treated as a
        /// limit cycle.
        /// </summary>
        private double m_interpDeg;
        /// <summary>
        /// Set by SetupMoveParams and passed to MoveVelStart, positive for one move and negated for
        /// the other.
        /// </summary>
        private double m_moveDist;
        private readonly double m_roInit;
        private string m_lastErr = string.Empty;
        private readonly double m_maxSpeedFactor;
        /// <summary>
        /// Zero on the first pass through CALC_REFINED_ANGLE; selects the fixed step, the 90-degree
        /// check, or the limit-cycle check.
        /// </summary>
        private int m_refinementNum;
        private readonly double m_originalAmplitude;
        /// <summary>
        /// Motion limits saved before SetupMoveParams overwrites them and written back by
        /// RestoreMoveParams.
        /// </summary>
        private double m_originalVelocity;
        private double m_originalAccel;

        private readonly IParameter<double> m_monAmp;
        private readonly IParamField m_shutdownStatusField;
        private readonly IParamField m_moveDone;
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameter<int> m_motorPosition;
        private readonly IParameter<int> m_positionMotorIndex;
        private readonly IParameter<double> m_mechanicalAngle;
        private readonly IParameter<double> m_velocityCmd;
        private readonly IParameter<int> m_encDens;
        private readonly IParameter<int> m_poles;
        private readonly IParameter<double> m_ro;
        private readonly IParameterBase m_runtimeFlags;
        private readonly IParameterBase m_setFlags;
        private readonly IParameter<double> m_motorKe;
        private readonly IParameter<double> m_busAtEnable;
        private readonly IParameter<double> m_cmdTuneDelay;
        private readonly IParameter<ushort> m_monVar;
        private readonly IParameter<double> m_monAmpl;
        private readonly IParameter<double> m_monFilter;
        /// <summary>
        /// Optional; stays null when kParam_MaxRecommendedSpeedScaling is not in the collection, so
        /// every read of it checks for null first.
        /// </summary>
        private readonly IParameter<double> m_recSpeedLimit;
       
        #endregion
        #region C-tor

        /// <summary>
        /// Constructor gets called when going to the RO Setup page of the UI
        /// </summary>
        /// <param name="node"></param>
        /// <param name="paramCollection"></param>
        /// <param name="scope"></param>
        /// <param name="commandShepherd"></param>
        /// <param name="accessLevel"></param>
        public ROSetup(cliINode node, IParamCollection paramCollection, ISwScope scope, ICommandShepherd commandShepherd, INodeAccessLevel accessLevel)
        {
            m_node = node;
            m_paramCollection = paramCollection;
            m_scope = scope;
            m_commandShepherd = commandShepherd;
            m_accessLevel = accessLevel;

            m_taskReadyToTrigger = new Progress<bool>();

            // Every lookup in this chain is mandatory; && stops at the first missing one and the
            // constructor throws, so no instance exists with these fields null.
            if (paramCollection.TryGetParam<double>(sFndCLIWrapper.ParameterKeys.kParam_MonitorAmplitude, out var monAmp)
                && m_paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.kStatusRT_StatusReg1, "ShutdownState", out var ShutDownStatusField)
                && m_paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.kStatusRT_StatusReg1, "MoveDone", out var moveDone)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.kParam_StepRes_Active, out var StepRes_Active)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.kParam_MotorPosition, out var motorPosition)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.kParam_MotorPositionMotorIndex, out var motorPosIndex)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_VelocityCommanded, out var velocityCmd)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.kParam_EncoderDensity, out var encDens)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.kParam_PolePairs, out var poles)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_MotorCommutationAngle, out var ro)
                && m_paramCollection.TryGetParamBase(ParameterKeys.kControlRT_ControlReg1, out var runtimeFlags)
                && m_paramCollection.TryGetParamBase(ParameterKeys.kConfig_ConfigReg2, out var setFlags)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_MotorKe, out var me)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_BusAtEnable, out var busAtEnable)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_CommandTuningDelayMs, out var cmdTuningDelayMs)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_MechanicalAngle, out var mechAngle)
                && m_paramCollection.TryGetParam<ushort>(ParameterKeys.kParam_ControlSource, out var monVar)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_MonitorAmplitude, out var monAmpl)
                && m_paramCollection.TryGetParam<double>(ParameterKeys.kParam_MonitorFilter, out var monFilter))
            {
                m_monAmp = monAmp;

                m_shutdownStatusField = ShutDownStatusField;
                m_moveDone = moveDone;
                m_stepResActive = StepRes_Active;
                m_motorPosition = motorPosition;
                m_positionMotorIndex = motorPosIndex;
                m_mechanicalAngle = mechAngle;
                m_velocityCmd = velocityCmd;
                m_encDens = encDens;
                m_poles = poles;
                m_ro = ro;
                m_runtimeFlags = runtimeFlags;
                m_setFlags = setFlags;
                m_motorKe = me;
                m_busAtEnable = busAtEnable;
                m_cmdTuneDelay = cmdTuningDelayMs;
                m_monVar = monVar;
                m_monAmpl = monAmpl;
                m_monFilter = monFilter;
            }
            else
            {
                throw new Exception();
            }

            // Optional lookup whose result is ignored, leaving m_recSpeedLimit null when the
            // parameter is absent.
            paramCollection.TryGetParam<double>(ParameterKeys.kParam_MaxRecommendedSpeedScaling, out m_recSpeedLimit);

            // Both enable and disable commands must be registered; a missing one throws with the
            // command key as the message.
            var disableMotor = m_commandShepherd.TryGetCommand(CommandKeysEnum.EnableRequestClear);
            if (disableMotor == null)
            {
                throw new NotImplementedException(CommandKeysEnum.EnableRequestClear.ToString());
            }
            m_disableMotor = disableMotor;

            var enableMotor = m_commandShepherd.TryGetCommand(CommandKeysEnum.EnableRequestSet);
            if (enableMotor == null)
            {
                throw new NotImplementedException(CommandKeysEnum.EnableRequestSet.ToString());
            }
            m_enableMotor = enableMotor;

            // m_runState already defaults to IDLE, so this call changes nothing and raises no
            // RunningStateChanged.
            SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_IDLE);
            // Setup a starting value for the RO_Set
            m_initROSet = false;

            m_velRes = m_stepResActive.Value;
            // Created disabled; only StartSetup enables it, and between runs its ticks still fire
            // but are ignored while IDLE.
            m_updateTimer = new System.Timers.Timer( (double)UPDATE_TIMER_TICK );
            m_updateTimer.Enabled = false;
            m_updateTimer.Elapsed += updateTimerElapsed;
            m_updateTimer.Elapsed += dataAcqBufferComplete;

            // Drops any samples left in the scope before a run starts.
            m_scope.ClearDataPoints();         
            
        }
        #endregion

        private void updateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Skips the tick instead of waiting when another tick or AbortSetup holds the lock, so
            // ticks never queue behind a slow Update.
            if (!System.Threading.Monitor.TryEnter(m_updateLock))
            {
                return;
            }
            try
            {
                // Ticks while IDLE do nothing; this is how a finished, failed or aborted run stops
                // stepping without the timer being disabled.
                if (m_runState != RO_SETUP_STATES.RO_SETUP_STATE_IDLE)
                {
                    Update();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_updateLock);
            }
        }
        
        private void dataAcqBufferComplete(object sender, System.Timers.ElapsedEventArgs e)
        {         
        }

        #region Public Members

        public IWeakEvent<EventArgs> InitialMoveComplete => m_initialMoveComplete;
        public IWeakEvent<EventArgs> RunningStateChanged => m_runningStateChanged;
        public IWeakEvent<EventArgs> SetupComplete => m_setupComplete;
        public IWeakEvent<EventArgs> SaveScopeRaised => m_saveScope;
        public IWeakEvent<EventArgs> RestoreScopeRaised => m_restoreScope;
        public IWeakEvent<EventArgs> SetScopeRaised => m_setscope;

        public bool Running => m_running;

        public bool InitROSet
        {
            get
            {
                return m_initROSet;
            }
            set
            {
                m_initROSet = value;
            }
        }

        public RO_SETUP_RESULT SetupResult => m_result;

        public string LastErrSt => m_lastErr;

        #endregion
        #region Private Members

        /// <summary>
        /// Tuner level or higher is required for Update to step the state machine; below it, ticks
        /// just wait.
        /// </summary>
        private bool HasAccess()
        {
            if (m_accessLevel.Current >= AccessLevelEnum.Tuner)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-reads every cached parameter, access level included, before each state step so
        /// decisions use current drive values; m_recSpeedLimit is skipped when absent.
        /// </summary>
        private void RefreshParams()
        {
            m_shutdownStatusField.Refresh();
            m_moveDone.Refresh();
            m_stepResActive.Refresh();
            m_motorPosition.Refresh();
            m_positionMotorIndex.Refresh();
            m_mechanicalAngle.Refresh();
            m_velocityCmd.Refresh();
            m_encDens.Refresh();
            m_poles.Refresh();
            m_ro.Refresh();
            m_runtimeFlags.Refresh();
            m_setFlags.Refresh();
            m_motorKe.Refresh();
            m_busAtEnable.Refresh();
            m_cmdTuneDelay.Refresh();
            m_accessLevel.Refresh();
            m_monVar.Refresh();
            m_monAmpl.Refresh();
            m_monFilter.Refresh();
            m_recSpeedLimit?.Refresh();
        }

        /// <summary>
        /// Raises RunningStateChanged only on a real change, so repeating the current state is
        /// silent; m_running is updated first so handlers read the new value.
        /// </summary>
        private void SetRunState(RO_SETUP_STATES state)
        {
            if (m_runState != state)
            {
                m_runState = state;
                m_running = m_runState != RO_SETUP_STATES.RO_SETUP_STATE_IDLE;
                m_runningStateChanged.Invoke(this, EventArgs.Empty);
            }           
        }

        /// <summary>
        /// Refreshes the ShutdownState field on each call; a value of 3 counts as shut down, and
        /// any other value or a missing field does not.
        /// </summary>
        private bool IsDriveShutDown()
        {
            if (m_shutdownStatusField != null)
            {
                m_shutdownStatusField.Refresh();
                if (m_shutdownStatusField.Value == 3)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shortest distance between two angles in degrees, in 0 to 180: 350 and 10 give 340, then
        /// -20 after the loop, then 20.
        /// </summary>
        private double AbsAngleDiff( double angle1, double angle2 )
        {
           double val = Math.Abs(angle1 - angle2);

            while ( val > 180.0 )
	        {
		        val = val - 360.0;
	        }

            return Math.Abs(val);
        }

        private double Max( double a, double b )
        {
            return ( a > b ) ? a : b;
        }

        private double Min( double a, double b )
        {
            return ( a < b ) ? a : b;
        }
        
        /// <summary>
        /// Smallest valid trace-2 value, starting from 0, so the result is never above zero; an
        /// empty list or all-positive data gives 0.
        /// </summary>
        private double LBound( IList<IDataAcqPoint> points )
        {
            double lBound = 0;

            for( int i = 0; i <= points.Count - 1; i++ )
            {
                if( points[ i ].Valid && points[ i ].get_TraceValue( 2 ) < lBound)
                {
                    lBound = points[ i ].get_TraceValue( 2 );
                }
            }
            return lBound;
        }

        /// <summary>
        /// Largest valid trace-2 value, starting from 0, so the result is never below zero; an
        /// empty list or all-negative data gives 0.
        /// </summary>
        private double UBound( IList<IDataAcqPoint> points )
        {
            double uBound = 0;

            for( int i = 0; i <= points.Count - 1; i++ )
            {
                if( points[ i ].Valid && points[ i ].get_TraceValue( 2 ) > uBound)
                {
                    uBound = points[ i ].get_TraceValue( 2 );
                }
            }
            return uBound;
        }

        /// <summary>
        /// True as soon as four consecutive points carry a saturation or out-of-range exception;
        /// any other point resets the count, so three bad, one good, three bad returns false.
        /// </summary>
        private bool GetDataSaturated( IList<IDataAcqPoint> points )
        {
            int consecutiveSaturatedPoints = 0;

            foreach( var point in points ) 
            {
                if( point.Exception == ExceptionStates.Saturation          ||
                    point.Exception == ExceptionStates.ADCSaturatedLow     ||
                    point.Exception == ExceptionStates.ADCSaturatedHigh    ||
                    point.Exception == ExceptionStates.OutOfRange )
                {
                    consecutiveSaturatedPoints += 1;

                    if( consecutiveSaturatedPoints < 4 )
                    {
                        continue;
                    }

                    return true;
                }
                else
                {
                    consecutiveSaturatedPoints = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Clamps the index range to the list, sums trace 2 over every point in it and scales the
        /// mean by the monitor amplitude: traces 0.2 and 0.4 with amplitude 10 give 3. An empty
        /// list leaves maxIndex at -1 and returns 0.
        /// </summary>
        public double GetDataAverage( IList<IDataAcqPoint> points, int minIndex, int maxIndex)
        {  
            if (minIndex < 0)
            {
                minIndex = 0;
            }

            if (points.Count <= maxIndex)
            {
                maxIndex = points.Count - 1;
            }

            double dataSum = 0;
            double dataCount = 0; 

            for (int i = minIndex; i <= maxIndex; i++)
            {
                dataSum += points[i].get_TraceValue(2);
                dataCount++;
            }

            if (dataCount > 0)
            {
                return dataSum / dataCount * m_monAmp.Value; 
            }

            return 0;           
        }

        /// <summary>
        /// Computes speed and distance for the refinement moves and applies them to the node's
        /// motion limits; the first call in a run also raises the scope save event and records the
        /// original limits.
        /// </summary>
        private void SetupMoveParams(double speedLimScaleFactor)
        {
            if( m_node != null && m_scope != null )
            {
                if (!m_moveParamsSaved)
                {
                    SaveScopeState();
                }
                SetScopeVariables();
                m_node.Motion.MoveWentDone();                   // Just in case a move attempt wasn't "cleared" w/ MoveClear()

                // Starts from 75% of the motor speed limit, converted with the step resolution
                // captured at construction.
                double motorSpeedLim = 0.75 * m_node.Limits.MotorSpeedLimit.Value() / m_velRes;

                // Ke-based cap, skipped when Ke is zero to avoid dividing by it; it scales bus
                // voltage over Ke by the speed factor, so halving the factor halves this cap.
                if( m_motorKe.Value != 0 )
                {
                    motorSpeedLim = Min( motorSpeedLim, speedLimScaleFactor * m_busAtEnable.Value / m_motorKe.Value * 1e3 / 60 );
                }

                if ( m_recSpeedLimit != null )
                {
                    motorSpeedLim = Min( motorSpeedLim, 0.75 * m_recSpeedLimit.Value / m_velRes );
                }

                // The caps are compared in the converted units and turned back into a velocity
                // limit here.
                var finalVelocityLimit = motorSpeedLim * m_velRes;

                // Captured after the caps are computed but before the write below, so restoring
                // brings back the limits that were in force before this run.
                if (!m_moveParamsSaved)
                {
                    m_originalVelocity = m_node.Motion.VelLimit.Value();
                    m_originalAccel = m_node.Motion.AccLimit.Value();
                    m_moveParamsSaved = true;
                }

                m_node.Motion.VelLimit.Value( finalVelocityLimit );

                if( m_scope != null )
                {
                    // With a 10 ms sample time the acceleration limit is 1000 / 40, that is 25
                    // times the velocity limit.
                    m_node.Motion.AccLimit.Value( ( finalVelocityLimit * 1000 / ( m_scope.SampleTimeMs * ACCEL_DIVS ) ) );
                    // Spans six scope samples less the tuning command delay: with 10 ms samples
                    // and a 20 ms delay this is 0.04 times the speed cap times the step
                    // resolution.
                    m_moveDist = motorSpeedLim * m_stepResActive.Value * ( m_scope.SampleTimeMs * 6 - m_cmdTuneDelay.Value ) / 1000;
                }

                // Raises a tiny or negative result, for example when the delay exceeds six
                // samples, to 1.
                m_moveDist = Max( m_moveDist, NOMINAL_BUFFER );
            }
        }

        /// <summary>
        /// Writes back the saved limits once per save and clears the flag, then raises the
        /// restore-scope event whether or not anything was saved.
        /// </summary>
        private void RestoreMoveParams()
        {
            if (m_moveParamsSaved)
            {
                m_node.Motion.VelLimit.Value(m_originalVelocity);
                m_node.Motion.AccLimit.Value(m_originalAccel);
                m_moveParamsSaved = false;
            }
            m_restoreScope.Invoke(this, EventArgs.Empty);
        }

        private void SaveScopeState()
        {
            m_saveScope.Invoke(this, EventArgs.Empty);
        }

        private void SetScopeVariables()
        {
            m_setscope.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts acquisition only if it is not running, so it can be called on every tick without
        /// restarting it.
        /// </summary>
        private void StartDataAcq()
        {
            LogMsg("Starting DataAqc");
            if (!m_scope.DataAcqRunning)
            {
                m_scope.StartDataAcquisition();   
            }                
        }

        private void RestoreScopeState()
        {
            m_restoreScope.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Update gets called once every 100ms (UPDATE_TIMER_TICK).
        /// This is where the state machine for the RO Setup runs.
        /// If the state machine needs to wait for a condition to be met,
        /// it will stay in the current state until said condition is met.
        /// </summary>
        private void Update()
        {          
            try
            {                
                // A shutdown fails the run before any state work; FailSetup sets IDLE, so later
                // ticks stop.
                if (IsDriveShutDown())
                {
                    FailSetup("Drive is in a Shutdown State");
                    return;
                }

                m_node.Motion.VelCommanded.Refresh();                
                if (m_waitForScope || !HasAccess())
                {
                    // Wait to process while waiting for scope 
                }
                else
                {
                    // Acquisition is kept running and parameters are refreshed before every step
                    // so the switch sees current values.
                    StartDataAcq();
                    RefreshParams();

                    double runningValue;              
                    switch (m_runState)
                    {
                        // Update runs only when not IDLE, so this case is entered from the forced
                        // start; it stops with the RO setup code, clears the stop, requests enable
                        // and then waits in ENABLING.
                        case RO_SETUP_STATES.RO_SETUP_STATE_IDLE:
                        case RO_SETUP_STATES.RO_FORCE_SENSORLESS_START:
                        {
                            m_node.Motion.NodeStop( cliNodeStopCodes.STOP_RO_SETUP_FAULT );
                            m_node.Motion.NodeStopClear();
                            m_enableMotor.Execute();
                            SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_ENABLING);
                        }
                        break;

                        case RO_SETUP_STATES.RO_SETUP_STATE_ENABLING:
                        {
                            // Polls each tick until the node is ready, then seeds the refinement
                            // state the same way StartSetup does for a preset RO and starts the
                            // move timer.
                            if ( m_node.Status.IsReady() )
                            {
                                m_roPrev = m_ro.Value;
                                m_refinementNum = 0;
                                m_speedFactor = MAX_SPEED_FACTOR;
                                m_stateTimer.Start();
                                SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_INITMOVE);
                            }
                        }
                        break;

                        case RO_SETUP_STATES.RO_SETUP_STATE_INITMOVE:
                        {                           
                            // The state is advanced and the event raised before the move starts;
                            // m_waitForScope then holds off further steps until it is cleared.
                            StartDataAcq();
                            m_waitForScope = true;
                            SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_SET_INIT_RO);
                            m_initialMoveComplete.Invoke(this, EventArgs.Empty);
                            m_node.Motion.MoveVelStart((double)m_stepResActive.Value);

                        }
                        break;

                        case RO_SETUP_STATES.RO_SETUP_STATE_SET_INIT_RO:
                        {
                            // Proceeds once MoveDone is positive or the stopwatch passes
                            // MOVE_DONE_TIMEOUT; otherwise the state is held.
                            runningValue = m_moveDone.Value;
                            var stepsDone = m_stateTimer.ElapsedMilliseconds <= MOVE_DONE_TIMEOUT;
                            if (!(0 >= runningValue) || !stepsDone)
                            { 

                                double encDensMech = m_encDens.Value * 2.0 / m_poles.Value;
                                // Example: encoder density 4000 and 4 pole pairs give 2000; angle
                                // 30 with a position 500 past the index gives 30 - 90 = -60.
                                m_roPrev = (((m_mechanicalAngle.Value - (m_motorPosition.Value - m_positionMotorIndex.Value) * 360 / encDensMech) % 360));
                                            
                                // C# % keeps the sign of the dividend, so the value lies in (-360,
                                // 360); these checks fold it into [-180, 180), turning -300 into
                                // 60.
                                if (m_roPrev < -180)
                                {
                                    m_roPrev += 360;
                                }
                                if (m_roPrev >= 180)
                                {
                                    m_roPrev -= 360;
                                }

                                
                                // The estimate is requested as the RO, and m_roPrev keeps it as
                                // the starting point of refinement.
                                m_ro.ValueSetRequest(m_roPrev);
                                LogMsg($"Initial RO: {m_ro.Value}");
                                SetRunState(RO_SETUP_STATES.RO_START_POS_MOVE);
                                m_stateTimer.Reset();                             
                            }
                        }
                        break;

                        case RO_SETUP_STATES.RO_START_POS_MOVE:
                        {
                            // Limits and distance are set here only once per run; later speed
                            // reductions call SetupMoveParams directly from the wait states.
                            if (!m_moveParamsSaved)
                            {
                                SetupMoveParams( m_speedFactor );
                            }
                            m_waitForScope = true;
                            SetRunState(RO_SETUP_STATES.RO_WAIT_FOR_POS_MOVE);
                            m_node.Motion.MoveVelStart( m_moveDist );
                            m_stateTimer.Start();
                        }
                        break;


                        case RO_SETUP_STATES.RO_WAIT_FOR_POS_MOVE:
                        {
                            var stepsDone = m_stateTimer.ElapsedMilliseconds <= MOVE_DONE_TIMEOUT;
                            // Saturated data while the factor can still drop, or a timeout,
                            // retries the positive move at half speed; otherwise the sample
                            // average becomes the positive reading.
                            if ( ( GetDataSaturated(m_varPts) && m_speedFactor > MIN_SPEED_FACTOR ) || !stepsDone )
                            {                              
                                m_speedFactor = Max( 0.5 * m_speedFactor, MIN_SPEED_FACTOR );
                                SetupMoveParams( m_speedFactor );
                                SetRunState(RO_SETUP_STATES.RO_START_POS_MOVE);
                            }
                            else
                            {
                                m_avgDVoltsPos = GetDataAverage( m_varPts, 0, m_varPts.Count - 1 );
                                SetRunState(RO_SETUP_STATES.RO_START_NEG_MOVE);
                                m_stateTimer.Reset();
                            }
                        }
                        break;

                        case RO_SETUP_STATES.RO_START_NEG_MOVE:
                        {
                            m_waitForScope = true;
                            SetRunState(RO_SETUP_STATES.RO_WAIT_FOR_NEG_MOVE);
                            m_node.Motion.MoveVelStart( -m_moveDist );
                            m_stateTimer.Start();
                        }
                        break;

                        case RO_SETUP_STATES.RO_WAIT_FOR_NEG_MOVE:
                        {
                            var stepsDone = m_stateTimer.ElapsedMilliseconds <= MOVE_DONE_TIMEOUT; 

                            if ( (GetDataSaturated(m_varPts) && m_speedFactor > MIN_SPEED_FACTOR) || !stepsDone )
                            {                              
                                m_speedFactor = Max( 0.5 * m_speedFactor, MIN_SPEED_FACTOR );
                                SetupMoveParams( m_speedFactor );
                                // A retry from the negative wait restarts from the positive move,
                                // so both readings of a pair come from the same speed.
                                SetRunState(RO_SETUP_STATES.RO_START_POS_MOVE);
                            }
                            else
                            {                             
                                m_avgDVoltsNeg = GetDataAverage( m_varPts, 0, m_varPts.Count - 1) ; 
                                SetRunState(RO_SETUP_STATES.RO_CALC_REFINED_ANGLE);
                                m_stateTimer.Reset();
                            }
                        }
                        break;

                        case RO_SETUP_STATES.RO_CALC_REFINED_ANGLE:
                        {                       
                            m_stateTimer.Reset();
                            m_avgDVoltsDiff = m_avgDVoltsPos - m_avgDVoltsNeg;

                            LogMsg($"RO: {m_ro.Value} Pos: {m_avgDVoltsPos} Neg: {m_avgDVoltsNeg} Diff: {m_avgDVoltsDiff}");
                            double roNext;
                            if (m_refinementNum == 0)
                            {                                   // On the initial sweep, the RO setting was the result of the best command alignment, not the neutral response 
                                // With one reading, RO steps 5 degrees against the sign of the
                                // difference, so a negative difference moves RO from 12 to 17;
                                // that reading becomes the first secant point.
                                if (m_avgDVoltsDiff < 0)
                                {
                                    roNext = m_ro.Value + INIT_RO_ADJ;
                                }
                                else
                                {
                                    roNext = m_ro.Value - INIT_RO_ADJ;
                                }
                                m_roPrev = m_ro.Value;
                                m_avgDVoltsDiffPrev = m_avgDVoltsDiff;
                            }
                            else
                            {
                                // Zero of the line through (m_roPrev, diff prev) and (RO, diff):
                                // 10 with 4 and 15 with -1 give (60 + 10) / 5 = 14.
                                roNext = (m_avgDVoltsDiffPrev * m_ro.Value - m_avgDVoltsDiff * m_roPrev) / (m_avgDVoltsDiffPrev - m_avgDVoltsDiff);
                                // Keeps whichever of the two points has the smaller difference as
                                // the reference for the next step.
                                if( Math.Abs( m_avgDVoltsDiff ) < Math.Abs( m_avgDVoltsDiffPrev ) )  
                                {
                                    m_roPrev = m_ro.Value;
                                    m_avgDVoltsDiffPrev = m_avgDVoltsDiff;
                                }

                                var phaseChgDeg = AbsAngleDiff( m_roPrev, roNext );
                                if (m_refinementNum == 1)                              // First refinement, might be real big so, we don't trust it completely.
                                {
                                    // The first step size becomes the bound for later steps; over
                                    // 90 degrees fails the run, and break leaves the switch
                                    // without requesting a new RO.
                                    m_interpDeg = phaseChgDeg;
                                    if( m_interpDeg > FIRST_REFINEMENT_LIMIT )
                                    {
                                        FailSetup($"Next RO value ({roNext}) greater than {FIRST_REFINEMENT_LIMIT} degrees from current setting ({m_roPrev}).");    
                                        break;
                                    }                             
                                }
                                else
                                {
                                    if( m_interpDeg < phaseChgDeg )                   // the phase change that cam out of the equation solving is greater than the phase change of the actuall prev and next RO setting, so assume limit cycle has been reached             
                                    {
                                       // Falling back to the reference RO and zeroing the bound
                                       // makes any later nonzero step revert as well.
                                       roNext = m_roPrev;  
                                       m_interpDeg = 0;
                                    }
                                }
                            }

                            LogMsg($"RefineNum: {m_refinementNum} RoPrev: {m_roPrev} RONext: {roNext}");
                            // Incremented before the tests below, so the eighth calculation is the
                            // last one.
                            m_refinementNum += 1;

                            if( Math.Abs(m_roPrev - roNext) < MIN_RO_ADJ )                // we're within tolerance of the previous setting
                            {
                                // Pass: the state becomes CLEANUP, and roNext, within 0.5 degrees,
                                // is still written below.
                                SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_CLEANUP);
                                m_result = RO_SETUP_RESULT.RO_SETUP_RESULT_PASS;
                                m_lastErr = string.Empty;
                            }
                            else if( m_refinementNum >= MAX_REFINEMENTS )                  // for whatever reason, we're not converging, so quit
                            {
                                // FailSetup sets IDLE and FAIL; switching to CLEANUP afterwards
                                // lets the next tick normalise RO, disable the motor and restore
                                // limits, and roNext is pinned to the best RO.
                                FailSetup("Max Refinements Reached");
                                SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_CLEANUP);
                                m_result = RO_SETUP_RESULT.RO_SETUP_RESULT_FAIL;
                                roNext = m_roPrev;
                            }
                            else
                            {
                                SetRunState(RO_SETUP_STATES.RO_START_POS_MOVE);
                            }

                                                                                //  Should never get this large its real problematic as it requires traveling in the wrong direction to get to the next setting
                            if  ( Math.Abs( m_roPrev - roNext ) > MAX_RO_ADJ )
                            {
                                // The clamp keeps the direction: an m_roPrev of 0 and a roNext of
                                // -45 give -30.
                                if (roNext < m_roPrev)                
                                {
                                    roNext = m_roPrev - MAX_RO_ADJ;
                                }
                                else
                                {
                                    roNext = m_roPrev + MAX_RO_ADJ;
                                }
                                    
                            }
                            // Requested on every path that reaches here, including pass and the
                            // refinement limit.
                            m_ro.ValueSetRequest(roNext);

                        }
                        break;

                        case RO_SETUP_STATES.RO_SETUP_STATE_CLEANUP:
                        {
                            if ( m_ro.Value < -180 || 180 < m_ro.Value)                     // Logic for placing RO into its canonical range
                            { 
                                var roScaled = (( Math.Ceiling(m_ro.Value) + 180 ) % 360);         // inspection of real RO settings suggests alg ignores fractional part
                                // Example: 190.4 gives ceiling 191, then 371 % 360 = 11, then
                                // -169, plus -0.6 gives -169.6; -200.25 gives -20, then 340, then
                                // 160, then 159.75.
                                if ( roScaled < 0 )
                                {
                                    roScaled = 360 + roScaled;
                                }
                                roScaled = roScaled - 180 + (m_ro.Value - Math.Ceiling( m_ro.Value ) );    // reapply the RO fractional part
                                LogMsg($"RO: {m_ro.Value} has been scaled to {roScaled}");
                                m_ro.ValueSetRequest( roScaled );
                            }

                            LogMsg($"Final RO: {m_ro.Value}");

                            if (m_lastErr != string.Empty)
                            {
                                LogMsg("Failure: " +m_lastErr);
                            }

                            // Disables the motor and goes IDLE so ticks stop and Running is false
                            // before SetupComplete handlers run; limits and scope are restored
                            // afterwards.
                            m_disableMotor.Execute();
                            SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_IDLE);
                            m_setupComplete.Invoke(this, EventArgs.Empty);
                            RestoreMoveParams();
                            RestoreScopeState();
                        }
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception in a step fails the run with its message instead of escaping to
                // the timer thread.
                FailSetup("RO setup failed: " + e.Message );
            }
        } 

        #endregion
        #region ITuningSetup implementation

        /// <summary>
        /// Starts a run; m_lastErr is cleared so a new run does not report an earlier failure.
        /// </summary>
        public void StartSetup(MessageBoxCreator msgBoxCreator)
        {
            m_lastErr = string.Empty;

            // A preset RO skips enabling and the initial estimate; refinement starts at the
            // positive move with the same seeds ENABLING would set.
            if ( m_initROSet )
            {
                m_roPrev = m_ro.Value;
                m_refinementNum = 0;
                m_speedFactor = MAX_SPEED_FACTOR;
                m_stateTimer.Start();
                SetRunState(RO_SETUP_STATES.RO_START_POS_MOVE);
                LogMsg($"Starting with RO: {m_roPrev}");
            }
            else
            {
                SetRunState(RO_SETUP_STATES.RO_FORCE_SENSORLESS_START);
                LogMsg("Find initial RO");
            }
            
            // The result is set and the timer enabled last, so the first tick sees the chosen
            // state.
            m_result = RO_SETUP_RESULT.RO_SETUP_RESULT_RUNNING;
            m_updateTimer.Enabled = true;

        }

        public void AbortSetup()
        {
            // Taking the update lock makes an abort wait for any step in progress; it acts only
            // while RUNNING, so after a pass, a failure or an earlier abort it does nothing.
            lock (m_updateLock)
            {
                if( m_result == RO_SETUP_RESULT.RO_SETUP_RESULT_RUNNING )
                {
                    m_disableMotor.Execute();
                    m_result = RO_SETUP_RESULT.RO_SETUP_RESULT_CANCELLED;
                    SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_IDLE);
                    // Cleared so a wait left over from this run does not hold back the ticks of a
                    // later one.
                    m_waitForScope = false;
                    LogMsg("AbortSetup");
                    RestoreMoveParams();
                    RestoreScopeState();
                }
            }
        }

        /// <summary>
        /// Called from Update inside the lock, from the refinement limit and from Dispose; it stops
        /// the state machine by setting IDLE and disables the motor.
        /// </summary>
        public void FailSetup( string errStr )
        {
            SetRunState(RO_SETUP_STATES.RO_SETUP_STATE_IDLE);
            m_result = RO_SETUP_RESULT.RO_SETUP_RESULT_FAIL;
            m_lastErr = errStr;
            LogMsg("FailSetup: "+ m_lastErr); 
            m_disableMotor.Execute();
        }

		private void LogMsg(string msg)
		{
            DateTime t = DateTime.Now;
            // Prefixes the local time and the node serial number, which is read on each call, and
            // appends the current state.
            string logMsg = $"{t}: {m_node.Info.SerialNumber.Value()} {msg}" +
                            $": Current State: {m_runState}";
            if (m_logging)
			{
                m_logger.LogDebug(logMsg);
            }
		}

		#endregion
        #region IDisposable implementation
        public void Dispose()
        {
            // A run still in progress is failed, which disables the motor, before the timer and
            // both commands are disposed.
            if( m_runState != RO_SETUP_STATES.RO_SETUP_STATE_IDLE )
            {
                FailSetup("Window Closed During Setup");
            }

            m_updateTimer.Dispose();
            m_updateTimer.Elapsed -= updateTimerElapsed;
            m_updateTimer.Elapsed -= dataAcqBufferComplete;
            m_enableMotor.Dispose();
            m_disableMotor.Dispose();
        }
        #endregion
    }
}
