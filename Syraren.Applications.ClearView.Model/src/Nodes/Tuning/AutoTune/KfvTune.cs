/*
 * Tunes a servo drive's velocity feed-forward gain (Kfv) as one state of a larger autotune
 * sequence. The owner calls TransitionInto first, then PerformActions repeatedly, then
 * TransitionOutOf. Each PerformActions call moves a small internal state machine one step: a
 * position step test, a one-time move setup, then a coarse pass and a fine pass of TuneKfv. Both
 * passes send relative test moves, wait for scope captures of the directional tracking error,
 * average the middle of each capture and turn the combined result into a new Kfv. The shared
 * Inputs object carries the handshake flags (MinorStateComplete, SetupTrigger, WaitForScope) and
 * the move sizing between this class and the utilities; on an alert or exception the starting Kfv
 * is written back and the status becomes Failed.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;
using System.Linq;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Implements the autotune state interface. Every node parameter and the move command are
    /// looked up once in the constructor, so a node that lacks any of them cannot build this state.
    /// </summary>
    internal class KfvTune : IAutoTuneState<Inputs, Outputs>, IDisposable
    {
        #region Local Declarations
        /// <summary>
        /// The current status of the autotuning process
        /// </summary>
        private StateStatus m_status;

        /// <summary>
        /// The current status of autotuning
        /// </summary>
        private KfvTuneState m_kfvState = KfvTuneState.Idle;
        /// <summary>
        /// Nodes parameter table
        /// </summary>
        private readonly IParameterTable m_paramTable;

        /// <summary>
        /// Autotune Utility class containing functions that are commonly used by the top level autotune class and its respective states
        /// </summary>
        private readonly AutoTuneUtilities m_autoTuneUtils;

        /// <summary>
        /// Node's oscilloscope
        /// </summary>
        private readonly ISwScope m_scope;

        /// <summary>
        /// Object used to log messages and update signals from autotuning
        /// </summary>
        private readonly AutoTuneLogger m_atLogger;

        /// <summary>
        /// The V3 Parameter that stops fine tuning from taking place
        /// </summary>
        private readonly IParamField m_fineTuneField;
        /// <summary>
        /// The V3 Parameter used for antihunt configuration
        /// </summary>
        private readonly IParamField m_configAntiHunt;
        /// <summary>
        /// The V3 Parameter that turns nonlinear gains off and enables kt tuning
        /// </summary>
        private readonly IParamField m_disableNonLinear;
        /// <summary>
        /// The V3 KFV node parameter used for tuning velocity feed forward and stopping integrator windup
        /// </summary>
        private readonly IParameter<int> m_kfv;
        /// <summary>
        /// Initial KFV value when tuning begins in case of failure
        /// </summary>
        private int m_initKfv;
        /// <summary>
        /// The V3 Node Parameter used for disabling the integrator
        /// </summary>
        private readonly IParameter<int> m_ki;
        /// <summary>
        /// Initial KI value when tuning begins in case of failure
        /// </summary>
        private int m_initKi;
        /// <summary>
        /// The V2 RAS parameter used for setting the global servo gains
        /// </summary>
        private readonly IParamField m_expertRas;
        /// <summary>
        /// Node Parameter for tracking error limits
        /// </summary>
        private readonly IParameter<int> m_trackingErrLim;
        /// <summary>
        /// Node Parameter for tracking error limits while in a move
        /// </summary>
        private readonly IParameter<int> m_stepResActive;

        /// <summary>
        /// The V3 Command Register for commanded positions
        /// </summary>
        private readonly IBitFieldParam m_cmdTuneReg;
        /// <summary>
        /// The V3 Node Parameter for max velocity commands
        /// </summary>
        private readonly IParameter<double> m_velLim;
        /// <summary>
        /// The V3 Node Parameter for max acceleration commands
        /// </summary>
        private readonly IParameter<double> m_accLim;
        /// <summary>
        /// The V3 Node Parameter for the command tune delay
        /// </summary>
        private readonly IParameter<double> m_cmdTuneDelay;
        /// <summary>
        /// The V3 Node Command for performing relative moves
        /// </summary>
        private readonly INodeCommand<int> m_relativeMove;
        /// <summary>
        /// The V3 Node Parameter for the velocity loop gain
        /// </summary>
        private readonly IParameter<int> m_kv;
        /// <summary>
        /// The V3 Node Parameter for the position loop gain
        /// </summary>
        private readonly IParameter<int> m_kp;
        /// <summary>
        /// The V3 Node Parameter for the Sample Rate
        /// </summary>
        private readonly IParameter<double> m_sampleRate;
        /// <summary>
        /// The Feed Forward Velocity Limit to be used during the KFV tune move
        /// </summary>
        private double m_ffVelLim;
        /// <summary>
        /// The Feed Forward Acceleration Limit to be used during the KFV tune move
        /// </summary>
        private double m_ffAccLim;
        /// <summary>
        /// The KFV move duration in [ms]
        /// </summary>
        private double m_ffMoveDuration;

        /// <summary>
        /// Flag to determine whether or not a move has been sent
        /// </summary>
        private bool m_moveSent = false;
        /// <summary>
        /// flag to determine whether or not the move direction is positive
        /// </summary>
        private bool m_moveDirPos;
        /// <summary>
        /// flag to determine whether or not the move velocity and acceleration should be half of the max
        /// </summary>
        private bool m_moveHalfVel;
        /// <summary>
        /// Number of samples to ignore at the beginning and end of a move
        /// </summary>
        private int m_rasDelaySamples;
        /// <summary>
        /// boolean flag that is set if the scope data is saturated
        /// </summary>
        private bool m_saturated = false;
        /// <summary>
        /// The maximum value for the tracking error of the system
        /// </summary>
        private double m_maxVal;
        /// <summary>
        /// Boolean flag to determine whether or not we should analyze results of the move
        /// </summary>
        private bool m_analyzeResults = false;
        /// <summary>
        /// Tracking counter
        /// </summary>
        private double m_tracking = 0;
        /// <summary>
        /// Boolean flag that determines whether or not to reset test for data saturation, max value, and tracking 
        /// </summary>
        private bool m_retest;
        /// <summary>
        /// Factor by which a move is reduced during a test where acceleration and velocity are changed
        /// </summary>
        private int m_moveReductionFactor;

        /// <summary>
        /// The last step response tracking error in the feed forward direction
        /// </summary>
        private double m_ffTrackingErr;

        /// <summary>
        /// boolean flag indicating whether this instance has been disposed
        /// </summary>
        private bool m_disposed = false;
        #endregion
        /// <summary>
        /// Constructor for the KfvTune Class
        /// </summary>
        /// <param name="paramTable">The node's parameter table</param>
        /// <param name="autoTuneUtils">An instance of the autotune utility class</param>
        /// <param name="commandFactory">The node's command factory</param>
        /// <param name="scope">An instance of the node's 2-chan scope</param>
        /// <param name="atLogger"> An instance of the autotune logger class</param>
        public KfvTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ICommandFactory commandFactory, ISwScope scope, AutoTuneLogger atLogger)
        {
            //assign local variables
            m_paramTable = paramTable;
            // The utilities, scope and logger are shared with the owning autotune class; this
            // class only calls them and Dispose never disposes them.
            m_autoTuneUtils = autoTuneUtils;
            m_scope = scope;
            m_atLogger = atLogger;

            //V2 Parameters
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "ExpertRAS", out m_expertRas);

            //Get Commands
            var relativeMove = commandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);

            //Dependent on relative move command
            if (
                relativeMove != null &&
                m_paramTable.TryGetParam(ParameterKeys.Kfv, out IParameter<int> kfv) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out IParamField enableFineTuningField) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "AntiHunt", out IParamField antiHuntField) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out IParamField disableNonlinearField) &&
                m_paramTable.TryGetParam(ParameterKeys.TrackingErrorLimit, out IParameter<int> trackingErrLim) &&
                m_paramTable.TryGetParam(ParameterKeys.StepResActive, out IParameter<int> stepResActive) &&
                m_paramTable.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double> velLim) &&
                m_paramTable.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> accLim) &&
                m_paramTable.TryGetParam(ParameterKeys.CmdTuneDelay, out IParameter<double> cmdTuneDelay) &&
                m_paramTable.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv) &&
                (m_paramTable.TryGetParam(ParameterKeys.Kp, out IParameter<int> kp) ||
                m_paramTable.TryGetParam(ParameterKeys.KpOut, out kp)) &&
                (m_paramTable.TryGetParam(ParameterKeys.Ki, out IParameter<int> ki) ||
                m_paramTable.TryGetParam(ParameterKeys.KiOut, out ki)) &&
                m_paramTable.TryGetParam(ParameterKeys.SampleRate, out IParameter<double> sampleRate) &&
                m_paramTable.TryGetBitFieldParam(ParameterKeys.CmdTuneRegister, out IBitFieldParam cmdTuneReg))
            {
                //assign local node commands
                m_relativeMove = relativeMove;
                //assign local node parameters                
                m_kfv = kfv;
                // The fields are assigned only after every lookup in the condition has succeeded,
                // so a partly found set never reaches them.
                m_fineTuneField = enableFineTuningField;
                m_configAntiHunt = antiHuntField;
                m_disableNonLinear = disableNonlinearField;
                m_trackingErrLim = trackingErrLim;
                m_stepResActive = stepResActive;
                m_velLim = velLim;
                m_accLim = accLim;
                m_cmdTuneDelay = cmdTuneDelay;
                m_kv = kv;
                // kp comes from the plain key or, if that key is missing, from the Out key; the
                // coarse gain formula uses whichever was found.
                m_kp = kp;
                // ki is likewise plain or Out; this class only saves it, zeroes it and restores
                // it, and never computes it.
                m_ki = ki;
                m_sampleRate = sampleRate;
                m_cmdTuneReg = cmdTuneReg;
            }
            else
            {
                // A missing parameter, field or relative move command stops construction.
                // ExpertRAS is looked up before this check and is the only optional item; when it
                // is absent it stays null and every use of it is skipped.
                relativeMove?.Dispose();
                throw new InvalidOperationException("Error initializing AutoTune - KfvTune: Node Parameter or Command missing.");
            }

        }

        #region Implement Interfaces

        /// <summary>
        /// Indicates to the top level autotune class which autotune state this is
        /// </summary>
        /// <returns>AtMajorState.KfvTune</returns>
        public AtMajorState AutoTuneState()
        {
            // Fixed identity the owner uses to tell which major state this instance is.
            return AtMajorState.KfvTune;
        }

        /// <summary>
        /// Indicates to the top level autotune class what the status is of the KfvTune state
        /// </summary>
        /// <returns>The current KfvTune state status</returns>
        public StateStatus Status()
        {
            // InProgress after TransitionInto, then Completed or Failed as set by PerformActions;
            // before the first transition this returns the enum's default value.
            return m_status;
        }

        /// <summary>
        /// Performs the state entry actions:
        /// - disable fine tuning
        /// - disable nonlinear gains
        /// - configure anti hunt
        /// - store initial Kfv and Ki values
        /// - Set kfv state to step response
        /// </summary>
        /// <param name="inputs">inputs from the autotune class</param>
        /// <param name="outputs">ouputs from the kfv state</param>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            //begin evaluating Kfv tuning status
            m_status = StateStatus.InProgress;

            //disable fine tuning and nonlinear gains
            m_fineTuneField.ValueSetRequest((uint)0);
            // TransitionOutOf later sets fine tuning back to 1 and nonlinear gains back to 0 as
            // fixed values; the values that were present before entry are not read.
            m_disableNonLinear.ValueSetRequest((uint)1);

            //configure anti hunt
            m_configAntiHunt.ValueSetRequest((uint)1);

            //Store Initial Ki
            m_initKi = m_ki.Value;

            //Store Initial Kfv
            m_initKfv = m_kfv.Value;

            //set kfv state to step response
            m_kfvState = KfvTuneState.StepResponse;

            //Update autotune signals
            inputs.MinorState = "STEP RESP";
            // Ki and Kfv were captured above, before this state writes either one, so the failure
            // paths restore the gains the node had on entry. The StepResponse case reads the
            // MinorStateComplete flag set here on the first PerformActions call.
            inputs.MinorStateComplete = true;
        }

        /// <summary>
        /// Executes state actions based on the current kfv state.
        /// </summary>
        /// <exception cref="System.Exception">Propagate exceptions up to autotune class</exception>
        /// <param name="inputs">inputs from the autotune class</param>
        /// <param name="outputs">ouputs from the kfv state</param>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            // Every sub-state runs inside this try, so an exception from a parameter write, a move
            // or a scope helper restores Kfv and Ki before it is rethrown.
            try
            {
                //Stop Tuning if Alert
                if (m_autoTuneUtils.AlertPresent())
                {
                    // An alert stops tuning in any sub-state. Kfv is written back to its entry
                    // value and the Idle state makes later calls do nothing beyond these two
                    // checks.
                    TekLogger.LogError("Shutdown while tuning Kfv");
                    m_kfv.ValueSetRequest(m_initKfv);
                    m_status = StateStatus.Failed;
                    m_kfvState = KfvTuneState.Idle;
                    return;
                }

                //tuning kfv at the upper part of its range, stop tuning and assume a bad move
                if (m_kfv.Value >= m_kfv.MaxValue)
                {
                    // When Kfv reaches the parameter's maximum, for example after repeated
                    // doubling in fine tuning, the tune is marked Failed and Kfv is written back
                    // to its entry value.
                    TekLogger.LogError("Max Tuning Value");
                    m_kfv.ValueSetRequest(m_initKfv);
                    m_kfvState = KfvTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                // Each case does one step per call and returns. Transitions happen by changing
                // m_kfvState, so the next call runs the next sub-state.
                switch (m_kfvState)
                {
                    //position step response test
                    case KfvTuneState.StepResponse:
                        // The step test is called on every tick until MinorStateComplete is true
                        // afterwards. SetKfvMoveSpec later reads the step size, crossing time and
                        // settle time from inputs.
                        m_autoTuneUtils.TestPosnStep(true);
                        if (inputs.MinorStateComplete)
                        {
                            m_kfvState = KfvTuneState.Setup;
                            inputs.MinorState = "SETUP";
                        }
                        break;
                    //tune setup
                    case KfvTuneState.Setup:
                        // Setup runs exactly once, between the step test and coarse tuning.
                        KfvTuneSetup(inputs);

                        m_kfvState = KfvTuneState.CoarseTuning;
                        inputs.MinorState = "COARSE";
                        // Setting MinorStateComplete makes the first coarse call of TuneKfv reset
                        // its per-pass state and arm a new move setup.
                        inputs.MinorStateComplete = true;
                        break;
                    //coarse tuning
                    case KfvTuneState.CoarseTuning:
                        //tune kfv
                        TuneKfv(inputs, false);
                        // TuneKfv clears MinorStateComplete on entry and sets it only after
                        // writing a new Kfv, so this branch waits across many calls while the
                        // moves run.
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Kfv Coarse Complete");                           
                            // MinorStateComplete is left true, so the first fine call also starts
                            // from a fresh reset.
                            m_kfvState = KfvTuneState.FineTuning;
                            inputs.MinorState = "FINE";
                        }
                        break;
                    //Kfv fine tuning
                    case KfvTuneState.FineTuning:
                        // The fine pass keeps the move reduction factor reached in coarse tuning
                        // and compares its result against the coarse error saved in
                        // m_ffTrackingErr.
                        TuneKfv(inputs, true);
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Kfv Fine Complete");
                            // Completed is reported while the sub-state returns to Idle. The gains
                            // found stay on the node and TransitionOutOf does the cleanup.
                            m_status = StateStatus.Completed;
                            inputs.MinorState = "CLEANUP";
                            m_kfvState = KfvTuneState.Idle;
                        }
                        break;
                    //Kfv Tuning is completed
                    case KfvTuneState.Idle:
                        // Idle does nothing; it is the sub-state before TransitionInto and after
                        // completion, failure or exit.
                        break;
                    //the kfv state is undefined
                    default:
                        break;
                }
            }
            //handle all exceptions, writing the inital gains to V3
            catch (Exception ex)
            {
                // Both gains go back to their entry values and the state becomes Failed before the
                // exception reaches the owner.
                m_atLogger.LogStatus("Kfv Error", ex.Message);
                TekLogger.LogError(ex);
                m_kfv.ValueSetRequest(m_initKfv);
                m_ki.ValueSetRequest(m_initKi);
                m_kfvState = KfvTuneState.Idle;
                m_status = StateStatus.Failed;
                // A bare throw keeps the original stack trace for the owner.
                throw;
            }
        }

        /// <summary>
        /// Performs the state exit actions for the KfvTune state
        /// - enable fine tuning
        /// - enable nonlinear gains
        /// - restore the initial Ki value
        /// - restore the initial expert ras value if applicable
        /// </summary>
        /// <param name="inputs">inputs from the autotune class</param>
        /// <param name="outputs">ouputs from the kfv state</param>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            //enable fine tuning and nonlinear gains
            m_fineTuneField.ValueSetRequest(1);
            // Ki is restored on every exit, including after a successful tune, because TuneKfv
            // zeroes it during each move.
            m_disableNonLinear.ValueSetRequest(0);
            m_ki.ValueSetRequest(m_initKi);
            // ExpertRAS gets the value the owner saved in inputs, which undoes the 1 written by
            // KfvTuneSetup.
            if (m_expertRas != null) m_expertRas.ValueSetRequest(inputs.InitExpertRas);
            // Resetting to Idle lets the same instance be entered again through a new
            // TransitionInto.
            m_kfvState = KfvTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_atLogger.LogStatus("Kfv Complete");
        }
        #endregion
        #region Local Functions
        /// <summary>
        /// Performs Setup Activities for the KFV tuning portion of the Autotune. Activities include:
        /// - zero the KFV gain
        /// - set the velocity limit and acceleration limit for the move
        /// - set the move distance for the move
        /// - set the tracking error maximum for the axis
        /// - enable the expert ras parameter if applicable, plots to traditional scope variables are convoluted upon startup.
        /// - set the command tune register based on the length of time that the move should take
        /// - set the scope to monitor directional tracking
        /// </summary>
        /// <param name="inputs">The inputs struct containins values needed to perform the KFV Tuning setup</param>
        private void KfvTuneSetup(Inputs inputs)
        {
            //zero kfv
            m_kfv.ValueSetRequest(0);

            //Full aggressiveness at a quarter of the max speed
            SetKfvMoveSpec(inputs, 1, .25);


            //Reset the scope range for the directional tracking
            inputs.ScopeRangeFactor = 1;
            // The tracking error limit becomes the larger of the step-response limit and the
            // planned move distance, so this line must follow SetKfvMoveSpec, which computes
            // FeedForwardDistLim. Example: a step limit of 50 and a planned distance of 120.6 give
            // a limit of 120 after the int cast.
            m_trackingErrLim.ValueSetRequest((int)Math.Max((double)m_stepResActive.Value, inputs.FeedForwardDistLim));
            if (m_expertRas != null)
                m_expertRas.ValueSetRequest((uint)1);
            // The tune register value depends only on whether the planned move duration exceeds 64
            // ms.
            m_cmdTuneReg.ValueSetRequest(m_ffMoveDuration > 64 ? new byte[] { 0x4 } : new byte[] { 0x1 });
            // The monitor range is 256 / ServoCntsPerCmdCnt scaled by ScopeRangeFactor. The factor
            // was reset to 1 above, so a range doubled in an earlier run does not carry over.
            m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking, 256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor, 0);
        }

        /// <summary>
        /// Sets up the aggressiveness for a move based on max velocity
        /// </summary>
        /// <param name="inputs">Input struct containing important variables to the AutoTune class</param>
        /// <param name="aggressiveness">Move aggressiveness, scales the acceleration limit</param>
        /// <param name="speedLimScaleFactor">The ratio of max speed allowed to max speed limit allowed by the motor. 
        /// For example, if a motor is limited to speed of 1000 because it is equipped with a smaller encoder and the user wishes
        /// not to utilize any more than 500 intially, then the speed limit scale factor would be 0.5 </param>
        private void SetKfvMoveSpec(Inputs inputs, double aggressiveness, double speedLimScaleFactor = 0.25)
        {
            //set feed forward velocity limit
            m_ffVelLim = m_autoTuneUtils.SpeedMax(speedLimScaleFactor);
            //set feed forward acceleration limit
            m_ffAccLim = m_ffVelLim * aggressiveness * 10;

            //Old Kff windup can cause accel lim to be too high
            if (inputs.RefCrossTime > 0 && (inputs.RefCrossTime * 3 / 2) < inputs.SettleTime)
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow((inputs.RefCrossTime * 3 / 2) / (2 * 1000.0), 2));
            else if (inputs.SettleTime > 0)
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow(inputs.SettleTime / (2 * 1000.0), 2));

            //determine change in time with respect to distance
            m_ffMoveDuration = m_ffVelLim * 1000 * 2 / m_ffAccLim * 2;

            //Distance travelled during the move
            inputs.FeedForwardDistLim = 0.75 * (m_ffMoveDuration / ( 1000)) * m_ffVelLim;
            // Worked example: if SpeedMax returns 100 and aggressiveness is 1, the acceleration
            // limit is 1000. With no crossing or settle time the cap is skipped, the duration is
            // 100 * 1000 * 2 / 1000 * 2 = 400 ms and the distance is 0.75 * 0.4 * 100 = 30 before
            // the division by ScaleVelAccFactor. When the crossing time is positive and 1.5 times
            // it is below the settle time, acceleration is capped using the step size and half of
            // that 1.5x time; otherwise it is capped using half the settle time.
            inputs.FeedForwardDistLim /= inputs.ScaleVelAccFactor;

            //limit move duration to 500 ms
            if (m_ffMoveDuration > 500)
            {
                //half of trapezoidal move
                inputs.FeedForwardDistLim *= Math.Pow(500 / m_ffMoveDuration, 2);

                //limit max velocity to 500/m_ffMoveDur * vl, reduces moveDur to 500 also
                m_ffVelLim = m_ffVelLim * 1000 / 2 / m_ffMoveDuration;
                // Example: a 1000 ms duration multiplies the distance by (500/1000)^2 = 0.25 and
                // halves the velocity limit. Acceleration stays the same because velocity and
                // duration shrink by the same factor.
                m_ffMoveDuration = 500;
            }

            //limit the distance that a move can travel
            double strokeLimit = inputs.StrokeMax - inputs.StrokeMin;
            // The move distance is kept to a third of the stroke range. Scaling both duration and
            // velocity by the square root of the ratio keeps acceleration fixed while cutting the
            // distance by the full ratio.
            if (inputs.FeedForwardDistLim > strokeLimit / 3)
            {
                //reduce Move Duration to this distance, reduce velocity limit to max
                m_ffMoveDuration *= Math.Sqrt(strokeLimit / 3 / inputs.FeedForwardDistLim);
                // Example: a stroke range of 60 limits the distance to 20. A planned 30 then
                // scales a 400 ms duration to about 327 ms and a velocity of 100 to about 81.6.
                m_ffVelLim *= Math.Sqrt(strokeLimit / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = strokeLimit / 3;
            }
        }

        /// <summary>
        /// Performs kfv tuning actions, including:
        /// - Moves are made at full and at half velocity, in one or both directions.
        /// - Take the average tracking error during the middle half of each move, excluding the command tune delay,
        ///   and call this the tracking error of the move.  The value from the full velocity move is added while
        ///   the value from the half velocity move is subtracted.  If the resulting tracking error is large,
        ///   kfv gain is too small.
        ///   kfv = kfv * expected_diff/diff_tested (expected_diff is zero)
        /// </summary>
        /// <param name="inputs">Input data, including scope data and velocity feedback data from the move</param>
        /// <param name="refinement">Flag to determine whether or not kfv should be tuned using a coarse movement or a fine one</param>
        private void TuneKfv(Inputs inputs, bool refinement)
        {
            // The reset block runs at the start of each pass, when the caller has set
            // MinorStateComplete, and on every retest requested by the analysis below.
            if (inputs.MinorStateComplete || m_retest)
            {
                inputs.MinorStateComplete = false;
                m_moveSent = false;
                m_maxVal = 0;
                //don't restart reduction factor if retesting for fine tune or not
                if ((!m_retest && !refinement) || m_moveReductionFactor < 1)
                    m_moveReductionFactor = 1;
                // The reduction factor restarts at 1 only for a fresh coarse pass or while it is
                // still 0. Retests keep the increased factor, and the fine pass inherits the
                // coarse one.
                m_retest = false;
                // Every sequence starts in the step-test direction at full velocity.
                m_moveDirPos = inputs.StepDirPositive;
                m_moveHalfVel = false;
                m_saturated = false;
                m_analyzeResults = false;
                // Tracking adds up over all moves of one sequence, so this is the only place it is
                // zeroed.
                m_tracking = 0.0;
                // Arms the one-time limit and acquisition setup for the first move.
                inputs.SetupTrigger = true;
                //nothing to refine if kfv is zero
                if (refinement && m_kfv.Value == 0)
                {
                    // With Kfv at zero the fine pass would only multiply zero, so it finishes
                    // without moving. This happens when coarse tuning found no positive tracking
                    // error.
                    inputs.MinorStateComplete = true;
                    return;
                }
            }

            // Move dispatch runs once per move. m_moveSent stays false across calls while the node
            // is not ready.
            if (!m_moveSent)
            {
                //Setup move limits, sample delay and data acquisition
                if (inputs.SetupTrigger)
                {
                    // Half-velocity moves scale velocity by 0.5 and acceleration by 0.25. A
                    // reduction factor R divides velocity by R and acceleration by R squared, so
                    // the move keeps its shape and its duration grows by R / scaling. Example: R =
                    // 2 on a half-velocity move gives velocity x0.25, acceleration x0.0625 and an
                    // acquisition time of 4 x m_ffMoveDuration plus the command tune delay.
                    double velLimitScaling = m_moveHalfVel ? .5 : 1;
                    m_accLim.ValueSetRequest(m_ffAccLim * (Math.Pow(velLimitScaling / m_moveReductionFactor, 2)));
                    m_velLim.ValueSetRequest(m_ffVelLim * velLimitScaling / m_moveReductionFactor);         

                    // Converts the command tune delay into scope samples, which are trimmed from
                    // both ends of the averaging window.
                    m_rasDelaySamples = (int)(m_cmdTuneDelay.Value / m_scope.SampleTimeMs);

                    // Acquisition is started before the move is sent.
                    m_autoTuneUtils.StartDataAcqTask(m_ffMoveDuration * m_moveReductionFactor / velLimitScaling + m_cmdTuneDelay.Value, true);

                    // Cleared so the limits and acquisition are not sent again while waiting for
                    // the node to become ready.
                    inputs.SetupTrigger = false;
                }

                if (m_autoTuneUtils.NotReadyForNextMove())
                {
                    // Returning here keeps m_moveSent false, so later calls retry the move without
                    // repeating the setup.
                    return;
                }

                // The integrator is zeroed for the length of each move and restored once that
                // move's scope data has arrived, so integral action is off while the tracking
                // error is captured.
                m_ki.ValueSetRequest(0);
                // This method never clears WaitForScope; every call returns just after the
                // dispatch block until the flag is false again.
                inputs.WaitForScope = true;
                m_autoTuneUtils.ClearLastMove();
                // The distance is always the planned feed-forward distance, truncated to int and
                // signed by the current direction. Only velocity and acceleration differ between
                // full, half and reduced moves.
                int posnChange = (int)(m_moveDirPos ? inputs.FeedForwardDistLim : -inputs.FeedForwardDistLim);                
                m_atLogger.LogStatus("Relative Move", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {posnChange}");
                m_relativeMove.Execute(posnChange);
                // Re-arms the setup for whichever move comes next.
                inputs.SetupTrigger = true;
                m_moveSent = true;
            }

            if (inputs.WaitForScope) return;

            // From here Ki is back at its entry value until the next move zeroes it. The capture
            // is averaged over its middle half, from a quarter to three quarters of VarPtsCount,
            // trimmed by the delay samples at each end and scaled by ServoCntsPerCmdCnt; for
            // example, 400 points with 10 delay samples average samples 110 to 290. Full-velocity
            // averages add to m_tracking and half-velocity averages subtract.
            m_ki.ValueSetRequest(m_initKi);

            //Only happens on fault
            if (m_autoTuneUtils.ScopeData == null)
                return;           

            //Check for saturation
            m_saturated = m_saturated || AutoTuneUtilities.GetDataSaturated(m_autoTuneUtils.ScopeData);

            //Stores largest move magnitude
            m_maxVal = Math.Max(m_maxVal, AutoTuneUtilities.GetMaxValue(m_autoTuneUtils.ScopeData));

            //get scope data average and convert to position domain
            var scopeAverage = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, (inputs.VarPtsCount / 4) + m_rasDelaySamples, ((inputs.VarPtsCount) * 3) / 4 - m_rasDelaySamples) * inputs.ServoCntsPerCmdCnt;

            //Accumulate tracking positively for full velocity move, neg for half velocity move
            m_tracking += m_moveHalfVel ? -scopeAverage : scopeAverage;

            //Move until unidirectional or until both directions are finished
            if (m_moveDirPos == inputs.StepDirPositive)
            {
                // In unidirectional mode the sequence is a full move and then a half move, both in
                // the step direction. In bidirectional mode it is full forward, full reverse, half
                // forward, half reverse, so the axis ends where it started.
                if (inputs.Unidirectional)
                {
                    //move is finished
                    if (m_moveHalfVel)
                    {
                        // Both unidirectional moves are done.
                        m_analyzeResults = true;
                    }
                    else //make next move
                    {
                        m_moveHalfVel = true;
                        // Same direction again, now at half velocity.
                        m_moveSent = false;
                    }

                }
                else //bidirectional
                {
                    // In bidirectional mode, a move in the step direction is always followed by
                    // one in the opposite direction at the same velocity.
                    m_moveDirPos = !inputs.StepDirPositive;
                    m_moveSent = false;
                }
            }
            else
            {
                //In negative dir, move is finished
                if (m_moveHalfVel)
                {
                    // The reverse half-velocity move is the last of the four.
                    m_analyzeResults = true;
                }
                else//Do opposite move
                {
                    // After the reverse full move, the sequence continues at half velocity in the
                    // step direction.
                    m_moveDirPos = inputs.StepDirPositive;
                    m_moveSent = false;
                    m_moveHalfVel = true;
                }
            }

            // Analysis runs once per finished sequence. Each early return below leaves m_retest
            // set, so the next call restarts the sequence with the new settings.
            if (m_analyzeResults)
            {
                //Reduce move velocity if the move saturates max current after one iteration
                if (m_saturated && !refinement && (inputs.FeedForwardDistLim / m_moveReductionFactor) > inputs.PosnStepSize && m_moveReductionFactor < 4)
                {
                    // A saturation retest happens only in coarse tuning, only while the factor is
                    // below 4 and only while FeedForwardDistLim divided by the factor is still
                    // larger than PosnStepSize.
                    m_retest = true;
                    m_moveReductionFactor++;
                    m_atLogger.LogStatus("Saturated", $"Reduction factor changing to {m_moveReductionFactor}");
                    return;
                }

                //Increment scope gain if we get a max value and are not in refinement
                if (m_maxVal > 0.95 && !refinement)
                {
                    // In coarse tuning, a peak above 0.95 doubles the monitor range and repeats
                    // the sequence at the same reduction factor. Example: with ServoCntsPerCmdCnt
                    // at 4, the range goes from 64 to 128.
                    m_retest = true;
                    inputs.ScopeRangeFactor *= 2;
                    double scopeRange = 256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor;
                    m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking, scopeRange, 0);
                    m_atLogger.LogStatus("ScopeRange", $"changing to {scopeRange}");
                    return;
                }

                //Average value of two directions
                if (!inputs.Unidirectional)
                {
                    // Two moves per direction were summed, so halving gives the full-minus-half
                    // difference for one direction.
                    m_tracking /= 2;
                }

                m_atLogger.LogStatus("Tracking", $"Tracking = {m_tracking:#,##0.##}");

                // The fine pass rescales the current Kfv by comparing this result T with the
                // coarse error E saved in m_ffTrackingErr.
                if (refinement)
                {
                    // When T is not below E the gain is doubled; the maximum check in
                    // PerformActions is what stops repeated doubling.
                    if (m_ffTrackingErr - m_tracking <= 0) //don't move backwards and increase tracking error, limited anyways
                    {
                        m_kfv.ValueSetRequest(2 * m_kfv.Value);
                    }   
                    else
                    {
                        //Limits movement to 2x, need for Kfv refinement to not overshoot out of range
                        var expectedVal = Math.Min(2, m_ffTrackingErr / (m_ffTrackingErr - m_tracking)) * m_kfv.Value;

                        //Limit value to int32
                        expectedVal = Math.Clamp(expectedVal, Int32.MinValue, Int32.MaxValue);

                        // Otherwise Kfv is multiplied by E / (E - T), capped at 2, then clamped to
                        // the int range and truncated. Example: E = 50 and T = 10 give 1.25 x Kfv;
                        // T = -50 gives 0.5 x Kfv.
                        m_kfv.ValueSetRequest((int)expectedVal);
                    }
                    
                }
                else
                {
                    //Positive tracking error only - dealing with other cases
                    if (m_tracking > 0)
                    {
                        //convert the tracking error to kfv gain
                        var velLim = m_ffVelLim * inputs.ServoCntsPerCmdCnt / inputs.ScaleVelAccFactor * (m_sampleRate.Value / 1e6) / m_moveReductionFactor;
                        // The coarse error is saved for the fine pass. velLim above is the
                        // feed-forward velocity converted with the sample rate and divided by the
                        // reduction factor that was actually used.
                        m_ffTrackingErr = m_tracking;
                        // The gain added is tracking * Kv * Kp / (velLim * 2^18), clamped and then
                        // truncated by the int cast. Example: starting from Kfv 0 with tracking
                        // 50, Kv 1000, Kp 2000 and velLim 2 gives 100,000,000 / 524,288, about
                        // 190.7, which is written as 190.
                        var expectedKfvValDouble = m_kfv.Value + (m_ffTrackingErr * m_kv.Value * m_kp.Value) / (velLim * Math.Pow(2, 18));

                        //limiting expected kfv value to range of int32
                        expectedKfvValDouble = Math.Clamp(expectedKfvValDouble, Int32.MinValue, Int32.MaxValue);

                        m_kfv.ValueSetRequest((int)expectedKfvValDouble);
                    }
                    else
                    {
                        // A zero or negative result gives no usable estimate, so Kfv is zeroed
                        // and, while the factor is below 4, the sequence repeats with slower
                        // moves. At factor 4 the pass completes with Kfv at 0, which makes the
                        // fine pass finish at once.
                        m_kfv.ValueSetRequest(0);
                        //move again with smaller move parameter because tuner has gained no useful information
                        if (m_moveReductionFactor < 4 && !refinement)
                        {
                            m_retest = true;
                            m_moveReductionFactor++;
                            m_atLogger.LogStatus("Negative",$"Reduction factor changing to {m_moveReductionFactor}");
                            return;
                        }
                    }
                }

                // Reached only after a gain was written or no retest was left; the PerformActions
                // state machine then moves on.
                inputs.MinorStateComplete = true;
            }
        }

        /// <summary>
        /// Sub-states run in the order StepResponse, Setup, CoarseTuning, FineTuning and return to
        /// Idle on completion, failure or exit.
        /// </summary>
        private enum KfvTuneState
        {
            Idle,
            StepResponse,
            Setup,
            CoarseTuning,
            FineTuning
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Only the relative move command is disposed; the utilities, scope and logger passed to
        /// the constructor are not disposed here. m_disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_relativeMove.Dispose();
                }
                m_disposed = true;
            }
        }
        
        public void Dispose()
        {
            // Repeated calls are harmless because the guard in the protected overload runs the
            // disposal only once.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
