/*
 * Runs an automatic search for a drive's accuracy-enhancement phase and amplitude values. It spins
 * the motor at a constant velocity, captures a scope channel, and measures the FFT magnitude near
 * TargetFreq, the commanded velocity divided by encoder resolution. StartSetup clears faults,
 * enables the drive, switches scope channel 0 to VoltsD and starts a background loop that calls
 * Update every 10 ms until the run state returns to Idle. Update is a state machine: Enabling,
 * StartingMotion, coarse phase sweep, fine phase sweep, amplitude search, then Cleanup. Each
 * tuning step runs only after the scope capture started by TriggerScope has been turned into FFT
 * data by DataAcq_BufferFull. AbortSetup shares Update's lock, and the outcome is reported through
 * SetupResult, LastErrString and the SetupComplete event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataAcquisition;
using sFndCLIWrapper;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.SignalProcessing;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>
    /// The constructor throws unless the node exposes every parameter, field and command it looks
    /// up. Callers learn the outcome after SetupComplete by reading SetupResult and LastErrString.
    /// </summary>
    public class AccuracyEnhancementSetup: ITuningSetup, IDisposable
    {
        /// <summary>
        /// StartSetup sets Running. Pass is set when the amplitude search ends and Cleanup can turn
        /// it into Fail. FailSetup also sets Fail, and only AbortSetup sets Cancelled.
        /// </summary>
        public enum AccEnhResults
        {
            Pass,
            Fail,
            Running,
            Cancelled
        }

        /// <summary>
        /// Update moves through these states in declaration order. Idle is both the starting and
        /// the final state, and RunAccEnhTask's loop exits as soon as the state is Idle.
        /// </summary>
        public enum AccEnhStates
        {
            Idle,
            Enabling,
            StartingMotion,
            TunePhaseCoarse,
            TunePhaseFine,
            TuneAmplitude,
            Cleanup
        }

        #region Constants

        /// <summary>
        /// Timeout value for motion to reach the target velocity
        /// </summary>
        private const int MOVE_DONE_TIMEOUT = 5000;

        /// <summary>
        /// Initial Accuracy Enhancement Amplitude
        /// </summary>
        private const int INIT_ACC_ENH_AMPL = 40;

        /// <summary>
        /// Number of coarse phase values to evaluate
        /// </summary>
        private const int NUM_COARSE_PHASE_VALS = 6;

        /// <summary>
        /// Number of fine phase values to evaluate
        /// </summary>
        private const int NUM_FINE_PHASE_VALS = 8;

        /// <summary>
        /// Max amplitude the tuning fn will allow
        /// </summary>
        private const int MAX_AMPLITUDE = 12;

        /// <summary>
        /// Number of times to evaluate each phase/amplitude
        /// </summary>
        private const int NUM_VAL_ITERATIONS = 2;

        /// <summary>
        /// Target number of data points to collect
        /// </summary>
        private const int TARGET_DATA_POINTS = 512;

        /// <summary>
        /// Number of FFT buckets on either side of the primary bucket
        /// containing the motor's measured speed to sum
        /// </summary>
        private const int ADJACENT_BUCKETS = 1;

        #endregion Constants

        #region Fields

        private readonly cliINode m_node;

        private readonly IParamCollection m_paramCollection;

        private readonly ISwScope m_scope;

        private readonly ICommandShepherd m_commandShepherd;

        /// <summary>
        /// Read only by IsMicroLoop; SetupCoarsePhaseTuning asks the node for its platform instead.
        /// </summary>
        private readonly cliMNOptionReg._hwPlatforms m_hwPlatform;

        /// <summary>
        /// The capture started by TriggerScope; StartSetup and DataAcq_BufferFull reset it to null
        /// so Update consumes each result only once.
        /// </summary>
        private Task< List< IDataAcqPoint > > m_dataAcqTask;

        private WeakEvent< EventArgs > m_initialMoveComplete = new WeakEvent< EventArgs >();

        private WeakEvent< EventArgs > m_runningStateChanged = new WeakEvent< EventArgs >();

        private WeakEvent< EventArgs > m_setupComplete = new WeakEvent< EventArgs >();

        private WeakEvent< double > m_fftComplete = new WeakEvent< double >();

        private WeakEvent< EventArgs > m_targetFreqChanged = new WeakEvent< EventArgs >();

        /// <summary>
        /// Restarted on entering StartingMotion so that state can give up waiting for AtTargetVel
        /// after MOVE_DONE_TIMEOUT.
        /// </summary>
        private readonly Stopwatch m_stateTimer = new Stopwatch();

        private readonly ILogger< AccuracyEnhancementSetup > m_logger = LoggerFactorySingleton.Instance.CreateLogger< AccuracyEnhancementSetup >();

        private readonly IProgress< bool > m_taskReadyToTrigger;

        #region Parameters

        /// <summary>
        /// Divisor for TargetFreq and for the velocity scaling in StartMotion; on ClearPath nodes
        /// it may be the encoder density parameter instead.
        /// </summary>
        private readonly IParameter< Int32 > m_encRes;

        private readonly IParameter< Double > m_cmdVel;

        private readonly IParameter< Double > m_accelLimit;

        private readonly IParameter< Int32 > m_accEnhAmpl;

        private readonly IParameter< Int32 > m_accEnhPhase;

        private readonly IParameter< Int32 > m_encoderDensity;

        private readonly IParameter< Double > m_sampleRate;

        private readonly IParameter< Double > m_speedLimit;
        
        private readonly IParameter< Double > m_motorKe;

        private readonly IParameter< Double > m_busAtEnable;

        /// <summary>
        /// Optional: stays null when the parameter is missing, and StartMotion then skips this
        /// speed cap.
        /// </summary>
        private readonly IParameter< Double > m_mlRecSpeedLimit;

        private readonly IParameter< Int32 > m_poles;

        private readonly IParameter< ushort > m_monVar;

        private readonly IParameter< Double > m_monAmpl;

        private readonly IParameter< Double > m_monFilter;

        /// <summary>
        /// Refreshing this register is how ClearLastMove updates the AtTargetVel field it polls.
        /// </summary>
        private readonly IBitFieldParam m_statusAttnRiseReg;

        private readonly IParamField m_shutdownState;

        private readonly IParamField m_atVelocity;

        /// <summary>
        /// May be null if neither alert field exists; IsDriveShutDown then checks only the shutdown
        /// state.
        /// </summary>
        private readonly IParamField m_alertPresentField;

        #endregion Parameters

        #region SaveScopeState Values

        /// <summary>
        /// Monitor channel settings and acquisition mode taken by SaveScopeState and put back by
        /// RestoreScopeState.
        /// </summary>
        private ushort m_prevMonVar;
        private double m_prevMonAmpl;
        private double m_prevMonFilter;
        private AcqMode m_prevAcqMode;

        #endregion SaveScopeState Values

        /// <summary>
        /// Set by a Perform method when its sweep or search is done; Update clears it before
        /// setting up the next state.
        /// </summary>
        private bool m_stateComplete;

        /// <summary>
        /// Captures still to be summed for the current test value; it counts down from
        /// NUM_VAL_ITERATIONS (2), so each value's score is the sum of two captures.
        /// </summary>
        private int m_iterRemaining;

        /// <summary>
        /// FFT bin nearest TargetFreq, recomputed after every capture in DataAcq_BufferFull.
        /// </summary>
        private int m_targetBucket;
        /// <summary>
        /// One accumulated FFT score per phase test value, reallocated by each phase setup method.
        /// </summary>
        private double[] m_fftTargetSum;

        /// <summary>
        /// True while a capture is pending; Update's state switch does nothing until
        /// DataAcq_BufferFull clears it.
        /// </summary>
        private bool m_waitForScope;
        private AccEnhStates m_runState;

        #region PerformPhaseTune Values

        /// <summary>
        /// The phase sweep tests values m_testValStart + k * m_testValIncr for k = 0 .. m_numTests
        /// - 1, and m_iTest is the index of the value under test.
        /// </summary>
        private double m_testValStart;
        private double m_testValIncr;
        private int m_iTest;
        private int m_numTests;

        #endregion PerformPhaseTune Values

        #region PerformAmplitudeTune Values

        /// <summary>
        /// Amplitude search state: m_amplMin is the best amplitude so far, scored by
        /// m_amplMinFftVal. m_amplLow and m_amplHigh bracket it, and -1 means that side is not
        /// found yet.
        /// </summary>
        private double m_curFftVal;
        private int m_amplLow;
        private int m_amplHigh;
        private int m_amplMin;
        private double m_amplMinFftVal;

        #endregion PerformAmplitudeTune Values

        private IList< double > m_fftMagPts;

        /// <summary>
        /// The scope sample rate, for example 2000 when SampleTimeMs is 0.5, sent with FftComplete.
        /// </summary>
        private double m_scopeFftMaxFreq;

        private IList< IDataAcqPoint > m_varPts;

        /// <summary>
        /// Computed once per run in StartSetup and passed to every StartDataAcqTask call.
        /// </summary>
        private int m_captureTime;

        /// <summary>
        /// The polling loop from RunAccEnhTask; StartSetup refuses to start again while it has not
        /// completed.
        /// </summary>
        private Task m_setupTask;

        private readonly WeakEvent< ScopeDataEventArgs > m_updateScopeDataPlotEvent = new WeakEvent< ScopeDataEventArgs >();

        private readonly WeakEvent< ScopeDataEventArgs > m_updateFftDataPlotEvent = new WeakEvent< ScopeDataEventArgs >();

        private readonly WeakEvent< ScopeDataEventArgs > m_updateFftTargetDataPlotEvent = new WeakEvent< ScopeDataEventArgs >();

        /// <summary>
        /// Guards the read-and-clear of m_atTargetVelocity against the ValueChanged handler.
        /// </summary>
        private readonly object m_atVelocityLock = new object();

        /// <summary>
        /// Keeps AbortSetup from running in the middle of a state step in Update.
        /// </summary>
        private readonly object m_updateLock = new object();

        /// <summary>
        /// Latched flag: set by the setter, cleared only when the AtTargetVelocity getter reads it.
        /// </summary>
        private bool m_atTargetVelocity;

        #region Commands

        private readonly INodeCommand m_enableCommand;

        private readonly INodeCommand m_disableCommand;

        private readonly INodeCommand m_shutdownClear;

        private readonly INodeCommand m_exceptionsClear;

        private readonly INodeCommand m_alertsClear;

        #endregion Commands

        /// <summary>
        /// Upper limit of the FFT plots' y range; DataAcq_BufferFull only ever raises it to the
        /// largest magnitude plotted.
        /// </summary>
        public double MaxY { get; set; } = DEFAULT_MAX_Y;
        
        public const double DEFAULT_MAX_Y = 0.001;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Resolves every parameter and command up front so the state machine never has to look
        /// them up later. A missing required item throws a plain Exception, and the fields are then
        /// never assigned.
        /// </summary>
        public AccuracyEnhancementSetup( cliINode node, IParamCollection paramCollection, ISwScope scope, ICommandShepherd commandShepherd, cliMNOptionReg._hwPlatforms hwPlatform )
        {
            m_node = node;
            m_paramCollection = paramCollection;
            m_scope = scope;
            m_commandShepherd = commandShepherd;
            m_hwPlatform = hwPlatform;

            m_taskReadyToTrigger = new Progress<bool>();

            // ClearPath and ClearPath_SDSK nodes fall back to encoder density when the
            // positioning-resolution parameter is absent. For other node types a missing value
            // makes the constructor throw.
            ParameterKeys encResKey = ParameterKeys.kMtrEncPositioningRes;
            m_paramCollection.TryGetParam<Int32>( encResKey, out var encRes );

            if( m_node.Info.NodeType() == cliIInfo._nodeTypes.ClearPath || 
                m_node.Info.NodeType() == cliIInfo._nodeTypes.ClearPath_SDSK )
            {
                if( encRes == null )
                {
                    encResKey = ParameterKeys.kMtrEncoderDensity;
                    m_paramCollection.TryGetParam<Int32>(encResKey, out encRes);
                }
            }
            // Optional, so its result is ignored and the field stays null when the parameter is
            // missing.
            m_paramCollection.TryGetParam< Double >(ParameterKeys.kMotEncVelRecLimit, out m_mlRecSpeedLimit);

            // Sample rate in Hz when SampleTimeMs is milliseconds: 0.25 ms gives 4000.
            m_scopeFftMaxFreq = 1000.0 / m_scope.SampleTimeMs;

            // m_runState already defaults to Idle, so this call raises no RunningStateChanged
            // event.
            SetRunState( AccEnhStates.Idle );
            SetupResult = AccEnhResults.Pass;
            LastErrString = string.Empty;
            m_fftTargetSum = new double[0];
            m_fftMagPts = new List< double >();
            m_curFftVal = 0;
            m_amplHigh = m_amplLow = m_amplMin = -1;
            m_amplMinFftVal = 0;
            m_stateComplete = false;
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_targetBucket = 0;
            m_waitForScope = false;

            m_iTest = 0;
            m_numTests = NUM_COARSE_PHASE_VALS;
            m_testValStart = 0;
            m_testValIncr = 0;
            m_varPts = new List< IDataAcqPoint >();

            INodeCommand enableCmd = m_commandShepherd.TryGetCommand( CommandKeysEnum.EnableRequestSet );
            INodeCommand disableCmd = m_commandShepherd.TryGetCommand( CommandKeysEnum.EnableRequestClear );
            INodeCommand stopStatusCmd = m_commandShepherd.TryGetCommand( CommandKeysEnum.StopStatusClear );
            INodeCommand exceptionsCmd = m_commandShepherd.TryGetCommand( CommandKeysEnum.ExceptionsClear );
            INodeCommand alertsCmd = m_commandShepherd.TryGetCommand( CommandKeysEnum.AlertsClear );

            // The MotionBlocked field is tried only when AlertPresent is missing; both may fail,
            // leaving the field null.
            if( !m_paramCollection.TryGetField(ParameterKeys.kStatusAlert, "AlertPresent", out m_alertPresentField) )
                m_paramCollection.TryGetField(ParameterKeys.kStatusAlert, "MotionBlocked", out m_alertPresentField);
            
            // All-or-nothing: the fields are assigned only when every command is non-null and
            // every lookup succeeds.
            if( enableCmd != null && disableCmd != null && stopStatusCmd != null && exceptionsCmd != null && alertsCmd != null &&
                encRes!= null &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kAccelLimit, out var accel ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kVelLimit, out var cmdVel ) &&
                m_paramCollection.TryGetParam< Int32 >( ParameterKeys.kMtrAmplitudeCorrection, out var accEnhAmpl ) &&
                m_paramCollection.TryGetParam< Int32 >( ParameterKeys.kMtrPhaseCorrection, out var accEnhPhase ) &&
                m_paramCollection.TryGetParam< Int32 >( ParameterKeys.kMtrEncoderDensity, out var encoderDensity ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMotInternalVoltageSampleRateUsec, out var sampleRate ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMtrVelPositiveLimit, out var speedLimit ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMotVoltageRms, out var motorKe ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMotBusVoltageNotRunning, out var busAtEnable ) &&
                m_paramCollection.TryGetParam< Int32 >( ParameterKeys.kMotPoleCount, out var poles ) &&
                m_paramCollection.TryGetParam< ushort >( ParameterKeys.kMonVar, out var monVar ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMonAmpl, out var monAmpl ) &&
                m_paramCollection.TryGetParam< Double >( ParameterKeys.kMonFilterUsec, out var monFilter ) &&
                m_paramCollection.TryGetBitFieldParam( ParameterKeys.kStatusRt, out var statusAttnRiseReg ) &&
                m_paramCollection.TryGetField( ParameterKeys.kStatusAlert, "ShutdownState", out var shutdownState ) &&
                m_paramCollection.TryGetField( ParameterKeys.kStatusRt, "AtTargetVel", out var atVelocity ) )
            {
                m_enableCommand = enableCmd;
                m_disableCommand = disableCmd;
                m_shutdownClear = stopStatusCmd;
                m_exceptionsClear = exceptionsCmd;
                m_alertsClear = alertsCmd;
                m_encRes = encRes;
                m_cmdVel = cmdVel;
                m_accelLimit = accel;
                m_accEnhAmpl = accEnhAmpl;
                m_accEnhPhase = accEnhPhase;
                m_encoderDensity = encoderDensity;
                m_sampleRate = sampleRate;
                m_speedLimit = speedLimit;
                m_motorKe = motorKe;
                m_busAtEnable = busAtEnable;
                m_poles = poles;
                m_monVar = monVar;
                m_monAmpl = monAmpl;
                m_monFilter = monFilter;
                m_statusAttnRiseReg = statusAttnRiseReg;
                m_shutdownState = shutdownState;
                m_atVelocity = atVelocity;
            }
            else
            {
                throw new Exception();
            }

            // Takes an initial scope snapshot; StartSetup takes another one before each run.
            SaveScopeState();
            // With cmdVel 4000 and encRes 100 this gives 40; a resolution of zero or less yields 0
            // instead of dividing.
            if( m_encRes.Value > 0 )
                TargetFreq = Math.Abs( m_cmdVel.Value ) / m_encRes.Value;
            else
                TargetFreq = 0.0;

            m_targetFreqChanged.Invoke( this, EventArgs.Empty );
        }

        public IWeakEvent< EventArgs > InitialMoveComplete => m_initialMoveComplete;

        public IWeakEvent< EventArgs > RunningStateChanged => m_runningStateChanged;

        public IWeakEvent< EventArgs > SetupComplete => m_setupComplete;

        public IWeakEvent< double > FftComplete => m_fftComplete;

        public IWeakEvent< ScopeDataEventArgs > UpdateScopeDataPlotEvent => m_updateScopeDataPlotEvent;

        public IWeakEvent< ScopeDataEventArgs > UpdateFftScopeDataPlotEvent => m_updateFftDataPlotEvent;

        public IWeakEvent< ScopeDataEventArgs > UpdateFftTargetScopeDataPlotEvent => m_updateFftTargetDataPlotEvent;

        public IWeakEvent< EventArgs > TargetFreqChanged => m_targetFreqChanged;

        /// <summary>
        /// True from StartSetup until Cleanup, FailSetup or AbortSetup sets Idle.
        /// </summary>
        public bool Running => m_runState != AccEnhStates.Idle;

        public AccEnhResults SetupResult { get; private set; }

        public string LastErrString { get; private set; }

        /// <summary>
        /// Updated by CmdVel_ValueChanged when motion starts; DataAcq_BufferFull uses it to choose
        /// m_targetBucket.
        /// </summary>
        public double TargetFreq { get; set; }

        public ScopeSettings Settings { get; set; }

        /// <summary>
        /// Reports shutdown when the alert field equals the MotionBlocked code or the shutdown
        /// field equals the active shutdown code. Both fields are refreshed from the drive on each
        /// call, which happens at the start of every Update tick.
        /// </summary>
        private bool IsDriveShutDown()
        {
            if(m_alertPresentField != null)
            {
                m_alertPresentField.Refresh();
                if(m_alertPresentField.Value == (uint)cliMotion._hwAlerts.MotionBlocked)
                    return true;
            }
            m_shutdownState.Refresh();
            return m_shutdownState.Value == (uint) cliMotion._statusShdnCodes.ShdnCode_Active;
        }

        /// <summary>
        /// Raises RunningStateChanged only on an actual change, so repeated calls with the same
        /// state are silent.
        /// </summary>
        private void SetRunState( AccEnhStates state )
        {
            if( m_runState != state )
            {
                m_runState = state;
                m_runningStateChanged.Invoke( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Read-and-clear latch: a read returns whether at-velocity was seen since the last read
        /// and resets it, so two reads in a row can give true then false.
        /// </summary>
        public bool AtTargetVelocity
        {
            get
            {
                lock( m_atVelocityLock )
                {
                    bool retVal = m_atTargetVelocity;
                    m_atTargetVelocity = false;
                    return retVal;
                }
            }
            private set
            {
                // OR-ing keeps a true value until the getter consumes it; assigning false never
                // clears the latch.
                m_atTargetVelocity |= value;
            }
        }

        /// <summary>
        /// One-shot: the first non-zero AtTargetVel value latches true and the handler unsubscribes
        /// itself; ClearLastMove subscribes it again.
        /// </summary>
        private void AtVelocity_ValueChanged( object sender, ValueChangedEventArgs< uint > args )
        {
            lock( m_atVelocityLock )
            {
                if( args.NewValue != 0 )
                {
                    AtTargetVelocity = true;
                    m_atVelocity.ValueChanged.RemoveHandler( AtVelocity_ValueChanged );
                }
            }
        }

        /// <summary>
        /// Resets at-velocity tracking before a new move. It first consumes the latch, then waits
        /// for the drive's AtTargetVel bit to read 0, then re-subscribes and latches the current
        /// bit.
        /// </summary>
        public void ClearLastMove()
        {
            m_atVelocity.ValueChanged.RemoveHandler( AtVelocity_ValueChanged );
            bool clearVelocity = AtTargetVelocity;
            // Busy-waits with no delay or timeout, refreshing the status register until the
            // AtTargetVel field reads 0.
            do
            {
                m_statusAttnRiseReg.Refresh();
            }
            while( m_atVelocity.Value != 0 );

            m_atVelocity.ValueChanged.AddHandler( AtVelocity_ValueChanged );

            // Catches a bit that became set between the wait loop ending and the handler being
            // attached.
            AtTargetVelocity = m_atVelocity.Value != 0;
        }

        /// <summary>
        /// Picks a constant velocity well inside the drive's limits and starts a velocity move.
        /// CmdVel_ValueChanged then makes TargetFreq the chosen velocity divided by encoder
        /// resolution.
        /// </summary>
        private void StartMotion()
        {
            m_logger.LogInformation(" ----- Accuracy Enhancement Start ---- ");
            // Progressive acquisition mode stays in effect until RestoreScopeState puts back the
            // saved mode.
            m_scope.AcquisitionMode = AcqMode.Progressive;
            ClearLastMove();

            // Starts from 75 percent of the speed limit; the two optional caps below can only
            // lower it.
            double velRpm = 0.75 * m_speedLimit.Value / m_encRes.Value * 1000 / 60;

            // A zero Ke would make the division meaningless, so the bus-voltage cap is skipped
            // when Ke is zero.
            if( m_motorKe.Value != 0 )
            {
                m_busAtEnable.Refresh();
                velRpm = Math.Min( velRpm, 0.75 * m_busAtEnable.Value / m_motorKe.Value * 1000 / 60 );
            }

            if( m_mlRecSpeedLimit != null )
            {
                m_mlRecSpeedLimit.Refresh();
                velRpm = Math.Min( velRpm, 0.75 * m_mlRecSpeedLimit.Value / m_encRes.Value );
            }

            // Half the sample period in microseconds spread over TARGET_DATA_POINTS - 1 intervals.
            // A sample-rate value of 8000 gives 0.5 * 125 / 511, about 0.1223.
            double scopePeriodUs = 0.5 * ( 1.0 / m_sampleRate.Value * 1E6 ) / ( TARGET_DATA_POINTS - 1 );
            // Rounds the speed down to a whole multiple of that step: 40 becomes 327 * 0.1223,
            // about 39.995.
            velRpm = (int)( velRpm / scopePeriodUs ) * scopePeriodUs;
            double velCountsPerSec = velRpm * m_encRes.Value;

            // The acceleration limit is set to the same number as the target velocity in counts
            // per second.
            m_accelLimit.ValueSetRequest( velCountsPerSec );
            m_node.Motion.MoveVelStart( velCountsPerSec );

            // Called directly rather than through an event, so TargetFreq reflects this move
            // before the first capture is processed.
            CmdVel_ValueChanged( this, velCountsPerSec );
        }

        /// <summary>
        /// Sets up a 6-point phase sweep that starts at phase 0. It writes a starting amplitude so
        /// that phase changes have an effect to measure, then starts the first capture.
        /// </summary>
        private void SetupCoarsePhaseTuning()
        {
            m_iTest = 0;
            m_numTests = NUM_COARSE_PHASE_VALS;
            m_testValStart = 0;

            // Integer division: on X64 the step is 51200 / 6 = 8533, and other platforms divide
            // the encoder density by 6 with the remainder dropped.
            if (m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.X64)
                m_testValIncr = 51200 / m_numTests;
            else
                m_testValIncr = m_encoderDensity.Value / m_numTests;
            m_fftTargetSum = new double[ m_numTests ];
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_accEnhPhase.ValueSetRequest( (int)m_testValStart );
            m_logger.LogDebug( $"Accuracy Enhancement Phase: {m_accEnhPhase.Value}" );

            // The micro-loop amplitude is scaled from the encoder density using integer division:
            // density 32000 and 8 poles give 32000 / 320 * 16 = 1600.
            if( IsMicroLoop )
            {
                m_accEnhAmpl.ValueSetRequest( m_encoderDensity.Value / ( m_poles.Value * INIT_ACC_ENH_AMPL ) * 16 );
            }
            else
            {
                m_accEnhAmpl.ValueSetRequest(INIT_ACC_ENH_AMPL);
            }
            m_logger.LogDebug( $"Accuracy Enhancement Amplitude: {m_accEnhAmpl.Value}" );
            TriggerScope();
        }

        /// <summary>
        /// Narrows the sweep around the phase ProcessPhaseTuneData just wrote. The step becomes a
        /// quarter of the coarse step, and the 8 values run from phase - 4 steps to phase + 3
        /// steps.
        /// </summary>
        private void SetupFinePhaseTuning()
        {
            m_iTest = 0;
            m_numTests = NUM_FINE_PHASE_VALS;
            m_testValIncr = m_testValIncr * 2 / m_numTests;
            // With a coarse step of 8533 the fine step is 2133.25, so a phase of 17000 gives a
            // start of 17000 - 8533 = 8467.
            m_testValStart = m_accEnhPhase.Value - m_testValIncr * m_numTests / 2;
            m_fftTargetSum = new double[ m_numTests ];
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_accEnhPhase.ValueSetRequest( (int)m_testValStart );
            m_logger.LogDebug($"Accuracy Enhancement Phase: {m_accEnhPhase.Value}");
            TriggerScope();
        }

        /// <summary>
        /// Consumes one capture for the current phase value. It adds the FFT magnitude of the
        /// target bin and its neighbours to that value's slot, and after two captures moves the
        /// phase up one step.
        /// </summary>
        private void PerformPhaseTuning()
        {
            // Sums bins m_targetBucket - 1 to m_targetBucket + 1, so the bucket must be at least 1
            // and below the last index. Any indexing exception here reaches Update's catch and
            // fails the setup.
            for( int i = m_targetBucket - ADJACENT_BUCKETS; i <= m_targetBucket + ADJACENT_BUCKETS; i++ )
            {
                m_fftTargetSum[ m_iTest ] += m_fftMagPts[ i ];
            }
            m_iterRemaining--;
            if( m_iterRemaining == 0 )
            {
                m_logger.LogDebug( $"Accuracy Enhancement Phase: {m_accEnhPhase.Value}" );
                m_logger.LogDebug( $"FFT Target Sum: {m_fftTargetSum[ m_iTest ]}" );

                m_iTest++;
                // After the last test no capture is started, so Update calls ProcessPhaseTuneData
                // in the same tick.
                if( m_iTest == m_numTests )
                {
                    // Move to parabolic approximation
                    m_stateComplete = true;
                    return;
                }

                // The next phase is computed from the drive's current Value, so this assumes Value
                // already reflects the previous request.
                m_accEnhPhase.ValueSetRequest( (int)( m_accEnhPhase.Value + m_testValIncr ) );
                m_iterRemaining = NUM_VAL_ITERATIONS;
            }
            // Reached both mid-value and after a step, so every value gets its two captures.
            TriggerScope();
        }

        /// <summary>
        /// Update's state switch stays paused until DataAcq_BufferFull clears m_waitForScope.
        /// </summary>
        private void TriggerScope()
        {
            m_waitForScope = true;
            m_dataAcqTask = m_scope.StartDataAcqTask( m_captureTime, m_taskReadyToTrigger, false );
        }

        /// <summary>
        /// Picks the phase with the lowest score and refines it by fitting a parabola through that
        /// point and its two neighbours. It then writes the interpolated phase to the drive.
        /// </summary>
        private void ProcessPhaseTuneData()
        {
            int minPhaseIdx = 0;
            double vertex;

            // Strict less-than keeps the earliest index on ties, so the left neighbour of the
            // minimum is strictly larger than the minimum.
            for( int i = 1; i < m_fftTargetSum.Length; i++ )
            {
                if( m_fftTargetSum[ i ] < m_fftTargetSum[ minPhaseIdx ] )
                {
                    minPhaseIdx = i;
                }
            }

            // The fit needs both neighbours, so a minimum at either end of the sweep uses its own
            // value with no offset.
            if( minPhaseIdx > 0 && minPhaseIdx < m_fftTargetSum.Length - 1 )
            {
                double slopeNum = m_fftTargetSum[ minPhaseIdx - 1 ] - m_fftTargetSum[ minPhaseIdx + 1 ];
                double slopeDen = m_fftTargetSum[ minPhaseIdx - 1 ] + m_fftTargetSum[ minPhaseIdx + 1 ] - 2 * m_fftTargetSum[ minPhaseIdx ];
                // The denominator is positive here, so the offset lies between -0.5 and 0.5 steps.
                // Scores 5, 3, 4 give 0.5 * 1 / 3, about 0.167.
                vertex = 0.5 * slopeNum / slopeDen;
            }
            else
            {
                vertex = 0;
            }

            // Coarse example: start 0, step 8533, index 2 and vertex 0.167 give (int)(8533 *
            // 2.167), about 18488.
            m_accEnhPhase.ValueSetRequest( (int)( m_testValStart + m_testValIncr * ( minPhaseIdx + vertex ) ) );
            m_logger.LogDebug( $"Accuracy Enhancement Phase: {m_accEnhPhase.Value}" );
        }

        /// <summary>
        /// The amplitude search always starts by measuring amplitude 0 as the baseline.
        /// </summary>
        private void SetupAmplitudeTuning()
        {
            m_curFftVal = 0;
            m_amplHigh = m_amplLow = m_amplMin = -1;
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_accEnhAmpl.ValueSetRequest( 0 );
            TriggerScope();
        }

        /// <summary>
        /// After two captures it scores the current amplitude, updates the best value and its
        /// bracket, and picks the next amplitude. Example without micro-loop, with scores in
        /// brackets: 0(10), 4(8), 8(9), 6(7.5), 7(7.8), 5(7.7). It then stops at 6 because 7 - 6
        /// &lt;= 1.
        /// </summary>
        private void PerformAmplitudeTuning()
        {
            for( int i = m_targetBucket - ADJACENT_BUCKETS; i <= m_targetBucket + ADJACENT_BUCKETS; i++ )
            {
                m_curFftVal += m_fftMagPts[ i ];
            }
            m_iterRemaining--;
            if( m_iterRemaining == 0 )
            {
                int curAmpl = m_accEnhAmpl.Value;

                //The zero amplitude isn't precisely zero, but it IS the lowest
                //amplitude that we can actually set, (actually, it IS zero.)
                if( curAmpl == 0 )
                {
                    // The zero score seeds both the best value and the lower bound of the bracket.
                    m_amplMin = 0;
                    m_amplMinFftVal = m_curFftVal;
                    m_amplLow = m_amplMin;
                }
                else if( m_curFftVal < m_amplMinFftVal )
                {
                    // A new best above the old best moves the lower bound up to the old best; a
                    // new best below it moves the upper bound down.
                    if( curAmpl > m_amplMin )
                    {
                        m_amplLow = m_amplMin;
                        m_amplMin = curAmpl;
                        m_amplMinFftVal = m_curFftVal;
                    }
                    else
                    {
                        m_amplHigh = m_amplMin;
                        m_amplMin = curAmpl;
                        m_amplMinFftVal = m_curFftVal;
                    }
                }
                else if( curAmpl > m_amplMin )
                {
                    m_amplHigh = curAmpl;
                }
                else
                {
                    m_amplLow = curAmpl;
                }

                int newAmpl;
                if( curAmpl == 0 )
                {
                    if( IsMicroLoop )
                    {
                        newAmpl = 32;
                    }
                    else
                    {
                        newAmpl = 4;
                    }
                }
                else if( m_amplHigh < 0 )
                {
                    // No amplitude has scored worse yet, so the search keeps doubling: 4, 8, 16
                    // and so on.
                    newAmpl = curAmpl * 2;
                }
                else if( ( ( m_amplHigh - m_amplMin ) >= ( m_amplMin - m_amplLow ) ) )
                {
                    // The search ends only when the upper gap is the wider one and is at most 1,
                    // and the best amplitude is written back.
                    if( m_amplHigh - m_amplMin <= 1 )
                    {
                        m_stateComplete = true;
                        newAmpl = m_amplMin;
                    }
                    else
                    {
                        newAmpl = ( m_amplHigh + m_amplMin ) / 2;
                    }
                }
                else
                {
                    newAmpl = ( m_amplMin + m_amplLow ) / 2;
                }
                m_accEnhAmpl.ValueSetRequest( newAmpl );
                m_logger.LogDebug( $"Accuracy Enhancement Amplitude: {m_accEnhAmpl.Value}" );
                m_iterRemaining = NUM_VAL_ITERATIONS;
                m_curFftVal = 0;
            }
            // Runs even after the search completes, so Cleanup waits for one more capture before
            // it runs.
            TriggerScope();
        }

        /// <summary>
        /// One tick of the setup. It fails on drive shutdown, then hands a finished capture to
        /// DataAcq_BufferFull, then runs the current state's step under m_updateLock. Any exception
        /// from these steps ends the setup through FailSetup.
        /// </summary>
        private void Update(MessageBoxCreator msgBoxCreator)
        {
            try
            {
                if( IsDriveShutDown() )
                {
                    FailSetup( "Drive is in a Shutdown State.",msgBoxCreator );
                    return;
                }

                // Check if data acq task is done. If so, trigger FFT work
                if( m_dataAcqTask?.IsCompleted == true )
                {
                    // A completed task can still return null, and that is treated as a failure,
                    // not as an empty capture.
                    var result = m_dataAcqTask?.Result;
                    if( result == null )
                    {
                        FailSetup( "Data acquisition task did not return datapoints", msgBoxCreator );
                        return;
                    }
                    DataAcq_BufferFull( result );
                }

                m_node.Motion.VelCommanded.Refresh();

                // The state step runs only when no capture is pending, so each Perform method sees
                // exactly one new FFT.
                lock( m_updateLock )
                if( !m_waitForScope )
                {
                    switch( m_runState )
                    {
                    case AccEnhStates.Idle:
                        // Do nothing
                        break;

                    case AccEnhStates.Enabling:
                        if( m_node.Status.IsReady() )
                        {
                            StartMotion();
                            SetRunState( AccEnhStates.StartingMotion );
                            m_stateTimer.Restart();
                        }
                        break;

                    case AccEnhStates.StartingMotion:
                        // Continue once at velocity or after the move timeout
                        if( m_atVelocity.Value != 0 || m_stateTimer.Elapsed.TotalMilliseconds >= MOVE_DONE_TIMEOUT )
                        {
                            m_stateComplete = false;
                            SetupCoarsePhaseTuning();
                            SetRunState( AccEnhStates.TunePhaseCoarse );
                            m_stateTimer.Reset();
                        }
                        break;

                    // Coarse and fine sweeps share PerformPhaseTuning; only the setup method
                    // called on completion differs.
                    case AccEnhStates.TunePhaseCoarse:
                        PerformPhaseTuning();
                        if( m_stateComplete )
                        {
                            ProcessPhaseTuneData();
                            m_stateComplete = false;
                            SetupFinePhaseTuning();
                            SetRunState( AccEnhStates.TunePhaseFine );
                        }
                        break;

                    case AccEnhStates.TunePhaseFine:
                        PerformPhaseTuning();
                        if( m_stateComplete )
                        {
                            ProcessPhaseTuneData();
                            m_stateComplete = false;
                            SetupAmplitudeTuning();
                            SetRunState( AccEnhStates.TuneAmplitude );
                        }
                        break;

                    case AccEnhStates.TuneAmplitude:
                        PerformAmplitudeTuning();
                        if( m_stateComplete )
                        {
                            m_stateComplete = false;
                            // Pass is set before Cleanup, so AbortSetup has no effect while
                            // Cleanup waits for its last capture.
                            SetupResult = AccEnhResults.Pass;
                            SetRunState( AccEnhStates.Cleanup );
                        }
                        break;

                    case AccEnhStates.Cleanup:

                        // Reads back the values the drive accepted, so the limit check below uses
                        // the drive's real amplitude.
                        m_accEnhAmpl.Refresh();
                        m_accEnhPhase.Refresh();
                        m_logger.LogDebug( $"Accuracy Enhancement Amplitude: {m_accEnhAmpl.Value}" );
                        m_logger.LogDebug( $"Accuracy Enhancement Phase: {m_accEnhPhase.Value}" );
                        // An amplitude above 12 fails the run with "Run-out too high", even though
                        // the search found it.
                        if( m_accEnhAmpl.Value > MAX_AMPLITUDE )
                        {
                            LastErrString = "Run-out too high";
                            SetupResult = AccEnhResults.Fail; 
                        }
                        RestoreScopeState();
                        m_disableCommand.Execute();
                        SetRunState( AccEnhStates.Idle );
                        m_setupComplete.Invoke( this, EventArgs.Empty );
                        break;
                    }
                }
                return;
            }
            catch( Exception ex )
            {
                FailSetup( "Accuracy Enhancement setup failed: " + ex.Message, msgBoxCreator );
                return;
            }
        }

        /// <summary>
        /// Refuses to start without write access to both tuning parameters or while a previous loop
        /// is still running. Otherwise it clears stop, shutdown, exception and alert states,
        /// requests enable and starts the polling loop.
        /// </summary>
        public void StartSetup(MessageBoxCreator msgBoxCreator)
        {
            if( !m_accEnhAmpl.WriteAccess || !m_accEnhPhase.WriteAccess )
            {
                msgBoxCreator( new MessageBoxParamGroup(
                    "Drive must have access to Accuracy Enhancement Amplitude and Phase parameters before Accuracy Enhancement can be started.",
                    "Accuracy Enhancement"
                ) );
                return;
            }

            // A null task, such as before the first run, lets setup start.
            if( m_setupTask?.IsCompleted == false )
            {
                msgBoxCreator(new MessageBoxParamGroup(
                    "Accuracy Enhancement is already running.", 
                    "Accuracy Enhancement"
                ));
                return;
            }

            m_node.Motion.NodeStopClear();
            m_shutdownClear.Execute();
            m_exceptionsClear.Execute();
            m_alertsClear.Execute();
            m_enableCommand.Execute();

            // Taken before ChangeMonState below, so RestoreScopeState puts back the user's
            // settings and not the tuning channel.
            SaveScopeState();
            // With a sample-rate value of 8000: 512 / 125 = 4.096, and 4.096 * 2000 + 1 = 8193.
            m_captureTime = (int)( ( TARGET_DATA_POINTS / ( 1.0 / m_sampleRate.Value * 1E6 ) ) * 2 * 1000 + 1 );

            // Channel 0 becomes the signal analysed; DataAcq_BufferFull reads index 0 of each
            // point.
            m_scope.ChangeMonState( 0, ScopeVariablesEnum.VoltsD, 100, 0 );
            m_waitForScope = false;
            m_dataAcqTask = null;
            LastErrString = string.Empty;
            SetupResult = AccEnhResults.Running;
            // The state must leave Idle before the loop starts, because RunAccEnhTask exits as
            // soon as it sees Idle.
            SetRunState( AccEnhStates.Enabling );

            m_setupTask = RunAccEnhTask( msgBoxCreator );
        }

        /// <summary>
        /// Cancels only while SetupResult is Running. It restores the scope, disables the drive and
        /// writes -1 to both tuning parameters. The log line is written even when nothing was
        /// cancelled.
        /// </summary>
        public void AbortSetup()
        {
            lock( m_updateLock )
            if( SetupResult == AccEnhResults.Running )
            {
                RestoreScopeState();
                m_disableCommand.Execute();
                SetupResult = AccEnhResults.Cancelled;
                SetRunState( AccEnhStates.Idle );
                m_accEnhAmpl.ValueSetRequest( -1 );
                m_accEnhPhase.ValueSetRequest( -1 );
            }
            m_logger.LogInformation("Accuracy Enhancement setup aborted");
        }

        /// <summary>
        /// Called from the background loop, so the message box delegate runs on that thread.
        /// Setting Idle first ends the polling loop after the current tick.
        /// </summary>
        private void FailSetup( string errString, MessageBoxCreator msgBoxCreator)
        {
            SetRunState( AccEnhStates.Idle );
            SetupResult = AccEnhResults.Fail;
            LastErrString = errString;
            m_setupComplete.Invoke( this, EventArgs.Empty );
            m_disableCommand.Execute();
            RestoreScopeState();
            m_accEnhAmpl.ValueSetRequest( -2 );
            m_logger.LogError(LastErrString??"");

            // The message box is shown last, after the drive is disabled and the scope is
            // restored.
            msgBoxCreator( new MessageBoxParamGroup( errString, "Accuracy Enhancement" ) );
        }

        /// <summary>
        /// Refreshes the monitor parameters first so the saved values are the drive's current ones,
        /// not cached ones.
        /// </summary>
        private void SaveScopeState()
        {
            m_monVar.Refresh();
            m_monAmpl.Refresh();
            m_monFilter.Refresh();
            m_prevMonVar = m_monVar.Value;
            m_prevMonAmpl = m_monAmpl.Value;
            m_prevMonFilter = m_monFilter.Value;
            m_prevAcqMode = m_scope.AcquisitionMode;
        }

        /// <summary>
        /// Reapplies the saved monitor variable, gain and filter, then runs acquisition only if
        /// something still listens for data points.
        /// </summary>
        private void RestoreScopeState()
        {
            m_scope.ChangeMonState( 0, (ScopeVariablesEnum)m_prevMonVar, m_prevMonAmpl, m_prevMonFilter );
            m_scope.AcquisitionMode = m_prevAcqMode;

            if( m_scope.DataPointEventHasHandlers )
                m_scope.StartDataAcquisition();
            else
                m_scope.StopDataAcquisition();
        }

        /// <summary>
        /// Recomputes the FFT maximum frequency from the scope's current sample time.
        /// </summary>
        private void DataAcq_AcqModeChanged( object sender, EventArgs args )
        {
            m_scopeFftMaxFreq = 1000.0 / m_scope.SampleTimeMs;
        }

        /// <summary>
        /// Turns a finished capture into FFT magnitudes and updates the time, FFT and target-band
        /// plots. It also recomputes m_targetBucket, which the next Perform call uses.
        /// </summary>
        private void DataAcq_BufferFull(List< IDataAcqPoint > result)
        {
            m_varPts = result;
            m_waitForScope = false;
            // Magnitudes of channel 0 over indices 0 to Count - 1; an empty capture gives an empty
            // array.
            m_fftMagPts = ( m_varPts.Count > 0 ) ? FFT.CalcMagnitude( m_varPts.Select( x => x[ 0 ] ).ToList(), 0, (uint)( m_varPts.Count - 1 ) ) : new double[0];
            // The magnitude list is passed as the sender and the maximum frequency as the
            // argument.
            m_fftComplete.Invoke( m_fftMagPts, m_scopeFftMaxFreq );
            m_dataAcqTask = null;

            //Update scope:
            var curData = m_varPts;
            var curTs = m_scope.SampleTimeMs;
            // Time plot: x is sample index times SampleTimeMs, with a fixed y range of -1 to 1.
            var xyDataSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries< double, double >();
            for( int i = 0; i < curData.Count; i++ )
                xyDataSeries.Append( i * curTs, curData[ i ][ 0 ] );
            m_updateScopeDataPlotEvent.Invoke( this, new ScopeDataEventArgs( new LineSettings[] { new LineSettings( xyDataSeries ) }, new SciChart.Data.Model.DoubleRange( -1, 1 ) ) );

            var fftDataList = m_fftMagPts;
            double sampleRate = 1000 / m_scope.SampleTimeMs;

            int fftCount = fftDataList.Count();

            // Width of one FFT bin: 8000 Hz over 512 bins gives 15.625.
            var dT = Math.Abs( sampleRate / fftCount );

            xyDataSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries< double, double >();
            // Plots bins 1 to fftCount / 2 - 1, leaving out bin 0 and the upper half.
            for( int i = 1; i < fftCount / 2; i++ )
            {
                xyDataSeries.Append( i * dT, fftDataList[ i ] );
                MaxY = Math.Max( MaxY, fftDataList[ i ] );
            }
            LineSettings[] series = { new LineSettings( xyDataSeries ) };
            m_updateFftDataPlotEvent.Invoke( this, new ScopeDataEventArgs( series, new SciChart.Data.Model.DoubleRange( 0, MaxY ) ) );

            // Truncates: TargetFreq 40 with a bin width of 15.625 gives bin 2.
            m_targetBucket = (int)( TargetFreq / dT );
            var target = m_targetBucket;

            xyDataSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries< double, double >();
            // Plots the same three bins that the Perform methods sum.
            for( int i = m_targetBucket - ADJACENT_BUCKETS; i <= m_targetBucket + ADJACENT_BUCKETS; i++ )
            {
                xyDataSeries.Append( i * dT, fftDataList[ i ] );
            }
            //The targeted frequency scale is kept the same as the whole FFT:
            m_updateFftTargetDataPlotEvent.Invoke( this, new ScopeDataEventArgs( new LineSettings[] { new LineSettings( xyDataSeries ) }, new SciChart.Data.Model.DoubleRange( 0, MaxY ) ) );

            m_logger.LogDebug( $"Captured {m_varPts.Count} points." );
        }

        /// <summary>
        /// Keeps TargetFreq equal to |velocity| / resolution, refreshing the resolution first. A
        /// zero resolution leaves TargetFreq and the event unchanged.
        /// </summary>
        private void CmdVel_ValueChanged( object sender, double newCmdVel )
        {
            m_encRes.Refresh();
            if( m_encRes.Value != 0 )
            {
                TargetFreq = Math.Abs(newCmdVel) / m_encRes.Value;
                m_targetFreqChanged.Invoke( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// The same calculation driven by a new resolution, reading the latest commanded velocity.
        /// </summary>
        private void EncRes_ValueChanged( object sender, int newEncRes )
        {
            m_cmdVel.Refresh();
            if( newEncRes != 0 )
            {
                TargetFreq = Math.Abs( m_cmdVel.Value ) / newEncRes;
                m_targetFreqChanged.Invoke( this, EventArgs.Empty );
            }
        }

        private bool IsMicroLoop => m_hwPlatform == cliMNOptionReg._hwPlatforms.MicroIP53;

        /// <summary>
        /// Polls Update on a thread-pool task. The loop ends only when some path sets Idle:
        /// Cleanup, FailSetup or AbortSetup.
        /// </summary>
        private Task RunAccEnhTask(MessageBoxCreator msgBoxCreator )
        {
            return Task.Run( async () =>
            {
                while( m_runState != AccEnhStates.Idle )
                {
                    Update(msgBoxCreator);
                    await Task.Delay(10);
                }
            } );
        }

        #endregion Public methods

        #region IDisposable methods

        /// <summary>
        /// Resumes or stops scope acquisition depending on whether data-point handlers remain, then
        /// releases the events and commands. It does not put back the saved monitor settings.
        /// </summary>
        public void Dispose()
        {
            if( m_scope.DataPointEventHasHandlers )
                m_scope.StartDataAcquisition();
            else
                m_scope.StopDataAcquisition();

            m_initialMoveComplete.Dispose();
            m_runningStateChanged.Dispose();
            m_setupComplete.Dispose();
            m_fftComplete.Dispose();
            m_targetFreqChanged.Dispose();

            m_enableCommand.Dispose();
            m_disableCommand.Dispose();
            m_shutdownClear.Dispose();
            m_exceptionsClear.Dispose();
            m_alertsClear.Dispose();
        }

        #endregion IDisposable methods
    }
}
