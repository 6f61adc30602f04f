/*
 * Tunes the jerk feed-forward gain as a state machine that the auto-tune caller drives. The caller
 * calls TransitionInto once, then PerformActions on every tick until Status is no longer
 * InProgress, then TransitionOutOf. PerformActions takes minor steps: a step-response test, setup
 * of the move profile and scope, then a sweep in TuneKfj. The sweep sends relative moves and reads
 * tracking from captured scope data. The shared Inputs object passes flags such as
 * MinorStateComplete, SetupTrigger and WaitForScope, along with move sizes, between this state,
 * AutoTuneUtilities and the other states. The constructor throws if any required parameter or the
 * move command is missing.
 */
#nullable disable
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using System;
using System.Linq;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Keeps all progress between ticks in the fields below, so each PerformActions call does a
    /// small amount of work and returns.
    /// </summary>
    internal class KfjTune : IAutoTuneState<Inputs, Outputs>, IDisposable
    {
        private StateStatus m_status;
        /// <summary>
        /// Steps run in the order StepResp, Setup, CoarseTune, then Idle; in Idle, PerformActions
        /// does nothing.
        /// </summary>
        private enum KfjTuneState
        {
            Idle,
            StepResp,
            Setup,
            CoarseTune
        }
        private KfjTuneState m_kfjState = KfjTuneState.Idle;
        
        private readonly IParameterTable m_paramTable;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly AutoTuneLogger m_atLogger;

        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_configAntiHunt;
        private readonly IParamField m_disableNonLinear;
        private readonly IParameter<Int32> m_kfa;
        private readonly IParameter<Int32> m_kfj;
        private readonly IParamField m_expertRas;
        private readonly IParameter<Int32> m_trackingErrLim;
        private readonly IParameter<Int32> m_stepResActive;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IParameter<Double> m_velLim;
        private readonly IParameter<Double> m_accLim;
        private readonly IParameter<Double> m_cmdTuneDelay;
        private readonly INodeCommand<Int32> m_relativeMove;

        /// <summary>
        /// Move profile from SetKfjMoveSpec; the duration also sets how long the scope captures
        /// data for each move.
        /// </summary>
        private double m_ffVelLim;
        private double m_ffAccLim;
        private double m_ffMoveDuration;
        /// <summary>
        /// Per-trial state for TuneKfj, reset together whenever a fresh sweep or a retest begins.
        /// </summary>
        private bool m_moveSent;
        private bool m_moveDirPos;
        private double m_maxVal;
        private bool m_analyzeResults;
        private double m_tracking;
        private bool m_retest;
        /// <summary>
        /// Divides the move velocity by this value and the acceleration by its square, and
        /// multiplies the capture time by it; a retest keeps it, and a fresh sweep sets it back to
        /// 1.
        /// </summary>
        private Int32 m_moveReductionFactor;
        /// <summary>
        /// The multiple now being tried steps 0, 0.5, … 4; the best multiple and its tracking are
        /// kept beside it.
        /// </summary>
        private double m_kfaFactor;
        private double m_bestKfaFactor;
        private double m_bestTracking;
        private bool m_saturated;

        /// <summary>
        /// Fetches every parameter up front so that a missing one fails here and not in the middle
        /// of a motion test; ExpertRAS is optional and is only used through null-conditional calls.
        /// </summary>
        public KfjTune(IParameterTable paramTable,
            AutoTuneUtilities autoTuneUtils,
            ICommandFactory commandFactory,
            AutoTuneLogger atLogger)
        {
            m_paramTable = paramTable;
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;
            m_paramTable.TryGetField(ParameterKeys.ConfigTune, "ExpertRAS", out m_expertRas);

            var posnMoveCommand = commandFactory.TryGetCommand<Int32>(CommandKey.RelativePositionMove);

            bool success = posnMoveCommand != null;

            success &= m_paramTable.TryGetParam<Int32>(ParameterKeys.Kfa, out INodeParameter<Int32> kfa);
            success &= m_paramTable.TryGetParam<Int32>(ParameterKeys.Kfj, out INodeParameter<Int32> kfj);
            success &= m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out var enableFineTuningField);
            success &= m_paramTable.TryGetField(ParameterKeys.ConfigTune, "AntiHunt", out var antiHuntField);
            success &= m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out var disableNonlinearField);
            success &= m_paramTable.TryGetParam<Int32>(ParameterKeys.TrackingErrorLimit, out INodeParameter<Int32> trackingErrLim);
            success &= m_paramTable.TryGetParam<Int32>(ParameterKeys.StepResActive, out INodeParameter<Int32> stepResActive);
            success &= m_paramTable.TryGetParam<Double>(ParameterKeys.VelocityLimit, out INodeParameter<Double> velLim);
            success &= m_paramTable.TryGetParam<Double>(ParameterKeys.AccelLimit, out INodeParameter<Double> accLim);
            success &= m_paramTable.TryGetParam<Double>(ParameterKeys.CmdTuneDelay, out INodeParameter<Double> cmdTuneDelay);
            success &= m_paramTable.TryGetBitFieldParam(ParameterKeys.CmdTuneRegister, out INodeBitFieldParam cmdTuneReg);

            // Assigns the fields only when every lookup succeeded; otherwise it throws, so an
            // instance never exists partly wired.
            if (success)
            {
                m_relativeMove = posnMoveCommand;
                m_kfa = kfa;
                m_kfj = kfj;
                m_fineTuneField = enableFineTuningField;
                m_configAntiHunt = antiHuntField;
                m_disableNonLinear = disableNonlinearField;
                m_trackingErrLim = trackingErrLim;
                m_stepResActive = stepResActive;
                m_velLim = velLim;
                m_accLim = accLim;
                m_cmdTuneDelay = cmdTuneDelay;
                m_cmdTuneReg = cmdTuneReg;
            }
            else
            {
                posnMoveCommand?.Dispose();
                throw new InvalidOperationException("Error initializing AutoTune - KfjTune: Node Parameter or Command missing.");
            }
        }

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KfjTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // The upper bound scales with ResolutionGainAdj: with 2 it is 600000. When skipped,
            // Kfj is zeroed and Status reports Completed at once, with no moves made.
            if (m_kfa.Value <= 0 || m_kfa.Value > 300000 * m_autoTuneUtils.ResolutionGainAdj)
            {
                TekLogger.LogInfo("Skipping Kfj Tuning as Kfa value is not tuned or too large");
                m_kfj.ValueSetRequest(0);
                m_status = StateStatus.Completed;
                return;
            }

            m_status = StateStatus.InProgress;
            // TransitionOutOf and the catch in PerformActions set these three settings back.
            m_fineTuneField.ValueSetRequest(0);
            m_disableNonLinear.ValueSetRequest(1);
            m_configAntiHunt.ValueSetRequest(0);

            m_kfjState = KfjTuneState.StepResp;
            inputs.MinorState = "STEP RESP";
            // Because the flag is already true here, the StepResp step can move on to Setup on the
            // first tick where it is still set.
            inputs.MinorStateComplete = true;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // Checked before any step on every tick, so an alert ends the state as Failed even
                // in the middle of a trial.
                if (m_autoTuneUtils.AlertPresent())
                {
                    TekLogger.LogError("Shutdown while tuning Kfj");
                    m_kfjState = KfjTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                // Likewise checked on every tick: once Kfj reaches its maximum, the state fails.
                if (m_kfj.Value >= m_kfj.MaxValue)
                {
                    TekLogger.LogError("Max Tuning Value");
                    m_kfjState = KfjTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_kfjState)
                {
                    case KfjTuneState.StepResp:
                        m_autoTuneUtils.TestPosnStep();
                        if (inputs.MinorStateComplete)
                        {
                            m_kfjState = KfjTuneState.Setup;
                            inputs.MinorState = "SETUP";
                        }
                        break;
                    case KfjTuneState.Setup:
                        // Setup runs only once; setting MinorStateComplete makes the first TuneKfj
                        // call start a fresh sweep.
                        KfjTuneSetup(inputs);
                        m_kfjState = KfjTuneState.CoarseTune;
                        inputs.MinorState = "COARSE";
                        inputs.MinorStateComplete = true;
                        break;
                    case KfjTuneState.CoarseTune:
                        TuneKfj(inputs);
                        // TuneKfj sets this flag only after it has written the chosen Kfj.
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Kfj Coarse Complete");
                            m_kfjState = KfjTuneState.Idle;
                            m_status = StateStatus.Completed;
                            inputs.MinorState = "CLEANUP";
                        }
                        break;
                    case KfjTuneState.Idle:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Puts back the settings changed on entry and in setup, marks the state Failed,
                // and then rethrows to the caller.
                m_atLogger.LogStatus("Kfj Error", e.Message);
                TekLogger.LogError(e);

                m_fineTuneField.ValueSetRequest(1);
                m_disableNonLinear.ValueSetRequest(0);
                m_configAntiHunt.ValueSetRequest(1);
                m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
                m_kfjState = KfjTuneState.Idle;
                m_status = StateStatus.Failed;

                throw;
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Undoes the entry and setup changes; the tuning register, set to 0x01 in setup, is
            // written to 0x04 here.
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_configAntiHunt.ValueSetRequest(1);
            m_cmdTuneReg.ValueSetRequest(new byte[] { 0x04 });
            m_expertRas?.ValueSetRequest(inputs.InitExpertRas);

            m_kfjState = KfjTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_atLogger.LogStatus("Kfj Complete");
        }

        private void KfjTuneSetup(Inputs inputs)
        {
            // Order matters: SetKfjMoveSpec computes FeedForwardDistLim before the tracking error
            // limit uses it, so the limit is never below the test move distance.
            m_kfj.ValueSetRequest(0);

            SetKfjMoveSpec(inputs, 10);

            inputs.ScopeRangeFactor = 1;
            m_trackingErrLim.ValueSetRequest((Int32)Math.Max(m_stepResActive.Value, inputs.FeedForwardDistLim));

            m_expertRas?.ValueSetRequest(1);
            m_cmdTuneReg.ValueSetRequest(new byte[] { 0x01 });
            // The scope scale starts with ScopeRangeFactor reset to 1; TuneKfj doubles that factor
            // when the signal comes close to full scale.
            m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking,
                256.0 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor, 0);
        }

        /// <summary>
        /// Computes velocity, acceleration, duration and distance for the test move. With no caps,
        /// acceleration is 100 times the velocity, so the duration works out to 40 at any speed.
        /// </summary>
        private void SetKfjMoveSpec(Inputs inputs, double aggressiveness, double speedLimScaleFactor = 0.25)
        {
            m_ffVelLim = m_autoTuneUtils.SpeedMax(speedLimScaleFactor);
            m_ffAccLim = m_ffVelLim * aggressiveness * 10.0;

            // Limits acceleration from the step-response timing. For example, PosnStepSize 1000,
            // ScaleVelAccFactor 1, RefCrossTime 20 and SettleTime 40 give 30 < 40, so the cap is
            // 1000 / (30/2000)² ≈ 4,444,444.
            if (inputs.RefCrossTime > 0 &&
                inputs.RefCrossTime * 3.0 / 2.0 < inputs.SettleTime)
            {
                m_ffAccLim = Math.Min(m_ffAccLim,
                    Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor
                    / Math.Pow(inputs.RefCrossTime * 3.0 / 2.0 / 2000.0, 2));
            }
            else if (inputs.SettleTime > 0)
            {
                m_ffAccLim = Math.Min(m_ffAccLim,
                    Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor
                    / Math.Pow(inputs.SettleTime / 2000.0, 2));
            }

            m_ffMoveDuration = m_ffVelLim * 2000.0 / m_ffAccLim * 2.0;

            // Distance is 0.75 × duration/1000 × velocity, divided by ScaleVelAccFactor.
            inputs.FeedForwardDistLim = 0.75 * (m_ffMoveDuration / 1000) * m_ffVelLim;
            inputs.FeedForwardDistLim /= inputs.ScaleVelAccFactor;

            // Limits duration to 500. For example, duration 1000 cuts distance to a quarter,
            // halves velocity and sets duration to 500.
            if (m_ffMoveDuration > 500)
            {
                inputs.FeedForwardDistLim *= Math.Pow(500 / m_ffMoveDuration, 2);
                m_ffVelLim = m_ffVelLim * 1000.0 / 2.0 / m_ffMoveDuration;
                m_ffMoveDuration = 500;
            }

            // Keeps the move within a third of the stroke range. Distance 90 with a range of 150
            // becomes 50, and duration and velocity both scale by √(50/90) ≈ 0.745.
            double maxRelativeFfDist = inputs.StrokeMax - inputs.StrokeMin;

            if (inputs.FeedForwardDistLim > maxRelativeFfDist / 3)
            {
                m_ffMoveDuration *= Math.Sqrt(maxRelativeFfDist / 3 / inputs.FeedForwardDistLim);
                m_ffVelLim *= Math.Sqrt(maxRelativeFfDist / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = maxRelativeFfDist / 3;
            }
        }

        /// <summary>
        /// Runs once per tick. A trial is one move when unidirectional, or two opposite moves
        /// otherwise, at a fixed Kfj. There are nine trials, at multiples 0 to 4, and a retest
        /// restarts the sweep at 0.
        /// </summary>
        private void TuneKfj(Inputs inputs)
        {
            if (inputs.MinorStateComplete || m_retest)
            {
                inputs.MinorStateComplete = false;
                m_moveSent = false;
                m_saturated = false;
                m_maxVal = 0;

                // A retest keeps the larger reduction factor so that the repeated sweep uses the
                // slower profile.
                if (!m_retest)
                    m_moveReductionFactor = 1;

                m_retest = false;
                m_moveDirPos = inputs.StepDirPositive;
                m_analyzeResults = false;
                m_tracking = 0;
                m_kfaFactor = 0;
                m_bestKfaFactor = 0;
                m_bestTracking = 0;
                m_kfj.ValueSetRequest(0);
            }

            if (!m_moveSent)
            {
                // Starts capture once per move, lasting the reduced-speed duration plus the
                // command delay; the flag is set again after the move is sent.
                if (inputs.SetupTrigger)
                {
                    m_autoTuneUtils.StartDataAcqTask(m_ffMoveDuration * m_moveReductionFactor + m_cmdTuneDelay.Value);
                    inputs.SetupTrigger = false;
                }

                // The move is not sent until the utilities are ready, so this retries on later
                // ticks.
                if (m_autoTuneUtils.NotReadyForNextMove())
                    return;

                // With factor 2, acceleration falls to a quarter and velocity to a half, so the
                // same distance takes twice as long, which matches the doubled capture time.
                m_accLim.ValueSetRequest(m_ffAccLim / Math.Pow(m_moveReductionFactor, 2));
                m_velLim.ValueSetRequest(m_ffVelLim / m_moveReductionFactor);

                inputs.WaitForScope = true;
                m_autoTuneUtils.ClearLastMove();

                // The cast truncates the distance toward zero.
                Int32 moveDist = (Int32)(m_moveDirPos
                    ? inputs.FeedForwardDistLim
                    : -inputs.FeedForwardDistLim);

                m_atLogger.LogStatus("Relative Move", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {moveDist}");

                m_relativeMove.Execute(moveDist);
                inputs.SetupTrigger = true;
                m_moveSent = true;
            }

            // Waits on later ticks until WaitForScope is cleared elsewhere and scope data exists.
            if (inputs.WaitForScope)
                return;

            if (m_autoTuneUtils.ScopeData == null)
                return;

            // Saturation and peak add up over both moves of a trial. Tracking adds half the value
            // range of each half of the capture.
            m_saturated |= AutoTuneUtilities.GetDataSaturated(m_autoTuneUtils.ScopeData);
            m_maxVal = Math.Max(m_maxVal, AutoTuneUtilities.GetMaxValue(m_autoTuneUtils.ScopeData));
            m_tracking += m_autoTuneUtils.GetValueRange(m_autoTuneUtils.ScopeData, 0,
                                  inputs.VarPtsCount / 2) / 2;
            m_tracking += m_autoTuneUtils.GetValueRange(m_autoTuneUtils.ScopeData, inputs.VarPtsCount / 2,
                                  inputs.VarPtsCount) / 2;

            // After the first move in StepDirPositive's direction, a bidirectional trial sends the
            // opposite move; the second move or a unidirectional trial ends the trial.
            if (m_moveDirPos == inputs.StepDirPositive)
            {
                if (inputs.Unidirectional)
                {
                    m_analyzeResults = true;
                }
                else
                {
                    m_moveDirPos = !inputs.StepDirPositive;
                    m_moveSent = false;
                }
            }
            else
            {
                m_analyzeResults = true;
            }

            if (m_analyzeResults)
            {
                // Retests with a slower profile, up to factor 4, and only while the reduced
                // distance still exceeds the step size.
                if (m_saturated &&
                    inputs.FeedForwardDistLim / m_moveReductionFactor > inputs.PosnStepSize &&
                    m_moveReductionFactor < 4)
                {
                    m_retest = true;
                    m_moveReductionFactor++;
                    m_atLogger.LogStatus("Saturated", $"Reduction factor changing to {m_moveReductionFactor}");
                    return;
                }

                // Only on the baseline trial: doubles the scope range and repeats the sweep when
                // the peak is above 0.95.
                if (m_maxVal > 0.95 && m_kfaFactor == 0)
                {
                    m_retest = true;
                    inputs.ScopeRangeFactor *= 2;
                    double scopeVlf = 256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor;

                    m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking, scopeVlf, 0);
                    m_atLogger.LogStatus("ScopeRange", $"ScopeRange changing to {scopeVlf}");
                    return;
                }

                if (!inputs.Unidirectional)
                {
                    // Averages the two directions, since each move added its own share.
                    m_tracking /= 2;
                }

                m_atLogger.LogStatus("Tracking", $"Pk-Pk Tracking = {m_tracking * inputs.ServoCntsPerCmdCnt:#,##0.##}");
                
                // The baseline trial is always recorded first. Its tracking is then lowered to the
                // smaller of (t − 4/ServoCntsPerCmdCnt) and 0.8t, so with t = 100 and a ratio of 1
                // the best becomes 80, and a nonzero multiple must beat that.
                if (m_kfaFactor == 0 || m_tracking < m_bestTracking)
                {
                    m_bestKfaFactor = m_kfaFactor;

                    if (m_kfaFactor == 0)
                    {
                        m_tracking = Math.Min(m_tracking - 4 / inputs.ServoCntsPerCmdCnt, m_tracking * 0.8);
                    }

                    m_bestTracking = m_tracking;
                }

                m_kfaFactor += 0.5;

                // The value goes above 4 only after the trial at 4.0, which finishes the sweep
                // with the best multiple.
                if (m_kfaFactor > 4)
                {
                    double kfj = m_kfa.Value * m_bestKfaFactor;
                    // Clamped before the cast, because an out-of-range double cast to Int32 gives
                    // an unspecified value.
                    kfj = Math.Clamp(kfj, Int32.MinValue, Int32.MaxValue);
                    m_kfj.ValueSetRequest((Int32)kfj);
                    inputs.MinorStateComplete = true;
                }
                else
                {
                    // Sets up the next trial at the new multiple, starting again from
                    // StepDirPositive's direction.
                    m_moveSent = false;
                    m_moveDirPos = inputs.StepDirPositive;
                    m_tracking = 0;
                    m_analyzeResults = false;

                    double kfj = m_kfa.Value * m_kfaFactor;
                    kfj = Math.Clamp(kfj, Int32.MinValue, Int32.MaxValue);
                    m_kfj.ValueSetRequest((Int32)kfj);
                }
            }
        }

        #region Disposal

        private bool m_disposed = false;
        /// <summary>
        /// The flag makes repeated calls do nothing; the move command is disposed only on the
        /// explicit path.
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
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
