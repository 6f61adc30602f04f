/*
 * Tunes the position loop's Kv and Kp gains, along with torque bias and torque-gain detuning, by
 * running repeated position steps and adjusting the gains from the measured motion, overshoot
 * count, settle time and resonance. KvKpTune is a tick-driven state machine. TransitionInto arms
 * it, each PerformActions call dispatches on m_kvkpState to one minor-state method that launches a
 * step or scope capture and returns, and Status reports InProgress until it reaches Completed or
 * Failed. The minor-state methods share the Inputs object: MinorStateComplete set true on entry
 * tells a method to initialise, and the method sets it true again when it finishes. The nested
 * ResonanceMoveStateMachine makes forward and reverse moves with scope capture, detunes Kv or
 * torque gains while resonance persists, and accumulates a pending torque bias.
 */
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using System;
using System.Diagnostics;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Status stays InProgress from TransitionInto until PerformActions sets Completed (after a
    /// clean final step response) or Failed (on an alert or a thrown exception). Work for one minor
    /// state is spread over many PerformActions calls, so most fields hold state between calls
    /// rather than within one.
    /// </summary>
    internal class KvKpTune : IAutoTuneState<Inputs, Outputs>
    {
        /// <summary>
        /// Besides its stated meaning, the value is used in two other ways. StopStepResonance uses
        /// it as the cap on Kv detune steps: at 10 steps Kv has fallen to entry / 1.2^10, about 16%
        /// of its entry value, and it stops falling. AnalyzeScopeData uses it as the base of the
        /// power that scales the resonance threshold.
        /// </summary>
        private const double SETTLING_SLOWER_PCT_ALLOWED = 10.0;            // Max percentage that settling time can be lengthened
        /// <summary>
        /// Initial KpIncrPct written on every Setup, so each full Kp step multiplies by 1.1, e.g.
        /// 5000 -&gt; 5500. A loop that saw torque saturation at stimulus start lowers it to 0.05,
        /// and it keeps that value until the next Setup.
        /// </summary>
        private const double BASE_KP_INCR = 0.10;

        // read-only fields
        private readonly int m_minKv;

        // read-write fields
        private StateStatus m_status;
        /// <summary>
        /// Selects which branch PerformActions runs on the next tick. Idle falls into the default
        /// branch and does nothing.
        /// </summary>
        private KvKpTuneState m_kvkpState;

        // Resources
        private readonly IParamCollection m_paramCollection;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        /// <summary>
        /// Reached through ?. below, so a null adjuster gives a null table-size bound. Every lifted
        /// comparison of an int against that null yields false.
        /// </summary>
        private readonly ITuningAdjuster m_tuningAdjuster;
        private readonly IAutoTuneLogger m_atLogger;

        // Parameters
        private readonly IParameter<int> m_kv;
        /// <summary>
        /// Bound to PositionKp or, when that key is absent, to PositionKpLoad. m_ki is resolved the
        /// same way.
        /// </summary>
        private readonly IParameter<int> m_kp;
        private readonly IParameter<int> m_kip;
        private readonly IParameter<int> m_kii;
        private readonly IParameter<double> m_kr;
        private readonly IParameter<int> m_kpZero;
        private readonly IParameter<double> m_trqBias;
        private readonly IParameter<double> m_iMax;
        /// <summary>
        /// This field, m_disableNonLinear and m_trackGainsFld are fields inside the
        /// FineTuningControl parameter. Setup writes all three, and TransitionOutOf rewrites two of
        /// them.
        /// </summary>
        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_disableNonLinear;
        private readonly IParamField m_trackGainsFld;
        private readonly IParameter<uint> m_fineTunePosn;
        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_kiZero;
        private readonly IParameter<int> m_knv;
        /// <summary>
        /// Bit-field register written as a string in RemoveKvKpOvershoot when that minor state
        /// starts.
        /// </summary>
        private readonly IBitFieldParam m_cmdTuneReg;

        // Local variables - ResonanceMove
        private bool m_detuneTrqOnStepReson;

        // Local constants/variables - KvKpTune
        private double m_initRefCrossTime;
        /// <summary>
        /// Kv of the most recently accepted loop. Most decisions compare the current Kv against it
        /// to tell whether tuning is still gaining Kv. StopStepResonance may lower it when Kv is
        /// capped.
        /// </summary>
        private double m_lastKv;
        /// <summary>
        /// m_bestKp through m_bestKr hold the gain set from the loop with the shortest settle time.
        /// SetupForKpZero writes them back.
        /// </summary>
        private double m_bestKp;
        /// <summary>
        /// -1 means no best set has been recorded yet. Several transitions test m_bestKv &gt; 0
        /// before falling back to the best set.
        /// </summary>
        private double m_bestKv;
        private double m_bestKip;
        private double m_bestKii;
        private double m_bestKr;

        // Local constants/variables - ResonanceMove
        private bool m_testResonanceITM;
        /// <summary>
        /// One instance shared by IncrTilMotion and RemoveKvKpOvershoot. Only one of them drives it
        /// at a time, because they run in different minor states.
        /// </summary>
        private readonly ResonanceMoveStateMachine m_resonanceMoveSM;

        // Local variables - StopStepResonance
        private double m_entryKvSSR;
        /// <summary>
        /// Exponent in Kv = m_entryKvSSR / 1.2^steps. It can be fractional because of 0.5
        /// decrements and 0.5 increments.
        /// </summary>
        private double m_kvDetuneStepsSSR;
        /// <summary>
        /// Records that a torque-gain detune is owed. It is paid once, by AdjustTorqueGains, and
        /// then cleared.
        /// </summary>
        private bool m_trqDetuneNeeded;
        /// <summary>
        /// When true, the next StopStepResonance call arms a scope capture and clears it. Each Kv
        /// change re-arms it so a fresh capture is judged.
        /// </summary>
        private bool m_triggerNeeded;
        private int m_timeBase;
        /// <summary>
        /// Set only when resonance appears during the final StepResp. It lets StopStepResonance
        /// lower m_lastKv even when no full stroke has been started.
        /// </summary>
        private bool m_stepRespResonating;

        // Local variables - ReduceKpToOneOS
        private int m_exitCnt;
        /// <summary>
        /// m_exitCnt counts one-overshoot results in ReduceKpToOneOS. m_continueCnt counts other
        /// results seen after one, and two of those reset both counters.
        /// </summary>
        private int m_continueCnt;
        /// <summary>
        /// Remembers that the last adjustment raised the parameter, so that a later over-overshoot
        /// is recognised as a reversal.
        /// </summary>
        private bool m_increasedVal;
        /// <summary>
        /// 1 for full steps, 2 after the first reversal. It divides the increment, halving both the
        /// raise and the lower step sizes.
        /// </summary>
        private int m_stepFactor;

        // Local variables - RemoveKv2Overshoot
        private double m_kpIncrFactor;
        /// <summary>
        /// Set after a Kp raise in RemoveKvDblOvershoot. The next over-overshoot then halves
        /// m_kpIncrFactor before lowering Kp, so the search narrows.
        /// </summary>
        private bool m_reduceKpIncr;

        // Local variables - UpdateTorqueBias
        private double m_settledTimeTrqBias;
        /// <summary>
        /// Forces UpdateTrqBias to launch one fresh step after the bias settles, even if
        /// StepRespComplete is already true.
        /// </summary>
        private bool m_startStep;

        // Local variables - RemoveKvKpOvershoot
        private bool m_hasIncremented;
        /// <summary>
        /// True while RemoveKvKpOvershoot is handing its ticks to ResonanceMove.
        /// </summary>
        private bool m_testResonanceVPOver;

        /// <summary>
        /// Resolves every parameter handle the tuner writes and creates the nested resonance-move
        /// machine. Construction throws if any required parameter or field cannot be found, so a
        /// constructed instance always holds non-null handles.
        /// </summary>
        public KvKpTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils,
                        ICommandShepherd commandShepherd, ITuningAdjuster tuningAdjuster, IAutoTuneLogger atLogger)
        {
            m_paramCollection = paramCollection;
            m_autoTuneUtils = autoTuneUtils;
            m_tuningAdjuster = tuningAdjuster;
            m_atLogger = atLogger;

            // Computed before the parameter lookups because it depends only on the utilities.
            m_minKv = (int)Math.Round(2000 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero);

            // The && chain short-circuits, so the first missing key stops all later lookups and
            // sends control to the throw. Kp and Ki each accept either the plain key or the Load
            // variant.
            if ((m_paramCollection.TryGetParam(ParameterKeys.PositionKp, out IParameter<int> kp)
                || m_paramCollection.TryGetParam(ParameterKeys.PositionKpLoad, out kp))
                && m_paramCollection.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv)
                && m_paramCollection.TryGetParam(ParameterKeys.Kip, out IParameter<int> kip)
                && m_paramCollection.TryGetParam(ParameterKeys.Kii, out IParameter<int> kii)
                && m_paramCollection.TryGetParam(ParameterKeys.Kir, out IParameter<double> kr)
                && m_paramCollection.TryGetParam(ParameterKeys.KpZero, out IParameter<int> kpZero)
                && m_paramCollection.TryGetParam(ParameterKeys.TrqBias, out IParameter<double> trqBias)
                && m_paramCollection.TryGetParam(ParameterKeys.TrqMaxPos, out IParameter<double> iMax)
                && m_paramCollection.TryGetField(ParameterKeys.FineTuningControl, "EnableFineTuning", out IParamField fineTuneField)
                && m_paramCollection.TryGetField(ParameterKeys.FineTuningControl, "DisableNonLinearGains", out IParamField disableNonLinear)
                && m_paramCollection.TryGetField(ParameterKeys.FineTuningControl, "TrackGains", out IParamField trackGainsFld)
                && m_paramCollection.TryGetParam(ParameterKeys.FineTuningPosn, out IParameter<uint> fineTunePosn)
                && (m_paramCollection.TryGetParam<int>(ParameterKeys.PositionKi, out IParameter<int> ki)
                    || m_paramCollection.TryGetParam<int>(ParameterKeys.PositionKiLoad, out ki))
                && m_paramCollection.TryGetParam<int>(ParameterKeys.KiZero, out IParameter<int> kiZero)
                && m_paramCollection.TryGetParam<int>(ParameterKeys.Knv, out IParameter<int> knv)
                && m_paramCollection.TryGetBitFieldParam(ParameterKeys.CmdTuningControl, out IBitFieldParam cmdTuneReg))
            {
                m_kv = kv;
                m_kp = kp;
                m_kip = kip;
                m_kii = kii;
                m_kr = kr;
                m_kpZero = kpZero;
                m_trqBias = trqBias;
                m_iMax = iMax;
                m_fineTuneField = fineTuneField;
                m_disableNonLinear = disableNonLinear;
                m_trackGainsFld = trackGainsFld;
                m_fineTunePosn = fineTunePosn;
                m_ki = ki;
                m_kiZero = kiZero;
                m_knv = knv;
                m_cmdTuneReg = cmdTuneReg;
            }
            else
            {
                // Thrown without a message, so the caller cannot tell from the exception which key
                // was missing.
                throw new Exception();
            }

            // Created after the outer lookups succeed. The nested constructor performs its own
            // lookups and can also throw.
            m_resonanceMoveSM = new ResonanceMoveStateMachine(m_paramCollection, m_autoTuneUtils, commandShepherd, m_tuningAdjuster, m_atLogger);
        }

        //---------------------------------------------------------------------
        //  These functions are part of the IAutoTuneState interface:
        //---------------------------------------------------------------------

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KvKpTune;
        }   // function AutoTuneState()


        public StateStatus Status()
        {
            return m_status;
        }   // StateStatus Status()


        /// <summary>
        /// MinorStateComplete is set true because each minor-state method treats a true flag on
        /// entry as its cue to initialise. Setup ignores the flag but leaves it true for the next
        /// state.
        /// </summary>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            inputs.MinorStateComplete = true;
            m_kvkpState = KvKpTuneState.Setup;
            inputs.MinorState = "SETUP";

            // Clears any best gain set from an earlier run, so the first completed loop always
            // becomes the best.
            m_bestKv = -1.0;
            m_status = StateStatus.InProgress;
        }   // TransitionInto(Inputs inputs, ref Outputs outputs)


        /// <summary>
        /// Runs one tick. Any exception from a minor state is logged, the machine is parked in Idle
        /// with status Failed, and the exception is rethrown to the caller.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // Checked before the state switch on every tick, so an alert in any minor state
                // ends the tune with Failed.
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_kvkpState = KvKpTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_kvkpState)
                {
                    default:
                        break;

                    // Setup completes within a single tick and clears the best settle time and
                    // torque table index.
                    case KvKpTuneState.Setup:
                        KvKpTuneSetup(inputs);
                        inputs.BestSettleTime = -1.0;
                        inputs.BestTorqueTableIndex = -1;
                        m_stepRespResonating = false;
                        m_atLogger.LogStatus("KvKp Setup", "");
                        // A started full stroke goes straight to resonance handling. Passing false
                        // as detuneTrq on this first pass skips the owed torque detune there, and
                        // DetuneTorque leaves the detune pending for SetupForRemoveOvershoot.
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
                        // Leaves the flag true so the next state's method runs its entry
                        // initialisation on the next tick.
                        inputs.MinorStateComplete = true;
                        break;

                    case KvKpTuneState.IncreaseKvMotion:
                        IncrTilMotion(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            // Kv at which motion first appeared becomes the reference that later
                            // loops must beat.
                            m_lastKv = m_kv.Value;
                            m_kvkpState = KvKpTuneState.IncreaseKpRing;
                            inputs.MinorState = "INCR KP RING";
                        }
                        break;

                    case KvKpTuneState.StopStepResonance:
                        // After the first completion the flag becomes true, so later resonance
                        // passes owe a torque detune again.
                        StopStepResonance(inputs, m_detuneTrqOnStepReson);
                        if (inputs.MinorStateComplete)
                        {
                            m_detuneTrqOnStepReson = true;
                            // Resonance forced Kv below the last accepted value while a best set
                            // exists, so tuning stops raising Kv and falls back to the best set.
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
                        m_autoTuneUtils.IncreaseUntilRinging(inputs, m_kp, inputs.KpIncrPct, inputs.EnableResonanceTest);

                        if (inputs.ResonanceDetected)
                        {
                            // Backs Kp off by two increments, e.g. Kp 6050 with KpIncrPct 0.1
                            // becomes 6050 / 1.21 = 5000.
                            m_kp.ValueSetRequest((int)(m_kp.Value / Math.Pow((1 + inputs.KpIncrPct), 2.0)));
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
                        {
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            // Still over-overshooting after Kp reduction while Kv is above its
                            // floor. Kv is treated as too high and is lowered by
                            // RemoveKv2Overshoot instead.
                            if (inputs.NumOvershoots > 1 && m_kv.Value > m_minKv)
                            {
                                inputs.KvAtMax = true;
                                m_kvkpState = KvKpTuneState.RemoveKv2Overshoot;
                                inputs.MinorState = "REMOVE KV 2 OS";
                                return;
                            }

                            // Os1Ampl greater than RefPosition means the first overshoot passed
                            // the reference. The crossing time is captured only once per run.
                            if (m_initRefCrossTime <= 0.0 && inputs.RefPosition - inputs.Os1Ampl < 0.0)
                            {
                                m_initRefCrossTime = inputs.RefCrossTime;
                            }

                            m_atLogger.LogStatus("KvKp Loop Complete", "");
                            // The loop settles worse only if it is both more than 5 longer and
                            // more than 10% longer than the best. For a best of 100 the cut-off is
                            // 110; for a best of 20 it is 25.
                            if (inputs.BestSettleTime > 0.0 && inputs.SettleTime > inputs.BestSettleTime + 5.0
                                && inputs.SettleTime > (inputs.BestSettleTime * 1.1))
                            {
                                m_atLogger.LogStatus("Transition", "Settling time increased");
                                SetupForKpZero(inputs);
                                return;
                            }

                            // A completed loop is accepted here, so later Kv comparisons use it,
                            // even if its settle time is not the best.
                            m_lastKv = m_kv.Value;
                            // The first loop (BestSettleTime -1) or any faster loop replaces the
                            // whole best snapshot, including the torque table index.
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

                            // status is never null here; the ?? only guarantees a non-null string
                            // for the logger.
                            if (inputs.TrqSatAtRefCross || inputs.KvAtMax)
                            {
                                string status = inputs.TrqSatAtRefCross ? "Trq Sat at ref crossing" : "Kv is at the maximum";
                                m_atLogger.LogStatus("Transition", status ?? "");
                                SetupForKpZero(inputs);
                                return;
                            }

                            if (inputs.TrqSatAtStimStart)
                            {
                                inputs.KpIncrPct = 0.05;
                            }

                            // Bias is reapplied only when torque-bias tuning is on and the pending
                            // value differs from the applied one.
                            if (inputs.PendingTorqueBias == m_trqBias.Value || !inputs.TuneTrqBias)
                            {
                                SetupForRemoveOvershoot(inputs);
                            }
                            else
                            {
                                m_kvkpState = KvKpTuneState.UpdateTorqueBias;
                                inputs.MinorState = "UPDATE TRQ BIAS";
                            }
                        }
                        break;

                    case KvKpTuneState.RemoveKv2Overshoot:
                        RemoveKvDblOvershoot(inputs);

                        if (inputs.ResonanceDetected)
                        {
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            // Applies the pending torque bias before the Kv comparison, whichever
                            // branch is taken.
                            if (inputs.PendingTorqueBias != m_trqBias.Value && inputs.TuneTrqBias)
                            {
                                m_trqBias.ValueSetRequest(inputs.PendingTorqueBias);
                            }

                            // Uses <=, so a Kv equal to the last accepted value also ends tuning
                            // here. The RemoveOvershoot branch requires strictly lower.
                            if (m_kv.Value <= m_lastKv && m_bestKv > 0.0)
                            {
                                SetupForKpZero(inputs);
                            }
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
                            // The step run by UpdateTrqBias decides the path: over-overshoot goes
                            // straight to reduction, otherwise Kp is first raised until ringing.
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
                        // Passes false, so no resonance move runs while Kp is raised under the new
                        // bias.
                        m_autoTuneUtils.IncreaseUntilRinging(inputs, m_kp, inputs.KpIncrPct, false);

                        if (inputs.ResonanceDetected)
                        {
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            m_kvkpState = KvKpTuneState.RemoveBias2Overshoot;
                            inputs.MinorState = "REMOVE BIAS 2 OS";
                        }
                        break;

                    case KvKpTuneState.RemoveBias2Overshoot:
                        ReduceKpToOneOS(inputs, m_kp, inputs.KpIncrPct);
                        if (inputs.ResonanceDetected)
                        {
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            // When this loop used the same Kv and torque table index as the best
                            // set, the best Kp and settle time are replaced by the bias-adjusted
                            // results, even if the settle time grew.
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
                            // Resonance restarts Stop Step Resonance only while Kv is at least
                            // half the last accepted value, e.g. lastKv 20000 needs Kv >= 10000.
                            // Otherwise the branches below decide.
                            if (inputs.ResonanceDetected && m_kv.Value >= m_lastKv / 2.0)
                            {
                                SetupForStopStepResonance(inputs);
                            }
                            else if (m_kv.Value < m_lastKv && m_bestKv > 0.0)
                            {
                                SetupForKpZero(inputs);
                            }
                            else
                            {
                                m_kvkpState = KvKpTuneState.IncreaseKpRing;
                                inputs.MinorState = "INCR KP RING";
                            }
                        }
                        break;

                    case KvKpTuneState.TuneKpZero:
                        // The branch does not set MinorStateComplete or ResonanceDetected itself.
                        // It moves on only once those flags on inputs change.
                        if (!inputs.TuneResonanceStroke)
                        {
                            m_autoTuneUtils.TuneKpZero();
                        }

                        if (inputs.ResonanceDetected)
                        {
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            if (inputs.TuneTrqBias)
                            {
                                // A pending bias below 1% of the maximum torque is written as
                                // zero, e.g. 0.4 against 50 gives 0.008, so 0.0 is written.
                                if (Math.Abs(inputs.PendingTorqueBias) / m_iMax.Value < 0.01)
                                {
                                    m_trqBias.ValueSetRequest(0.0);
                                }
                                else
                                {
                                    m_trqBias.ValueSetRequest(inputs.PendingTorqueBias);
                                }
                            }
                            m_kvkpState = KvKpTuneState.StepResp;
                            inputs.MinorState = "STEP RESP";
                        }
                        break;

                    case KvKpTuneState.StepResp:
                        m_autoTuneUtils.TestPosnStep(false);
                        if (inputs.ResonanceDetected)
                        {
                            // Marks that resonance came from the final step so StopStepResonance
                            // may accept a lower Kv.
                            m_stepRespResonating = true;
                            SetupForStopStepResonance(inputs);
                        }
                        else if (inputs.MinorStateComplete)
                        {
                            // The only path that sets Completed.
                            m_kvkpState = KvKpTuneState.Idle;
                            inputs.MinorState = "CLEANUP";
                            m_status = StateStatus.Completed;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                m_atLogger.LogStatus("KvKp Error", e.Message);
                m_kvkpState = KvKpTuneState.Idle;
                m_status = StateStatus.Failed;
                throw e;
            }
        }   // PerformActions(Inputs inputs, ref Outputs outputs)


        /// <summary>
        /// Writes back the best gain set and its torque table index and settle time, then moves to
        /// Kp-zero tuning. The double-valued bests are truncated to int for the integer parameters.
        /// </summary>
        private void SetupForKpZero(Inputs inputs)
        {
            m_kv.ValueSetRequest((int)m_bestKv);
            m_kp.ValueSetRequest((int)m_bestKp);
            m_kip.ValueSetRequest((int)m_bestKip);
            m_kii.ValueSetRequest((int)m_bestKii);
            m_kr.ValueSetRequest(m_bestKr);
            inputs.TorqueTableIndex = inputs.BestTorqueTableIndex;
            inputs.SettleTime = inputs.BestSettleTime;
            // Cleared so the TuneKpZero branch does not immediately bounce back to resonance
            // handling.
            inputs.ResonanceDetected = false;

            m_kvkpState = KvKpTuneState.TuneKpZero;
            inputs.MinorState = "TUNE KPZERO";
        }


        /// <summary>
        /// Loops on PosnStep until the current step response completes, so the next step is not
        /// started while one is still running. The wait happens within one tick; a step that never
        /// completes keeps the loop running.
        /// </summary>
        private void SetupForStopStepResonance(Inputs inputs)
        {
            while (!inputs.StepRespComplete) // Finish this move before we stop the step response.
            {
                m_autoTuneUtils.PosnStep(false, false);
            }

            m_atLogger.LogStatus("Transition", "Resonance detected");
            // Scope monitor is switched to measured torque at range 100. The resonance-move
            // machine starts from 25 and raises its range only to 50 or 100.
            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, 100.0, 0.0);
            m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
            // Makes StopStepResonance run its entry initialisation on the next tick.
            inputs.MinorStateComplete = true;
            m_kvkpState = KvKpTuneState.StopStepResonance;
            inputs.MinorState = "STOP STEP RESON";
        }


        /// <summary>
        /// A pending torque detune is applied exactly once, on entry to overshoot removal.
        /// </summary>
        private void SetupForRemoveOvershoot(Inputs inputs)
        {
            if (inputs.DetuneTorque)
            {
                m_autoTuneUtils.AdjustTorqueGains(1);
                inputs.DetuneTorque = false;
            }
            m_kvkpState = KvKpTuneState.RemoveOvershoot;
            inputs.MinorState = "REMOVE OS";
        }

        /// <summary>
        /// Leaves fine tuning enabled. Non-linear gains stay disabled only for a resonance stroke.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            m_kvkpState = KvKpTuneState.Idle;

            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(inputs.TuneResonanceStroke ? (uint)1 : (uint)0);
            inputs.MinorState = "COMPLETE";
            m_atLogger.LogStatus("KvKp Complete", "");
        }   // function TransitionOutOf(Inputs inputs, ref Outputs outputs)


        /// <summary>
        /// Resets the tuning fields and starting gains for a new Kv/Kp search. It runs inside the
        /// Setup tick before the branch on FullStrokeStarted.
        /// </summary>
        private void KvKpTuneSetup(Inputs inputs)
        {
            m_fineTuneField.ValueSetRequest(0);
            m_trackGainsFld.ValueSetRequest(0);
            m_disableNonLinear.ValueSetRequest(1);
            m_fineTunePosn.ValueSetRequest(19);

            inputs.Os2Tare = 0.0;
            m_initRefCrossTime = -1.0;

            // Starting the reference at the floor means any Kv above m_minKv counts as progress in
            // the first loop.
            m_lastKv = m_minKv;
            // A fresh tune starts at Kv = 10000 x adjustment (15000 for 1.5) and Kp 5000. A full
            // stroke already under way keeps its current gains and KvAtMax.
            if (!inputs.FullStrokeStarted)
            {
                m_kv.ValueSetRequest((int)Math.Round(10000 * m_autoTuneUtils.ResolutionGainAdj, MidpointRounding.AwayFromZero));
                m_kp.ValueSetRequest(5000);
                inputs.KvAtMax = false;
            }
            // Within this class these four gains are written only here, so every search starts
            // with them at zero.
            m_kpZero.ValueSetRequest(0);
            m_ki.ValueSetRequest(0);
            m_kiZero.ValueSetRequest(0);
            m_knv.ValueSetRequest(0);
            inputs.KpIncrPct = BASE_KP_INCR;
            inputs.StepTimeBase = 500;
            m_autoTuneUtils.PosnStepSetup();
        }   // function KvKpTuneSetup(Inputs inputs)


        /// <summary>
        /// Raises Kv by 1.2 per step until the step moves at least 0.5, both gains reach their
        /// maximums, or torque saturates at the reference crossing. It can interleave a resonance
        /// move between steps when resonance testing is enabled.
        /// </summary>
        private void IncrTilMotion(Inputs inputs)
        {
            // On entry both completion flags are set true so the first PosnStep starts a new step
            // and a later ResonanceMove call starts a new move sequence.
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_testResonanceITM = false;
                inputs.ResonanceMoveComplete = true;
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            // ResonanceMove
            if (m_testResonanceITM)
            {
                ResonanceMove(inputs);
                m_testResonanceITM = !inputs.ResonanceMoveComplete;
                if (inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                {
                    m_autoTuneUtils.PosnStep(false, false);
                }
                return;
            }
            // End of ResonanceMove

            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            // Resonance on a step costs one torque-gain detune, but Kv is still raised below.
            if (inputs.ResonanceDetected)
            {
                m_autoTuneUtils.AdjustTorqueGains(1);
            }

            // 3.0 / 6.0 is the 0.5 motion threshold used also in ReduceKpToOneOS. The max test
            // requires both gains at their parameter maximum together.
            if (inputs.StepMotion > (3.0 / 6.0) || (m_kv.Value == m_kv.MaxValue && m_kp.Value == m_kp.MaxValue))
            {
                m_atLogger.LogStatus("Transition", $"Motion detected {inputs.StepMotion:0.###}");
                inputs.MinorStateComplete = true;
                return;
            }
            else if (inputs.TrqSatAtRefCross)
            {
                m_atLogger.LogStatus("Transition", $"TrqSat at RefCross; Motion = {inputs.StepMotion:0.###}");
                inputs.MinorStateComplete = true;
                return;
            }

            // Each retry multiplies Kv by 1.2 with truncation, e.g. 10000 -> 12000 -> 14400.
            m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));

            // Zero overshoots raise Kp by one increment, one leaves it alone, and two or more
            // lower it by one increment.
            switch (inputs.NumOvershoots)
            {
                case 0:
                    m_kp.ValueSetRequest((int)(m_kp.Value * (1.0 + inputs.KpIncrPct)));
                    break;
                case 1:
                    break;
                default:
                    m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                    break;
            }

            // With resonance testing on, no step is launched now; the next tick starts a resonance
            // move instead.
            m_testResonanceITM = inputs.EnableResonanceTest;
            if (!m_testResonanceITM)
            {
                m_autoTuneUtils.PosnStep(false, false);
            }
        }   // function IncrTilMotion(Inputs inputs)


        /// <summary>
        /// A true ResonanceMoveComplete means no sequence is running, so this call starts one.
        /// Otherwise the running sequence advances using m_lastKv as its Kv reference.
        /// </summary>
        private void ResonanceMove(Inputs inputs)
        {
            if (inputs.ResonanceMoveComplete)
            {
                m_resonanceMoveSM.TransitionInto(inputs);
            }
            else
            {
                m_resonanceMoveSM.PerformActions(inputs, m_lastKv);
            }
        }


        /// <summary>
        /// Lowers Kv in powers of 1.2 from its entry value until a scope capture shows no
        /// resonance, detuning torque gains when Kv cannot go lower. It then tries to recover Kv in
        /// half steps and decides whether Kv is capped.
        /// </summary>
        private void StopStepResonance(Inputs inputs, bool detuneTrq)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250.0);
                m_entryKvSSR = m_kv.Value;
                m_kvDetuneStepsSSR = 1.0;
                // First detune is one step: entry 24000 gives 24000 / 1.2 = 20000. If that falls
                // below 10000 x adjustment, Kv is left alone and torque gains are detuned instead.
                int kvNew = (int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR));
                if (kvNew < 10000 * m_autoTuneUtils.ResolutionGainAdj)
                {
                    m_atLogger.LogStatus("Debug", "Kv too low on entrance. Detune");
                    m_autoTuneUtils.AdjustTorqueGains(1);
                    detuneTrq = false;

                }
                else
                {
                    m_kv.ValueSetRequest(kvNew);
                }
                // Torque detune is owed if requested or if Kv is already at or below the last
                // accepted value. A true request cleared above for low Kv is not counted.
                m_trqDetuneNeeded = detuneTrq || m_kv.Value <= m_lastKv;
                // Marks the step done so the capture armed below runs before any new step.
                inputs.StepRespComplete = true;
                m_triggerNeeded = true;
            }

            if (m_triggerNeeded)
            {
                inputs.WaitForScope = true;
                inputs.CheckResonance = true;

                m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                m_triggerNeeded = false;
            }

            // Steps are issued with the second flag true here, unlike the other minor states.
            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, true);
            }
            else if (!inputs.WaitForScope)
            {
                // Once the detune count reaches the cap, persistent resonance skips this block and
                // falls through to the completion logic below.
                if (inputs.ResonanceDetected)
                {
                    if (m_kvDetuneStepsSSR < SETTLING_SLOWER_PCT_ALLOWED)
                    {
                        // Kv is not allowed lower when it is at or below the last accepted value
                        // with no best set yet, or at or below 10000 x adjustment.
                        if ((m_kv.Value <= m_lastKv && m_bestKv < 0)
                            || m_kv.Value <= 10000.0 * m_autoTuneUtils.ResolutionGainAdj)
                        {
                            // With no adjuster the bound is null, the >= comparison is false, and
                            // the negation makes the torque detune path run.
                            int? value = m_tuningAdjuster?.TorqueTableSize() - 1;

                            // While the torque table has entries left, a torque detune replaces
                            // the Kv decrement. At the last entry Kv is decremented anyway.
                            if (!(inputs.TorqueTableIndex >= value))
                            {
                                m_atLogger.LogStatus("Debug", "Resonance still present, but Kv shouldn't go lower. Detune");
                                m_autoTuneUtils.AdjustTorqueGains(1);
                                m_trqDetuneNeeded = false;
                                m_triggerNeeded = true;
                                return;
                            }
                        }

                        // Half steps once Kv is marked at max, e.g. steps 1 -> 1.5 gives 24000 /
                        // 1.2^1.5 = 18257.
                        m_kvDetuneStepsSSR += inputs.KvAtMax ? 0.5 : 1.0;

                        m_atLogger.LogStatus("Debug", $"Resonance still present, decrement Kv. DetuneSteps={m_kvDetuneStepsSSR}");

                        // Recomputed from the entry Kv rather than the current one, so truncation
                        // does not accumulate: steps 2 gives 24000 / 1.44 = 16666.
                        m_kv.ValueSetRequest((int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR)));
                        m_trqDetuneNeeded = m_trqDetuneNeeded || m_kv.Value < m_lastKv;
                        m_triggerNeeded = true;
                        return;
                    }
                }
                else if (m_kv.Value <= m_lastKv && !inputs.KvAtMax && m_kvDetuneStepsSSR > 0.0)
                {
                    if (m_trqDetuneNeeded)
                    {
                        m_autoTuneUtils.AdjustTorqueGains(1);
                        m_trqDetuneNeeded = false;
                    }

                    // A null adjuster makes the comparison false, so Kv is marked at max instead
                    // of being raised.
                    int? value = m_tuningAdjuster?.TorqueTableSize() - 1;

                    if (inputs.TorqueTableIndex < value)
                    {
                        m_atLogger.LogStatus("Debug", "Bring Kv back up");
                        m_kvDetuneStepsSSR -= 0.5;
                        // Steps 1 -> 0.5 takes entry 24000 from 20000 to 24000 / 1.0954 = 21908,
                        // and a new step is started at once.
                        m_kv.ValueSetRequest((int)(m_entryKvSSR / Math.Pow(1.2, m_kvDetuneStepsSSR)));
                        m_autoTuneUtils.PosnStep(false, true);
                        return;
                    }

                    inputs.KvAtMax = true;
                }

                // A still-owed torque detune is paid here only when Kv is not capped.
                if (m_trqDetuneNeeded && !inputs.KvAtMax)
                {
                    m_autoTuneUtils.AdjustTorqueGains(1);
                    m_trqDetuneNeeded = false;
                }
                int? settlingValue = m_tuningAdjuster?.TorqueTableSize() - 1;

                // Reaching the last torque table entry means no further detune is possible, so Kv
                // is treated as capped.
                if (inputs.TorqueTableIndex >= settlingValue)
                {
                    inputs.KvAtMax = true;
                }

                // With Kv capped at or below the last accepted value, the lower Kv becomes the new
                // reference. Any best set with a higher Kv is discarded so it cannot be restored.
                if (inputs.KvAtMax && m_kv.Value <= m_lastKv && (inputs.FullStrokeStarted || m_stepRespResonating))
                {
                    m_stepRespResonating = false;
                    m_lastKv = m_kv.Value;
                    if (m_bestKv > m_lastKv)
                    {
                        m_bestKv = -1.0;
                        inputs.BestSettleTime = -1.0;
                    }
                }
                inputs.MinorStateComplete = true;
            }
        }   // function StopStepResonance(Inputs inputs, bool detuneTrq)


        /// <summary>
        /// Adjusts param until a step shows exactly one overshoot, confirmed by two one-overshoot
        /// results. Raises use a quarter increment and lowers a full one, each halved after the
        /// first reversal. Too little motion raises Kv instead.
        /// </summary>
        private void ReduceKpToOneOS(Inputs inputs, IParameter<int> param, double incrPct)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;
                m_increasedVal = false;
                m_stepFactor = 1;
                // Cleared on entry, so PerformActions sees resonance only if a later step reports
                // it.
                inputs.ResonanceDetected = false;
                inputs.StepRespComplete = true;
                m_exitCnt = 0;
                m_continueCnt = 0;
            }

            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            // There is no motion, so try again with increased KV
            if (inputs.StepMotion < (3.0 / 6.0))
            {
                m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));

                switch (inputs.NumOvershoots)
                {
                    case 0:
                        param.ValueSetRequest((int)(param.Value * (1.0 + incrPct)));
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
                // Preset to 2 before every step this method launches, so the value read on the
                // next pass is 2 unless the step result replaces it.
                inputs.NumOvershoots = 2;
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            switch (inputs.NumOvershoots)
            {
                // There is motion with no overshoot: increase param (up to 4)
                case 0:
                    // After a one-overshoot result, a different result only repeats the step. Two
                    // such results reset both counters so adjustment resumes, e.g. results 1, 0, 0
                    // lead to a raise on the second 0.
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
                        if (param.Value == param.MaxValue)
                        {
                            m_atLogger.LogStatus("Transition", "Param at max with no OS");
                            inputs.MinorStateComplete = true;
                            return;
                        }
                        // A quarter increment, halved again after a reversal: with incrPct 0.1 the
                        // factor is 1.025, or 1.0125 when m_stepFactor is 2.
                        param.ValueSetRequest((int)(param.Value * (1.0 + incrPct / (4.0 * m_stepFactor))));

                        m_increasedVal = true;
                    }
                    break;
                // There is motion and one overshoot: end
                case 1:
                    // Two one-overshoot results finish, even with one different result between
                    // them, e.g. 1, 0, 1 exits on the second 1.
                    m_exitCnt++;
                    if (m_exitCnt >= 2)
                    {
                        m_atLogger.LogStatus("Transition", $"One OS seen: exit counter = {m_exitCnt}, continue counter = {m_continueCnt}");
                        inputs.MinorStateComplete = true;
                        return;
                    }
                    break;
                // There is motion, but two or more overshoots: decrease param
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
                        // An over-overshoot after a raise is a reversal. The first reversal halves
                        // the step; a second one at half step ends the search.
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

                        // Full increment divided by the step factor, e.g. 5000 / 1.05 = 4761 when
                        // m_stepFactor is 2 and incrPct is 0.1.
                        param.ValueSetRequest((int)(param.Value / (1.0 + incrPct / m_stepFactor)));

                        // Truncation can drive small values toward zero, so below 10 the search
                        // stops.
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
            m_autoTuneUtils.PosnStep(false, false);
        }   // ReduceKpToOneOS(Inputs inputs, IParameter<int> param, double incrPct)


        /// <summary>
        /// Removes double overshoot after a Kv overshoot by lowering Kv by 1.2 and then hunting Kp
        /// with fractional power steps. Kv is dropped again when the Kp steps get too small. It
        /// ends on one overshoot, on Kp at max, or when Kv falls to the floor or the last accepted
        /// value.
        /// </summary>
        private void RemoveKvDblOvershoot(Inputs inputs)
        {
            if (inputs.MinorStateComplete)
            {
                inputs.MinorStateComplete = false;

                // Entry lowers Kv one step, e.g. 24000 -> 20000. No step is launched if that is no
                // longer an improvement.
                m_kv.ValueSetRequest((int)(m_kv.Value / 1.2));

                if ((m_kv.Value <= m_lastKv && m_bestKv > 0) ||
                    m_kv.Value <= m_minKv)
                {
                    m_atLogger.LogStatus("Transition", "Kv lower than previously tested value");
                    inputs.MinorStateComplete = true;
                    return;
                }

                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false, false);
                // Exponent on (1 + KpIncrPct): raises use half of it, lowers use all of it.
                m_kpIncrFactor = 0.5;
                m_reduceKpIncr = false;
                return;
            }

            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            switch (inputs.NumOvershoots)
            {
                // There is motion with no overshoot: increase KP
                case 0:
                    if (m_kp.Value == m_kp.MaxValue)
                    {
                        m_atLogger.LogStatus("Transition", "Kp Maxed out");
                        inputs.MinorStateComplete = true;
                        return;
                    }

                    inputs.NumOvershoots = 2;
                    // With factor 0.5 and KpIncrPct 0.1, Kp is multiplied by 1.1^0.25 = 1.024,
                    // e.g. 5000 -> 5120.
                    m_kp.ValueSetRequest((int)(m_kp.Value * Math.Pow(1.0 + inputs.KpIncrPct, m_kpIncrFactor / 2)));
                    m_reduceKpIncr = true;
                    break;
                // There is motion and one overshoot: end
                case 1:
                    m_atLogger.LogStatus("Transition", "One OS seen");
                    // One overshoot ends the search, with Kv lowered one further step.
                    m_kv.ValueSetRequest((int)(m_kv.Value / 1.2));
                    inputs.MinorStateComplete = true;
                    return;
                // There is motion and two or more overshoots: decrease KP
                default:
                    // The factor falls 0.5 -> 0.25 -> 0.125 as raises and lowers alternate. Below
                    // 0.25 the Kp search is abandoned and Kv is lowered again with a fresh factor.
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

                        if (m_kv.Value <= m_lastKv && m_bestKv > 0)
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
                        // With factor 0.5, Kp is divided by 1.1^0.5 = 1.0488, e.g. 5000 -> 4767.
                        // After a halving to 0.25 the divisor is 1.024.
                        m_kp.ValueSetRequest((int)(m_kp.Value / Math.Pow(1.0 + inputs.KpIncrPct, m_kpIncrFactor)));
                    }
                    break;
            }

            m_autoTuneUtils.PosnStep(false, false);
        }   // void RemoveKvDblOvershoot(Inputs inputs)


        /// <summary>
        /// Applies the pending torque bias, waits one second of TotalTime, then runs one step so
        /// the next state can judge overshoot under the new bias.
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
                    // TotalTime is divided by 1000 here and in the checks below, e.g. TotalTime
                    // 42000 gives a deadline of 43.
                    m_settledTimeTrqBias = (inputs.TotalTime / 1000.0) + 1.0;
                    return;
                }

                // Sets Failed but leaves m_kvkpState unchanged. PerformActions also checks alerts
                // at the start of the next tick.
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_status = StateStatus.Failed;
                    return;
                }

                if (m_settledTimeTrqBias > (inputs.TotalTime / 1000.0))
                {
                    return;
                }

                // m_startStep makes the first pass after the wait launch a step even when the
                // previous one is complete. Completion is reported only after that step finishes.
                if (!inputs.StepRespComplete || m_startStep)
                {
                    m_startStep = false;
                    m_autoTuneUtils.PosnStep(false, false);
                    return;
                }

                inputs.MinorStateComplete = true;
            }
            catch (Exception e)
            {
                // Logged here, then rethrown to PerformActions, which logs again and sets Failed.
                m_atLogger.LogStatus("KvKp TrqBias Error", e.Message);
                throw e;
            }            
        }   // function UpdateTrqBias(Inputs inputs)


        /// <summary>
        /// Removes remaining overshoot by lowering Kp while there are two or more overshoots and
        /// raising Kv by 1.2 otherwise. After the first Kv raise it finishes when overshoot is
        /// gone, Kv is capped, or step resonance appears.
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

                // Written once on entry, before the first step of this minor state.
                m_cmdTuneReg.ValueSetRequest("0x4");
                inputs.StepRespComplete = true;
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            // ResonanceMove
            if (m_testResonanceVPOver)
            {
                ResonanceMove(inputs);
                m_testResonanceVPOver = !inputs.ResonanceMoveComplete;
                if (inputs.ResonanceMoveComplete && !inputs.MinorStateComplete)
                {
                    m_autoTuneUtils.PosnStep(false, false);
                }
                return;
            }
            // End of ResonanceMove

            if (!inputs.StepRespComplete)
            {
                m_autoTuneUtils.PosnStep(false, false);
                return;
            }

            // Resonance ends this minor state only when resonance testing is on. PerformActions
            // then decides between resonance handling and other transitions.
            if (inputs.ResonanceDetected && inputs.EnableResonanceTest)
            {
                m_atLogger.LogStatus("Transition", "Step resonance detected");
                inputs.MinorStateComplete = true;
                return;
            }

            // Before the first Kv raise, Kp is lowered until at most one overshoot remains. The
            // first result with fewer than two overshoots raises Kv and switches to the second
            // phase.
            if (!m_hasIncremented)
            {
                if (inputs.NumOvershoots > 1)
                {
                    // Kp below 1000 throws; PerformActions catches it and sets Failed.
                    if (m_kp.Value < 1000)
                    {
                        m_atLogger.LogStatus("Kp Error", "Lowered Kp below 1000");
                        throw new Exception("Kp value was lowered below 1000");
                    }
                    m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                }
                else
                {
                    m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));
                    m_hasIncremented = true;
                }
            }
            else
            {
                // Torque saturation at the reference crossing or Kv at its parameter maximum both
                // mark Kv as capped.
                if (inputs.TrqSatAtRefCross || m_kv.Value == m_kv.MaxValue)
                {
                    inputs.KvAtMax = true;
                }

                if (inputs.KvAtMax)
                {
                    m_atLogger.LogStatus("Transition", "Kv at Maximum value");
                    inputs.MinorStateComplete = true;
                    return;
                }

                // Zero overshoots after a Kv raise means overshoot is removed and the minor state
                // ends.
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
                        throw new Exception("Kp value was lowered below 1000");
                    }
                    m_kp.ValueSetRequest((int)(m_kp.Value / (1.0 + inputs.KpIncrPct)));
                }
                else
                {
                    m_kv.ValueSetRequest((int)(m_kv.Value * 1.2));
                }
            }

            // With resonance testing on, the next tick starts a resonance move instead of a step.
            m_testResonanceVPOver = inputs.EnableResonanceTest;
            if (!m_testResonanceVPOver)
            {
                m_autoTuneUtils.PosnStep(false, false);
            }
        }   // function RemoveKvKpOvershoot(Inputs inputs)


        //---------------------------------------------------------------------
        //  Nested Inner Classes
        //---------------------------------------------------------------------
        private class ResonanceMoveStateMachine
        {
            // Resources
            private readonly IParamCollection m_paramCollection;
            private readonly AutoTuneUtilities m_autoTuneUtils;
            private readonly ITuningAdjuster m_tuningAdjuster;
            private readonly IAutoTuneLogger m_atLogger;

            // readonly variables
            private readonly RelativePositionMove m_relativeMove;
            private readonly IRelayCommand m_syncPosition;
            /// <summary>
            /// Times the wait for move idle or done against m_moveTimeout. It is restarted on each
            /// move and reset when the move ends.
            /// </summary>
            private readonly Stopwatch m_stopwatch = new Stopwatch();

            // Parameters: Move State Machine
            private readonly IParameter<int> m_kv;
            private readonly IParameter<int> m_kip;
            private readonly IParameter<double> m_iMax;
            private readonly IParameter<double> m_cmdTuneDelay;
            private readonly IParameter<double> m_speedLimit;
            private readonly IParameter<double> m_velLimit;
            private readonly IParameter<double> m_accelLimit;

            // read-write fields: Move State Machine
            private int m_timeBase;
            /// <summary>
            /// Milliseconds, compared with the stopwatch's ElapsedMilliseconds.
            /// </summary>
            private double m_moveTimeout;
            /// <summary>
            /// Allows one refresh of the idle and done flags before a timeout throws.
            /// </summary>
            private bool m_triedRefresh;
            /// <summary>
            /// Torque scope range, starting at 25 and raised to 50 and then 100 when captures
            /// saturate.
            /// </summary>
            private double m_scopeRangeTrq;
            /// <summary>
            /// True while the reverse move of a bidirectional pair is still pending.
            /// </summary>
            private bool m_sendNegMove;
            private ResonanceMoveState m_resMvState;

            // Local variables: AnalyzeScopeData
            private double m_settledTimeResMv;
            /// <summary>
            /// Kip captured at TransitionInto. A different value at the end shows that torque gains
            /// were detuned during the sequence.
            /// </summary>
            private double m_entryKip;
            /// <summary>
            /// m_entryKvResMv and m_kvDetuneStepsResMv give Kv = entry / 1.2^steps, as in
            /// StopStepResonance, but restart on every sequence.
            /// </summary>
            private double m_entryKvResMv;
            private double m_kvDetuneStepsResMv;
            /// <summary>
            /// Sum of the average torque over each analysed move of the sequence, reset whenever
            /// moves are repeated.
            /// </summary>
            private double m_avgTrq;
            /// <summary>
            /// Set when a capture's maximum exceeds 0.95 below full range. Such a capture is not
            /// used for resonance decisions.
            /// </summary>
            private bool m_scopeSaturated;
            /// <summary>
            /// Counts torque detunes in this sequence; reaching ConsecutiveDetunesAllowed ends it.
            /// </summary>
            private int m_detuneCount;

            /// <summary>
            /// Performs a forward move and, unless unidirectional, a reverse move, each with a
            /// torque scope capture, then analyses the capture. While resonance persists it detunes
            /// Kv or torque gains and repeats the moves. The constructor resolves the move and sync
            /// commands and the gain and limit parameters, throwing if any is missing.
            /// </summary>
            public ResonanceMoveStateMachine(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils,
                                             ICommandShepherd commandShepherd, ITuningAdjuster tuningAdjuster, IAutoTuneLogger atLogger)
            {
                m_paramCollection = paramCollection;
                m_autoTuneUtils = autoTuneUtils;
                m_tuningAdjuster = tuningAdjuster;
                m_atLogger = atLogger;

                // The is-patterns fail for a null command or one of a different type, so either
                // case reaches the throw.
                if (commandShepherd.TryGetCommand(Commands.CommandKeysEnum.RelativePositionMove) is RelativePositionMove relativePosMv
                    && commandShepherd.TryGetCommandAsRelay(Commands.CommandKeysEnum.SyncPosition) is IRelayCommand syncpos
                    && m_paramCollection.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv)
                    && m_paramCollection.TryGetParam(ParameterKeys.Kip, out IParameter<int> kip)
                    && m_paramCollection.TryGetParam(ParameterKeys.TrqMaxPos, out IParameter<double> iMax)
                    && m_paramCollection.TryGetParam(ParameterKeys.CmdTuningDelay, out IParameter<double> cmdTuneDelay)
                    && m_paramCollection.TryGetParam(ParameterKeys.SpeedLimitPos, out IParameter<double> speedLimit)
                    && m_paramCollection.TryGetParam(ParameterKeys.VelLimit, out IParameter<double> velLimit)
                    && m_paramCollection.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> accelLimit))
                {
                    m_relativeMove = relativePosMv;
                    m_syncPosition = syncpos;
                    m_kv = kv;
                    m_kip = kip;
                    m_iMax = iMax;
                    m_cmdTuneDelay = cmdTuneDelay;
                    m_speedLimit = speedLimit;
                    m_velLimit = velLimit;
                    m_accelLimit = accelLimit;
                }
                else
                {
                    throw new Exception();
                }
            }

            private enum ResonanceMoveState
            {
                PositiveMove,
                NegativeMove,
                WaitForMove,
                AnalyzeScopeData
            }

            /// <summary>
            /// Resets the shared wait and trigger flags and the detune counters, snapshots Kip and
            /// Kv, configures the scope, and sets velocity and acceleration limits for the moves.
            /// The sequence always starts with the forward move.
            /// </summary>
            public void TransitionInto(Inputs inputs)
            {
                inputs.ResonanceMoveComplete = false;
                // A unidirectional sequence never makes the reverse move.
                m_sendNegMove = !inputs.Unidirectional;
                inputs.ResonanceDetected = false;
                inputs.WaitForIdle = false;
                inputs.WaitForSettled = false;
                inputs.WaitForScope = false;
                inputs.WaitForTrigger = false;
                inputs.SetupTrigger = true;

                m_scopeRangeTrq = 25.0;
                m_entryKip = m_kip.Value;
                m_entryKvResMv = m_kv.Value;
                m_kvDetuneStepsResMv = 0.0;
                m_avgTrq = 0.0;
                m_detuneCount = 0;

                m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, m_scopeRangeTrq, 0.0);
                m_timeBase = m_autoTuneUtils.CalculateFftTimebase(250);
                m_autoTuneUtils.SetupOverSampleMode(inputs.UseOverSampling);

                // Velocity so one step fits in 90% of the capture window after the command delay,
                // e.g. step 1000, scale 1, timebase 250, delay 50 gives 1000 / 200 x 1000 / 0.9 =
                // 5556, then capped at 75% of the speed limit.
                double velAccelFactor = Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / (m_timeBase - m_cmdTuneDelay.Value) * 1000.0 / 0.9;
                velAccelFactor = Math.Min(velAccelFactor, m_speedLimit.Value * 0.75);

                m_velLimit.ValueSetRequest(velAccelFactor);
                // m_timeBase / 10 is integer division, e.g. 255 / 10 = 25. Velocity 5556 then
                // gives an acceleration of 5556 / 25 x 1000 = 222240.
                m_accelLimit.ValueSetRequest(m_velLimit.Value / (m_timeBase / 10) * 1000.0);
                m_resMvState = ResonanceMoveState.PositiveMove;
            }

            /// <summary>
            /// lastKv is the outer tuner's last accepted Kv, used only by the analysis state.
            /// </summary>
            public void PerformActions(Inputs inputs, double lastKv)
            {
                switch (m_resMvState)
                {
                    default:
                        return;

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
            }   // function PerformActions(Inputs inputs)

            /// <summary>
            /// Arms the capture once, waits until the utilities report ready, then starts the
            /// forward move and the wait flags together so WaitForMove sees a fresh move.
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
                // If the scope has not triggered one second after the move starts, WaitForMove
                // forces a trigger.
                inputs.TriggerDeadline = (inputs.TotalTime / 1000.0) + 1.0;
                inputs.SetupTrigger = true;
                // Settle deadline in TotalTime units, e.g. TotalTime 10000 and SettleTime 200 give
                // 10600. WaitForMove slides it forward while the move is still running.
                m_settledTimeResMv = inputs.TotalTime + 500.0 + (0.5 * inputs.SettleTime);
                m_relativeMove.Execute(inputs.PosnStepSize);
                m_stopwatch.Restart();
            }   // function PositiveMove(Inputs inputs)

            /// <summary>
            /// Mirrors PositiveMove with the negated step size and clears m_sendNegMove, so the
            /// reverse move runs once per pair.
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
                inputs.TriggerDeadline = (inputs.TotalTime / 1000.0) + 1.0;
                inputs.SetupTrigger = true;
                m_settledTimeResMv = inputs.TotalTime + 500.0 + (0.5 * inputs.SettleTime);
                m_relativeMove.Execute(-inputs.PosnStepSize);
                m_stopwatch.Restart();
            }   // function NegativeMove(Inputs inputs)

            /// <summary>
            /// Waits for the move to finish, the settle deadline to pass and the scope capture to
            /// finish, in that order, forcing the trigger if it is late. Only then does the state
            /// move to analysis.
            /// </summary>
            private void WaitForMove(Inputs inputs)
            {
                if (inputs.WaitForTrigger && inputs.WaitForScope && (inputs.TotalTime / 1000.0) > inputs.TriggerDeadline)
                {
                    m_atLogger.LogStatus("Forcing trigger", "");
                    m_autoTuneUtils.StartDataAcqTask(m_timeBase, false);
                    inputs.WaitForTrigger = false;
                }

                if (inputs.WaitForIdle)
                {
                    // Done clears both the idle and settled waits. Idle clears only the idle wait,
                    // so the settle deadline still applies.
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
                        // The first timeout refreshes the idle and done flags and checks again on
                        // later ticks. A second timeout throws, and the outer PerformActions turns
                        // that into Failed.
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
                            throw new Exception("Spent too much time waiting for move idle/done.");
                        }

                        // Keeps the settle deadline half a second plus half the settle time past
                        // the current time while the move runs.
                        m_settledTimeResMv = inputs.TotalTime + 500.0 + (0.5 * inputs.SettleTime);
                    }
                }

                // A move reported done ends the settle wait early; otherwise this tick returns
                // until the deadline passes.
                if (inputs.WaitForSettled && m_settledTimeResMv > inputs.TotalTime)
                {
                    if (m_autoTuneUtils.MoveWentDone)
                    {
                        inputs.WaitForSettled = false;
                    }
                    return;
                }
                inputs.WaitForSettled = false;

                if (inputs.WaitForScope)
                {
                    return;
                }

                m_resMvState = ResonanceMoveState.AnalyzeScopeData;
            }   // function WaitForMove()

            /// <summary>
            /// Judges one capture. It flags saturation, accumulates torque, and on resonance
            /// detunes torque gains or Kv. It then schedules the next move or ends the sequence,
            /// restoring Kv in quarter steps when resonance is gone and computing the pending
            /// torque bias.
            /// </summary>
            private void AnalyzeScopeData(Inputs inputs, double lastKv)
            {
                // No capture yet, so the same state is tried on the next tick.
                if (m_autoTuneUtils.ScopeData == null)
                {
                    return;
                }

                // A saturated capture below the top range blocks the resonance decision and later
                // leads to a retry at a wider range.
                if (m_scopeRangeTrq < 100.0 && m_autoTuneUtils.GetMaxValue(m_autoTuneUtils.ScopeData) > .95)
                {
                    m_scopeSaturated = true;
                }

                m_avgTrq += m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, 0, m_autoTuneUtils.ScopeData.Count);

                // Saturated captures skip detuning because their resonance reading is not trusted.
                if (inputs.ResonanceDetected && !m_scopeSaturated)
                {
                    bool trqDetuned = false;
                    if (!inputs.KvAtMax && m_tuningAdjuster != null)
                    {
                        int? value = m_tuningAdjuster?.TorqueTableSize() - 1;

                        // Torque detune is preferred while the table has entries left and Kv is
                        // low, at or below 12000 x adjustment or 1.2 x lastKv. A null adjuster
                        // skips the whole block because of the != null test.
                        if (inputs.TorqueTableIndex < value
                            && (m_kv.Value <= 12000.0 * m_autoTuneUtils.ResolutionGainAdj || m_kv.Value <= lastKv * 1.2))
                        {
                            // The limit comes from ConsecutiveDetunesAllowed, and the sequence
                            // ends without Kv change once it is reached.
                            if (m_detuneCount >= inputs.ConsecutiveDetunesAllowed)
                            {
                                m_atLogger.LogStatus("Transition", $"Detuned > 5 times with no additional Kv kv:{m_kv.Value} last kv:{lastKv}");
                                inputs.MinorStateComplete = true;
                                inputs.ResonanceMoveComplete = true;
                                inputs.ResonanceDetected = false;
                                return;
                            }

                            m_autoTuneUtils.AdjustTorqueGains(1);
                            m_detuneCount++;
                            trqDetuned = true;
                        }
                        else
                        {
                            // Torque detune is deferred to the outer tuner. An exhausted table
                            // also caps Kv.
                            inputs.DetuneTorque = true;
                            if (inputs.TorqueTableIndex >= value)
                            {
                                inputs.KvAtMax = true;
                            }
                        }
                    }

                    // Threshold = ResonMinAmplThresh x 10^(KvDetuneMargin / 20), the
                    // decibel-to-amplitude ratio, e.g. a margin of 6 doubles the threshold.
                    double settlingValue = inputs.Settings.ResonMinAmplThresh * Math.Pow(SETTLING_SLOWER_PCT_ALLOWED, inputs.Settings.KvDetuneMargin / 20.0);

                    // Kv is detuned when no torque detune happened, or after one if a strong
                    // resonance below 400 persists, e.g. steps 1 -> 2 gives entry 20000 / 1.44 =
                    // 13888.
                    if (!trqDetuned || (inputs.ResonFrequency < 400.0 && inputs.ResonLevel > settlingValue))
                    {
                        m_kvDetuneStepsResMv++;
                        m_kv.ValueSetRequest((int)(m_entryKvResMv / Math.Pow(1.2, m_kvDetuneStepsResMv)));
                    }
                }

                // The reverse move of a pair runs before any decision below, so decisions use both
                // captures.
                if (m_sendNegMove)
                {
                    m_resMvState = ResonanceMoveState.NegativeMove;
                    return;
                }
                else if (inputs.Unidirectional)
                {
                    // After a unidirectional move, the sync command runs before the next move.
                    m_syncPosition.Execute(null);
                }

                if (m_scopeSaturated && m_scopeRangeTrq < 100.0)
                {
                    m_resMvState = ResonanceMoveState.PositiveMove;
                    m_sendNegMove = !inputs.Unidirectional;
                    inputs.ResonanceDetected = false;
                    m_avgTrq = 0.0;
                    // Raises the range 25 -> 50 -> 100 and repeats the move pair, discarding its
                    // torque sum.
                    m_scopeRangeTrq = (m_scopeRangeTrq < 50.0) ? 50.0 : 100.0;
                    m_atLogger.LogStatus("Debug", $"m_scopeRangeTrq = {m_scopeRangeTrq}");
                    m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.TrqMeas, m_scopeRangeTrq, 0.0);
                    m_scopeSaturated = false;
                    return;
                }//scope saturated

                // Gives up when Kv has fallen below half of lastKv, or is capped and below lastKv,
                // e.g. lastKv 20000 stops below 10000.
                if ((m_kv.Value < lastKv / 2.0) || (inputs.KvAtMax && m_kv.Value < lastKv))
                {//detuned too much without removing resonance or needed lower kv than that tested
                    inputs.KvAtMax = true;
                    m_atLogger.LogStatus("Transition", "Kv decremented " +
                        (m_kv.Value < (lastKv / 2.0) ? "too far without getting rid of resonance" : "past last tested Kv and cannot be increased"));
                    inputs.MinorStateComplete = true;
                    inputs.ResonanceMoveComplete = true;
                    return;
                }

                // Resonance remains after detuning, so the move pair is repeated at the new gains.
                if (inputs.ResonanceDetected)
                {
                    m_resMvState = ResonanceMoveState.PositiveMove;
                    m_sendNegMove = !inputs.Unidirectional;
                    inputs.ResonanceDetected = false;
                    m_avgTrq = 0.0;
                    return;
                }

                // Quarter-step restore, capped at 1.2 x lastKv, e.g. entry 20000 and steps 2 ->
                // 1.75 gives 20000 / 1.3758 = 14537.
                if (m_kvDetuneStepsResMv > 0.0 && !(inputs.KvAtMax) && m_kv.Value < (lastKv * 1.2 - 1.0))
                {//restore Kv step-wise
                    m_kvDetuneStepsResMv -= 0.25;
                    m_kv.ValueSetRequest((int)Math.Min(m_entryKvResMv / Math.Pow(1.2, m_kvDetuneStepsResMv), lastKv * 1.2));
                    // Reaching the cap ends the restore by zeroing the step count.
                    if (m_kv.Value >= (lastKv * 1.2 - 1.0))
                        m_kvDetuneStepsResMv = 0.0;
                    m_resMvState = ResonanceMoveState.PositiveMove;
                    m_sendNegMove = !inputs.Unidirectional;
                    inputs.ResonanceDetected = false;
                    m_avgTrq = 0.0;
                    m_atLogger.LogStatus("Debug", $"kvDetuneSteps = {m_kvDetuneStepsResMv}");
                    return;
                }//bring Kv back up

                // A changed Kip means torque gains were detuned in this sequence. One further
                // detune step is applied, and the sequence ends the outer minor state only if Kv
                // beats lastKv.
                if (m_entryKip != m_kip.Value)
                {  //resonances gone & trq needed adjusting
                    m_autoTuneUtils.AdjustTorqueGains(1);
                    m_atLogger.LogStatus("Transition", "Trq detuned and resonance removed");
                    //proceed only if kv better than last-accepted
                    inputs.MinorStateComplete = (m_kv.Value > lastKv);
                }
                else if (inputs.DetuneTorque)
                {
                    //proceed only if kv better than last-accepted
                    m_atLogger.LogStatus("Transition", "Pending trq detune and resonance removed");
                    inputs.MinorStateComplete = (m_kv.Value > lastKv);
                }
                // The bias average divides by 3 for bidirectional pairs and 2 otherwise, e.g.
                // pending 0 and summed torque 4 with a maximum of 10 gives (0 + 0.4) / 3 = 0.133.
                inputs.ResonanceMoveComplete = true;
                //running-avg of pending trq bias
                inputs.PendingTorqueBias = (inputs.PendingTorqueBias + m_avgTrq * m_iMax.Value / 100.0) / (inputs.Unidirectional ? 2 : 3);
            }   // function AnalyzeScopeData(Inputs inputs)

        }   // class ResonanceMoveStateMachine

        /// <summary>
        /// Minor states of the tuner. Setup leads to IncreaseKvMotion or straight to
        /// StopStepResonance. The Kp ring, overshoot, bias and Kv states loop until a fallback to
        /// TuneKpZero, after which StepResp finishes in Idle. Resonance from most states detours
        /// through StopStepResonance.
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
        }   // enum KvKpTuneState
    }
}
