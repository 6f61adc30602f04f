/*
 * Tunes the velocity gain Kv and the position gain Kp as a state machine driven by repeated motor
 * steps. Each step's results come back through the shared Inputs object: overshoot count, motion,
 * settle time, torque saturation and resonance. Based on these, the code raises or lowers gains or
 * detunes torque. The caller invokes TransitionInto once and then PerformActions repeatedly, with
 * each call advancing the current minor state by one step. A handler treats MinorStateComplete set
 * to true as its cue to initialize, so every transition sets it before handing over. Resonance
 * seen in any state diverts to StopStepResonance; the fastest-settling gain set is kept in the
 * m_best fields and restored before KpZero tuning and a final step test.
 */
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;
using System;
using System.Data;
using System.Diagnostics;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Auto-tune the Kv and Kp the motor.
    /// </summary>
    internal class KvKpTune :
        IAutoTuneState<Inputs, Outputs>, IDisposable
    {
        /// <summary>
        /// Serves two roles: it is passed to ChangeMonState whenever the torque scope monitor is
        /// configured, and it is the divisor that turns averaged torque into a bias with m_iMax /
        /// 100 in the torque-bias update.
        /// </summary>
        private const double SETTLING_SLOWER_PCT_ALLOWED = 100.0;
        /// <summary>
        /// Starting value written to KpIncrPct at setup. With 0.1, each Kp raise multiplies by 1.1
        /// and each reduction divides by 1.1. The DecreaseKvKp1Overshoot step drops it to 0.05 when
        /// torque saturates at stimulus start.
        /// </summary>
        private const double BASE_KP_INCR = 0.1;

        /// <summary>
        /// Minor states of the tuning sequence. PerformActions dispatches on the current value, and
        /// each transition also writes a matching MinorState string. Idle is the parked state after
        /// completion or failure.
        /// </summary>
        private enum KvKpTuneState
        {
            Idle,
            Setup,
            IncreaseKvMotion,
            StopStepResonance,
            IncreaseKpRing,
            DecreaseKvKp1Overshoot,
            RemoveKv2Overshoot,
            UpdateTorqueBias,
            IncreaseBiasRing,
            RemoveBias2Overshoot,
            RemoveOvershoot,
            TuneKpZero,
            StepResp
        }

        /// <summary>
        /// Lowest Kv that double-overshoot removal may reach, and the starting value of m_lastKv;
        /// scaled by ResolutionGainAdj in the constructor.
        /// </summary>
        private readonly int m_minKv;
        private StateStatus m_status;
        private KvKpTuneState m_kvkpState;

        private readonly IParameterTable m_paramTable;

        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly ITuningAdjuster m_tuningAdjuster;
        private readonly AutoTuneLogger m_atLogger;

        private readonly IParameter<int> m_kv;
        private readonly IParameter<int> m_kp;
        private readonly IParameter<int> m_kip;
        private readonly IParameter<int> m_kii;
        private readonly IParameter<double> m_kr;
        private readonly IParameter<int> m_kpZero;
        private readonly IParameter<double> m_trqBias;
        private readonly IParameter<double> m_iMax;
        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_disableNonLinear;
        private readonly IParamField m_trackGainsFld;
        private readonly IParameter<uint> m_fineTunePosn;
        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_kiZero;
        private readonly IParameter<int> m_knv;
        private readonly IBitFieldParam m_cmdTuneReg;
        /// <summary>
        /// Passed to StopStepResonance as its torque-detune request. It is false only for the first
        /// resonance pass after a full-stroke start and is set back to true once any
        /// StopStepResonance pass completes.
        /// </summary>
        private bool m_detuneTrqOnStepReson;
        private double m_initRefCrossTime;
        /// <summary>
        /// Kv of the last completed tuning pass. Many exits compare the current Kv against it, so
        /// the search stops instead of settling at or below a Kv already tried. StopStepResonance
        /// may lower it when Kv is at its maximum.
        /// </summary>
        private double m_lastKv;
        /// <summary>
        /// Gain set of the fastest-settling pass so far. m_bestKv of -1 means nothing has been
        /// recorded; SetupForKpZero writes these values back before KpZero tuning.
        /// </summary>
        private double m_bestKp;
        private double m_bestKv;
        private double m_bestKip;
        private double m_bestKii;
        private double m_bestKr;
        /// <summary>
        /// True while IncrTilMotion is running a resonance-check move before its next position
        /// step.
        /// </summary>
        private bool m_testResonanceITM;
        private readonly ResonanceMoveStateMachine m_resonanceMoveSM;
        /// <summary>
        /// Kv on entry to StopStepResonance, and the count of 1.2 divisions applied to it. Kv is
        /// always recomputed as entry / 1.2^steps, so whole and half steps land on one geometric
        /// grid. For example, with entry 20000, 1 step gives 16666 and 1.5 steps gives about 15214.
        /// </summary>
        private double m_entryKvSSR;
        private double m_kvDetuneStepsSSR;
        /// <summary>
        /// Torque detune still owed inside StopStepResonance. It is applied before Kv is brought
        /// back up, or before the return move when Kv is not at its maximum.
        /// </summary>
        private bool m_trqDetuneNeeded;
        /// <summary>
        /// Set whenever StopStepResonance must start a new scope capture before its next step;
        /// cleared as soon as the capture is started.
        /// </summary>
        private bool m_triggerNeeded;
        private int m_timeBase;
        /// <summary>
        /// Set when the final step response resonated. This lets StopStepResonance reset m_lastKv
        /// and discard a best set above it, as it does after a full-stroke start.
        /// </summary>
        private bool m_stepRespResonating;
        /// <summary>
        /// Counters for ReduceKpToOneOS. m_exitCnt counts one-overshoot results; m_continueCnt
        /// counts differing results seen while an exit is pending. Both are reset whenever Kv is
        /// raised for lack of motion.
        /// </summary>
        private int m_exitCnt;
        private int m_continueCnt;
        /// <summary>
        /// m_increasedVal records that ReduceKpToOneOS raised Kp in this pass. m_stepFactor of 1 or
        /// 2 selects the coarse or the halved step size.
        /// </summary>
        private bool m_increasedVal;
        private int m_stepFactor;
        /// <summary>
        /// Exponent fraction applied to (1 + KpIncrPct) in RemoveKvDblOvershoot, halved as the
        /// search narrows; m_reduceKpIncr marks that the last Kp change was an increase.
        /// </summary>
        private double m_kpIncrFactor;
        private bool m_reduceKpIncr;
        /// <summary>
        /// Point on the TotalTime / 1000 scale after which UpdateTrqBias starts stepping.
        /// m_startStep forces that first step even when StepRespComplete is already true.
        /// </summary>
        private double m_settledTimeTrqBias;
        private bool m_startStep;
        /// <summary>
        /// m_hasIncremented is false until RemoveKvKpOvershoot first raises Kv;
        /// m_testResonanceVPOver marks a pending resonance-check move in that method.
        /// </summary>
        private bool m_hasIncremented;
        private bool m_testResonanceVPOver;

        /// <summary>
        /// Resolves every command and parameter the tuning writes to and throws
        /// InvalidOperationException if any is missing. A constructed instance therefore has all
        /// readonly gain fields and m_absoluteMove set.
        /// </summary>
        public KvKpTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ICommandFactory commandFactory, ITuningAdjuster tuningAdjuster, AutoTuneLogger atLogger)
        {
            m_paramTable = paramTable;
            m_autoTuneUtils = autoTuneUtils;
            m_tuningAdjuster = tuningAdjuster;
            m_atLogger = atLogger;
            // For example, ResolutionGainAdj 1.5 gives round(3000.0) = 3000. AwayFromZero rounds a
            // positive .5 result upward.
            m_minKv = (int)Math.Round(2000.0 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero);
            var absoluteMove = commandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove);
            // Kp and Ki each try one key first and fall back to a second key. Because &&
            // short-circuits, the first lookup that fails stops evaluation and sends control to
            // the else branch, so the out variables are assigned only when all lookups succeed.
            if (absoluteMove != null &&
                (m_paramTable.TryGetParam(ParameterKeys.Kp, out IParameter<int> gainKp) ||
                 m_paramTable.TryGetParam(ParameterKeys.Kp, out gainKp)) &&
                m_paramTable.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv) &&
                m_paramTable.TryGetParam(ParameterKeys.Kip, out IParameter<int> gainKip) &&
                m_paramTable.TryGetParam(ParameterKeys.Kii, out IParameter<int> gainKiiPos) &&
                m_paramTable.TryGetParam(ParameterKeys.Kr, out IParameter<double> kr) &&
                m_paramTable.TryGetParam(ParameterKeys.KpZero, out IParameter<int> kpZero) &&
                m_paramTable.TryGetParam(ParameterKeys.TorqueBias, out IParameter<double> trqBias) &&
                m_paramTable.TryGetParam(ParameterKeys.IMax, out IParameter<double> iMax) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out IParamField hsTuning) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "DisableNonLinearGains", out IParamField disableNonLinear) &&
                m_paramTable.TryGetField(ParameterKeys.ConfigTune, "TrackGains", out IParamField trackGains) &&
                m_paramTable.TryGetParam(ParameterKeys.DriveFineTune, out IParameter<uint> fineTunePosn) &&
                (m_paramTable.TryGetParam(ParameterKeys.Ki, out IParameter<int> gainKi) ||
                 m_paramTable.TryGetParam(ParameterKeys.Ki, out gainKi)) &&
                m_paramTable.TryGetParam(ParameterKeys.KiZero, out IParameter<int> gainKiZero) &&
                m_paramTable.TryGetParam(ParameterKeys.Knv, out IParameter<int> ffVel) &&
                m_paramTable.TryGetBitFieldParam(ParameterKeys.CmdTuneRegister, out IBitFieldParam tuneReg))
            {
                m_absoluteMove = absoluteMove;
                m_kv = kv;
                m_kp = gainKp;
                m_kip = gainKip;
                m_kii = gainKiiPos;
                m_kr = kr;
                m_kpZero = kpZero;
                m_trqBias = trqBias;
                m_iMax = iMax;
                m_fineTuneField = hsTuning;
                m_disableNonLinear = disableNonLinear;
                m_trackGainsFld = trackGains;
                m_fineTunePosn = fineTunePosn;
                m_ki = gainKi;
                m_kiZero = gainKiZero;
                m_knv = ffVel;
                m_cmdTuneReg = tuneReg;
            }
            else
            {
                absoluteMove?.Dispose();
                throw new InvalidOperationException("Error initializing AutoTune - KvKpTune: Node Parameter or Command missing.");
            }
            // The nested resonance-move machine shares this instance's table, utilities, adjuster
            // and logger, and resolves its own relative-move and sync commands.
            m_resonanceMoveSM = new ResonanceMoveStateMachine(m_paramTable, m_autoTuneUtils, commandFactory, m_tuningAdjuster, m_atLogger);
        }

        public AtMajorState AutoTuneState() => AtMajorState.KvKpTune;

        public StateStatus Status() => m_status;

        /// <summary>
        /// Restarts the sequence at Setup and marks no best set by clearing m_bestKv. The other
        /// m_best fields keep earlier values until a pass overwrites them.
        /// </summary>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            inputs.MinorStateComplete = true;
            m_kvkpState = KvKpTuneState.Setup;
            inputs.MinorState = "SETUP";
            m_bestKv = -1.0;
            m_status = StateStatus.InProgress;
        }

        /// <summary>
        /// Advances the current minor state by one step per call. Every call first checks for a
        /// drive alert and for Kv or Kp at their parameter maximum; either condition fails the
        /// state and parks it in Idle before any dispatch.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                if (m_autoTuneUtils.AlertPresent())
                {
                    TekLogger.LogError("Alert while tuning KvKp");
                    m_kvkpState = KvKpTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                if (m_kv.Value >= m_kv.MaxValue || m_kp.Value >= m_kp.MaxValue)
                {
                    TekLogger.LogError("Max Tuning Value");
                    m_kvkpState = KvKpTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_kvkpState)
                {
                    // Resets the best settle time and torque index to -1, meaning nothing is
                    // recorded. A full-stroke start keeps the current Kv and Kp and goes straight
                    // to resonance removal; that first pass skips its own torque detune but leaves
                    // DetuneTorque pending for SetupForRemoveOvershoot. Otherwise Kv is raised
                    // from the setup values until the motor moves.
                    case KvKpTuneState.Setup:
                        KvKpTuneSetup(inputs);
                        inputs.BestSettleTime = -1.0;
                        inputs.BestTorqueTableIndex = -1;
                        m_stepRespResonating = false;
                        m_atLogger.LogStatus("KvKp Setup", "");
                        if (inputs.FullStrokeStarted)
                        {
                            SetupForStopStepResonance(inputs);
                            m_detuneTrqOnStepReson = false;
                            inputs.DetuneTorque = true;
                        }
                        else
                        {
                            m_kvkpState = KvKpTuneState.IncreaseKvMotion;
                            inputs.MinorState = "INCR KV MOTION";
                            m_detuneTrqOnStepReson = true;
                        }

                        // Set so that whichever handler runs next initializes itself on its first
                        // call.
                        inputs.MinorStateComplete = true;
                        break;

                    case KvKpTuneState.IncreaseKvMotion:
                        IncrTilMotion(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            // Records the Kv that first produced motion as the baseline the later
                            // exits compare against.
                            m_lastKv = m_kv.Value;
                            m_kvkpState = KvKpTuneState.IncreaseKpRing;
                            inputs.MinorState = "INCR KP RING";
                        }
                        break;

                    case KvKpTuneState.StopStepResonance:
                        StopStepResonance(inputs, m_detuneTrqOnStepReson);
                        if (inputs.MinorStateComplete)
                        {
                            m_detuneTrqOnStepReson = true;
                            // Kv ended below the last completed pass while a best set exists, so
                            // further passes cannot exceed the baseline. The best set is restored
                            // and the sequence moves on to KpZero.
                            if (m_kv.Value < m_lastKv && m_bestKv > 0.0)
                            {
                                m_atLogger.LogStatus("Transition", "Could not get a higher Kv due to step resonance");
                                SetupForKpZero(inputs);
                            }
                            else
                            {
                                m_kvkpState = KvKpTuneState.IncreaseKpRing;
                                inputs.MinorState = "INCR KP RING";
                            }
                        }
                        break;

                    case KvKpTuneState.IncreaseKpRing:
                        // On resonance, Kp backs off two increments by dividing by (1 +
                        // KpIncrPct)^2. For example, with 0.1 and Kp 12100 the result is 10000.
                        m_autoTuneUtils.IncreaseUntilRinging(inputs, m_kp, inputs.KpIncrPct, inputs.EnableResonanceTest);
                        if (inputs.ResonanceDetected)
                        {
                            m_kp.ValueSetRequest((int)(m_kp.Value / Math.Pow(1.0 + inputs.KpIncrPct, 2.0)));
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            m_kvkpState = KvKpTuneState.DecreaseKvKp1Overshoot;
                            inputs.MinorState = "REDUCE KP TO 1 OS";
                        }
                        break;

                    case KvKpTuneState.DecreaseKvKp1Overshoot:
                        ReduceKpToOneOS(inputs, m_kp, inputs.KpIncrPct);
                        if (inputs.ResonanceDetected)
                            SetupForStopStepResonance(inputs);
                        else if (inputs.MinorStateComplete)
                        {
                            // More than one overshoot remains while Kv is still above its minimum.
                            // Kv is marked as at its maximum, and Kv is lowered in
                            // RemoveKv2Overshoot instead of continuing.
                            if (inputs.NumOvershoots > 1 && m_kv.Value > m_minKv)
                            {
                                inputs.KvAtMax = true;
                                m_kvkpState = KvKpTuneState.RemoveKv2Overshoot;
                                inputs.MinorState = "REMOVE KV 2 OS";
                                return;
                            }
                            if (m_initRefCrossTime <= 0.0 && inputs.RefPosition - inputs.Os1Ampl < 0.0)
                                m_initRefCrossTime = inputs.RefCrossTime;
                            m_atLogger.LogStatus("KvKp Loop Complete", "");
                            // Stops only when the settle time both exceeds the best by more than 5
                            // and more than doubles it. A best of 10 needs above 20, while a best
                            // of 2 needs above 7; a first pass, with best at -1, never stops here.
                            if (inputs.BestSettleTime > 0.0 && inputs.SettleTime > inputs.BestSettleTime + 5.0 && inputs.SettleTime > inputs.BestSettleTime * 2.0)
                            {
                                m_atLogger.LogStatus("Transition", "Settling time increased");
                                SetupForKpZero(inputs);
                                return;
                            }
                            m_lastKv = m_kv.Value;
                            // The first pass, or any faster pass, becomes the best set, including
                            // the torque table index it ran with.
                            if (inputs.BestSettleTime < 0.0 || inputs.SettleTime < inputs.BestSettleTime)
                            {
                                inputs.BestSettleTime = inputs.SettleTime;
                                m_bestKv = m_kv.Value;
                                m_bestKp = m_kp.Value;
                                inputs.BestTorqueTableIndex = inputs.TorqueTableIndex;
                                m_bestKip = m_kip.Value;
                                m_bestKii = m_kii.Value;
                                m_bestKr = m_kr.Value;
                            }
                            // Torque saturation at the reference crossing, or Kv at its maximum,
                            // ends the Kv/Kp search and restores the best set.
                            if (inputs.TrqSatAtRefCross || inputs.KvAtMax)
                            {
                                m_atLogger.LogStatus("Transition", inputs.TrqSatAtRefCross ? "Trq Sat at ref crossing" : "Kv is at the maximum");
                                SetupForKpZero(inputs);
                            }
                            else
                            {
                                if (inputs.TrqSatAtStimStart)
                                    inputs.KpIncrPct = 0.05;
                                // A torque-bias step runs only when bias tuning is enabled and the
                                // pending bias differs from the value already written.
                                if (inputs.PendingTorqueBias == m_trqBias.Value || !inputs.TuneTrqBias)
                                    SetupForRemoveOvershoot(inputs);
                                else
                                {
                                    m_kvkpState = KvKpTuneState.UpdateTorqueBias;
                                    inputs.MinorState = "UPDATE TRQ BIAS";
                                }
                            }
                        }
                        break;

                    case KvKpTuneState.RemoveKv2Overshoot:
                        RemoveKvDblOvershoot(inputs);
                        if (inputs.ResonanceDetected)
                            SetupForStopStepResonance(inputs);
                        else if (inputs.MinorStateComplete)
                        {
                            // This path bypasses UpdateTorqueBias, so any differing pending bias
                            // is written here before deciding the next state.
                            if (inputs.PendingTorqueBias != m_trqBias.Value && inputs.TuneTrqBias)
                                m_trqBias.ValueSetRequest(inputs.PendingTorqueBias);
                            // A best set exists and Kv has not risen above the last pass, so the
                            // search ends; otherwise Kp is raised again at the new Kv.
                            if (m_kv.Value <= m_lastKv && m_bestKv > 0.0)
                                SetupForKpZero(inputs);
                            else
                            {
                                m_kvkpState = KvKpTuneState.IncreaseKpRing;
                                inputs.MinorState = "INCR KP RING";
                            }
                        }
                        break;

                    case KvKpTuneState.UpdateTorqueBias:
                        UpdateTrqBias(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            // After the bias change, more than one overshoot goes straight to Kp
                            // reduction; otherwise Kp is first raised until ringing.
                            if (inputs.NumOvershoots > 1)
                            {
                                m_kvkpState = KvKpTuneState.RemoveBias2Overshoot;
                                inputs.MinorState = "REMOVE BIAS 2 OS";
                            }
                            else
                            {
                                m_kvkpState = KvKpTuneState.IncreaseBiasRing;
                                inputs.MinorState = "INCR KP BIAS RING";
                            }
                        }
                        break;

                    case KvKpTuneState.IncreaseBiasRing:
                        // Raises Kp with the resonance test disabled, unlike IncreaseKpRing.
                        m_autoTuneUtils.IncreaseUntilRinging(inputs, m_kp, inputs.KpIncrPct, false);
                        if (inputs.ResonanceDetected)
                            SetupForStopStepResonance(inputs);
                        else if (inputs.MinorStateComplete)
                        {
                            m_kvkpState = KvKpTuneState.RemoveBias2Overshoot;
                            inputs.MinorState = "REMOVE BIAS 2 OS";
                        }
                        break;

                    case KvKpTuneState.RemoveBias2Overshoot:
                        ReduceKpToOneOS(inputs, m_kp, inputs.KpIncrPct);
                        if (inputs.ResonanceDetected)
                            SetupForStopStepResonance(inputs);
                        else if (inputs.MinorStateComplete)
                        {
                            // Only when this pass still runs at the best Kv and best torque index
                            // does the Kp found under the new bias replace the best Kp and settle
                            // time.
                            if (m_bestKv == m_kv.Value && inputs.BestTorqueTableIndex == inputs.TorqueTableIndex)
                            {
                                m_bestKp = m_kp.Value;
                                inputs.BestSettleTime = inputs.SettleTime;
                            }
                            SetupForRemoveOvershoot(inputs);
                        }
                        break;

                    case KvKpTuneState.RemoveOvershoot:
                        RemoveKvKpOvershoot(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            // For example, with m_lastKv 20000, resonance with Kv at 10000 or more
                            // diverts to StopStepResonance. Below that, the Kv-versus-baseline
                            // check decides between KpZero and another Kp round.
                            if (inputs.ResonanceDetected && m_kv.Value >= m_lastKv / 2.0)
                                SetupForStopStepResonance(inputs);
                            else if (m_kv.Value < m_lastKv && m_bestKv > 0.0)
                                SetupForKpZero(inputs);
                            else
                            {
                                m_kvkpState = KvKpTuneState.IncreaseKpRing;
                                inputs.MinorState = "INCR KP RING";
                            }
                        }
                        break;

                    case KvKpTuneState.TuneKpZero:
                        // KpZero tuning runs only when TuneResonanceStroke is false; the case
                        // still advances on MinorStateComplete or diverts on ResonanceDetected.
                        if (!inputs.TuneResonanceStroke)
                            m_autoTuneUtils.TuneKpZero();

                        if (inputs.ResonanceDetected)
                            SetupForStopStepResonance(inputs);
                        else if (inputs.MinorStateComplete)
                        {
                            if (inputs.TuneTrqBias)
                            {
                                // A bias below 1% of m_iMax is written as zero. For example, with
                                // m_iMax 10 and a pending bias of 0.05 the ratio is 0.005, so 0.0
                                // is written.
                                if (Math.Abs(inputs.PendingTorqueBias) / m_iMax.Value < 0.010)
                                    m_trqBias.ValueSetRequest(0.0);
                                else
                                    m_trqBias.ValueSetRequest(inputs.PendingTorqueBias);
                            }
                            m_kvkpState = KvKpTuneState.StepResp;
                            inputs.MinorState = "STEP RESP";
                        }
                        break;

                    case KvKpTuneState.StepResp:
                        // Final position step test with the restored gains. Resonance here also
                        // marks m_stepRespResonating for StopStepResonance.
                        m_autoTuneUtils.TestPosnStep(false);
                        if (inputs.ResonanceDetected)
                        {
                            m_stepRespResonating = true;
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            m_kvkpState = KvKpTuneState.Idle;
                            inputs.MinorState = "CLEANUP";
                            m_status = StateStatus.Completed;
                        }
                        break;

                    case KvKpTuneState.Idle:
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from a minor state parks the machine as Failed and is rethrown
                // unchanged to the caller.
                m_atLogger.LogStatus("KvKp Error", e.Message);
                TekLogger.LogError(e);
                m_kvkpState = KvKpTuneState.Idle;
                m_status = StateStatus.Failed;
                throw; // Preserves stack trace
            }
        }

        /// <summary>
        /// Writes back the best gain set and its torque index and settle time, casting the stored
        /// doubles to the int parameters. ResonanceDetected is cleared so the TuneKpZero case does
        /// not divert on a stale flag at its first call.
        /// </summary>
        private void SetupForKpZero(Inputs inputs)
        {
            m_kv.ValueSetRequest((int) m_bestKv);
            m_kp.ValueSetRequest((int) m_bestKp);
            m_kip.ValueSetRequest((int) m_bestKip);
            m_kii.ValueSetRequest((int) m_bestKii);
            m_kr.ValueSetRequest(m_bestKr);
            inputs.TorqueTableIndex = inputs.BestTorqueTableIndex;
            inputs.SettleTime = inputs.BestSettleTime;
            inputs.ResonanceDetected = false;
            m_kvkpState = KvKpTuneState.TuneKpZero;
            inputs.MinorState = "TUNE KPZERO";
        }

        /// <summary>
        /// Configures the scope monitor on measured torque and an FFT timebase from 250. It then
        /// marks the minor state complete so StopStepResonance initializes on its next call. Every
        /// state that sees resonance routes through here.
        /// </summary>
        private void SetupForStopStepResonance(Inputs inputs)
        {
            m_atLogger.LogStatus("Transition", "Resonance detected");
            m_autoTuneUtils.ChangeMonState(ScopeVariable.TrqMeas, SETTLING_SLOWER_PCT_ALLOWED, 0.0);
            m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
            inputs.MinorStateComplete = true;
            m_kvkpState = KvKpTuneState.StopStepResonance;
            inputs.MinorState = "STOP STEP RESON";
        }

        private void SetupForRemoveOvershoot(Inputs inputs)
        {
            // Applies one torque-table detune left pending by resonance handling, then clears the
            // flag so it is not applied twice.
            if (inputs.DetuneTorque)
            {
                m_autoTuneUtils.AdjustTorqueGains(1);
                inputs.DetuneTorque = false;
            }
            m_kvkpState = KvKpTuneState.RemoveOvershoot;
            inputs.MinorState = "REMOVE OS";
        }

        /// <summary>
        /// Parks the machine and re-enables fine tuning. Non-linear gains stay disabled only when
        /// TuneResonanceStroke is set.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            m_kvkpState = KvKpTuneState.Idle;
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest((uint) (inputs.TuneResonanceStroke ? 1 : 0));
            inputs.MinorState = "COMPLETE";
            m_atLogger.LogStatus("KvKp Complete", "");
        }

        /// <summary>
        /// Turns off fine tuning and gain tracking, and turns on the disable-non-linear flag, for
        /// the duration of the tuning. It zeroes KpZero, Ki, KiZero and the velocity feed-forward
        /// gain, sets the Kp increment and step timebase, and prepares the position step.
        /// </summary>
        private void KvKpTuneSetup(Inputs inputs)
        {
            m_fineTuneField.ValueSetRequest(0);
            m_trackGainsFld.ValueSetRequest(0);
            m_disableNonLinear.ValueSetRequest(1);
            m_fineTunePosn.ValueSetRequest(19);
            inputs.Os2Tare = 0.0;
            m_initRefCrossTime = -1.0;
            m_lastKv = m_minKv;
            if (!inputs.FullStrokeStarted)
            {
                // Initial gains: Kv is round(10000 × ResolutionGainAdj) and Kp is 5000. These are
                // skipped on a full-stroke start, so gains from before carry over.
                m_kv.ValueSetRequest((int)Math.Round(10000.0 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero));
                m_kp.ValueSetRequest(5000);
                inputs.KvAtMax = false;
            }
            m_kpZero.ValueSetRequest(0);
            m_ki.ValueSetRequest(0);
            m_kiZero.ValueSetRequest(0);
            m_knv.ValueSetRequest(0);
            inputs.KpIncrPct = BASE_KP_INCR;
            inputs.StepTimeBase = 500;
            m_autoTuneUtils.PosnStepSetup();
        }

        /// <summary>
        /// Raises Kv until a step produces motion. MinorStateComplete set to true on entry starts a
        /// fresh pass and fires the first step; later calls either run a resonance-check move, keep
        /// stepping until the step response completes, or evaluate the result.
        /// </summary>
        private void IncrTilMotion(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_testResonanceITM = false;
                inputs.ResonanceMoveComplete = true;
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false);
            }
            else if (m_testResonanceITM)
            {
                // Runs the resonance move until it reports complete, then fires the step it was
                // holding back.
                ResonanceMove(inputs);
                m_testResonanceITM = !inputs.ResonanceMoveComplete;
                if (inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                    m_autoTuneUtils.PosnStep(false);
            }
            else if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false);
            }
            else
            {
                // Resonance seen during the step detunes torque by one table entry before the
                // motion check.
                if (inputs.ResonanceDetected)
                    m_autoTuneUtils.AdjustTorqueGains(1);

                // && binds tighter than ||, so this passes on motion above 0.5, or when Kv and Kp
                // are both at their maxima.
                if (inputs.StepMotion > 0.5 || m_kv.Value == m_kv.MaxValue && m_kp.Value == m_kp.MaxValue)
                {
                    m_atLogger.LogStatus("Transition", $"Motion detected {inputs.StepMotion:0.###}");
                    inputs.MinorStateComplete = true;
                }
                else if (inputs.TrqSatAtRefCross)
                {
                    m_atLogger.LogStatus("Transition", $"TrqSat at RefCross; Motion = {inputs.StepMotion:0.###}");
                    inputs.MinorStateComplete = true;
                }
                else
                {
                    // Kv rises 20% per round, for example 10000, 12000, then 14400. Kp is raised
                    // by KpIncrPct with no overshoot, kept with one, and lowered with more than
                    // one.
                    m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));
                    switch (inputs.NumOvershoots)
                    {
                        case 0:
                            double newKp = m_kp.Value * (1.0 + inputs.KpIncrPct);
                            newKp = Math.Clamp(newKp, int.MinValue, int.MaxValue); // Bound to that of a 32-bit int
                            m_kp.ValueSetRequest((int)newKp);
                            break;

                        case 1:
                            break;

                        default:
                            m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                            break;
                    }
                    // With resonance testing enabled, the next step waits until the resonance move
                    // completes.
                    m_testResonanceITM = inputs.EnableResonanceTest;
                    if (!m_testResonanceITM)
                        m_autoTuneUtils.PosnStep(false);
                }
            }
        }

        /// <summary>
        /// ResonanceMoveComplete set to true means a new cycle: that call only initializes the
        /// machine. Later calls advance it, passing m_lastKv as the Kv baseline.
        /// </summary>
        private void ResonanceMove(Inputs inputs)
        {
            if (inputs.ResonanceMoveComplete)
                m_resonanceMoveSM.TransitionInto(inputs);
            else
                m_resonanceMoveSM.PerformActions(inputs, m_lastKv);
        }

        /// <summary>
        /// The fields below serve the return-to-start move in StopStepResonance: the target
        /// position, whether the move was sent, its timeout, and the single idle-refresh retry.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        private int m_position;
        private readonly INodeCommand<int> m_absoluteMove;
        private bool m_returnToStartMoveIssued;
        private double m_moveTimeout;
        private bool m_triedRefresh;

        /// <summary>
        /// Removes resonance by lowering Kv in 1.2 steps or detuning torque, re-stepping after each
        /// change with a fresh scope capture. It finishes by sending an absolute move back to the
        /// step start. The calls that follow only wait for that move to go idle, then report the
        /// minor state complete.
        /// </summary>
        private void StopStepResonance(Inputs inputs, bool detuneTrq)
        {
            // On entry, Kv drops one 1.2 step. If that would fall below the 10000 ×
            // ResolutionGainAdj floor, torque is detuned instead and Kv is left unchanged. For
            // example, with adj 1 and entry Kv 11000, 9166 is below 10000, so torque is detuned.
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
                m_entryKvSSR = m_kv.Value;
                m_kvDetuneStepsSSR = 1.0;
                var detunedKv = (int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR));
                if (detunedKv < 10000.0 * m_autoTuneUtils.ResolutionGainAdj)
                {
                    m_atLogger.LogStatus("Debug", "Kv too low on entrance. Detune");
                    m_autoTuneUtils.AdjustTorqueGains(1);
                    detuneTrq = false;
                }
                else
                    m_kv.ValueSetRequest(detunedKv);
                // A torque detune is also owed when Kv is already at or below the last pass.
                m_trqDetuneNeeded = detuneTrq || m_kv.Value <= m_lastKv;
                m_position = inputs.PosnStepStart;
                m_returnToStartMoveIssued = false;
                inputs.WaitForIdle = false;
                inputs.StepRespComplete = true;
                m_triggerNeeded = true;
            }
            // Conclude the move
            if (m_returnToStartMoveIssued && inputs.WaitForIdle)
            {
                // Once the home move is sent, each call only polls for idle. After the timeout,
                // one refresh of the idle flag is tried before a TimeoutException, which
                // PerformActions turns into failure.
                if (m_autoTuneUtils.MoveWentIdle)
                {
                    inputs.WaitForIdle = false;
                    m_stopwatch.Reset();
                    inputs.MinorStateComplete = true;
                    return;
                }
                if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                {
                    if (!m_triedRefresh)
                    {
                        m_triedRefresh = true;
                        m_autoTuneUtils.RefreshMoveWentIdle();
                        return;
                    }
                    m_stopwatch.Reset();
                    m_atLogger.LogStatus("KvKp Error", "Spent too much time waiting for move idle.");
                    TekLogger.LogError("Idle/Done not seen error");
                    throw new TimeoutException("Spent too much time waiting for move idle.");
                }
                return;
            }
            // The capture is started before the step so the step's torque is recorded for the
            // resonance check.
            if (m_triggerNeeded)
            {
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;
                m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                m_triggerNeeded = false;
            }
            // Wait on a step move
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, true);
                return;
            }
            // wait on scope to evaluate
            if (inputs.WaitForScope)
                return;

            // While fewer than 10 detune steps have been taken, resonance either detunes torque or
            // lowers Kv another step and re-tests. From 10 steps on, the code falls through to the
            // return move with resonance still present.
            if (inputs.ResonanceDetected)
            {
                if (m_kvDetuneStepsSSR < 10)
                {
                    // Torque is detuned instead of lowering Kv when Kv is at the floor, or at or
                    // below the baseline with no best set, provided the torque table still has
                    // entries left.
                    if ((m_kv.Value <= m_lastKv && m_bestKv < 0.0) || m_kv.Value <= 10000.0 * m_autoTuneUtils.ResolutionGainAdj)
                    {
                        if (inputs.TorqueTableIndex < m_tuningAdjuster.TorqueTableSize() - 1)
                        {
                            m_atLogger.LogStatus("Debug", "Resonance still present, but Kv shouldn't go lower. Detune");
                            m_autoTuneUtils.AdjustTorqueGains(1);
                            m_trqDetuneNeeded = false;
                            m_triggerNeeded = true;
                            return;
                        }
                    }
                    // Half steps are used once Kv is marked as at its maximum.
                    m_kvDetuneStepsSSR += inputs.KvAtMax ? 0.5 : 1.0;
                    m_atLogger.LogStatus("Debug", $"Resonance still present, decrement Kv. DetuneSteps={m_kvDetuneStepsSSR}");
                    m_kv.ValueSetRequest((int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR)));
                    m_trqDetuneNeeded = m_trqDetuneNeeded || m_kv.Value <= m_lastKv;
                    m_triggerNeeded = true;
                    return;
                }
            }
            else if (m_kv.Value <= m_lastKv && !inputs.KvAtMax && m_kvDetuneStepsSSR > 0.0)
            {
                // With no resonance but Kv at or below the last pass, any owed torque detune is
                // applied and Kv is raised by half a step and re-tested. When the torque table is
                // exhausted, Kv is instead marked as at its maximum.
                if (m_trqDetuneNeeded)
                {
                    m_autoTuneUtils.AdjustTorqueGains(1);
                    m_trqDetuneNeeded = false;
                }
                if (inputs.TorqueTableIndex < m_tuningAdjuster.TorqueTableSize() - 1)
                {
                    m_atLogger.LogStatus("Debug", "Bring Kv back up");
                    // For example, with entry Kv 20000 at 2 steps (13888), going back to 1.5 steps
                    // requests about 15214.
                    m_kvDetuneStepsSSR -= 0.5;
                    m_kv.ValueSetRequest((int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR)));
                    m_autoTuneUtils.PosnStep(false, true);
                    return;
                }
                inputs.KvAtMax = true;
            }
            if (m_trqDetuneNeeded && !inputs.KvAtMax)
            {
                m_autoTuneUtils.AdjustTorqueGains(1);
                m_trqDetuneNeeded = false;
            }

            // Reaching the last torque table entry means Kv can no longer be rescued by detuning.
            if (inputs.TorqueTableIndex >= m_tuningAdjuster.TorqueTableSize() - 1)
                inputs.KvAtMax = true;

            // After a full-stroke start or a resonating final step, a Kv stuck at or below the
            // baseline becomes the new baseline. Any best set above it is discarded, so the outer
            // state does not fall back to gains that resonated.
            if (inputs.KvAtMax && m_kv.Value <= m_lastKv)
            {
                if (inputs.FullStrokeStarted || m_stepRespResonating)
                {
                    m_stepRespResonating = false;
                    m_lastKv = m_kv.Value;
                    if (m_bestKv > m_lastKv)
                    {
                        m_bestKv = -1.0;
                        inputs.BestSettleTime = -1.0;
                    }
                }
            }

            // The return move targets PosnStepStart, captured on entry, and its timeout is sized
            // for that move.
            m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(m_position, true);
            m_triedRefresh = false;
            m_returnToStartMoveIssued = true;
            m_autoTuneUtils.ClearLastMove();
            inputs.WaitForIdle = true;
            m_atLogger.LogStatus("Stop Step Resonance", $"Sent home move to {m_position}");
            m_absoluteMove.Execute(m_position);
            m_stopwatch.Restart();
        }

        /// <summary>
        /// Adjusts a gain until a step shows exactly one overshoot, confirmed twice. Too little
        /// motion raises Kv 20% and nudges the gain, then re-steps. With no overshoot the gain
        /// rises by incrPct/(4·stepFactor); with more than one it falls by incrPct/stepFactor. Once
        /// a rise is followed by too many overshoots, the step halves; a second such crossing ends
        /// the search.
        /// </summary>
        private void ReduceKpToOneOS(Inputs inputs, IParameter<int> param, double incrPct)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_increasedVal = false;
                m_stepFactor = 1;
                inputs.ResonanceDetected = false;
                inputs.StepRespComplete = true;
                m_exitCnt = 0;
                m_continueCnt = 0;
            }
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false);
                return;
            }

            if (inputs.StepMotion < 0.5)
            {
                m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));
                switch (inputs.NumOvershoots)
                {
                    case 0:
                        double newGain = param.Value * (1.0 + incrPct);
                        newGain = Math.Clamp(newGain, int.MinValue, int.MaxValue); // Clamp value to be within the range of a 32-bit int
                        param.ValueSetRequest((int)newGain);
                        break;

                    case 1:
                        break;

                    default:
                        param.ValueSetRequest((int)(param.Value / (1.0 + incrPct)));
                        break;
                }
                m_exitCnt = 0;
                m_continueCnt = 0;
                m_stepFactor = 1;
                m_increasedVal = false;
                // NumOvershoots is preset to 2 before each step, so a result that does not set it
                // is handled by the more-than-one branch.
                inputs.NumOvershoots = 2;
                m_autoTuneUtils.PosnStep(false);
                return;
            }
            switch (inputs.NumOvershoots)
            {
                case 0:
                    // A result other than one overshoot while an exit is pending repeats the step
                    // unchanged once. The second such result clears both counters, and adjustment
                    // resumes in the same call.
                    if (m_exitCnt > 0)
                    {
                        ++m_continueCnt;
                        if (m_continueCnt >= 2)
                        {
                            m_exitCnt = 0;
                            m_continueCnt = 0;
                        }
                    }
                    if (m_exitCnt == 0)
                    {
                        if (param.Value == param.MaxValue)
                        {
                            m_atLogger.LogStatus("Transition", "Param at max with no OS");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                        // For example, with incrPct 0.1 and stepFactor 1, Kp 8000 rises by 2.5% to
                        // 8200; with stepFactor 2 the rise is 1.25%.
                        double newGain = param.Value * (1.0 + incrPct / (4 * m_stepFactor));
                        newGain = Math.Clamp(newGain, int.MinValue, int.MaxValue); // Clamp value to be within the range of a 32-bit int
                        param.ValueSetRequest((int)newGain);
                        m_increasedVal = true;
                    }
                    break;

                case 1:
                    // Exit needs two one-overshoot results; m_continueCnt is not cleared here, so
                    // mixed sequences keep counting.
                    ++m_exitCnt;
                    if (m_exitCnt >= 2)
                    {
                        m_atLogger.LogStatus("Transition", $"One OS seen: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                        inputs.MinorStateComplete = true;
                        return;
                    }
                    break;

                default:
                    if (m_exitCnt > 0)
                    {
                        ++m_continueCnt;
                        if (m_continueCnt >= 2)
                        {
                            m_exitCnt = 0;
                            m_continueCnt = 0;
                        }
                    }
                    if (m_exitCnt == 0)
                    {
                        // A raise followed by too many overshoots means the target was crossed.
                        // The first crossing switches to the halved step, and the second ends the
                        // search.
                        if (m_increasedVal)
                        {
                            if (m_stepFactor == 2)
                            {
                                inputs.MinorStateComplete = true;
                                return;
                            }
                            m_stepFactor = 2;
                            m_increasedVal = false;
                        }
                        // For example, with incrPct 0.1, Kp falls by 10% at stepFactor 1 and by 5%
                        // at stepFactor 2; the search stops if Kp drops below 10.
                        param.ValueSetRequest((int)(param.Value / (1.0 + incrPct / m_stepFactor)));
                        if (param.Value < 10)
                        {
                            m_atLogger.LogStatus("Transition", "Kp < 10");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                    }
                    break;
            }
            inputs.NumOvershoots = 2;
            m_autoTuneUtils.PosnStep(false);
        }

        /// <summary>
        /// Lowers Kv by 1.2 per round and re-tunes Kp around it until a step shows exactly one
        /// overshoot. The search stops as soon as Kv reaches its minimum, or falls to or below the
        /// last pass while a best set exists.
        /// </summary>
        private void RemoveKvDblOvershoot(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_kv.ValueSetRequest((int)(m_kv.Value / 1.2));
                if ((m_kv.Value <= m_lastKv && m_bestKv > 0.0) || m_kv.Value <= m_minKv)
                {
                    m_atLogger.LogStatus("Transition", "Kv lower than previously tested value");
                    inputs.MinorStateComplete = true;
                    return;
                }
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false);
                // Kp changes use (1 + KpIncrPct)^m_kpIncrFactor, starting with 0.5.
                m_kpIncrFactor = 0.5;
                m_reduceKpIncr = false;
                return;
            }
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false);
                return;
            }
            switch (inputs.NumOvershoots)
            {
                case 0:
                    if (m_kp.Value == m_kp.MaxValue)
                    {
                        m_atLogger.LogStatus("Transition", "Kp Maxed out");
                        inputs.MinorStateComplete = true;
                        return;
                    }
                    inputs.NumOvershoots = 2;
                    // A raise uses half the current fraction: with 0.1 and factor 0.5, Kp grows by
                    // 1.1^0.25, about 2.4%.
                    double newKp = m_kp.Value * Math.Pow(1.0 + inputs.KpIncrPct, m_kpIncrFactor / 2.0);
                    newKp = Math.Clamp(newKp, int.MinValue, int.MaxValue); // Bound to within the 32-bit int range
                    m_kp.ValueSetRequest((int)newKp);
                    m_reduceKpIncr = true;
                    break;

                case 1:
                    m_atLogger.LogStatus("Transition", "One OS seen");
                    // On exactly one overshoot, Kv is lowered one more 1.2 step before completing.
                    m_kv.ValueSetRequest((int)(m_kv.Value / 1.2));
                    inputs.MinorStateComplete = true;
                    return;

                default:
                    // The fraction halves on the first too-many result after a raise: 0.5 becomes
                    // 0.25, then later 0.125. On the next too-many result with the fraction below
                    // 0.25, Kv drops a step and the fraction restarts at 0.5.
                    if (m_kpIncrFactor < 0.25)
                    {
                        if (m_kv.Value <= m_minKv)
                        {
                            m_atLogger.LogStatus("Transition", "Kv lower than min value");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                        m_kv.ValueSetRequest((int)(m_kv.Value / 1.2));
                        m_reduceKpIncr = false;
                        m_kpIncrFactor = 0.5;
                        if (m_kv.Value <= m_lastKv && m_bestKv > 0.0)
                        {
                            m_atLogger.LogStatus("Transition", "Kv lower than previously tested value");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                    }
                    else
                    {
                        if (m_reduceKpIncr)
                        {
                            m_kpIncrFactor /= 2.0;
                            m_reduceKpIncr = false;
                        }
                        // Too many overshoots lower Kp by (1 + KpIncrPct)^fraction, for example by
                        // 1.1^0.25 at fraction 0.25.
                        m_kp.ValueSetRequest((int)(m_kp.Value / Math.Pow(1.0 + inputs.KpIncrPct, m_kpIncrFactor)));
                    }
                    break;
            }
            m_autoTuneUtils.PosnStep(false);
        }

        /// <summary>
        /// Writes the pending torque bias, waits until TotalTime has grown by 1000, then steps
        /// until a step response completes. Exceptions are logged and rethrown to PerformActions.
        /// </summary>
        private void UpdateTrqBias(Inputs inputs)
        {
            try
            {
                if (inputs.MinorStateComplete)
                {
                    inputs.MinorStateComplete = false;
                    m_startStep = true;
                    m_trqBias.ValueSetRequest(inputs.PendingTorqueBias);
                    m_autoTuneUtils.PosnStepSetup();
                    // The wait threshold is one unit later on the TotalTime / 1000 scale.
                    m_settledTimeTrqBias = inputs.TotalTime / 1000.0 + 1.0;
                }
                else if (m_autoTuneUtils.AlertPresent())
                {
                    TekLogger.LogWarn("Shutdown while updating TrqBias");
                    m_status = StateStatus.Failed;
                }
                else if (m_settledTimeTrqBias <= inputs.TotalTime / 1000.0)
                {
                    // m_startStep forces one new step after the wait, even though StepRespComplete
                    // may still be true from an earlier step.
                    if (!inputs.StepRespComplete || m_startStep)
                    {
                        m_startStep = false;
                        m_autoTuneUtils.PosnStep(false);
                    }
                    else
                        inputs.MinorStateComplete = true;
                }
            }
            catch (Exception e)
            {
                m_atLogger.LogStatus("KvKp TrqBias Error", e.Message);
                TekLogger.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Removes overshoot while pushing Kv up. In the first phase, Kp is lowered by KpIncrPct
        /// until at most one overshoot remains, then Kv is raised 20%. Afterwards each step either
        /// finishes, on no overshoot or Kv at maximum, or lowers Kp on too many overshoots, or
        /// raises Kv again on one.
        /// </summary>
        private void RemoveKvKpOvershoot(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_hasIncremented = false;
                m_testResonanceVPOver = false;
                inputs.DetuneTorque = false;
                inputs.ResonanceMoveComplete = true;
                // Writes a one-byte value to the command tune register on entry.
                m_cmdTuneReg.ValueSetRequest(new byte[1] { 4 });
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false);
                return;
            }
            if (m_testResonanceVPOver)
            {
                ResonanceMove(inputs);
                m_testResonanceVPOver = !inputs.ResonanceMoveComplete;
                if (inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                {
                    m_autoTuneUtils.PosnStep(false);
                }
                return;
            }
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false);
                return;
            }
            // Resonance is reported only when the resonance test is enabled; the outer
            // RemoveOvershoot case then decides whether to remove it.
            if (inputs.ResonanceDetected && inputs.EnableResonanceTest)
            {
                m_atLogger.LogStatus("Transition", "Step resonance detected");
                inputs.MinorStateComplete = true;
                return;
            }
            if (!m_hasIncremented)
            {
                if (inputs.NumOvershoots > 1)
                {
                    // Kp below 1000 throws ConstraintException, which PerformActions logs and
                    // turns into failure.
                    if (m_kp.Value < 1000)
                    {
                        m_atLogger.LogStatus("Kp Error", "Lowered Kp below 1000");
                        TekLogger.LogWarn("Kp dropped below 1000");
                        throw new ConstraintException("Kp value was lowered below 1000");
                    }
                    m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                }
                else
                {
                    double kvVal = m_kv.Value * 1.2;
                    kvVal = Math.Clamp(kvVal, int.MinValue, int.MaxValue); // Bound to that of a 32-bit int
                    m_kv.ValueSetRequest((int)kvVal);
                    m_hasIncremented = true;
                }
            }
            else
            {
                // Torque saturation at the reference crossing or Kv at its parameter maximum marks
                // Kv at maximum and ends the pass.
                if (inputs.TrqSatAtRefCross || m_kv.Value == m_kv.MaxValue)
                    inputs.KvAtMax = true;
                if (inputs.KvAtMax)
                {
                    m_atLogger.LogStatus("Transition", "Kv at Maximum value");
                    inputs.MinorStateComplete = true;
                    return;
                }
                if (inputs.NumOvershoots == 0)
                {
                    m_atLogger.LogStatus("Transition", "OS removed");
                    inputs.MinorStateComplete = true;
                    return;
                }
                if (inputs.NumOvershoots > 1)
                {
                    if (m_kp.Value < 1000)
                    {
                        m_atLogger.LogStatus("Kp Error", "Lowered Kp below 1000");
                        TekLogger.LogWarn("Kp dropped below 1000");
                        throw new ConstraintException("Kp value was lowered below 1000");
                    }
                    m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                }
                else
                {
                    double kvVal = m_kv.Value * 1.2;
                    kvVal = Math.Clamp(kvVal, int.MinValue, int.MaxValue); // Bound to that of a 32-bit int
                    m_kv.ValueSetRequest((int)kvVal);
                }
            }
            // With resonance testing enabled, the next step runs only after a resonance-check move
            // completes.
            m_testResonanceVPOver = inputs.EnableResonanceTest;
            if (!m_testResonanceVPOver)
            {
                m_autoTuneUtils.PosnStep(false);
            }
        }


        #region IDisposable Support

        private bool m_disposed;

        /// <summary>
        /// Runs a positive relative move and, unless unidirectional, a negative one, with scope
        /// capture on each. Resonance lowers Kv in 1.2 steps or detunes torque and repeats the
        /// pair. Without resonance, a detuned Kv is crept back up in quarter steps. On finishing,
        /// it sets ResonanceMoveComplete and may set MinorStateComplete, and it folds the averaged
        /// torque into PendingTorqueBias.
        /// </summary>
        private class ResonanceMoveStateMachine : IDisposable
        {
            private enum ResonanceMoveState
            {
                PositiveMove,
                NegativeMove,
                WaitForMove,
                AnalyzeScopeData
            }

            private readonly IParameterTable m_paramTable;

            private readonly AutoTuneUtilities m_autoTuneUtils;
            private readonly ITuningAdjuster m_tuningAdjuster;
            private readonly AutoTuneLogger m_atLogger;

            private int m_timeBase;
            private ResonanceMoveState m_resMvState;

            private readonly INodeCommand<int> m_relativeMove;
            private readonly INodeCommand m_syncPosition;

            private readonly IParameter<int> m_kv;
            private readonly IParameter<int> m_kip;
            private readonly IParameter<double> m_iMax;
            private readonly IParameter<double> m_cmdTuneDelay;
            private readonly IParameter<double> m_speedLimit;
            private readonly IParameter<double> m_velLimit;
            private readonly IParameter<double> m_accelLimit;
            /// <summary>
            /// True while the negative move of the current pair is still to be sent.
            /// </summary>
            private bool m_sendNegMove;
            private double m_settledTimeResMv;
            /// <summary>
            /// Kip and Kv on entry; a change in Kip shows torque was detuned in this cycle, and Kv
            /// steps are computed as entry / 1.2^steps.
            /// </summary>
            private double m_entryKip;
            private double m_entryKvResMv;
            private double m_kvDetuneStepsResMv;
            /// <summary>
            /// Sum of per-capture torque averages for the current pair, reset whenever the pair is
            /// repeated.
            /// </summary>
            private double m_avgTrq;
            private int m_detuneCount;
            private double m_moveTimeout;
            private readonly Stopwatch m_stopwatch = new Stopwatch();
            private bool m_triedRefresh;
            private bool m_disposed;

            public ResonanceMoveStateMachine(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ICommandFactory commandFactory, ITuningAdjuster tuningAdjuster, AutoTuneLogger atLogger)
            {
                m_paramTable = paramTable;
                m_autoTuneUtils = autoTuneUtils;
                m_tuningAdjuster = tuningAdjuster;
                m_atLogger = atLogger;
                var relativeMove = commandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);
                var syncPosn = commandFactory.TryGetCommand(CommandKey.SyncPosition);
                if (relativeMove != null && syncPosn != null &&
                    m_paramTable.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv) &&
                    m_paramTable.TryGetParam(ParameterKeys.Kip, out IParameter<int> ki) &&
                    m_paramTable.TryGetParam(ParameterKeys.IMax, out IParameter<double> iMax) &&
                    m_paramTable.TryGetParam(ParameterKeys.CmdTuneDelay, out IParameter<double> cmdTuneDelay) &&
                    m_paramTable.TryGetParam(ParameterKeys.SpeedLimit, out IParameter<double> speedLimit) &&
                    m_paramTable.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double> vel) &&
                    m_paramTable.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> acc))
                {
                    m_relativeMove = relativeMove;
                    m_syncPosition = syncPosn;
                    m_kv = kv;
                    m_kip = ki;
                    m_iMax = iMax;
                    m_cmdTuneDelay = cmdTuneDelay;
                    m_speedLimit = speedLimit;
                    m_velLimit = vel;
                    m_accelLimit = acc;
                }
                else
                {
                    relativeMove?.Dispose();
                    syncPosn?.Dispose();
                    throw new InvalidOperationException("Error initializing AutoTune - ResonanceMoveStateMachine: Node Parameter or Command missing.");
                }
            }

            /// <summary>
            /// Resets the flags for a new cycle and sizes the move limits to the capture. For
            /// example, with step 4000, scale 1, timebase 250 and tune delay 50, the velocity is
            /// 4000/200 × 1000/0.9 ≈ 22222, capped at 75% of the speed limit and at SpeedMax(1.0).
            /// </summary>
            public void TransitionInto(Inputs inputs)
            {
                inputs.ResonanceMoveComplete = false;
                m_sendNegMove = !inputs.Unidirectional;
                inputs.ResonanceDetected = false;
                inputs.WaitForIdle = false;
                inputs.WaitForSettled = false;
                inputs.WaitForScope = false;
                inputs.WaitForTrigger = false;
                inputs.SetupTrigger = true;
                m_entryKip = m_kip.Value;
                m_entryKvResMv = m_kv.Value;
                m_kvDetuneStepsResMv = 0.0;
                m_avgTrq = 0.0;
                m_detuneCount = 0;
                m_autoTuneUtils.ChangeMonState(ScopeVariable.TrqMeas, SETTLING_SLOWER_PCT_ALLOWED, 0.0);
                m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
                m_autoTuneUtils.SetupOverSampleMode(inputs.UseOverSampling);
                double velLimit = Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / (m_timeBase - m_cmdTuneDelay.Value) * 1000.0 / 0.9;
                velLimit = Math.Min(velLimit, m_speedLimit.Value * 0.75);
                velLimit = Math.Min(velLimit, m_autoTuneUtils.SpeedMax(1.0));
                m_velLimit.ValueSetRequest(velLimit);
                // m_timeBase / 10 is integer division (255 becomes 25), so a velocity of 22222
                // over 25 gives 888880 for the acceleration limit.
                m_accelLimit.ValueSetRequest(m_velLimit.Value / (m_timeBase / 10) * 1000.0);
                m_resMvState = ResonanceMoveState.PositiveMove;
            }

            /// <summary>
            /// Runs one step of the current sub-state; lastKv is the outer baseline used in the Kv
            /// limits.
            /// </summary>
            public void PerformActions(Inputs inputs, double lastKv)
            {
                switch (m_resMvState)
                {
                    case ResonanceMoveState.PositiveMove:
                        PositiveMove(inputs);
                        break;

                    case ResonanceMoveState.NegativeMove:
                        NegativeMove(inputs);
                        break;

                    case ResonanceMoveState.WaitForMove:
                        WaitForMove(inputs);
                        break;

                    case ResonanceMoveState.AnalyzeScopeData:
                        AnalyzeScopeData(inputs, lastKv);
                        break;
                }
            }

            /// <summary>
            /// Starts the capture once per move, waits until the utilities report ready, then sends
            /// the positive move with its timeout and deadlines.
            /// </summary>
            private void PositiveMove(Inputs inputs)
            {
                if (inputs.SetupTrigger)
                {
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, true);
                    inputs.SetupTrigger = false;
                }
                if (m_autoTuneUtils.NotReadyForNextMove())
                {
                    return;
                }

                m_resMvState = ResonanceMoveState.WaitForMove;
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(inputs.PosnStepSize, false);
                m_triedRefresh = false;
                m_autoTuneUtils.ClearLastMove();
                inputs.WaitForIdle = true;
                inputs.WaitForSettled = true;
                inputs.WaitForTrigger = true;
                // The trigger deadline is set one unit ahead on the TotalTime / 1000 scale, while
                // the settle deadline below uses the raw TotalTime scale.
                inputs.TriggerDeadline = inputs.TotalTime / 1000.0 + 1.0;
                inputs.SetupTrigger = true;
                // For example, TotalTime 10000 with SettleTime 40 gives a settle deadline of
                // 10520.
                m_settledTimeResMv = inputs.TotalTime + 500.0 + 0.5 * inputs.SettleTime;
                m_relativeMove.Execute(inputs.PosnStepSize);
                m_stopwatch.Restart();
            }

            /// <summary>
            /// Same sequence as PositiveMove with the step negated. Clearing m_sendNegMove makes
            /// this the last move of the pair.
            /// </summary>
            private void NegativeMove(Inputs inputs)
            {
                if (inputs.SetupTrigger)
                {
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, true);
                    inputs.SetupTrigger = false;
                }
                if (m_autoTuneUtils.NotReadyForNextMove())
                {
                    return;
                }

                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(-inputs.PosnStepSize, false);
                m_triedRefresh = false;
                m_autoTuneUtils.ClearLastMove();
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;
                m_sendNegMove = false;
                m_resMvState = ResonanceMoveState.WaitForMove;
                inputs.WaitForIdle = true;
                inputs.WaitForSettled = true;
                inputs.WaitForTrigger = true;
                inputs.TriggerDeadline = inputs.TotalTime / 1000.0 + 1.0;
                inputs.SetupTrigger = true;
                m_settledTimeResMv = inputs.TotalTime + 500.0 + 0.5 * inputs.SettleTime;
                m_relativeMove.Execute(-inputs.PosnStepSize);
                m_stopwatch.Restart();
            }

            /// <summary>
            /// Forces the scope trigger once past its deadline. It then waits for the move to go
            /// idle or done, with one refresh retry before a TimeoutException, then for the settle
            /// deadline or done, then for the scope, before analysis.
            /// </summary>
            private void WaitForMove(Inputs inputs)
            {
                if (inputs.WaitForTrigger && inputs.WaitForScope && inputs.TotalTime / 1000.0 > inputs.TriggerDeadline)
                {
                    m_atLogger.LogStatus("Forcing trigger", "");
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                    inputs.WaitForTrigger = false;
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
                            m_atLogger.LogStatus("WaitForMove Error", "Spent too much time waiting for move idle/done.");
                            TekLogger.LogError("Spent too much time waiting for move idle/done.");
                            throw new TimeoutException("Spent too much time waiting for move idle/done.");
                        }
                            
                        // While the move is still running, the settle deadline keeps moving
                        // forward, so settling is timed from the end of the move.
                        m_settledTimeResMv = inputs.TotalTime + 500.0 + 0.5 * inputs.SettleTime;
                    }
                }
                if (inputs.WaitForSettled && m_settledTimeResMv > inputs.TotalTime)
                {
                    if (m_autoTuneUtils.MoveWentDone)
                        inputs.WaitForSettled = false;
                    return;
                }
                inputs.WaitForSettled = false;
                if (inputs.WaitForScope)
                    return;
                m_resMvState = ResonanceMoveState.AnalyzeScopeData;
            }

            /// <summary>
            /// Waits until scope data exists, then adds its average torque to the pair sum.
            /// </summary>
            private void AnalyzeScopeData(Inputs inputs, double lastKv)
            {
                if (m_autoTuneUtils.ScopeData == null)
                    return;
                m_avgTrq += m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, 0, m_autoTuneUtils.ScopeData.Count);
                if (inputs.ResonanceDetected)
                {
                    bool torqueDetuned = false;
                    if (!inputs.KvAtMax && m_tuningAdjuster != null)
                    {
                        // With room left in the torque table and a low Kv (at most 12000 × adj, or
                        // within 1.2 × lastKv), torque is detuned. After ConsecutiveDetunesAllowed
                        // detunes, the whole state completes instead. Otherwise a torque detune is
                        // left pending, and Kv is marked at maximum once the table is exhausted.
                        if (inputs.TorqueTableIndex < m_tuningAdjuster.TorqueTableSize() - 1 &&
                            (m_kv.Value <= 12000.0 * m_autoTuneUtils.ResolutionGainAdj || m_kv.Value <= lastKv * 1.2))
                        {
                            if (m_detuneCount >= inputs.ConsecutiveDetunesAllowed)
                            {
                                m_atLogger.LogStatus("Transition", $"Detuned > {inputs.ConsecutiveDetunesAllowed} times with no additional Kv kv:{m_kv.Value} last kv:{lastKv}");
                                inputs.MinorStateComplete = true;
                                inputs.ResonanceMoveComplete = true;
                                inputs.ResonanceDetected = false;
                                return;
                            }
                            m_autoTuneUtils.AdjustTorqueGains(1);
                            ++m_detuneCount;
                            torqueDetuned = true;
                        }
                        else
                        {
                            inputs.DetuneTorque = true;
                            if (inputs.TorqueTableIndex >= m_tuningAdjuster.TorqueTableSize() - 1)
                                inputs.KvAtMax = true;
                        }
                    }
                    // Treats KvDetuneMargin as a decibel margin over ResonMinAmplThresh: a margin
                    // of 6 raises the threshold by about 2×.
                    double kvDetuneThresh = inputs.Settings.ResonMinAmplThresh * Math.Pow(10.0, inputs.Settings.KvDetuneMargin / 20.0);
                    // && binds tighter than ||. Kv is lowered when no torque detune happened, or
                    // when strong resonance below 400 persists despite one.
                    if (!torqueDetuned || inputs.ResonFrequency < 400.0 && inputs.ResonLevel > kvDetuneThresh)
                    {
                        ++m_kvDetuneStepsResMv;
                        m_kv.ValueSetRequest((int)(m_entryKvResMv / Math.Pow(1.2, m_kvDetuneStepsResMv)));
                    }
                }
                if (m_sendNegMove)
                {
                    m_resMvState = ResonanceMoveState.NegativeMove;
                }
                else
                {
                    if (inputs.Unidirectional)
                        m_syncPosition.Execute();
                    // For example, with lastKv 20000, Kv below 10000 ends the cycle, as does any
                    // Kv below 20000 once Kv is at maximum.
                    if (m_kv.Value < lastKv / 2.0 || (inputs.KvAtMax && m_kv.Value < lastKv))
                    {
                        inputs.KvAtMax = true;
                        m_atLogger.LogStatus("Transition", "Kv decremented " + (m_kv.Value < lastKv / 2.0 ? "too far without getting rid of resonance" : "past last tested Kv and cannot be increased"));
                        inputs.MinorStateComplete = true;
                        inputs.ResonanceMoveComplete = true;
                    }
                    else if (inputs.ResonanceDetected)
                    {
                        m_resMvState = ResonanceMoveState.PositiveMove;
                        m_sendNegMove = !inputs.Unidirectional;
                        inputs.ResonanceDetected = false;
                        m_avgTrq = 0.0;
                    }
                    else if (m_kvDetuneStepsResMv > 0.0 && !inputs.KvAtMax && m_kv.Value < lastKv * 1.2 - 1.0)
                    {
                        // Creeps Kv back up a quarter step, capped at 1.2 × lastKv, and resets the
                        // step count once it reaches that cap. For example, entry 24000 at 1.75
                        // steps gives about 17440, under a cap of 18000.
                        m_kvDetuneStepsResMv -= 0.25;
                        m_kv.ValueSetRequest((int)Math.Min(m_entryKvResMv / Math.Pow(1.2, m_kvDetuneStepsResMv), lastKv * 1.2));
                        if (m_kv.Value >= lastKv * 1.2 - 1.0)
                            m_kvDetuneStepsResMv = 0.0;
                        m_resMvState = ResonanceMoveState.PositiveMove;
                        m_sendNegMove = !inputs.Unidirectional;
                        inputs.ResonanceDetected = false;
                        m_avgTrq = 0.0;
                        m_atLogger.LogStatus("Debug", $"kvDetuneSteps = {m_kvDetuneStepsResMv}");
                    }
                    else
                    {
                        // The enclosing minor state completes only when Kv ended above the
                        // baseline.
                        if (m_entryKip != m_kip.Value)
                        {
                            m_autoTuneUtils.AdjustTorqueGains(1);
                            m_atLogger.LogStatus("Transition", "Trq detuned and resonance removed");
                            inputs.MinorStateComplete = m_kv.Value > lastKv;
                        }
                        else if (inputs.DetuneTorque)
                        {
                            m_atLogger.LogStatus("Transition", "Pending trq detune and resonance removed");
                            inputs.MinorStateComplete = m_kv.Value > lastKv;
                        }
                        inputs.ResonanceMoveComplete = true;
                        // Averages the previous pending bias with each capture's torque scaled by
                        // m_iMax / 100. For example, with two captures summing to 12, m_iMax 5 and
                        // a pending bias of 0.3, the result is (0.3 + 0.6) / 3 = 0.3.
                        inputs.PendingTorqueBias = (inputs.PendingTorqueBias + m_avgTrq * m_iMax.Value / SETTLING_SLOWER_PCT_ALLOWED) / (inputs.Unidirectional ? 2 : 3);
                    }
                }
            }

            /// <summary>
            /// Disposes the two move commands resolved in the constructor only once, and only on
            /// explicit disposal.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        m_relativeMove.Dispose();
                        m_syncPosition.Dispose();
                    }
                    m_disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Disposes the absolute-move command and the nested resonance-move machine on the first
        /// explicit disposal; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_absoluteMove.Dispose();
                    m_resonanceMoveSM.Dispose();
                }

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
