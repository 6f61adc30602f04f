/*
 * Tunes the integral gain ki and the gain knv as a state machine that moves one sub-step forward
 * on each PerformActions call. TransitionInto saves the starting gains and arms Setup. Each later
 * call runs the current sub-step, which starts position steps through the shared AutoTuneUtilities
 * and waits for inputs.MinorStateComplete before moving on. The first pass tunes ki against kpZero
 * and then raises knv; the tuned ki is saved into kiZero and a scaled knv is kept. A second pass
 * retunes ki at the original kp, never going below the kiZero-based floor, and TransitionOutOf
 * writes back kp and the kept knv.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.Parameters;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Holds the gains captured on entry and the counters shared by ReduceKiToOneOS and
    /// IncrTilNoOS. Each helper resets those counters on its first call, which it detects because
    /// MinorStateComplete is still set from the previous sub-step.
    /// </summary>
    class KiKnvTune : IAutoTuneState<Inputs, Outputs>, IDisposable
    {
        StateStatus m_status = StateStatus.Idle;
        KiKnvTuneState m_kiknvState = KiKnvTuneState.Idle;
        readonly IParameterTable m_paramTable;
        readonly AutoTuneUtilities m_autoTuneUtils;
        readonly AutoTuneLogger m_atLogger;
        readonly IParameter<int> m_kp;
        readonly IParameter<int> m_kpZero;
        readonly IParamField m_fineTuneField;
        readonly IParamField m_disableNonLinear;
        readonly IParamField m_trackGainsFld;
        readonly IParameter<uint> m_fineTunePosn;
        readonly IParameter<int> m_ki;
        readonly IParameter<int> m_kiZero;
        readonly IParameter<int> m_knv;
        /// <summary>
        /// m_initKi and m_initKnv are restored when the step fails. m_initKnv starts at 0 and only
        /// holds a tuned value once the knv stage has finished.
        /// </summary>
        int m_initKi;
        int m_initKp;
        int m_initKnv;
        /// <summary>
        /// Fractional step sizes, set in KiKnvTuneSetup to 0.2 for ki and 0.25 for knv.
        /// </summary>
        double m_kiIncrPct;
        double m_knvIncrPct;
        /// <summary>
        /// Set once ReduceKiToOneOS has raised the gain. If more than one overshoot is seen after
        /// that, the reduction stops instead of oscillating between raising and lowering.
        /// </summary>
        bool m_increasedVal;
        bool m_finalAdjustment;
        /// <summary>
        /// Target first-overshoot amplitude for IncrTilNoOS, halfway between the amplitude at the
        /// start of that stage and 0.015.
        /// </summary>
        double m_osImproveThresh;
        /// <summary>
        /// m_exitCnt counts single-overshoot results. m_continueCnt counts other results seen after
        /// one; two of these reset both counters, so the exit needs two single-overshoot results
        /// close together.
        /// </summary>
        int m_exitCnt;
        int m_continueCnt;
        bool m_disposed = false;

        /// <summary>
        /// The members are listed in the order PerformActions walks through them; Idle is both the
        /// start and the end state.
        /// </summary>
        enum KiKnvTuneState
        {
            Idle,
            Setup,
            StepResp,
            IncreaseKiZeroRing,
            DecreaseKiZero1Overshoot,
            IncreaseKnvNoOvershoot,
            OutStepResp,
            IncreaseKiRing,
            DecreaseKi1Overshoot
        }

        public KiKnvTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils,
            AutoTuneLogger atLogger)
        {
            m_paramTable = paramTable;
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            // For kp and ki the plain key is tried first, then the Tuning_DX key. The && chain
            // stops at the first lookup that fails, and the constructor then throws, so a
            // constructed instance always has every field bound.
            if ((m_paramTable.TryGetParam(ParameterKeys.Kp, out m_kp)
                || m_paramTable.TryGetParam(ParameterKeys.Kp, out m_kp))
                && m_paramTable.TryGetParam(ParameterKeys.KpZero, out m_kpZero)
                && m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out m_fineTuneField)
                && m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out m_disableNonLinear)
                && m_paramTable.TryGetField(ParameterKeys.ConfigTune, "TrackGains", out m_trackGainsFld)
                && m_paramTable.TryGetParam(ParameterKeys.DriveFineTune, out m_fineTunePosn)
                && (m_paramTable.TryGetParam(ParameterKeys.Ki, out m_ki)
                || m_paramTable.TryGetParam(ParameterKeys.Ki, out m_ki))
                && m_paramTable.TryGetParam(ParameterKeys.KiZero, out m_kiZero)
                && m_paramTable.TryGetParam(ParameterKeys.Knv, out m_knv))
            {
                return;
            }
            throw new InvalidOperationException("Error initializing AutoTune - KiKnvTune: Node Parameter or Command missing.");
        }

        public AtMajorState AutoTuneState() => AtMajorState.KiKnvTune;

        public StateStatus Status() => m_status;

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // Set current control gains
            m_initKi = m_ki.Value;
            m_initKp = m_kp.Value;
            m_initKnv = 0;
            // Setting MinorStateComplete here lets the next sub-step treat its first call as a
            // fresh start.
            inputs.ResonanceDetected = false;

            m_kiknvState = KiKnvTuneState.Setup;
            inputs.MinorStateComplete = true;
            m_status = StateStatus.InProgress;
        }


        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // Checked before any sub-step runs. It restores ki and knv but leaves m_kiknvState
                // where it was; only m_status reports the failure.
                if (m_autoTuneUtils.AlertPresent())
                {
                    TekLogger.LogError("Shutdown while tuning KiKnv");
                    m_ki.ValueSetRequest(m_initKi);
                    m_knv.ValueSetRequest(m_initKnv);
                    m_status = StateStatus.Failed;
                }
                else if (m_ki.Value >= m_ki.MaxValue || m_knv.Value >= m_knv.MaxValue)
                {
                    // Checked on every call before the switch, so a gain that reaches its maximum
                    // during any sub-step fails the step on the following call.
                    TekLogger.LogError("Max Tuning Value");
                    m_ki.ValueSetRequest(m_initKi);
                    m_knv.ValueSetRequest(m_initKnv);
                    m_kiknvState = KiKnvTuneState.Idle;
                    m_status = StateStatus.Failed;
                }
                else
                {
                    switch (m_kiknvState)
                    {
                        case KiKnvTuneState.Setup:
                            // Setup finishes in a single call and sets MinorStateComplete, so
                            // StepResp starts its step test from a clean state.
                            KiKnvTuneSetup(inputs);
                            inputs.MinorStateComplete = true;
                            m_kiknvState = KiKnvTuneState.StepResp;
                            inputs.MinorState = "KI ZERO STEP RESP";
                            break;
                        case KiKnvTuneState.StepResp:
                            // Called on every pass until the test reports MinorStateComplete.
                            m_autoTuneUtils.TestPosnStep(false);
                            if (inputs.MinorStateComplete)
                            {
                                // Starting ki for ringing search: kp 2000 gives 2000 × 0.005 = 10;
                                // kp 600 gives 3, so the floor of 5 is used.
                                m_ki.ValueSetRequest((int)Math.Max(m_kp.Value * 0.005, 5));
                                // Stores the overshoot amplitude from the zero-ki response,
                                // clamped at 0, as the baseline for later measurements.
                                inputs.Os2Tare = Math.Max(inputs.Os2Ampl, 0.0);
                                m_kiknvState = KiKnvTuneState.IncreaseKiZeroRing;
                                inputs.MinorState = "INCR KI ZERO RING";
                            }
                            break;
                        case KiKnvTuneState.IncreaseKiZeroRing:
                            m_autoTuneUtils.IncreaseUntilRinging(inputs, m_ki, m_kiIncrPct);
                            if (inputs.MinorStateComplete)
                            {
                                m_kiknvState = KiKnvTuneState.DecreaseKiZero1Overshoot;
                                inputs.MinorState = "REDUCE KIZERO TO 1OS";
                            }
                            break;
                        case KiKnvTuneState.DecreaseKiZero1Overshoot:
                            ReduceKiToOneOS(inputs, m_ki, m_kiIncrPct);
                            if (inputs.MinorStateComplete)
                            {
                                // Starting knv, rounded away from zero: a ResolutionGainAdj of 1.0
                                // gives 1000, and 0.0025 gives 2.5, which rounds to 3.
                                m_knv.ValueSetRequest((int)Math.Round(1000 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero));
                                m_kiknvState = KiKnvTuneState.IncreaseKnvNoOvershoot;
                                inputs.MinorState = "INCR KNV TO NO OS";
                            }
                            break;
                        case KiKnvTuneState.IncreaseKnvNoOvershoot:
                            IncrTilNoOS(inputs, m_knv, m_knvIncrPct);
                            if (inputs.MinorStateComplete)
                            {
                                // Ends the first pass. kp goes back to its starting value, the
                                // tuned ki is saved as kiZero, and 1.3 × knv is kept for
                                // TransitionOutOf (knv 400 keeps 520). Both gains are then zeroed
                                // for a new baseline step.
                                m_kp.ValueSetRequest(m_initKp);
                                m_kiZero.ValueSetRequest(m_ki.Value);
                                m_initKnv = (int)(m_knv.Value * 1.3);
                                m_ki.ValueSetRequest(0);
                                m_knv.ValueSetRequest(0);
                                inputs.StepTimeBase = 500;

                                m_kiknvState = KiKnvTuneState.OutStepResp;
                                inputs.MinorState = "OUT STEP RESP";
                            }
                            break;
                        case KiKnvTuneState.OutStepResp:
                            m_autoTuneUtils.TestPosnStep(false);
                            if (inputs.MinorStateComplete)
                            {
                                // Starting ki for the second pass is the larger of two values: kp
                                // 2000 and kiZero 40 give max(10, 42) = 42.
                                m_ki.ValueSetRequest((int)Math.Max(m_kp.Value * 0.005, m_kiZero.Value * 1.05));
                                inputs.Os2Tare = Math.Max(inputs.Os2Ampl, 0.0);
                                m_kiknvState = KiKnvTuneState.IncreaseKiRing;
                                inputs.MinorState = "INCR KI RING";
                            }
                            break;
                        case KiKnvTuneState.IncreaseKiRing:
                            m_autoTuneUtils.IncreaseUntilRinging(inputs, m_ki, m_kiIncrPct);
                            if (inputs.MinorStateComplete)
                            {
                                m_kiknvState = KiKnvTuneState.DecreaseKi1Overshoot;
                                inputs.MinorState = "REDUCE KI TO 1OS";
                            }
                            break;

                        case KiKnvTuneState.DecreaseKi1Overshoot:
                            // The 1.05 × kiZero floor keeps the final ki at least slightly above
                            // the value tuned with kpZero.
                            ReduceKiToOneOS(inputs, m_ki, m_kiIncrPct, m_kiZero.Value * 1.05);
                            if (inputs.MinorStateComplete)
                            {
                                m_kiknvState = KiKnvTuneState.Idle;
                                inputs.MinorState = "CLEANUP";
                                m_status = StateStatus.Completed;
                            }
                            break;
                        case KiKnvTuneState.Idle:
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Restores the starting ki and knv, parks the machine in Idle and rethrows, so the
                // caller still sees the exception.
                m_atLogger.LogStatus("KiKnv Error", e.Message);
                TekLogger.LogError(e);
                m_ki.ValueSetRequest(m_initKi);
                m_knv.ValueSetRequest(m_initKnv);
                m_kiknvState = KiKnvTuneState.Idle;
                m_status = StateStatus.Failed;
                throw;
            }
        }

        /// <summary>
        /// Disables fine tuning, gain tracking and non-linear gains, runs the first pass at kpZero
        /// with ki and knv at zero, then prepares the position step.
        /// </summary>
        void KiKnvTuneSetup(Inputs inputs)
        {
            inputs.Os2Tare = 0;
            m_fineTuneField.ValueSetRequest(0);
            m_trackGainsFld.ValueSetRequest(0);
            m_disableNonLinear.ValueSetRequest(1);

            m_fineTunePosn.ValueSetRequest((uint)tuningDXState.FT_SETUP);
            m_kp.ValueSetRequest(m_kpZero.Value);
            m_ki.ValueSetRequest(0);
            m_knv.ValueSetRequest(0);
            m_kiIncrPct = 0.2;
            m_knvIncrPct = 0.25;
            inputs.StepTimeBase = 500;
            m_autoTuneUtils.PosnStepSetup();
        }

        // Decreases control gain until next decrease would cause ring
        void ReduceKiToOneOS(Inputs inputs, IParameter<int> param, double incrPct, double minVal = 1)
        {
            // The first call only resets the counters. StepRespComplete is forced true so the
            // evaluation below runs at once on the overshoot count of the previous response.
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                inputs.StepRespComplete = true;
                m_increasedVal = false;
                m_finalAdjustment = false;
                m_exitCnt = 0;
                m_continueCnt = 0;
            }
            if (!inputs.StepRespComplete)
            {
                // A step is still running; another PosnStep call keeps it going until it finishes.
                m_autoTuneUtils.PosnStep(false, false);
            }
            else if (m_finalAdjustment || (inputs.NumOvershoots > 1 && m_increasedVal))
            {
                // Exits without a clean single overshoot, either after the gain was pinned at
                // minVal or after ringing came back following an increase.
                m_atLogger.LogStatus("Transition", "Could not get a single OS");
                inputs.MinorStateComplete = true;
            }
            else
            {
                // Zero overshoots raises the gain slightly, one counts toward the exit, and more
                // than one lowers it. A result that is not a single overshoot, seen after a single
                // one, waits for a second such result before it adjusts again.
                switch (inputs.NumOvershoots)
                {
                    case 0:
                        if (m_exitCnt > 0)
                        {
                            m_continueCnt++;
                            if (m_continueCnt >= 2)
                            {
                                m_exitCnt = 0;
                                m_continueCnt = 0;
                            }
                        }
                        if (m_exitCnt == 0)
                        {
                            // Quarter step: with incrPct 0.2 the gain is multiplied by 1.05, so
                            // 100 becomes 105. The clamp keeps the cast to int in range.
                            var newGain = param.Value * (1 + incrPct / 4);
                            newGain = Math.Clamp(newGain, Int32.MinValue, Int32.MaxValue);
                            param.ValueSetRequest((int)newGain);
                            m_increasedVal = true;
                        }
                        break;
                    case 1:
                        // Exit needs two single-overshoot results before two non-single results
                        // clear the count.
                        m_exitCnt++;
                        if (m_exitCnt >= 2)
                        {
                            m_atLogger.LogStatus("Transition", "One OS seen: exit counter = " + m_exitCnt +
                                ", continue counter = " + m_continueCnt);
                            inputs.MinorStateComplete = true;
                            return;
                        }
                        break;
                    default:
                        if (m_exitCnt > 0)
                        {
                            m_continueCnt++;
                            if (m_continueCnt >= 2)
                            {
                                m_exitCnt = 0;
                                m_continueCnt = 0;
                            }
                        }
                        if (m_exitCnt == 0)
                        {
                            // Full reduction: with 0.2, a gain of 100 becomes 100 / 1.2 = 83.33,
                            // truncated to 83.
                            param.ValueSetRequest((int)(param.Value / (1 + incrPct)));
                            // At or below the floor the gain is pinned to minVal, and the next
                            // evaluation ends the stage through m_finalAdjustment.
                            if (param.Value <= minVal)
                            {
                                param.ValueSetRequest((int)minVal);
                                m_finalAdjustment = true;
                            }
                        }
                        break;
                }
                // Reset to 2 before the next step is launched. If that step does not update the
                // count, the switch reads it as ringing.
                inputs.NumOvershoots = 2;
                m_autoTuneUtils.PosnStep(false, false);
            }
        }

        // Increases control gain until either ring is seen or no further OS improvement is seen
        void IncrTilNoOS(Inputs inputs, IParameter<int> param, double incrPct)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_exitCnt = 0;
                m_continueCnt = 0;
                m_finalAdjustment = false;
                // With a first overshoot of 0.105 at stage start, the target becomes (0.105 +
                // 0.015) / 2 = 0.06.
                m_osImproveThresh = (inputs.Os1Ampl + 0.015) / 2;
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false, false);
            }
            else if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, false);
            }
            else
            {
                // Stops raising when there is no overshoot or the gain is at its maximum. It also
                // stops when the overshoot has reached the target, or knv has passed 1000 ×
                // ResolutionGainAdj × ki, while the overshoot has fallen by less than 0.01 since
                // the last step.
                if (m_finalAdjustment || inputs.NumOvershoots == 0 || param.Value == param.MaxValue ||
                    ((inputs.Os1Ampl <= m_osImproveThresh || m_knv.Value > m_ki.Value * 1000 * m_autoTuneUtils.ResolutionGainAdj) &&
                    inputs.Os1Ampl > inputs.LastOs1Ampl - 0.01))
                {
                    // Finishes only when overshoot is already at most 0.005 or the half-step has
                    // been applied. Otherwise it applies one last half-step: with incrPct 0.25 the
                    // gain is multiplied by 1.125.
                    if (m_finalAdjustment || inputs.Os1Ampl <= 0.005)
                    {
                        m_atLogger.LogStatus("Transition", inputs.NumOvershoots == 0 ? "No OS seen" : "No OS improvement seen");
                        inputs.MinorStateComplete = true;
                        return;
                    }
                    else
                    {
                        var newGain = param.Value * (1 + incrPct / 2);
                        newGain = Math.Clamp(newGain, Int32.MinValue, Int32.MaxValue);
                        param.ValueSetRequest((int)newGain);
                        m_finalAdjustment = true;
                    }
                }
                else
                {
                    // Normal increase: with 0.25, a knv of 1000 becomes 1250.
                    var newGain = param.Value * (1 + incrPct);
                    newGain = Math.Clamp(newGain, Int32.MinValue, Int32.MaxValue);
                    param.ValueSetRequest((int)newGain);
                }
                inputs.NumOvershoots = 2;
                m_autoTuneUtils.PosnStep(false, false);
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Restores kp and writes m_initKnv, which is 1.3 × the tuned knv after a full run. ki
            // keeps whatever value it holds at this point.
            m_kp.ValueSetRequest(m_initKp);
            m_knv.ValueSetRequest(m_initKnv);
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_kiknvState = KiKnvTuneState.Idle;
            inputs.MinorState = "COMPLETE";
            m_atLogger.LogStatus("KiKnv Complete", "");
        }


        #region IDispose Pattern
        /// <summary>
        /// Only records that disposal has happened; no other resources are released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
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
