/*
 * Spins the motor at a constant velocity, repeatedly captures a scope trace, and uses its FFT
 * magnitude to find the phase and then the amplitude that minimize the spectrum around the
 * rotation frequency. StartSetup enables the drive, reroutes scope channel 0 and starts a
 * background loop that calls Update every 10 ms until the state returns to Idle. Each capture sets
 * m_waitForScope, and Update waits until DataAcq_BufferFull has turned the finished capture into
 * FFT bins and a target bucket. Only then does the current state consume them. Pass, fail and
 * abort all restore the saved scope settings and disable the drive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DataAcquisition;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Logging;
using Syraren.Utilities.SignalProcessing;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using System.Windows;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    /// <summary>
    /// An instance is built only when every required parameter, field and command exists; otherwise
    /// the constructor throws. One instance tunes one node and refuses a second concurrent run
    /// through m_setupTask.
    /// </summary>
    public class AccuracyEnhancementSetup : ITuningSetup, IDisposable
    {
        #region Private Constants
        /// <summary>
        /// Upper bound, in milliseconds of m_stateTimer, on waiting in StartingMotion for the
        /// at-velocity flag; once it passes, tuning starts anyway.
        /// </summary>
        const int MOVE_DONE_TIMEOUT = 5000;         // ms
        /// <summary>
        /// Used as the coarse-sweep amplitude on nodes that are not micro-loop; on micro-loop nodes
        /// it is a divisor in the scaled amplitude formula of SetupCoarsePhaseTuning.
        /// </summary>
        const int INIT_ACC_ENH_AMPL = 40;
        /// <summary>
        /// With the 51200 range used on the listed nodes, integer division gives a coarse step of
        /// 51200 / 6 = 8533.
        /// </summary>
        const int NUM_COARSE_PHASE_VALS = 6;                 // phase values to test over full range
        /// <summary>
        /// The fine step is the coarse step * 2 / 8, a quarter of it, e.g. 8533 becomes 2133.25.
        /// </summary>
        const int NUM_FINE_PHASE_VALS = 8;                  // phase values to test between 2 coarse values
        /// <summary>
        /// Cleanup marks the run as failed when the final amplitude parameter exceeds this.
        /// </summary>
        const int MAX_AMPLITUDE = 12;
        /// <summary>
        /// Each tested phase or amplitude gets this many captures, whose bucket sums are added
        /// before the setting changes, so each setting costs two capture times.
        /// </summary>
        const int NUM_VAL_ITERATIONS = 2;                   // iterations per StrokeLen for amplitude searches
        /// <summary>
        /// Also sets the capture time in StartSetup and the velocity quantum in StartMotion through
        /// the 511 intervals between these points.
        /// </summary>
        const int TARGET_DATA_POINTS = 512;                 // acquire points for data collection
        /// <summary>
        /// With 1, each capture contributes bins targetBucket-1, targetBucket and targetBucket+1,
        /// indexed directly into m_fftMagPts; an index outside that list throws, and Update turns
        /// the exception into a failed setup.
        /// </summary>
        const int ADJACENT_BUCKETS = 1;                     // additional +/- buckets to use for amplitude and phase calculations
        #endregion

        #region Private Variables

        #region Node and Parameter References

        /// <summary>
        /// Drive handle used for motion commands, the readiness check and the node identity.
        /// </summary>
        private readonly cliINode m_node;
        private readonly IParameterTable m_paramTable;

        private readonly ISwScope m_scope;
        private readonly ICommandFactory m_commandFactory;

        /// <summary>
        /// Read once in the constructor; it selects the micro-loop branches and the 51200-count
        /// phase range.
        /// </summary>
        private readonly cliNodeIds m_nodeID;

        /// <summary>
        /// Pending scope capture; Update polls it every pass and hands a completed result to
        /// DataAcq_BufferFull, which sets it back to null.
        /// </summary>
        private Task<List<IDataAcqPoint>?>? m_dataAcqTask;
        /// <summary>
        /// Handed to every StartDataAcqTask call made by TriggerScope.
        /// </summary>
        private readonly IProgress<bool> m_taskReadyToTrigger;

        /// <summary>
        /// Counts used to turn a velocity into a rotation frequency; on stepper P-E and DS nodes
        /// without a resolution parameter it holds the encoder density parameter instead.
        /// </summary>
        private readonly IParameter<int> m_encRes;
        private readonly IParameter<double> m_cmdVel;
        private readonly IParameter<double> m_accelLimit;
        private readonly IParameter<int> m_accEnhAmpl;
        private readonly IParameter<int> m_accEnhPhase;
        private readonly IParameter<int> m_encoderDensity;
        private readonly IParameter<double> m_sampleRate;
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameter<double> m_motorKe;
        private readonly IParameter<double> m_busAtEnable;
        /// <summary>
        /// Optional: null when the node has no recommended-velocity parameter, and StartMotion then
        /// skips that speed cap.
        /// </summary>
        private readonly IParameter<double> m_mlRecSpeedLimit;
        private readonly IParameter<int> m_poles;
        

        //use an indirect pass to the scope monvar parameter
        private readonly IParameter<ushort> m_monVar;
        /// <summary>
        /// Together with m_monVar and m_monFilter, these are the channel-0 monitor settings that
        /// StartSetup overwrites and RestoreScopeState writes back.
        /// </summary>
        private readonly IParameter<double> m_monAmpl;
        private readonly IParameter<double> m_monFilter;
        /// <summary>
        /// ClearLastMove refreshes this register to update the AtTargetVel field it then reads.
        /// </summary>
        private readonly IBitFieldParam m_statusAttnRiseReg;
        /// <summary>
        /// IsDriveShutdown compares it against the any-reason shutdown value.
        /// </summary>
        private readonly IParamField m_shutdownState;
        /// <summary>
        /// Feeds the one-shot AtTargetVelocity latch, and the StartingMotion state also reads it
        /// directly.
        /// </summary>
        private readonly IParamField m_atVelocity;
        /// <summary>
        /// Stays null when neither the AlertPresent nor the MotionBlocked status field exists;
        /// IsDriveShutdown then checks only the shutdown state.
        /// </summary>
        private readonly IParamField m_alertPresentField;

        //to restore scope state after AccEnh is done
        private ushort m_prevMonVar;
        /// <summary>
        /// These snapshots are taken by SaveScopeState, both at construction and at each
        /// StartSetup, and written back by RestoreScopeState.
        /// </summary>
        private double m_prevMonAmpl;
        private double m_prevMonFilter;
        /// <summary>
        /// Mode to return to after StartMotion switches the scope to direct mode.
        /// </summary>
        private AcqMode m_prevAcqMode;

        #endregion

        #region Setup Variables

        //flag to transition to next state when true
        private bool m_stateComplete;

        // # of times that "set input to 0" is repeated
        private int m_iterRemaining;

        //which fft bucket contains the bulk of the fft content (typically target freq, but will adjust up with higher amplitude)
        private int m_targetBucket;

        //used to calc fft when setting amplitude to zero, since going the run out error is at the target freq, 
        //however when amplitude is not zero, it spreads out a bit.
        private double[] m_fftTargetSum;

        //is scope currently waiting for trigger? 
        private bool m_waitForScope;

        //the setup state
        private AccEnhStates m_runState;

        // what the phase value starts at when we first try them
        private double m_testValStart;

        // how muc the phase value changes with each update
        private double m_testValIncr;

        // which iteration of amplitude/phase we're trying
        private int m_iTest;

        // how many amplitude/phase vals we're testing
        private int m_numTests;

        // magnitude of the fft of the data collected from the scope
        private double m_curFftVal;

        // holds amplitude values while searching for best value
        private int m_amplLow;                              // amplitude at minimum FFT value
        private int m_amplHigh;                             // amplitude above AmplMin
        private int m_amplMin;                              // amplitude that returns the lowest FFT value
        /// <summary>
        /// Compared against m_curFftVal, which is also a sum of three buckets over two captures, so
        /// both values are on the same scale.
        /// </summary>
        private double m_amplMinFftVal;                     // lowest FFT value found so far

        //magnitudes of the fft from variable sent from drive (PE)
        private IList<double> m_fftMagPts;

        //max frequency of fft from scope
        private double m_scopeFftMaxFreq;

        // data points from most recent run of AccEnh
        private IList<IDataAcqPoint> m_varPts;

        /// <summary>
        /// Capture length in milliseconds passed to each StartDataAcqTask; StartSetup derives it
        /// from the planner period.
        /// </summary>
        private int m_captureTime;

        /// <summary>
        /// Background loop from RunAccEnhTask; while it has not completed, StartSetup refuses to
        /// start again.
        /// </summary>
        private Task? m_setupTask;

        //_atTargetVelocity is set to false whenever read, so we need to latch it internally
        private bool m_atTargetVelocity;

        /// <summary>
        /// Makes Dispose perform its cleanup only once.
        /// </summary>
        private bool m_disposed;
        #endregion

        #region Commands

        private readonly INodeCommand m_enableCommand;          //!< clear enable request
        private readonly INodeCommand m_disableCommand;         //!< set enable request to off (cancel)
        private readonly INodeCommand m_shutdownClear;          //!< clear shutdown status
        private readonly INodeCommand m_exceptionsClear;        //!< clear latched exceptions
        private readonly INodeCommand m_alertsClear;            //!<clear alerts status

        // events
        private readonly WeakEvent<EventArgs> m_initialMoveComplete = new WeakEvent<EventArgs>();       // USED INTERNALLY ONLY TO START UPDATE LOOP RUNNING
        /// <summary>
        /// Raised by SetRunState only when the state actually changes.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_runningStateChanged = new WeakEvent<EventArgs>();       // runningState changed event
        /// <summary>
        /// Raised when a run ends, from FailSetup and from the Cleanup state; an abort does not
        /// raise it.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_setupComplete = new WeakEvent<EventArgs>();             // need to notify that setup is complete
        /// <summary>
        /// Invoked with the magnitude list as sender and the scope's maximum FFT frequency as the
        /// argument.
        /// </summary>
        private readonly WeakEvent<double> m_fftComplete = new WeakEvent<double>();
        private readonly WeakEvent<EventArgs> m_targetFreqChanged = new WeakEvent<EventArgs>();         // target freq changed event

        //stopwatch to watch for timeouts
        private readonly Stopwatch m_stateTimer = new Stopwatch();

        // for thread safety
        private readonly object m_atVelocityLock = new object();
        private readonly object m_runStateLock = new object();
        private bool m_abortRequested;
        #endregion

        #region Scope Plot Fields
       
        /// <summary>
        /// Time-domain trace of channel 0, plotted against index times sample time in ms, with a
        /// fixed y range of -1 to 1.
        /// </summary>
        private readonly WeakEvent<ScopeDataEventArgs> m_updateScopeDataPlotEvent = new WeakEvent<ScopeDataEventArgs>();
        /// <summary>
        /// Spectrum from bin 1 up to half the bin count, with a y range of 0 to MaxY.
        /// </summary>
        private readonly WeakEvent<ScopeDataEventArgs> m_updateFftDataPlotEvent = new WeakEvent<ScopeDataEventArgs>();
        /// <summary>
        /// Only the three bins around the target bucket, on the same 0 to MaxY scale.
        /// </summary>
        private readonly WeakEvent<ScopeDataEventArgs> m_updateFftTargetDataPlotEvent = new WeakEvent<ScopeDataEventArgs>();
        #endregion

        //max y used for ffts
        public double MaxY { get; set; } = DEFAULT_MAX_Y;
        /// <summary>
        /// MaxY starts here and DataAcq_BufferFull only ever raises it, so one large spectrum keeps
        /// later plots scaled to it until a caller resets the property.
        /// </summary>
        public  const double DEFAULT_MAX_Y = 1e-3;

        #endregion

        #region Constructors

        //!
        //! \brief Create a new instance of AccEnhSetup object
        //!
        //! This constructor will query the node for all AccEnh-specific parameters
        //!
        //! \param[in] node        Reference to Ex node
        //! \param[in] paramTable  Reference to node's parameter collection.  This object still owns the params and must dispose them.
        //! \param[in] scope       Reference to the scope used for data collection
        //! \param[in] cmdFactory  Reference to node command factory (used to create commands)
        //!
        public AccuracyEnhancementSetup(cliINode node, IParameterTable paramTable, ISwScope scope, ICommandFactory commandFactory)
        {
            // set reference parameters to private class vars
            m_node = node;
            // The parameter table keeps ownership of every parameter fetched below, and Dispose
            // here never disposes them.
            m_paramTable = paramTable;
            m_commandFactory = commandFactory;

            m_nodeID = m_node.Info.Ex.NodeID;

            m_taskReadyToTrigger = new Progress<bool>();

            // fill in parameter pointers to member variables
            m_paramTable.TryGetParam(ParameterKeys.EncoderResolution, out IParameter<int>? encRes);

            /////For ClearPath-SC nodes
            if ((m_node.Info.NodeType() == cliIInfo._nodeTypes.CLEARPATH_SC) || ((m_node.Info.NodeType() == cliIInfo._nodeTypes.CLEARPATH_SC_ADV)))
            {
                // Use the encoder density when no encoder resolution is available
                if (encRes == null)
                {
                    // A missing resolution falls back to encoder density only on ClearPath-SC and
                    // ClearPath-SC advanced nodes; on other nodes it makes the check below throw.
                    m_paramTable.TryGetParam(ParameterKeys.EncoderDensity, out encRes);
                }
            }

            // Optional parameter, so its lookup result is left out of the required-parameter
            // check.
            m_paramTable.TryGetParam(ParameterKeys.MlRecSpeedLimit, out m_mlRecSpeedLimit);

            // get command objects out of command service
            INodeCommand? enableCommand = m_commandFactory.TryGetCommand(CommandKey.EnableRequestSet);
            INodeCommand? disableCommand = m_commandFactory.TryGetCommand(CommandKey.EnableRequestClear);
            INodeCommand? shutdownClear = m_commandFactory.TryGetCommand(CommandKey.StopStatusClear);
            INodeCommand? exceptionsClear = m_commandFactory.TryGetCommand(CommandKey.ExceptionsClear);
            INodeCommand? alertsClear = m_commandFactory.TryGetCommand(CommandKey.AlertsClear);
            // AlertPresent is tried first and MotionBlocked second; if both are absent, the field
            // stays null.
            if (!m_paramTable.TryGetField(ParameterKeys.Status1Rt, "AlertPresent", out m_alertPresentField))
            {
                m_paramTable.TryGetField(ParameterKeys.Status1Rt, "MotionBlocked", out m_alertPresentField);
            }
            // check for NULL before setting class variables to retrieved values
            if (scope != null &&
                enableCommand != null &&
                disableCommand != null &&
                shutdownClear != null &&
                exceptionsClear != null &&
                alertsClear != null &&
                encRes != null &&
                m_paramTable.TryGetParam(ParameterKeys.VelocityCmd, out IParameter<double>? cmdVel) && // velocity command (RPM)
                m_paramTable.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double>? accelLimit) && // acceleration limit (RPS/SEC)
                m_paramTable.TryGetParam(ParameterKeys.AccEnhAmpl, out IParameter<int>? accEnhAmpl) && // accuracy enhancement amplitude parameter
                m_paramTable.TryGetParam(ParameterKeys.AccEnhPhase, out IParameter<int>? accEnhPhase) && // accuracy enhancement phase parameter
                m_paramTable.TryGetParam(ParameterKeys.EncoderDensity, out IParameter<int>? encoderDensity) &&  // mBlanket only
                m_paramTable.TryGetParam(ParameterKeys.SampleRate, out IParameter<double>? sampleRate) && // sample rate parameter
                m_paramTable.TryGetParam(ParameterKeys.SpeedLimit, out IParameter<double>? speedLimit) && // speed limit parameter
                m_paramTable.TryGetParam(ParameterKeys.MotorKe, out IParameter<double>? motorKe) && // motor KE parameter
                m_paramTable.TryGetParam(ParameterKeys.BusAtEnable, out IParameter<double>? busAtEnable) && // bus voltage at enable parameter
                m_paramTable.TryGetParam(ParameterKeys.Poles, out IParameter<int>? poles) && // motor POLES... can be 0?
                m_paramTable.TryGetParam(ParameterKeys.MonitorVariable, out IParameter<ushort>? monVar) && // select scope variable
                m_paramTable.TryGetParam(ParameterKeys.MonitorAmplitude, out IParameter<double>? monAmpl) && // select scope variable
                m_paramTable.TryGetParam(ParameterKeys.MonitorFiltered, out IParameter<double>? monFilter) && // select scope variable
                m_paramTable.TryGetBitFieldParam(ParameterKeys.Status1AttnRise, out IBitFieldParam? statusAttnRiseReg) && // at target vel
                m_paramTable.TryGetField(ParameterKeys.Status1Rt, "ShutdownState", out IParamField? shutdownState) && // shut down state mBlanket only
                m_paramTable.TryGetField(ParameterKeys.Status1AttnRise, "AtTargetVel", out IParamField? atVelocity)) // at velocity in velocity control mBlanket only
            {
                // Reached only when every item above was found, which lets the readonly members be
                // non-null from here on.
                m_scope = scope;
                m_enableCommand = enableCommand;
                m_disableCommand = disableCommand;
                m_shutdownClear = shutdownClear;
                m_exceptionsClear = exceptionsClear;
                m_alertsClear = alertsClear;

                m_encRes = encRes;
                m_cmdVel = cmdVel;
                m_accelLimit = accelLimit;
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
                // Any missing item aborts construction, so no instance exists with partly filled
                // references.
                throw new InvalidOperationException("Error initializing AccuracyEnhancementSetup: Node Parameter or Command missing.");
            }

            // Highest scope FFT frequency in Hz, e.g. a 0.2 ms sample time gives 1000 / 0.2 =
            // 5000.
            m_scopeFftMaxFreq = 1000 / m_scope.SampleTimeMs;

            //initialze setup state
            SetRunState(AccEnhStates.Idle);
            // Pass is only the starting value; StartSetup sets Running.
            SetupResult = AccEnhResults.Pass;
            LastErrString = string.Empty;

            //setup parameters to run algorithm (will be set before each *use*)
            m_fftTargetSum = Array.Empty<double>();
            m_fftMagPts = new List<double>();

            m_curFftVal = 0.0;
            // -1 marks an amplitude bound that has not been found yet; PerformAmplitudeTuning
            // tests m_amplHigh < 0 to keep doubling.
            m_amplHigh = -1;
            m_amplLow = -1;
            m_amplMin = -1;
            m_amplMinFftVal = 0.0;
            m_stateComplete = false;
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_targetBucket = 0;

            m_waitForScope = false;

            m_iTest = 0;
            m_numTests = NUM_COARSE_PHASE_VALS;
            m_testValStart = 0.0;
            m_testValIncr = 0.0;

            // reference to most recent set of data points
            m_varPts = new List<IDataAcqPoint>();

            // Takes the snapshot now so RestoreScopeState has values even before any run has
            // started.
            SaveScopeState();

            // A zero resolution would divide by zero, so the frequency is 0 in that case;
            // otherwise, for example, a command of -1200 with resolution 4000 gives 0.3, because
            // Abs drops the sign.
            if (m_encRes.Value > 0)
                TargetFreq = Math.Abs(m_cmdVel.Value) / m_encRes.Value;
            else
                TargetFreq = 0;

            m_targetFreqChanged.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Events
        //!
        //! \brief Event invoked in response to initial move completing
        //!
        public IWeakEvent<EventArgs> InitialMoveComplete => m_initialMoveComplete;

        //!
        //! \brief RunningStateChanged
        //!
        public IWeakEvent<EventArgs> RunningStateChanged => m_runningStateChanged;

        //!
        //! \brief Event that fires when accuracy enhancement is complete
        //!
        public IWeakEvent<EventArgs> SetupComplete => m_setupComplete;

        public IWeakEvent<double> FftComplete => m_fftComplete;

        // plateform data charting: event that signals the client (plot view) that data has been received and is ready for scope display
        public IWeakEvent<ScopeDataEventArgs> UpdateScopeDataPlotEvent => m_updateScopeDataPlotEvent;

        public IWeakEvent<ScopeDataEventArgs> UpdateFftScopeDataPlotEvent => m_updateFftDataPlotEvent;

        public IWeakEvent<ScopeDataEventArgs> UpdateFftTargetScopeDataPlotEvent => m_updateFftTargetDataPlotEvent;

        public IWeakEvent<EventArgs> TargetFreqChanged => m_targetFreqChanged;

        #endregion

        #region Public Methods

        //
        // accessors
        //

        //!
        //! \brief is setup running
        //!
        public bool Running => m_runState != AccEnhStates.Idle;

        //!
        //! \brief what is the result of the setup?
        //! the result is whether the setup caused an error like duplicate move, drive faulted, or within limits
        //!
        public AccEnhResults SetupResult { get; private set; }

        /// <summary>
        /// Empty until a failure; FailSetup and the Cleanup run-out check fill it, and StartSetup
        /// clears it.
        /// </summary>
        public string LastErrString { get; private set; }

        //!
        //! \brief Frequency of the applied velocity profile (fft target freq) in Hz
        //!
        public double TargetFreq { get; set; }

        public ScopeSettings? Settings { get; set; }

        //
        // state transitions
        // (all these functions do is send a command and let the the update state machine react)
        //
        

        private bool IsDriveShutdown()
        {
            // Each field is refreshed before it is read, so the answer reflects the drive at call
            // time; Update calls this first on every pass.
            if (m_alertPresentField != null)
            {
                m_alertPresentField.Refresh();
                if (m_alertPresentField.Value == 1)
                {
                    //shutdown status of some sort
                    return true;
                }
            }

            m_shutdownState.Refresh();
            // Only an exact match with the any-reason value counts as shutdown; other
            // shutdown-state values fall through to false.
            if (m_shutdownState.Value == (uint)cliStat._ivShutdownDisableReason.IV_SHUTDOWN_DISABLE_REASON_ANY)
            {
                //shutdown status of some sort
                return true;
            }
            return false;
        }

        //!
        //! \brief utility function to set what state the drive is in (used by services to know busy state)
        //!
        //! This method is also there for being protected but virtual and also consistent with other tuning methods
        //!
        //!
        private void SetRunState(AccEnhStates state)
        {
            // A repeated request for the current state raises nothing, so RunningStateChanged
            // fires once per real transition.
            bool changed = false;
            lock (m_runStateLock)
            {
                // After an abort only Idle may be written, so the loop cannot resume the run.
                if ((!m_abortRequested || state == AccEnhStates.Idle) && m_runState != state)
                {
                    m_runState = state;
                    changed = true;
                }
            }
            if (changed)
            {
                m_runningStateChanged.Invoke(this, EventArgs.Empty);
            }
        }

        //
        // Internal Events
        //
        public bool AtTargetVelocity
        {
            get
            {
                // Reading is destructive: under the lock the latch returns its value and clears
                // it, so each at-velocity edge is seen by one reader.
                lock (m_atVelocityLock)
                {
                    bool result = m_atTargetVelocity;
                    m_atTargetVelocity = false;
                    return result;
                }
            }

            private set
            {
                // The OR assignment means the setter can only set the latch, and only the getter
                // clears it.
                m_atTargetVelocity |= value;
            }
        }

        /// <summary>
        /// The first nonzero value latches and unsubscribes, so later edges are ignored until
        /// ClearLastMove subscribes again.
        /// </summary>
        private void AtVelocity_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            lock (m_atVelocityLock)
            {
                if (args.NewValue != 0)
                {
                    AtTargetVelocity = true;
                    m_atVelocity.ValueChanged.RemoveHandler(AtVelocity_ValueChanged);
                }
            }
        }

        public void ClearLastMove()
        {
            // Unsubscribing first keeps the handler from latching while the old move's state is
            // flushed.
            m_atVelocity.ValueChanged.RemoveHandler(AtVelocity_ValueChanged);

            // clear state variable access
            bool clearStateVar = AtTargetVelocity;
            // Reading AtTargetVelocity above empties the latch; this loop then refreshes the
            // register and returns only once the at-velocity field reads zero.
            do
            {
                m_statusAttnRiseReg.Refresh();
            }
            while (m_atVelocity.Value != 0);

            // The handler is subscribed again only after the field is zero, so the next rising
            // value belongs to the new move.
            m_atVelocity.ValueChanged.AddHandler(AtVelocity_ValueChanged);

            // Seeds the latch from the current value in case the field rose between the loop and
            // the subscription.
            AtTargetVelocity = m_atVelocity.Value != 0;
        }

        //!
        //! \brief Tell the drive to run a small-amplitude rotation at a specific cycle rate
        //!
        private void StartMotion()
        {
            // Picks a rotation rate, snaps it to a multiple of the capture's frequency step, and
            // starts a velocity move whose resulting TargetFreq equals that rate.
            TekLogger.LogInfo(" ----- Accuracy Enhancement Start ---- ");

            // The earlier mode was saved by SaveScopeState and comes back in RestoreScopeState.
            m_scope.AcquisitionMode = AcqMode.SingleChannel;

            ClearLastMove();

            // Starts at 75% of the speed limit, converted by encoder resolution and 1000/60; each
            // branch below can only lower it through Math.Min.
            double rotVel = 0.75 * m_speedLimit.Value / m_encRes.Value * 1000 / 60;
            // With a nonzero back-EMF constant, the bus voltage measured at enable also caps the
            // rate at 75% of the voltage-limited value.
            if (m_motorKe.Value != 0)
            {
                m_busAtEnable.Refresh();
                rotVel = Math.Min(rotVel, 0.75 * m_busAtEnable.Value / m_motorKe.Value * 1000 / 60);
            }
            if (m_mlRecSpeedLimit != null)
            {
                m_mlRecSpeedLimit.Refresh();
                rotVel = Math.Min(rotVel, 0.75 * m_mlRecSpeedLimit.Value / m_encRes.Value);
            }
            // PLANNER_PERIOD_US holds a period in microseconds, so 1 / period * 1E6 is the planner
            // rate; 100 us gives 10000 and 0.5 * 10000 / 511 ≈ 9.785. rotVel is then truncated to
            // whole steps, so 25 becomes 2 * 9.785 = 19.57, and anything below one step becomes 0.
            double ticksPerSec = 0.5 * (1 / m_sampleRate.Value * 1E6) / (TARGET_DATA_POINTS - 1);

            //round rotVel down to nearest velocity to yield ticksPerSec
            rotVel = (int)(rotVel / ticksPerSec) * ticksPerSec;

            //  speed in PPS
            double speed = (double)rotVel * m_encRes.Value;
            m_accelLimit.ValueSetRequest(speed);    //turn acceleration back to final value

            // start velocity move
            m_node.Motion.MoveVelStart(speed);
            // Called directly, so TargetFreq becomes |speed| / resolution, which is the rounded
            // rotVel, and DataAcq_BufferFull picks its bucket from the frequency actually
            // commanded.
            CmdVel_ValueChanged(this, speed);
        }

        //!
        //! \brief Stop the line capture and backtrack since the variance was outside acceptable range
        //!
        public void AbortSetup()
        {
            // Acts only while a run is in progress; otherwise it only logs. Setting Idle makes the
            // background loop exit on its next check, and -1 is written to both tuning parameters.
            if (SetupResult == AccEnhResults.Running)
            {
                lock (m_runStateLock)
                {
                    m_abortRequested = true;
                }
                RestoreScopeState();

                // stop the motion
                m_disableCommand.Execute();
                SetupResult = AccEnhResults.Cancelled;
                SetRunState(AccEnhStates.Idle);

                m_accEnhAmpl.ValueSetRequest(-1);
                m_accEnhPhase.ValueSetRequest(-1);
            }
            TekLogger.LogInfo("Accuracy Enhancement setup aborted");
        }

        /// <summary>
        /// Idle is set first so the RunAccEnhTask loop stops after the current Update. Then the
        /// drive is disabled, the scope restored and -2 written to the amplitude parameter. The
        /// message box comes last, on the loop's thread.
        /// </summary>
        private void FailSetup(string errString, MessageBoxCreator msgBoxCreator)
        {
            SetRunState(AccEnhStates.Idle);
            SetupResult = AccEnhResults.Fail;
            LastErrString = errString;

            // SetupComplete fires before the drive is disabled and the scope restored, so handlers
            // run while those steps are still pending.
            m_setupComplete.Invoke(this, EventArgs.Empty);

            // stop the motion
            m_disableCommand.Execute();

            RestoreScopeState();

            m_accEnhAmpl.ValueSetRequest(-2);
            TekLogger.LogError(LastErrString ?? string.Empty);

            msgBoxCreator(new MessageBoxParamGroup(errString, "Accuracy Enhancement"));
        }

        //!
        //! \brief Save states for after setup is complete
        //!
        private void SaveScopeState()
        {
            // Refreshes first so the snapshot holds the most recently read drive values.
            m_monVar.Refresh();
            m_monAmpl.Refresh();
            m_monFilter.Refresh();

            m_prevMonVar = m_monVar.Value;
            m_prevMonAmpl = m_monAmpl.Value;
            m_prevMonFilter = m_monFilter.Value;
            m_prevAcqMode = m_scope.AcquisitionMode;
        }

        //!
        //! \brief Restore scope monitor states that were changed during setup
        //!
        private void RestoreScopeState()
        {
            // Channel 0 gets back its variable, amplitude and filter; acquisition restarts only if
            // something still listens for data points, and otherwise stops.
            m_scope.ChangeMonState(0, (ScopeVariable)m_prevMonVar, m_prevMonAmpl, m_prevMonFilter);
            m_scope.AcquisitionMode = m_prevAcqMode;

            if (m_scope.DataPointEventHasHandlers)
            {
                m_scope.StartDataAcquisition();
            }
            else
            {
                m_scope.StopDataAcquisition();
            }
        }

        //!
        //! \brief Scope acquisition mode changed, update the fft frequency range
        //!
        private void DataAcq_AcqModeChanged(object sender, EventArgs args)
        {
            // Recomputes the same 1000 / sample-time maximum as the constructor.
            m_scopeFftMaxFreq = 1000 / m_scope.SampleTimeMs;
        }

        /// <summary>
        /// Called from Update on the loop thread when a capture finishes; clearing m_waitForScope
        /// lets the state machine act on this capture in the same Update call.
        /// </summary>
        private void DataAcq_BufferFull(List<IDataAcqPoint> result)
        {
            m_varPts = result;
            m_waitForScope = false;

            // FFT of trace 0 over the whole capture; an empty capture gives an empty magnitude
            // array.
            m_fftMagPts = m_varPts.Count > 0 ?
                          FFT.CalcMagnitude(m_varPts.Select(x => (double)x[0]).ToList(), 0, (uint)(m_varPts.Count - 1), true) :
                          Array.Empty<double>();

            m_fftComplete.Invoke(m_fftMagPts, m_scopeFftMaxFreq);

            // Clearing the task keeps the same result from being processed again on the next pass.
            m_dataAcqTask = null;
            IList<IDataAcqPoint> points = m_varPts;
            var sampleTime = m_scope.SampleTimeMs;

            var scopeData = new XyDataSeries<double, double>();
            for (var i = 0; i < points.Count; i++)
            {
                scopeData.Append(i * sampleTime, points[i][0]);
            }

            m_updateScopeDataPlotEvent.Invoke(
                this,
                new ScopeDataEventArgs(new[]
                {
                    new LineSettings(scopeData, default)
                }, new DoubleRange(-1, 1)));

            // Same value as m_scopeFftMaxFreq; dividing it by the bin count gives the bin width,
            // e.g. 5000 / 512 ≈ 9.77 Hz.
            double maxEncCounts = 1000 / m_scope.SampleTimeMs;

            var dataCount = m_fftMagPts.Count;
            double freqInc = Math.Abs(maxEncCounts / dataCount);

            var fftData = new XyDataSeries<double, double>();

            // Starts at 1 to leave out the DC bin, and stops below half the count, leaving out the
            // mirrored half of the spectrum.
            for (int i = 1; i < dataCount / 2; i++)
            {
                fftData.Append(i * freqInc, m_fftMagPts[i]);

                MaxY = Math.Max(MaxY, m_fftMagPts[i]);
            }

            var lineSettings = new[]
            {
                new LineSettings(fftData, default)
            };

            m_updateFftDataPlotEvent.Invoke(
                this,
                new ScopeDataEventArgs(lineSettings, new DoubleRange(0, MaxY)));

            // Truncating division picks the bin at or below the target, e.g. TargetFreq 19.57 with
            // width 9.77 gives bucket 2; both tuning sweeps read the bins around it.
            m_targetBucket = (int)(TargetFreq / freqInc);

            int targetRangeMin = m_targetBucket;
            int targetRangeMax = m_targetBucket;

            var fftTargetData = new XyDataSeries<double, double>();
            // Plots bucket-1 through bucket+1, the same three bins the sweeps sum with
            // ADJACENT_BUCKETS = 1.
            for (int i = targetRangeMin - 1; i <= targetRangeMax + 1; i++)
            {
                fftTargetData.Append(i * freqInc, m_fftMagPts[i]);
            }

            var targetLineSettings = new[]
            {
                new LineSettings(fftTargetData, default)
            };

            m_updateFftTargetDataPlotEvent.Invoke(
               this,
               new ScopeDataEventArgs(targetLineSettings, new DoubleRange(0, MaxY)));
        }

        //!
        //! \brief The CmdVel_ValueChanged event watcher
        //!
        private void CmdVel_ValueChanged(object? a, double newCmdVel)
        {
            // Refreshed before dividing so a changed resolution is used; a zero resolution leaves
            // TargetFreq unchanged and raises no event.
            m_encRes.Refresh();
            if (m_encRes.Value != 0)
            {
                TargetFreq = Math.Abs(newCmdVel) / m_encRes.Value;

                m_targetFreqChanged.Invoke(this, EventArgs.Empty);
            }
        }
           
        #endregion

        /// <summary>
        /// Standard micro-loop nodes get a scaled coarse amplitude and a first amplitude step of 32
        /// instead of 4.
        /// </summary>
        private bool IsMicroLoop => m_nodeID == cliNodeIds.NODEID_CP;
           
        #region Phase Tuning Methods

        //!
        //! \brief Prepare for the coarse phase tuning state
        //!
        private void SetupCoarsePhaseTuning()
        {
            // for coarse phase settings
            m_iTest = 0;
            // The coarse sweep covers the whole phase range in NUM_COARSE_PHASE_VALS equal steps,
            // starting from 0.
            m_numTests = NUM_COARSE_PHASE_VALS;
            m_testValStart = 0.0;

            // Micro-Loop products use Sine/Cosine (51200) instead of EncRes
            if (m_nodeID == cliNodeIds.NODEID_CP ||
                m_nodeID == cliNodeIds.NODEID_MD)
            {
                // Integer division: 51200 / 6 = 8533, so the tested phases are 0, 8533, and so on
                // up to 42665.
                m_testValIncr = 51200 / m_numTests;     // sample across full range
            }
            else
            {
                // Also integer division: the encoder density is divided by the test count before
                // being stored as a double.
                m_testValIncr = m_encoderDensity.Value / m_numTests;
            }

            // One summed magnitude per tested phase, each starting at zero in the new array.
            m_fftTargetSum = new double[m_numTests];
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_accEnhPhase.ValueSetRequest((int)m_testValStart);

            // Reduce amplitude to smaller value for coarse sweep
            if (IsMicroLoop)
            {
                // Integer arithmetic left to right: density 51200 with 8 poles gives 51200 / 320 =
                // 160, times 16 = 2560. A pole count of 0 throws, and Update's catch turns that
                // into a failed setup.
                m_accEnhAmpl.ValueSetRequest(m_encoderDensity.Value / (m_poles.Value * INIT_ACC_ENH_AMPL) * 16);

            }
            else
            {
                m_accEnhAmpl.ValueSetRequest(INIT_ACC_ENH_AMPL);
            }

            // have scope trigger out on our PhaseStart parameter
            TriggerScope();
        }

        //!
        //! \brief Prepare for the fine phase tuning state
        //!
        private void SetupFinePhaseTuning()
        {
            // for fine phase ranges
            m_iTest = 0;
            // The fine sweep reuses the coarse step; its new step is coarse * 2 / 8.
            m_numTests = NUM_FINE_PHASE_VALS;
            m_testValIncr = m_testValIncr * 2.0 / m_numTests;                          // narrow search field
            // Starts four fine steps (one coarse step) below the phase parameter's current value;
            // coarse step 8533 and phase 15643 give step 2133.25 and start 7110, testing up to
            // 7110 + 7 * 2133.25 ≈ 22043.
            m_testValStart = m_accEnhPhase.Value - (m_testValIncr * m_numTests / 2.0);   // start on one side of coarse value

            // New sums so coarse results cannot leak into the fine minimum search.
            m_fftTargetSum = new double[m_numTests];
            m_iterRemaining = NUM_VAL_ITERATIONS;
            m_accEnhPhase.ValueSetRequest((int)m_testValStart);

            // have scope trigger out on our PhaseStart parameter
            TriggerScope();
        }

        //!
        //! \brief Perform a shot of phase tuning and move the settings forward (if needed)
        //!
        private void PerformPhaseTuning()
        {
            // Adds the three bins around the target from this capture into the current test's
            // slot; two captures accumulate before the phase advances.
            for (int i = m_targetBucket - ADJACENT_BUCKETS; i <= m_targetBucket + ADJACENT_BUCKETS; i++)
                m_fftTargetSum[m_iTest] += m_fftMagPts[i];

            m_iterRemaining--;
            if (m_iterRemaining == 0)
            {
                m_iTest++;
                // After the last setting's captures the sweep stops without starting another
                // capture, and the Update state then processes the sums.
                if (m_iTest == m_numTests)
                {
                    m_stateComplete = true;                          // revert to position and move on
                    return;
                }

                // Steps from the parameter's current value and truncates to int, so a fractional
                // fine step such as 2133.25 loses its fraction at each step.
                m_accEnhPhase.ValueSetRequest((int) Math.Clamp(m_accEnhPhase.Value + m_testValIncr, int.MinValue, int.MaxValue));

                m_iterRemaining = NUM_VAL_ITERATIONS;
            }
            // Starts the next capture; its result arrives before this method runs again.
            TriggerScope();
        }

        //!
        //! \brief Tell the scope to trigger and capture its next sequence
        //!
        private void TriggerScope()
        {
            // Set before the task starts, so Update returns early until DataAcq_BufferFull clears
            // it.
            m_waitForScope = true;
            // The motor is already turning at a steady speed, so the capture starts without
            // waiting for a motion trigger.
            m_dataAcqTask = m_scope.StartDataAcqTask(m_captureTime, m_taskReadyToTrigger, false);
        }

        //!
        //! \brief Find the best phase setting from the data sets taken at different phase offsets
        //!
        //! The minimum summed FFT value is located and refined with a parabolic fit
        //! through its neighbours.
        //!
        private void ProcessPhaseTuneData()
        {
            // Strict < keeps the first of equal sums, so an interior minimum's left neighbour is
            // strictly larger. The phase is start + step * (index + x), e.g. start 0, step 8533,
            // index 2 and x ≈ -0.167 give about 15643 after truncation.
            int minIdx = 0;
            double x;

            // look for minimum value
            for (int i = 1; i < m_fftTargetSum.Length; i++)
            {
                if (m_fftTargetSum[i] < m_fftTargetSum[minIdx])
                    minIdx = i;
            }

            // calculate parabolic shift to minimum (if there's a point on either side to use)
            if ((minIdx > 0) && (minIdx < m_fftTargetSum.Length - 1))
            {
                // Vertex of the parabola through the three sums: with left excess a and right
                // excess b over the minimum, x = 0.5 * (a - b) / (a + b). The denominator is
                // positive and x lies in (-0.5, 0.5]; sums 3, 2, 4 give x = 0.5 * (-1) / 3 ≈
                // -0.167.
                double num = (m_fftTargetSum[minIdx - 1] - m_fftTargetSum[minIdx + 1]);
                double denom = m_fftTargetSum[minIdx - 1] + m_fftTargetSum[minIdx + 1] - (2.0 * m_fftTargetSum[minIdx]);
                x = 0.5 * num / denom;
            }
            else
            {
                // A minimum at either end of the sweep is used without refinement.
                x = 0.0;
            }

            // calculate phase value
            double phaseVal = m_testValStart + m_testValIncr * (minIdx + x);

            // check range of value
            phaseVal = Math.Clamp(phaseVal, int.MinValue, int.MaxValue);

            // write the winning parameter
            m_accEnhPhase.ValueSetRequest((int)phaseVal);
        }

        #endregion

        #region Amplitude Tuning Methods

        /// <summary>
        /// Resets the search so the first measurement, at amplitude 0, is the baseline; that result
        /// then overwrites m_amplMinFftVal.
        /// </summary>
        private void SetupAmplitudeTuning()
        {
            // initialize amplitude search variables
            m_curFftVal = 0.0;
            m_amplHigh = -1;
            m_amplLow = -1;
            m_amplMin = -1;
            m_iterRemaining = NUM_VAL_ITERATIONS;

            // set our amplitude starting point
            m_accEnhAmpl.ValueSetRequest(0);

            // have scope trigger out on our AmplStart parameter
            TriggerScope();
        }

        //!
        //! \brief Perform a shot of amplitude tuning and update the parameter for the next iteration
        //!
        //! see amplitude tuning diagram
        //!
        //! This approach first sets the amplitude to zero to get a base measurement of the system.
        //! Then the amplitude is stepped up in powers of two to find a set of two amplitudes
        //! that create a minimum FFT value.
        //! After that point the amplitude is stepped between the minimum and the upper amplitude
        //! to narrow the search and return the best amplitude setting
        //!
        private void PerformAmplitudeTuning()
        {
            // m_curFftVal accumulates three bins over two captures and is cleared only after a new
            // amplitude is chosen.
            for (int i = m_targetBucket - ADJACENT_BUCKETS; i <= m_targetBucket + ADJACENT_BUCKETS; i++)
                m_curFftVal += m_fftMagPts[i];

            m_iterRemaining--;
            if (m_iterRemaining == 0)
            {
                int newAmpl;
                // The parameter's current value is taken as the amplitude that was just measured.
                int ampl = m_accEnhAmpl.Value;

                // if first try (amplitude == 0), evaluate and increase amplitude to AMPL_START
                if (ampl == 0)
                {
                    // The zero-amplitude reading becomes both the first minimum and the lower
                    // bound.
                    m_amplMin = 0;
                    m_amplMinFftVal = m_curFftVal;
                    m_amplLow = m_amplMin;
                }
                // else determine next operation from value returned from NXT
                else
                {
                    // returned value lower than previous minimum
                    if (m_curFftVal < m_amplMinFftVal)
                    {
                        // if previous amplitude was less than current minimum, shift down
                        if (ampl > m_amplMin)
                        {
                            // A better reading above the old minimum turns the old minimum into
                            // the lower bound.
                            m_amplLow = m_amplMin;
                            m_amplMin = ampl;
                            m_amplMinFftVal = m_curFftVal;
                        }
                        // else (previous amplitude greater than current minimum), shift up
                        else
                        {
                            // A better reading below the old minimum turns the old minimum into
                            // the upper bound.
                            m_amplHigh = m_amplMin;
                            m_amplMin = ampl;
                            m_amplMinFftVal = m_curFftVal;
                        }
                    }
                    // else returned value greater than minimum, zoom in
                    else
                    {
                        // if previous amplitude was greater than minimum, shift down high value
                        if (ampl > m_amplMin)
                        {
                            m_amplHigh = ampl;
                        }
                        // else, shift up low value
                        else
                        {
                            m_amplLow = ampl;
                        }
                    }
                }

                // logic to determine what to do next
                if (ampl == 0)
                {
                    if (IsMicroLoop)
                    {
                        // Micro-loop nodes begin the doubling at 32 and other nodes at 4.
                        newAmpl = 32;
                    }
                    else
                    {
                        newAmpl = 4;
                    }
                }
                // if amplitude of 2 worked, zoom-in on 1-4 region
                else if (m_amplHigh < 0)
                {
                    // With no upper bound yet, the amplitude keeps doubling (4, 8, 16 and so on)
                    // until a reading is worse than the minimum.
                    newAmpl = ampl * 2;
                }
                // if we have a region defined, zoom-in
                else if ((m_amplHigh - m_amplMin) >= (m_amplMin - m_amplLow))
                {
                    // if zoomed in to minAmpl, we're finished
                    if ((m_amplHigh - m_amplMin) <= 1)
                    {
                        // Trace: 0 baseline; 4 better; 8 worse, so high = 8 and next is 6; 6
                        // better, so low = 4 and next is 7; 7 worse, so high = 7 and next is 5; 5
                        // worse, so low = 5; now high - min = 1, so 6 is written and the search
                        // ends.
                        m_stateComplete = true;                          // revert to position and move on
                        newAmpl = m_amplMin;
                    }
                    else
                        newAmpl = (m_amplHigh + m_amplMin) / 2;
                }
                else
                {
                    // Otherwise the wider lower gap is bisected, e.g. low 4, min 6 and high 7 try
                    // 5.
                    newAmpl = (m_amplMin + m_amplLow) / 2;
                }

                m_accEnhAmpl.ValueSetRequest(newAmpl);

                // restore settings to try again
                m_iterRemaining = NUM_VAL_ITERATIONS;
                m_curFftVal = 0.0;
            }
            // A capture starts even after the search finishes; Update consumes it before Cleanup
            // runs, because Update returns while m_waitForScope is set.
            TriggerScope();
        }
        #endregion

        //!
        //! \brief Run a single loop of the setup procedures
        //!
        //! This is the main update function that handles each step of each
        //! phase
        //!
        private void Update(MessageBoxCreator msgBoxCreator)
        {
            // Called every 10 ms by RunAccEnhTask; each pass handles at most one finished capture
            // and one state step. Any exception, including a bad bucket index, ends in FailSetup.
            try
            {

                // Checked before anything else, so a shutdown ends the run even while a capture is
                // pending.
                if (IsDriveShutdown())
                {
                    FailSetup("Drive is in a Shutdown State.", msgBoxCreator);
                    return;
                }

                //if theres a completed daq, save it off
                if (m_dataAcqTask?.IsCompleted == true)
                {
                    // Reading the result of a faulted task throws here, and the exception lands in
                    // the catch below.
                    var result = m_dataAcqTask?.Result;
                    if (result == null)
                    {
                        FailSetup("Data acquisition task did not return datapoints", msgBoxCreator);
                        return;
                    }

                    DataAcq_BufferFull(result);
                }

                // refresh velocity command value
                m_node.Motion.VelCommanded.Refresh();
                // No state logic runs while a capture is outstanding, so each Perform method sees
                // data from the capture its predecessor started.
                if (m_waitForScope)
                {
                    return;
                }

                switch (m_runState)
                {
                    //
                    // idle state
                    //
                    case AccEnhStates.Idle:
                        break;

                    //
                    // the drive is enabling and waiting for the drive status to indicate ready
                    //
                    case AccEnhStates.Enabling:
                        // StartMotion runs only once the drive reports ready, and the timeout
                        // clock for the next state starts at that point.
                        if (m_node.Status.IsReady())
                        {
                            StartMotion();
                            SetRunState(AccEnhStates.StartingMotion);
                            m_stateTimer.Restart(); // reset the timer to watch for timeout for starting motion to finish
                        }
                        break;

                    //
                    // drive is waiting for velocity move to complete
                    //
                    case AccEnhStates.StartingMotion:
                        // Proceeds on the at-velocity field or after MOVE_DONE_TIMEOUT, so tuning
                        // begins even if the flag never sets; Reset stops and zeroes the stopwatch
                        // for the next run.
                        if (m_atVelocity.Value != 0 ||
                            m_stateTimer.Elapsed.TotalMilliseconds >= MOVE_DONE_TIMEOUT)
                        {
                            m_stateComplete = false;                        // complete phase 1, go to next stage
                            SetupCoarsePhaseTuning();
                            SetRunState(AccEnhStates.TunePhaseCoarse);
                            m_stateTimer.Reset();
                        }
                        break;

                    //
                    // current running state... run a data collection of all the required points
                    // then calculate for variance (the most important error)
                    //
                    case AccEnhStates.TunePhaseCoarse:
                        // perform a phase tuning cycle and determine whether we are done or need to try another
                        PerformPhaseTuning();

                        // done with max number of phase settings
                        if (m_stateComplete)
                        {
                            // process values to new amplitude value
                            ProcessPhaseTuneData();

                            m_stateComplete = false;
                            // The fine sweep is centred on the phase ProcessPhaseTuneData has just
                            // written.
                            SetupFinePhaseTuning();
                            SetRunState(AccEnhStates.TunePhaseFine);
                        }
                        break;

                    //
                    // current running state... run a data collection of all the required points
                    // then calculate for variance (the most important error)
                    //
                    case AccEnhStates.TunePhaseFine:
                        // perform a phase tuning cycle and determine whether we are done or need to try another
                        PerformPhaseTuning();

                        // done with max number of phase settings
                        if (m_stateComplete)
                        {
                            // process values to new amplitude value
                            ProcessPhaseTuneData();

                            m_stateComplete = false;
                            // The phase keeps the fine result, and amplitude tuning starts again
                            // from 0.
                            SetupAmplitudeTuning();
                            SetRunState(AccEnhStates.TuneAmplitude);
                        }
                        break;

                    //
                    // current running state... run a data collection of all the required points
                    // then calculate for variance (the most important error)
                    // 
                    case AccEnhStates.TuneAmplitude:
                        PerformAmplitudeTuning();

                        if (m_stateComplete)
                        {
                            m_stateComplete = false;
                            SetupResult = AccEnhResults.Pass;
                            SetRunState(AccEnhStates.Cleanup);
                        }

                        break;

                    //
                    // wait for axis move index to change and/or motion done to be achieved
                    //
                    case AccEnhStates.Cleanup:
                        // Refreshed so the run-out check uses the latest read values.
                        m_accEnhAmpl.Refresh();
                        m_accEnhPhase.Refresh();

                        // error checking rather than left in a faulted state
                        if (m_accEnhAmpl.Value > MAX_AMPLITUDE)
                        {
                            // The run is marked failed, but the drive is still disabled and the
                            // scope restored below; this path shows no message box.
                            LastErrString = "Run-out too high";
                            SetupResult = AccEnhResults.Fail;
                        }

                        // restore scope state
                        RestoreScopeState();

                        // disable drives
                        m_disableCommand.Execute();
                        // Idle ends the RunAccEnhTask loop after this pass.
                        SetRunState(AccEnhStates.Idle);
                        m_setupComplete.Invoke(this, EventArgs.Empty);
                        break;

                    //
                    // default (catches invalid states)
                    //
                    default:
                        break;

                }// end switch
            }
            catch (Exception e)
            {
                // The message carries only the exception text; FailSetup also moves the state to
                // Idle.
                FailSetup($"Accuracy Enhancement setup failed: {e.Message}", msgBoxCreator);
            }
        }

        //!
        //! \brief Start the setup
        //!
        //! This method sets up parameters, etc so the main state machine can take care of the setup.
        //!
        public void StartSetup(MessageBoxCreator msgBoxCreator)
        {
            // Every tuning step writes both parameters, so without write access the method returns
            // before anything on the drive changes.
            if (!m_accEnhAmpl.WriteAccess || !m_accEnhPhase.WriteAccess)
            {
                msgBoxCreator(new MessageBoxParamGroup("Drive must have access to Accuracy Enhancement Amplitude and Phase parameters before Accuracy Enhancement can be started.", "Accuracy Enhancement", MessageBoxButton.OK, MessageBoxImage.Stop));
                return;
            }

            // A previous loop that is still running blocks the start; a null or finished task
            // allows it.
            if (m_setupTask?.IsCompleted == false)
            {
                msgBoxCreator(new MessageBoxParamGroup("Accuracy Enhancement is already running.", "Accuracy Enhancement", MessageBoxButton.OK, MessageBoxImage.Stop));
                return;
            }

            // clear motion and faults
            m_node.Motion.NodeStopClear();
            // Clearing these before enabling matters, because Update fails the run as soon as
            // IsDriveShutdown reports a shutdown.
            m_shutdownClear.Execute();
            m_exceptionsClear.Execute();
            m_alertsClear.Execute();

            // enable the system
            m_enableCommand.Execute();

            // save scope state for after setup
            SaveScopeState();

            // Twice the time of TARGET_DATA_POINTS planner samples in ms, plus 1; a 100 us period
            // gives 512 / 10000 * 2 * 1000 + 1 = 103.4, stored as 103.
            m_captureTime = (int)(TARGET_DATA_POINTS / (1 / m_sampleRate.Value * 1E6) * 2 * 1000 + 1);// 1 ms buffer
            // Channel 0 is switched to VoltsD with amplitude 100 and filter 0 only after
            // SaveScopeState, so the previous settings are kept for the restore.
            m_scope.ChangeMonState(0, ScopeVariable.VoltsD, 100.0, 0.0);

            m_waitForScope = false;
            m_dataAcqTask = null;
            m_abortRequested = false;
            LastErrString = string.Empty;

            // Both must be set before the task starts: the loop exits at once while the state is
            // Idle, and AbortSetup acts only while the result is Running.
            SetupResult = AccEnhResults.Running;
            SetRunState(AccEnhStates.Enabling);

            m_setupTask = RunAccEnhTask(msgBoxCreator);
        }

        /// <summary>
        /// Calls Update every 10 ms on a thread-pool task until the state is Idle, so the message
        /// callback runs off the caller's thread.
        /// </summary>
        private Task RunAccEnhTask(MessageBoxCreator msgBoxCreator)
        {
            return Task.Run(async () =>
            {
                while (m_runState != AccEnhStates.Idle)
                {
                    Update(msgBoxCreator);
                    await Task.Delay(10);
                }
            });
        }

        #region Disposable Implementation

        /// <summary>
        /// Puts scope acquisition back to running or stopped according to its current listeners,
        /// then disposes the events and commands; the parameters belong to the parameter table and
        /// are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_scope.DataPointEventHasHandlers)
                    {
                        m_scope.StartDataAcquisition();
                    }
                    else
                    {
                        m_scope.StopDataAcquisition();
                    }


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
                    m_updateScopeDataPlotEvent.Dispose();
                    m_updateFftDataPlotEvent.Dispose();
                    m_updateFftTargetDataPlotEvent.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        //!
        //! \brief Possible results of the AccEnh setup
        //!
        public enum AccEnhResults
        {
            /// <summary>
            /// StartSetup sets Running; Pass, Fail and Cancelled are the final outcomes read
            /// through SetupResult.
            /// </summary>
            Pass,                       //!< Pass
            Fail,                       //!< Fail
            Running,                    //!< Running
            Cancelled                   //!< Cancelled
        };

        //!
        //! \brief States of the AccEnh setup
        //!
        public enum AccEnhStates
        {
            /// <summary>
            /// A run moves Enabling, StartingMotion, TunePhaseCoarse, TunePhaseFine, TuneAmplitude,
            /// Cleanup, then Idle; a failure or abort jumps straight to Idle, which also stops the
            /// loop.
            /// </summary>
            Idle,                       //!< idle
            Enabling,                   //!< enabling the drive
            StartingMotion,             //!< starting a clear move
            TunePhaseCoarse,            //!< tune phase -- coarse selection
            TunePhaseFine,              //!< tune phase -- fine selection
            TuneAmplitude,              //!< tune amplitude
            Cleanup                     //!< setup complete, cleanup if needed
        }
    }
}
