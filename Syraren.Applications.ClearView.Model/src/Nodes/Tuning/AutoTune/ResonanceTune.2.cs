/*
 * Runs the resonance-tuning stage of auto-tune as a non-blocking state machine that advances one
 * step per PerformActions call. TransitionInto starts it in Setup. Setup works out a stroke
 * window, splits it into equal relative moves and may first send an absolute move to one end.
 * RemoveResonance alternates position steps with scope-captured relative moves across that window
 * and back, then returns to the recorded home position; it can continue into TuneKpZero. Waits are
 * held as flags on the shared Inputs object, and each call returns early while one is pending.
 * TransitionOutOf restores the two settle-mode fields that setup changed.
 */
using System;
using System.Diagnostics;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    class ResonanceTune : IAutoTuneState<Inputs, Outputs>
    {
        private StateStatus m_status;
        private ResonanceTuneState m_resonTuneState;

        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly IAutoTuneLogger m_atLogger;

        private readonly AbsolutePositionMove m_absolutePositionMove;
        private readonly RelativePositionMove m_relativeMove;
        /// <summary>
        /// Timeout in milliseconds for the current move, compared against
        /// m_stopwatch.ElapsedMilliseconds in both wait loops.
        /// </summary>
        private double m_moveTimeout;
        /// <summary>
        /// Allows one refresh of the idle/done flags after a timeout before the wait loop throws;
        /// it is cleared whenever a new move is sent.
        /// </summary>
        private bool m_triedRefresh;

        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_knv;
        private readonly IParamField m_disableNonLinear;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameter<double> m_speedLim;
        private readonly IParameter<int> m_posnCmd;
        private readonly IParamField m_configAntiHunt;
        private readonly IParameter<double> m_cmdTuneDelay;
        private readonly IParameter<double> m_velLimit;
        private readonly IParameter<double> m_accelLimit;

        /// <summary>
        /// Number of equal relative moves that together cover FeedForwardDistLim; it is at least 1.
        /// </summary>
        private int m_fullStrokeMoveCount;
        /// <summary>
        /// Count of sweep moves taken. It rises on the outbound pass and falls on the return pass,
        /// so 0 with m_resonMoveDir == -1 means the sweep is back at its start.
        /// </summary>
        private int m_resonMoveIndex;
        /// <summary>
        /// +1 while sweeping outward and -1 after reversing; it multiplies the per-move distance.
        /// </summary>
        private int m_resonMoveDir;
        private bool m_sendHomeMove;
        /// <summary>
        /// Absolute start position used when the window does not fit ahead of the current position
        /// in the step direction.
        /// </summary>
        private double m_strokeHomePosn;
        /// <summary>
        /// Settle deadline in inputs.TotalTime units for ResTuneSetup, set to 500 past the send
        /// time.
        /// </summary>
        private double m_settledTimeSetup;
        /// <summary>
        /// Same 500-unit settle deadline, used by the moves in TuneResonance.
        /// </summary>
        private double m_settledTimeTuneRes;
        private bool m_homeMoveSent;
        /// <summary>
        /// Toggles each pass, so a position step and a relative move alternate; the flag is not
        /// toggled while the scope trigger is still unarmed.
        /// </summary>
        private bool m_sendStep;

        private readonly Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// FFT capture timebase passed to StartDataAcqTask; it is recomputed in setup and again
        /// once the initial step response completes.
        /// </summary>
        private double m_timeBase;

        private enum ResonanceTuneState
        {
            /// <summary>
            /// In Idle, PerformActions does nothing; every finishing, failing or exception path
            /// sets this.
            /// </summary>
            Idle = 0,
            Setup,
            RemoveResonance,
            TuneKpZero,
        }

        #region Constructor
        /// <summary>
        /// Resolves both move commands and every parameter once, and throws on the first one that
        /// is missing. Ki falls back to the KiOut key.
        /// </summary>
        public ResonanceTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, ICommandShepherd commandShepherd, IAutoTuneLogger atLogger)
        {
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            //get commands
            var absPosnMove = commandShepherd.TryGetCommand(CommandKeysEnum.AbsolutePositionMove) as AbsolutePositionMove;
            var relPosnMove = commandShepherd.TryGetCommand(CommandKeysEnum.RelativePositionMove) as RelativePositionMove;
            if (absPosnMove == null || relPosnMove == null)
            {
                throw new Exception();
            }


            //get params
            if (!paramCollection.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.Ki, out var ki) &&
                !paramCollection.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.KiOut, out ki))
            {
                // Reached only when neither the Ki key nor the KiOut key resolves.
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.KNV, out IParameter<int> knv))
            {
                throw new Exception();
            }
            // DisableNonLinearGains and AntiHunt are both fields of the same ConfigSettleMode
            // parameter.
            if (!paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigSettleMode, "DisableNonLinearGains",
                out var disableNonLinear))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.CmdTuneReg, out var cmdTuneReg))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.StepResActv, out IParameter<int> stepResActive))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.SpeedLimLd, out IParameter<double> speedLim))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.PosnCmd, out IParameter<int> posnCmd))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigSettleMode, "AntiHunt",
                out var configAntiHunt))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.CmdTuneDly, out IParameter<double> cmdTuneDelay))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.VelLim, out IParameter<double> velLimit))
            {
                throw new Exception();
            }
            if (!paramCollection.TryGetParam(sFndCLIWrapper.ParameterKeys.AccLim, out IParameter<double> accelLimit))
            {
                throw new Exception();
            }

            
            //params
            m_absolutePositionMove = absPosnMove;
            m_relativeMove = relPosnMove;

            m_ki = ki;
            m_knv = knv;
            m_disableNonLinear = disableNonLinear;
            m_cmdTuneReg = cmdTuneReg;
            m_stepResActive = stepResActive;
            m_speedLim = speedLim;
            m_posnCmd = posnCmd;
            m_configAntiHunt = configAntiHunt;
            m_cmdTuneDelay = cmdTuneDelay;
            m_velLimit = velLimit;
            m_accelLimit = accelLimit;
        }
        #endregion

        #region IStateBase Members
        public AtMajorState AutoTuneState()
        {
            return AtMajorState.ResonanceTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // MinorStateComplete is set true so that the first ResTuneSetup call runs its one-time
            // initialisation block.
            m_status = StateStatus.InProgress;
            inputs.DetectLowResonances = false;
            m_resonTuneState = ResonanceTuneState.Setup;
            inputs.MinorState = "SETUP";
            inputs.MinorStateComplete = true;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // Checked before any sub-state work on every call; an alert fails the stage and
                // parks it in Idle.
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_resonTuneState = ResonanceTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_resonTuneState)
                {
                    case ResonanceTuneState.Setup:
                        ResTuneSetup(inputs);
                        // ResTuneSetup sets MinorStateComplete only after its home move and settle
                        // waits are finished, so this transition waits for them.
                        if (inputs.MinorStateComplete)
                        {
                            m_resonTuneState = ResonanceTuneState.RemoveResonance;
                            inputs.MinorState = "FULL STROKE";
                        }
                        break;
                    case ResonanceTuneState.RemoveResonance:
                        TuneResonance(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            // A resonance flagged during the sweep ends the stage here, without
                            // the Kp tuning branch.
                            if (inputs.ResonanceDetected)
                            {
                                m_atLogger.LogStatus("Reson Retune", "");
                                m_resonTuneState = ResonanceTuneState.Idle;
                                inputs.MinorState = "CLEANUP";
                                m_status = StateStatus.Completed;
                            }
                            else
                            {
                                if (inputs.TuneKvKp)
                                {
                                    // Ki and KNV are requested as zero before the position-step
                                    // setup, so TuneKpZero runs with those gains cleared.
                                    m_ki.ValueSetRequest(0);
                                    m_knv.ValueSetRequest(0);
                                    m_autoTuneUtils.PosnStepSetup();
                                    m_resonTuneState = ResonanceTuneState.TuneKpZero;
                                    inputs.MinorState = "TUNE KPZERO";
                                }
                                else
                                {
                                    m_resonTuneState = ResonanceTuneState.Idle;
                                    inputs.MinorState = "CLEANUP";
                                    m_status = StateStatus.Completed;
                                }
                            }
                        }
                        break;
                    case ResonanceTuneState.TuneKpZero:
                        // Called on each pass; completion is read from inputs.MinorStateComplete
                        // after every call.
                        m_autoTuneUtils.TuneKpZero();
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Reson No OS", "");
                            m_resonTuneState = ResonanceTuneState.Idle;
                            inputs.MinorState = "CLEANUP";
                            m_status = StateStatus.Completed;
                        }
                        break;
                    case ResonanceTuneState.Idle:
                        break;
                }
            }
            catch (Exception exception)
            {
                // The stage is logged, failed and parked in Idle before the exception is passed on
                // to the caller.
                m_atLogger.LogStatus("Resonance Error", exception.Message);
                m_resonTuneState = ResonanceTuneState.Idle;
                m_status = StateStatus.Failed;
                throw exception;
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Puts back AntiHunt = 1 and DisableNonLinearGains = 0, which setup had set to 0 and
            // 1.
            m_configAntiHunt.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_resonTuneState = ResonanceTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_status = StateStatus.Completed;
            m_atLogger.LogStatus("Res Tune Complete", "");
        }

        #endregion

        #region Private Members
        /// <summary>
        /// On a call with MinorStateComplete true, it computes the sweep window and move count.
        /// Later calls poll the optional home move and its idle and settle waits, and set
        /// MinorStateComplete once all of them clear.
        /// </summary>
        private void ResTuneSetup(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_sendHomeMove = false;
                m_disableNonLinear.ValueSetRequest(1);
                m_autoTuneUtils.SetupOverSampleMode(inputs.UseOverSampling);

                SetupForSlowResonanceMove(inputs);

                // FullStrokeStarted keeps the window, move count and home position from being
                // recomputed if setup is entered again.
                if (!inputs.FullStrokeStarted)
                {
                    m_posnCmd.Refresh();
                    inputs.HomePosition = m_posnCmd.Value;

                    m_configAntiHunt.ValueSetRequest(0);

                    // we'll limit the max distance for the FF to 5% of the total stroke for safety
                    int ffMax = (int) Math.Max((inputs.StrokeMax - inputs.StrokeMin) * .05,
                        m_stepResActive.Value * 20 / 360);
                    // but we're also limited to our current step size magnitude
                    ffMax = (int) Math.Min(ffMax, m_stepResActive.Value * 1.25);

                    // and the FF range is centered around the home position, so construct the upper and lower bounds
                    int ffBoundL = Math.Min(m_posnCmd.Value, inputs.StrokeMin + ffMax);
                    // Continuing the example with the command at 50000: ffBoundL = 1000 and
                    // ffBoundU = 99000, so the window is 98000.
                    int ffBoundU = Math.Max(m_posnCmd.Value, inputs.StrokeMax - ffMax);

                    inputs.FeedForwardDistLim = ffBoundU - ffBoundL;

                    if (!inputs.Unidirectional)
                    {
                        if (inputs.StepDirPositive)
                        {
                            // Moving positive, 50000 + 98000 is greater than 99000, so a home move
                            // is needed first.
                            m_sendHomeMove = ((m_posnCmd.Value + inputs.FeedForwardDistLim) > ffBoundU);
                        }
                        else
                        {
                            m_sendHomeMove = ((m_posnCmd.Value - inputs.FeedForwardDistLim) < ffBoundL);
                        }
                    }
                    else
                    {
                        // In unidirectional mode the window is replaced by 25 step sizes and no
                        // home move is computed.
                        inputs.FeedForwardDistLim = m_stepResActive.Value * 25;
                    }

                    // From here the sign of FeedForwardDistLim carries the sweep direction.
                    if (!inputs.StepDirPositive)
                        inputs.FeedForwardDistLim = -inputs.FeedForwardDistLim;

                    if (m_sendHomeMove)
                    {
                        // The start position is chosen so that the full window ends exactly at the
                        // far bound; in the example this is 99000 − 98000 = 1000.
                        m_strokeHomePosn = (inputs.StepDirPositive ? ffBoundU : ffBoundL) - inputs.FeedForwardDistLim;
                    }

                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(1000.0);

                    // The move count is the window's travel time at the velocity limit (scaled to
                    // milliseconds) divided by the timebase, truncated, with a minimum of 1. For
                    // example, 5000 / 1000 gives 5 moves.
                    m_fullStrokeMoveCount = (int)Math.Max(1.0, Math.Abs(inputs.FeedForwardDistLim * inputs.ScaleVelAccFactor * 1000.0 / m_velLimit.Value) / m_timeBase);

                    // FeedForwardDistLim becomes the per-move distance; in the example, 98000 / 5
                    // = 19600.
                    inputs.FeedForwardDistLim = inputs.FeedForwardDistLim / m_fullStrokeMoveCount;

                    m_resonMoveIndex = 0;
                    m_resonMoveDir = 1;
                }
            }

            if (m_sendHomeMove)
            {
                // The home move is held back until the drive reports it is ready; until then each
                // call returns here.
                if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
                {
                    return;
                }

                m_sendHomeMove = false;

                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout((int) m_strokeHomePosn, true);
                m_triedRefresh = false;

                m_autoTuneUtils.ClearLastMove();

                inputs.WaitForIdle = true;
                inputs.WaitForSettled = true;
                m_settledTimeSetup = inputs.TotalTime + 500;

                m_absolutePositionMove.Execute((int) m_strokeHomePosn);
                m_stopwatch.Restart();
            }

            if (inputs.WaitForIdle)
            {
                // Done clears both waits. Idle clears only the idle wait, so the 500-unit settle
                // deadline still runs.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForIdle = false;
                    inputs.WaitForSettled = false;
                    m_stopwatch.Reset();
                }
                else if (m_autoTuneUtils.MoveWentIdle)
                {
                    inputs.WaitForIdle = false;
                    m_stopwatch.Reset();
                }
                else
                {
                    if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                    {
                        // On the first timeout the idle/done flags are refreshed and the check
                        // repeats on the next call. A second timeout throws.
                        if (!m_triedRefresh)
                        {
                            m_triedRefresh = true;
                            m_autoTuneUtils.RefreshMoveWentIdle();
                            m_autoTuneUtils.RefreshMoveWentDone();
                            return;
                        }

                        m_stopwatch.Reset();
                        m_atLogger.LogStatus("ResTuneSetup Error", "Spent too much time waiting for move idle/done.");
                        throw new Exception("Spent too much time waiting for move idle/done.");
                    }

                    // While the move is still running the settle deadline keeps sliding, so the
                    // 500 is counted from when the move stops.
                    m_settledTimeSetup = inputs.TotalTime + 500;
                }
            }

            if (inputs.WaitForSettled && m_settledTimeSetup > inputs.TotalTime)
            {
                // A done report ends the settle wait, but this call still returns; setup finishes
                // on the next call.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForSettled = false;
                }
                return;
            }
            inputs.WaitForSettled = false;

            // Marks the sweep window as computed so that re-entering setup keeps it.
            inputs.FullStrokeStarted = true;
            inputs.MinorStateComplete = true;
        }

        /// <summary>
        /// The first call after setup resets the flags and starts a position step. Later calls work
        /// in this order: force an overdue scope trigger, finish the step response, wait for idle
        /// and settle, end after a home move or a detected resonance, wait for drive readiness and
        /// scope data, detect the end of the sweep, then send either a step or a relative move.
        /// </summary>
        private void TuneResonance(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                inputs.WaitForIdle = false;
                inputs.WaitForSettled = false;
                m_homeMoveSent = false;
                inputs.ResonanceDetected = false;

                inputs.WaitForScope = false;
                inputs.WaitForTrigger = false;
                inputs.SetupTrigger = true;

                m_sendStep = true;
                // StepRespComplete is preset true. If PosnStep leaves it true the slow-move setup
                // runs immediately; otherwise the block below finishes it once the step response
                // completes.
                inputs.StepRespComplete = true;
                // Keeps the step timebase at no less than 250.
                inputs.StepTimeBase = Math.Max(inputs.StepTimeBase, 250);
                m_autoTuneUtils.PosnStep(evalSettledPosition: false);

                if (inputs.StepRespComplete)
                {
                    SetupForSlowResonanceMove(inputs);
                    // The timebase is the trapezoidal move time, converted to milliseconds, plus
                    // CmdTuneDly.
                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(
                        CalcMoveTimeSec(inputs.FeedForwardDistLim * inputs.ScaleVelAccFactor, m_velLimit.Value,
                            m_accelLimit.Value) * 1000.0 +
                        m_cmdTuneDelay.Value);
                }
                return;
            }

            // If the scope has not triggered within 1000 of a sweep move, a capture is started
            // with its second argument false and the trigger wait is dropped.
            if (inputs.WaitForTrigger && inputs.WaitForScope && inputs.TotalTime > inputs.TriggerDeadline)
            {
                m_atLogger.LogStatus("Forcing trigger", "");
                m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                inputs.WaitForTrigger = false;
            }

            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(evalSettledPosition: false);

                if (inputs.StepRespComplete)
                {
                    SetupForSlowResonanceMove(inputs);
                    // On this path the timebase is the per-move travel time at the velocity limit,
                    // capped at 1000, and oversampling is switched on.
                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(
                        Math.Min(1000.0, Math.Abs(inputs.FeedForwardDistLim) * inputs.ScaleVelAccFactor * 1000.0 / m_velLimit.Value));
                    m_autoTuneUtils.SetupOverSampleMode(true);
                }
                return;
            }

            if (inputs.WaitForIdle)
            {
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForIdle = false;
                    inputs.WaitForSettled = false;
                    m_stopwatch.Reset();
                }
                else if (m_autoTuneUtils.MoveWentIdle)
                {
                    inputs.WaitForIdle = false;
                    m_stopwatch.Reset();
                }
                else
                {
                    if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                    {
                        if (!m_triedRefresh)
                        {
                            m_triedRefresh = true;
                            m_autoTuneUtils.RefreshMoveWentIdle();
                            m_autoTuneUtils.RefreshMoveWentDone();
                            return;
                        }

                        m_stopwatch.Reset();
                        m_atLogger.LogStatus("Tune Resonance Error", "Spent too much time waiting for move idle/done.");
                        throw new Exception("Spent too much time waiting for move idle/done.");
                    }

                    m_settledTimeTuneRes = inputs.TotalTime + 500;
                }
            }

            if (inputs.WaitForSettled && m_settledTimeTuneRes > inputs.TotalTime)
            {
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForSettled = false;
                }
                return;
            }

            // The stage ends once the return-home move has settled, or as soon as a resonance is
            // flagged.
            if (m_homeMoveSent || inputs.ResonanceDetected)
            {
                inputs.MinorStateComplete = true;
                return;
            }

            if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
            {
                return;
            }

            if (inputs.WaitForScope)
            {
                return;
            }

            bool homeMove = false;

            // Trace with a move count of 3: the index goes 0→1→2→3, the direction flips to -1, the
            // index goes 3→2→1→0, and then the home move follows. That is six relative moves, each
            // preceded by a step.
            if (m_resonMoveIndex == m_fullStrokeMoveCount)
            {
                if (inputs.Unidirectional)
                {
                    m_atLogger.LogStatus("Transition", "Full stroke complete");
                    homeMove = true;
                }
                else
                {
                    m_resonMoveDir = -1;
                }
            }
            if (m_resonMoveIndex == 0 && m_resonMoveDir == -1)
            {
                m_atLogger.LogStatus("Transition", "Full stroke complete");
                homeMove = true;
            }

            if (homeMove)
            {
                m_posnCmd.Refresh();
                // Unidirectional sweeps finish without returning home; bidirectional ones skip the
                // move if the command already equals HomePosition.
                if (inputs.Unidirectional || m_posnCmd.Value == inputs.HomePosition)
                {
                    inputs.MinorStateComplete = true;
                }
                else
                {
                    m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(inputs.HomePosition, true);
                    m_triedRefresh = false;
                    m_autoTuneUtils.ClearLastMove();
                    inputs.WaitForIdle = true;
                    inputs.WaitForSettled = true;
                    m_settledTimeTuneRes = inputs.TotalTime + 500;
                    m_absolutePositionMove.Execute(inputs.HomePosition);
                    m_stopwatch.Restart();
                    // Marks the home move so that, once its waits clear, the check above completes
                    // the stage.
                    m_homeMoveSent = true;
                }
                return;
            }

            if (m_sendStep)
            {
                m_autoTuneUtils.PosnStepSetup();
                m_autoTuneUtils.PosnStep(evalSettledPosition: false);
            }
            else
            {
                if (inputs.SetupTrigger)
                {
                    // Capture setup is requested once per move, and the move is sent only after
                    // ScopeTriggerArmed reports true.
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, true);
                    inputs.SetupTrigger = false;
                }

                if (!m_autoTuneUtils.ScopeTriggerArmed)
                {
                    return;
                }

                // The index is advanced before the move is sent, so it counts moves issued.
                m_resonMoveIndex += m_resonMoveDir;
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;
                inputs.ResonanceDetected = false;

                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout((int) (inputs.FeedForwardDistLim * m_resonMoveDir));
                m_triedRefresh = false;
                m_autoTuneUtils.ClearLastMove();

                inputs.WaitForIdle = true;
                inputs.WaitForSettled = true;
                inputs.WaitForTrigger = true;
                // Deadline for the forced-trigger check at the top of this method.
                inputs.TriggerDeadline = inputs.TotalTime + 1000;
                inputs.SetupTrigger = true;

                m_settledTimeTuneRes = inputs.TotalTime + 500;
                // The relative distance is the per-move distance signed by the sweep direction, so
                // the return pass retraces the outbound moves.
                m_relativeMove.Execute((int) (inputs.FeedForwardDistLim * m_resonMoveDir));
                m_stopwatch.Restart();
            }
            m_sendStep = !m_sendStep;
        }

        /// <summary>
        /// Writes "0x4" to CmdTuneReg and sets the scope to TrqMeas. Velocity limit = Min(step ×
        /// scale × 50 / 60, 0.75 × SpeedLimLd); for example, step 800, scale 1 and a speed limit of
        /// 2000 give Min(666.7, 1500) = 666.7. The acceleration limit is 10 times that.
        /// </summary>
        private void SetupForSlowResonanceMove(Inputs inputs)
        {
            m_cmdTuneReg.ValueSetRequest("0x4");
            m_velLimit.ValueSetRequest(Math.Min(m_stepResActive.Value * inputs.ScaleVelAccFactor * 50.0 / 60.0, m_speedLim.Value * 0.75));
            m_accelLimit.ValueSetRequest(m_velLimit.Value * 10.0);
            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, 100.0);
        }

        /// <summary>
        /// Time for a move under a trapezoidal profile. When |distance| is below v²/a, the peak
        /// velocity is never reached and the profile is triangular. Example with v = 10 and a = 100
        /// (v²/a = 1): d = 0.5 gives 2√0.005 ≈ 0.141, and d = 5 gives (5 − 1)/10 + 2×0.1 = 0.6.
        /// </summary>
        private double CalcMoveTimeSec(double distance, double vel, double accel)
        {
            if (Math.Abs(distance) < Math.Pow(vel, 2.0) / accel)
            {
                return 2.0 * Math.Pow(Math.Abs(distance) / accel, 0.5);
            }
            return (Math.Abs(distance) - Math.Pow(vel, 2.0) / accel) / vel + 2.0 * vel / accel;
        }


        #endregion
    }
}
