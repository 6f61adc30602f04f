/*
 * Runs the resonance phase of auto-tune as a polled state machine: TransitionInto enters Setup,
 * and each PerformActions call first fails on any drive alert, then advances one minor state
 * (Setup, RemoveResonance, optionally TuneKpZero). Setup disables nonlinear gains, sets slow-move
 * limits, splits the stroke into equal relative moves and may send an absolute move to the stroke
 * start first. RemoveResonance alternates a position step with a scope-captured slow move,
 * sweeping out and back unless unidirectional. Progress is shared with AutoTuneUtilities through
 * Inputs flags, chiefly MinorStateComplete, and TransitionOutOf restores anti-hunt and nonlinear
 * gains.
 */
#nullable enable
using System;
using System.Diagnostics;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    internal class ResonanceTune :
        IAutoTuneState<Inputs, Outputs>
    {
        #region Private Members

        /// <summary>
        /// Reported through Status(). It is set to Failed on an alert or exception, and to
        /// Completed when the last minor state finishes or on TransitionOutOf.
        /// </summary>
        private StateStatus m_status; 
        /// <summary>
        /// Minor states are walked in the order Setup, RemoveResonance, then optionally TuneKpZero.
        /// Idle means a PerformActions call does nothing more.
        /// </summary>
        private enum ResonanceTuneState
        {
            Idle,
            Setup,
            RemoveResonance,
            TuneKpZero
        }
        private ResonanceTuneState m_resonTuneState;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly AutoTuneLogger m_atLogger;

        private readonly INodeCommand<int> m_absoluteMove;
        private readonly INodeCommand<int> m_relativeMove;

        /// <summary>
        /// Times the current move against m_moveTimeout. It is restarted when a move is sent and
        /// reset once the move goes idle or done.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Millisecond limit from CalculateMoveTimeout for the move in flight, compared with the
        /// stopwatch's elapsed milliseconds.
        /// </summary>
        private double m_moveTimeout;
        /// <summary>
        /// Allows one refresh of the idle and done flags after a timeout before the wait counts as
        /// failed.
        /// </summary>
        private bool m_triedRefresh;

        // Parameter Interfaces
        private readonly Model.Parameters.IParameter<int> m_ki;
        /// <summary>
        /// Zeroed together with m_ki before the TuneKpZero minor state.
        /// </summary>
        private readonly Model.Parameters.IParameter<int> m_knv;

        private readonly Model.Parameters.IParamField m_disableNonLinear;
        private readonly Model.Parameters.IBitFieldParam m_cmdTuneReg;
        private readonly Model.Parameters.IParameter<int> m_stepResActive;
        private readonly Model.Parameters.IParameter<double> m_speedLim;
        private readonly Model.Parameters.IParameter<int> m_posnCmd;
        private readonly Model.Parameters.IParamField m_configAntiHunt;
        private readonly Model.Parameters.IParameter<double> m_cmdTuneDelay;
        private readonly Model.Parameters.IParameter<double> m_velLimit;
        private readonly Model.Parameters.IParameter<double> m_accelLimit;

        /// <summary>
        /// Number of equal relative moves that make up one sweep across the stroke. It is always at
        /// least 1.
        /// </summary>
        private int m_fullStrokeMoveCount;
        /// <summary>
        /// Moves taken from the sweep start, changed by m_resonMoveDir on each move. Reaching
        /// m_fullStrokeMoveCount turns a bidirectional sweep back, and coming back to 0 ends it.
        /// </summary>
        private int m_resonMoveIndex;
        /// <summary>
        /// +1 while sweeping out, -1 while sweeping back.
        /// </summary>
        private int m_resonMoveDir;
        /// <summary>
        /// Set during planning when the sweep would overrun the travel window from the current
        /// position, so an absolute move to m_strokeHomePosn is sent before the sweep.
        /// </summary>
        private bool m_sendHomeMove;
        private double m_strokeHomePosn;
        /// <summary>
        /// Deadline in inputs.TotalTime units until which a stopped move is left to settle during
        /// Setup. It is pushed 500 ahead while the move still runs.
        /// </summary>
        private double m_settledTimeSetup;
        /// <summary>
        /// Same settle deadline, used during RemoveResonance.
        /// </summary>
        private double m_settledTimeTuneRes;
        /// <summary>
        /// Set when TuneResonance sends the return move to inputs.HomePosition, so the first pass
        /// after that move settles ends the minor state.
        /// </summary>
        private bool m_homeMoveSent;
        /// <summary>
        /// Flips between a position-step pass and a slow-move pass in TuneResonance.
        /// </summary>
        private bool m_sendStep;
        /// <summary>
        /// Scope time base for the slow-move captures, passed to StartDataAcqTask.
        /// </summary>
        private double m_timeBase;

        private bool m_disposed;
        #endregion

        /// <summary>
        /// Resolves both move commands and every parameter up front. Any missing item throws, so
        /// the readonly fields are assigned only on the success path.
        /// </summary>
        public ResonanceTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ICommandFactory commandFactory, AutoTuneLogger atLogger)
        {
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            var absoluteMove = commandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove);
            var relativeMove = commandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);
            if (absoluteMove != null && relativeMove != null)
            {
                // Ki is tried first and KiOut is the fallback; either one fills m_ki.
                if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.Ki, out Model.Parameters.IParameter<int>? ki) ||
                    paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.KiOut, out ki))
                {
                    if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.Knv, out Model.Parameters.IParameter<int>? knv) &&
                        paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigTune, "DisableNonLinearGains", out Model.Parameters.IParamField? disableNonLinear) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.StepResActive, out Model.Parameters.IParameter<int>? stepResActive) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.SpeedLimit, out Model.Parameters.IParameter<double>? speedLim) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.PositionCmd, out Model.Parameters.IParameter<int>? posnCmd) &&
                        paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigTune, "AntiHunt", out Model.Parameters.IParamField? configAntiHunt) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.CmdTuneDelay, out Model.Parameters.IParameter<double>? cmdTuneDelay) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.VelocityLimit, out Model.Parameters.IParameter<double>? velLimit) &&
                        paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.AccelLimit, out Model.Parameters.IParameter<double>? accelLimit) &&
                        paramTable.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.CmdTuneRegister, out Model.Parameters.IBitFieldParam? cmdTuneReg))
                    {
                        m_absoluteMove = absoluteMove;
                        m_relativeMove = relativeMove;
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
                        return;
                    }
                }
            }

            // Reached when either command, both gain keys, or any other parameter or field is
            // missing.
            absoluteMove?.Dispose();
            relativeMove?.Dispose();
            throw new InvalidOperationException("Error initializing AutoTune - ResonanceTune: Node Parameter or Command missing.");
        }

        #region IAutoTuneState Implementation

        public AtMajorState AutoTuneState() => AtMajorState.ResonanceTune;

        public StateStatus Status() => m_status;

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            inputs.DetectLowResonances = false;
            m_resonTuneState = ResonanceTuneState.Setup;
            inputs.MinorState = "SETUP";
            // Setting the flag makes the first ResTuneSetup call run its one-time setup block.
            inputs.MinorStateComplete = true;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // This check runs before every step. An alert stops the phase at once with Failed
                // and Idle, and later calls then do nothing.
                if (m_autoTuneUtils.AlertPresent())
                {
                    Utilities.Logging.TekLogger.LogWarn("Shutdown while tuning final resonance");
                    m_resonTuneState = ResonanceTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_resonTuneState)
                {
                    case ResonanceTuneState.Setup:
                        ResTuneSetup(inputs);
                        // ResTuneSetup sets MinorStateComplete only after any home move has gone
                        // idle and settled. The flag stays true into TuneResonance, where it
                        // triggers that state's one-time setup.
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
                            // A detected resonance ends the phase at once, skipping KpZero tuning.
                            if (inputs.ResonanceDetected)
                            {
                                m_atLogger.LogStatus("Reson Retune");
                                m_resonTuneState = ResonanceTuneState.Idle;
                                inputs.MinorState = "CLEANUP";
                                m_status = StateStatus.Completed;
                            }
                            else if (inputs.TuneKvKp)
                            {
                                // Apply no-OS gains before TuneKpZero state.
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
                        break;
                    case ResonanceTuneState.TuneKpZero:
                        // This state is entered with MinorStateComplete still true from
                        // TuneResonance, so when it ends depends on what TuneKpZero leaves in that
                        // flag.
                        m_autoTuneUtils.TuneKpZero();
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Reson No OS");
                            m_resonTuneState = ResonanceTuneState.Idle;
                            inputs.MinorState = "CLEANUP";
                            m_status = StateStatus.Completed;
                        }
                        break;
                    case ResonanceTuneState.Idle:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the wait timeouts, is logged, leaves the state Idle and
                // Failed, and is rethrown to the caller.
                m_atLogger.LogStatus("Resonance Error", e.Message);
                Utilities.Logging.TekLogger.LogError(e);
                m_resonTuneState = ResonanceTuneState.Idle;
                m_status = StateStatus.Failed;
                throw;
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Puts back the anti-hunt that setup turned off and clears the nonlinear-gain disable.
            // This runs whatever the outcome and also replaces a Failed status with Completed.
            m_configAntiHunt.ValueSetRequest(1u);
            m_disableNonLinear.ValueSetRequest(0u);
            m_resonTuneState = ResonanceTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_status = StateStatus.Completed;
            m_atLogger.LogStatus("Res Tune Complete");
        }
        #endregion

        /// <summary>
        /// Polled while in Setup. The first call (MinorStateComplete true) configures and plans.
        /// Later calls drive the optional absolute move through the idle and settle waits. The
        /// method ends by setting FullStrokeStarted and MinorStateComplete.
        /// </summary>
        private void ResTuneSetup(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                // Cleared so later calls skip this block and only poll the move. It is set again
                // at the end as the completion signal.
                inputs.MinorStateComplete = false;
                m_sendHomeMove = false;

                m_disableNonLinear.ValueSetRequest(1u);

                m_autoTuneUtils.SetupOverSampleMode(inputs.UseOverSampling);

                // Set up for slow move
                SetupForSlowResonanceMove(inputs);
                // Planning runs once per tune. After FullStrokeStarted is set, re-entering Setup
                // keeps the earlier move count, index and direction.
                if (!inputs.FullStrokeStarted)
                {
                    // Turn off Anti-Hunt for Resonance Move
                    m_posnCmd.Refresh();
                    inputs.HomePosition = m_posnCmd.Value;
                    m_configAntiHunt.ValueSetRequest(0u);
                    // Example: with StrokeMin -10000, StrokeMax 10000 and a step of 800, 5% of the
                    // stroke is 1000, and 800 * 20 / 360 is 44 in integer math. So huntStep is
                    // 1000, which the cap at 800 * 1.25 = 1000 leaves unchanged.
                    int huntStep = (int) Math.Max((inputs.StrokeMax - inputs.StrokeMin) * 0.05, m_stepResActive.Value * 20 / 360);
                    huntStep = (int) Math.Min(huntStep, m_stepResActive.Value * 1.25);
                    // travelMax and travelMin are the stroke ends pulled in by huntStep and
                    // widened to include the current command. At position 0 in the example they
                    // are -9000 and 9000, so FeedForwardDistLim is 18000.
                    int travelMax = Math.Min(m_posnCmd.Value, inputs.StrokeMin + huntStep);
                    int travelMin = Math.Max(m_posnCmd.Value, inputs.StrokeMax - huntStep);
                    inputs.FeedForwardDistLim = travelMin - travelMax;

                    if (!inputs.Unidirectional)
                    {
                        if (inputs.StepDirPositive)
                        {
                            // Positive case: 0 + 18000 passes 9000, so a home move is needed, and
                            // m_strokeHomePosn becomes 9000 - 18000 = -9000.
                            m_sendHomeMove = m_posnCmd.Value + inputs.FeedForwardDistLim > travelMin;
                        }
                        else
                        {
                            m_sendHomeMove = m_posnCmd.Value - inputs.FeedForwardDistLim < travelMax;
                        }
                    }
                    else
                    {
                        // Unidirectional sweeps use a fixed 25 steps of travel (20000 for a step
                        // of 800) and never send the setup home move.
                        inputs.FeedForwardDistLim = (int)(m_stepResActive.Value * 25);
                    }

                    if (!inputs.StepDirPositive)
                    {
                        // The sign carries the sweep direction into every relative move. In the
                        // negative case of the example, the home position becomes -9000 - (-18000)
                        // = 9000.
                        inputs.FeedForwardDistLim = -inputs.FeedForwardDistLim;
                    }
                    if (m_sendHomeMove)
                    {
                        m_strokeHomePosn = (inputs.StepDirPositive ? travelMin : travelMax) - inputs.FeedForwardDistLim;
                    }

                    // Setup Move and DataAcq parameters.
                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(1000);
                    // The count is distance times ScaleVelAccFactor times 1000 over the velocity
                    // limit, divided by the time base, and at least 1. Each move covers an equal
                    // share, so a quotient of 3 turns 18000 into three moves of 6000.
                    m_fullStrokeMoveCount = (int) Math.Max(1, Math.Abs(inputs.FeedForwardDistLim * inputs.ScaleVelAccFactor * 1000 / m_velLimit.Value) / m_timeBase);
                    inputs.FeedForwardDistLim /= m_fullStrokeMoveCount;
                    m_resonMoveIndex = 0;
                    m_resonMoveDir = 1;
                }
            }

            // Waits until the drive can take a move, then sends the absolute move once.
            // m_sendHomeMove is cleared so the move is not resent.
            if (m_sendHomeMove)
            {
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
                m_absoluteMove.Execute((int) m_strokeHomePosn);
                // Started after Execute, so the timeout covers only this move.
                m_stopwatch.Restart();
            }

            // see if the motor has stopped moving but make sure we don't waste too much time waiting
            if (inputs.WaitForIdle)
            {
                // Done ends both waits. Idle only ends the idle wait and leaves the settle
                // deadline to run.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForIdle = inputs.WaitForSettled = false;
                    m_stopwatch.Reset();
                }
                else if (m_autoTuneUtils.MoveWentIdle)
                {
                    inputs.WaitForIdle = false;
                    m_stopwatch.Reset();
                }
                else
                {
                    // On the first timeout, the idle and done flags are refreshed and the next
                    // call checks again. A second timeout throws TimeoutException, which
                    // PerformActions turns into Failed.
                    if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                    {
                        if (!m_triedRefresh)
                        {
                            m_triedRefresh = true;
                            m_autoTuneUtils.RefreshMoveWentIdle();
                            m_autoTuneUtils.RefreshMoveWentDone();
                            return;
                        }
                        else
                        {
                            m_stopwatch.Reset();
                            m_atLogger.LogStatus("ResTuneSetup Error", "Spent too much time waiting for move idle/done.");
                            Utilities.Logging.TekLogger.LogError("Spent too much time waiting for move idle/done.");
                            throw new TimeoutException("Spent too much time waiting for move idle/done.");
                        }
                    }

                    // While the move still runs, the settle deadline keeps moving 500 past the
                    // current time, so settling is counted from when the move stops.
                    m_settledTimeSetup = inputs.TotalTime + 500;
                }
            }

            // Settling ends early if the move reports done, otherwise when the deadline passes.
            // With no move sent, this falls straight through.
            if (inputs.WaitForSettled && (m_settledTimeSetup > inputs.TotalTime))
            {
                // see if the motor has stopped moving.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForSettled = false;
                }
                return;
            }
            inputs.WaitForSettled = false;

            // Marks planning as done for later re-entries and signals completion to
            // PerformActions.
            inputs.FullStrokeStarted = true;
            inputs.MinorStateComplete = true;
        }

        /// <summary>
        /// Polled while in RemoveResonance. The first call resets the flags and starts a position
        /// step. Later calls finish that step and wait for moves, then alternate step passes with
        /// slow moves across the stroke, ending through MinorStateComplete.
        /// </summary>
        private void TuneResonance(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                inputs.WaitForIdle = inputs.WaitForSettled = false;
                m_homeMoveSent = false;
                inputs.ResonanceDetected = false;
                inputs.WaitForScope = inputs.WaitForTrigger = false;
                inputs.SetupTrigger = true;
                // The first pass after setup is a position step.
                m_sendStep = true;
                // Set before PosnStep, so if the call leaves it true, the slow-move limits and the
                // time base from CalcMoveTimeSec are applied right away.
                inputs.StepRespComplete = true;
                // Step time base is raised to at least 250.
                inputs.StepTimeBase = Math.Max(inputs.StepTimeBase, 250);
                m_autoTuneUtils.PosnStep(false, true);
                if (inputs.StepRespComplete)
                {
                    // Set up for slow move
                    SetupForSlowResonanceMove(inputs);
                    // Setup Move and DataAcq parameters.
                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(CalcMoveTimeSec(inputs.FeedForwardDistLim * inputs.ScaleVelAccFactor, m_velLimit.Value, m_accelLimit.Value) * 1000 + m_cmdTuneDelay.Value);
                }
                return;
            }

            // Once inputs.TotalTime passes TriggerDeadline, a capture still waiting on
            // its trigger is started untriggered, so a missing edge cannot stall the sweep.
            if (inputs.WaitForTrigger && inputs.WaitForScope && inputs.TotalTime > inputs.TriggerDeadline)
            {
                // Can't see a rising edge of REM_OK - trigger anyway.
                // This will probably show up on the FFT as a resonance, which will then be eliminated.
                m_atLogger.LogStatus("Forcing trigger");
                m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                inputs.WaitForTrigger = false;
            }

            // Until the step response reports complete, each call only drives PosnStep.
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, true);
                // When the step finishes, the slow-move limits are reapplied and the time base is
                // sized from the per-move time, capped at 1000.
                if (inputs.StepRespComplete)
                {
                    // Set up for slow move
                    SetupForSlowResonanceMove(inputs);
                    // Setup Move and DataAcq parameters. 1024 pts and no more than 1 sec captured
                    m_timeBase = m_autoTuneUtils.CalculateFftTimebase(Math.Min(1000, Math.Abs(inputs.FeedForwardDistLim) * inputs.ScaleVelAccFactor * 1000 / m_velLimit.Value));
                    // Oversampling stays on for the slow-move captures from here.
                    m_autoTuneUtils.SetupOverSampleMode(true);
                }
                return;
            }

            // see if the motor has stopped moving but make sure we don't waste too much time waiting
            if (inputs.WaitForIdle)
            {
                // Same idle, done and timeout handling as in ResTuneSetup, using
                // m_settledTimeTuneRes.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForIdle = inputs.WaitForSettled = false;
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
                        else
                        {
                            m_stopwatch.Reset();
                            m_atLogger.LogStatus("Tune Resonance Error", "Spent too much time waiting for move idle/done.");
                            Utilities.Logging.TekLogger.LogError("Spent too much time waiting for move idle/done.");
                            throw new TimeoutException("Spent too much time waiting for move idle/done.");
                        }
                    }

                    m_settledTimeTuneRes = inputs.TotalTime + 500;
                }
            }

            if (inputs.WaitForSettled && (m_settledTimeTuneRes > inputs.TotalTime))
            {
                // see if the motor has stopped moving.
                if (m_autoTuneUtils.MoveWentDone)
                {
                    inputs.WaitForSettled = false;
                }
                return;
            }

            // After the return move settles, or once resonance is reported, the minor state ends.
            if (m_homeMoveSent || inputs.ResonanceDetected)
            {
                inputs.MinorStateComplete = true;
                return;
            }

            // Make sure we are allowed to proceed.
            if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
            {
                return;
            }
            // A slow move's capture is still pending. Nothing in this method clears the flag after
            // a move, so the sweep waits until it is cleared.
            if (inputs.WaitForScope)
            {
                return;
            }

            // Do move and determine amplitude
            bool sendHomeMove = false;
            // With 3 moves, a bidirectional sweep goes 0→1→2→3, turns at 3, comes back 3→2→1→0 and
            // then heads home. A unidirectional sweep stops at 3.
            if (m_resonMoveIndex == m_fullStrokeMoveCount)
            {
                if (inputs.Unidirectional)
                {
                    m_atLogger.LogStatus("Transition", "Full stroke complete");
                    sendHomeMove = true;
                }
                else
                {
                    m_resonMoveDir = -1;
                }
            }

            if ((m_resonMoveIndex == 0) && (m_resonMoveDir == -1))
            {
                m_atLogger.LogStatus("Transition", "Full stroke complete");
                sendHomeMove = true;
            }

            if (sendHomeMove)
            {
                // Verify we have returned back to original location first.
                m_posnCmd.Refresh();
                // A unidirectional sweep ends where it is. A bidirectional one ends only if the
                // command is back at HomePosition; otherwise one absolute move is sent, and
                // m_homeMoveSent ends the state after it settles.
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
                    m_absoluteMove.Execute(inputs.HomePosition);
                    m_stopwatch.Restart();
                    m_homeMoveSent = true;
                }
                return;
            }

            // Step pass: PosnStepSetup and PosnStep run, then m_sendStep flips so the next pass
            // moves.
            if (m_sendStep)
            {
                m_autoTuneUtils.PosnStepSetup();
                m_autoTuneUtils.PosnStep(false, true);
            }
            else
            {
                if (inputs.SetupTrigger)
                {
                    // The capture is started once per move. SetupTrigger is cleared so repeated
                    // calls while waiting for arming do not restart it.
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, true);
                    inputs.SetupTrigger = false;
                }
                // Returning here skips the toggle below, so the move pass repeats until the scope
                // is armed.
                if (!m_autoTuneUtils.ScopeTriggerArmed)
                {
                    return;
                }
                // The index is advanced before the move, so the end checks on the next pass see
                // the count of moves already sent.
                m_resonMoveIndex = m_resonMoveIndex + m_resonMoveDir;
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;
                inputs.ResonanceDetected = false;
                var moveDist = (int) (inputs.FeedForwardDistLim * m_resonMoveDir);
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(moveDist, false);
                m_triedRefresh = false;
                m_autoTuneUtils.ClearLastMove();
                inputs.WaitForIdle = true;
                inputs.WaitForSettled = true;
                inputs.WaitForTrigger = true;
                inputs.TriggerDeadline = inputs.TotalTime + 1000;
                inputs.SetupTrigger = true;
                m_settledTimeTuneRes = inputs.TotalTime + 500;
                m_posnCmd.Refresh();
                // PosnStepStart is the expected end position of this relative move.
                inputs.PosnStepStart = m_posnCmd.Value + moveDist;
                m_relativeMove.Execute(moveDist);
                m_stopwatch.Restart();
            }
            m_sendStep = !m_sendStep;
        }

        /// <summary>
        /// Runs before each sweep: sets the slow velocity and acceleration limits and points scope
        /// monitoring at measured torque.
        /// </summary>
        private void SetupForSlowResonanceMove(Inputs inputs)
        {
            m_cmdTuneReg.ValueSetRequest(new byte[] { 4 });

            // Scale velocity limit based on EffectiveRollout and DisplayUnits.
            // 50 RPM corresponds to  250 ms stepresp in Velocity Mode. Clip at 75% of SpeedLim.
            // 2 RPM corresponds to a BW of ~ 20 Hz, effectively a DC move.
            double velToUse = Math.Min(m_stepResActive.Value * inputs.ScaleVelAccFactor * 50 / 60, m_speedLim.Value * 0.75);

            // Example: a step of 1200 with factor 1.0 gives 1200 * 50 / 60 = 1000. A SpeedLim of
            // 1000 clips this to 750, and SpeedMax(1) can lower it further.
            velToUse = Math.Min(velToUse, m_autoTuneUtils.SpeedMax(1));

            m_velLimit.ValueSetRequest(velToUse);

            // The acceleration will automatically be set in inc_units as 10 times vel. This makes a nice trapezoid for the move
            m_accelLimit.ValueSetRequest(m_velLimit.Value * 10);

            // Every slow-move capture therefore records measured torque.
            m_autoTuneUtils.ChangeMonState(ScopeVariable.TrqMeas, 100, 0);
        }

        // This is just to compute TimeBase estimate, so calculating the acceleration phase exactly is not necessary.
        private static double CalcMoveTimeSec(double distance, double vel, double accel)
        {
            // The move is triangular when |d| is under v²/a. With v 100 and a 1000 that limit is
            // 10, so d = 5 gives 2·√(5/1000) ≈ 0.141, and d = 50 gives (50 - 10)/100 + 2·100/1000
            // = 0.6.
            if (Math.Abs(distance) < (Math.Pow(vel, 2) / accel))
            {
                // Vel limit is not hit, calc triangular move time.
                return 2.0 * Math.Pow(Math.Abs(distance) / accel, 0.5);
            }
            // Calc trapezoid (hits vel) move time.
            return ((Math.Abs(distance) - Math.Pow(vel, 2) / accel) / vel) + (2.0 * vel / accel);
        }

        #region Dispose
        /// <summary>
        /// Called by the Dispose method to actually dispose resources.
        /// </summary>
        /// <param name="disposing">If true, additional resources should be cleaned up.</param>
        protected virtual void Dispose(bool disposing)
        {
            // m_disposed makes repeated Dispose calls do nothing. The two move commands are
            // disposed only on the disposing path.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_absoluteMove.Dispose();
                    m_relativeMove.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
