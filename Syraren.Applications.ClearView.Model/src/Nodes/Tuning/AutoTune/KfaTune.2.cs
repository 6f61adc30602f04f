/*
 * Runs one auto-tune stage that sets the Kfa gain from the tracking error measured while the axis
 * makes short relative moves. The caller calls TransitionInto, then PerformActions repeatedly,
 * then TransitionOutOf. PerformActions steps an internal state machine from a position step test,
 * through a setup pass, to coarse and then fine tuning; inputs.MinorStateComplete is the handshake
 * that starts each pass and reports its end. TuneKfa resumes across calls: it sends a move,
 * returns while scope data is pending, then compares averaged tracking over the two halves of the
 * record, repeating in the reverse direction unless the move is unidirectional. Coarse tuning adds
 * a gain step proportional to the measured error, fine tuning rescales Kfa by how much that error
 * shrank, and alerts or exceptions restore the starting Kfa and mark the stage failed.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    using System;
    using sFndCLIWrapper;
    using Syraren.Applications.ClearView.Model.Logging;
    using Syraren.Applications.ClearView.Model.Nodes.Commands;
    using Syraren.Applications.ClearView.Model.Nodes.Scope;
    using Syraren.Applications.ClearView.Model.Parameters;

    class KfaTune : IAutoTuneState<Inputs, Outputs>
    {
        /// <summary>
        /// Sub-states that PerformActions walks in declaration order after Idle; Idle is both the
        /// resting state and the state entered on failure or completion, where PerformActions does
        /// nothing.
        /// </summary>
        enum KfaTuneState
        {
            Idle,
            StepResponse,
            Setup,
            CoarseTuning,
            FineTuning
        }

        /// <summary>
        /// Divides the time used to bound acceleration in SetKfaMoveSpec; at 1 the bound is |step|
        /// * scale / (t / 2000)^2.
        /// </summary>
        const double KfaAgg = 1;
        /// <summary>
        /// Times 1000, this is the longest move duration SetKfaMoveSpec allows; longer moves are
        /// shortened and their distance scaled down.
        /// </summary>
        const double m_maxCurDblTmConst = 1;

        StateStatus m_status;
        KfaTuneState m_kfaState;
        readonly IParamCollection m_paramCollection;
        readonly RelativePositionMove m_relativeMove;
        readonly AutoTuneUtilities m_autoTuneUtils;
        readonly ISwScope m_scope;
        readonly IAutoTuneLogger m_atLogger;
        readonly IParamField m_fineTuneField;
        readonly IParamField m_configAntiHunt;
        readonly IParamField m_disableNonLinear;
        readonly IParameter<int> m_kfa;
        readonly IParameter<int> m_ki;
        readonly IParamField m_expertRas;
        readonly IParamField m_vrsEnable;
        readonly IParameter<int> m_trackingErrLim;
        readonly IParameter<int> m_stepResActive;
        readonly IBitFieldParam m_cmdTuneReg;
        readonly IParameter<double> m_velLim;
        readonly IParameter<double> m_accLim;
        readonly IParameter<double> m_cmdTuneDelay;
        readonly IParameter<double> m_eStopDecel;
        readonly IParameter<int> m_kv;
        readonly IParameter<int> m_kp;
        readonly IParameter<double> m_sampleRate;
        /// <summary>
        /// Gains read in TransitionInto so that the failure and exit paths can put them back.
        /// </summary>
        int m_initKfa;
        int m_initKi;
        /// <summary>
        /// Move profile from SetKfaMoveSpec for a reduction factor of 1; TuneKfa divides the
        /// velocity by the factor and the acceleration by its square.
        /// </summary>
        double m_ffVelLim;
        double m_ffAccLim;
        double m_ffMoveDuration;
        bool m_moveSent;
        bool m_moveDirPos;
        /// <summary>
        /// Command tune delay converted to scope samples, used to trim the start, middle and end of
        /// each record before averaging.
        /// </summary>
        int m_rasDelaySamples;
        bool m_saturated;
        double m_maxVal;
        bool m_analyzeResults;
        /// <summary>
        /// Sum of half-differences over the moves of one pass, halved again when two directions
        /// were measured.
        /// </summary>
        double m_tracking;
        bool m_retest;
        /// <summary>
        /// Kept between 1 and 4; each step slows the move while keeping its distance.
        /// </summary>
        int m_moveReductionFactor;
        /// <summary>
        /// Tracking from the last coarse pass that gave a positive result; fine tuning compares its
        /// own result against it.
        /// </summary>
        double m_ffTrackingErr;

        public KfaTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, ICommandShepherd commandShepherd,
            ISwScope scope, IAutoTuneLogger atLogger)
        {
            m_paramCollection = paramCollection;
            m_autoTuneUtils = autoTuneUtils;
            m_scope = scope;
            m_atLogger = atLogger;

            // ExpertRAS and VRSEnable are optional: these fields may stay null and are only ever
            // set through ?. calls.
            m_paramCollection.TryGetField(ParameterKeys.kPar__ClearPath__, "ExpertRAS", out m_expertRas);
            m_paramCollection.TryGetField(ParameterKeys.kPar_VRSEnable, "VRSEnable", out m_vrsEnable);

            var relativeMove = (RelativePositionMove)commandShepherd.TryGetCommand(CommandKeysEnum.RelativePositionMove);

            if (relativeMove == null)
                throw new Exception();

            // Every parameter here is required; KP and KI each fall back to a second key, and any
            // other miss throws.
            if (m_paramCollection.TryGetParam(ParameterKeys.kPar_KFA, out IParameter<int> kfa)
                && m_paramCollection.TryGetField(ParameterKeys.kPar__ClearPath__, "EnableFineTuning", out IParamField fineTuneField)
                && m_paramCollection.TryGetField(ParameterKeys.kPar__ClearPath__, "AntiHunt", out IParamField antiHunt)
                && m_paramCollection.TryGetField(ParameterKeys.kPar__ClearPath__, "DisableNonLinearGains", out IParamField disableNonLinear)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_TrackingErrorLimit, out IParameter<int> trackingErrLim)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_StepResponseLimit, out IParameter<int> stepResActive)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_VelLim, out IParameter<double> velLim)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_AccelLim, out IParameter<double> accLim)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_CommandTuneDelay, out IParameter<double> cmdTuneDelay)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_EStopDecelLim, out IParameter<double> eStopDecel)
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_KV, out IParameter<int> kv)
                && (m_paramCollection.TryGetParam(ParameterKeys.kPar_KP, out IParameter<int> kp)
                    || m_paramCollection.TryGetParam(ParameterKeys.kPar___KP, out kp))
                && (m_paramCollection.TryGetParam(ParameterKeys.kPar_KI, out IParameter<int> ki)
                    || m_paramCollection.TryGetParam(ParameterKeys.kPar___KI, out ki))
                && m_paramCollection.TryGetParam(ParameterKeys.kPar_SampleRateNs, out IParameter<double> sampleRate)
                && m_paramCollection.TryGetBitFieldParam(ParameterKeys.kPar_CommandTuneErrorMask, out var cmdTuneReg)
            )
            {
                m_relativeMove = relativeMove;
                m_kfa = kfa;
                m_fineTuneField = fineTuneField;
                m_configAntiHunt = antiHunt;
                m_disableNonLinear = disableNonLinear;
                m_trackingErrLim = trackingErrLim;
                m_stepResActive = stepResActive;
                m_velLim = velLim;
                m_accLim = accLim;
                m_cmdTuneDelay = cmdTuneDelay;
                m_eStopDecel = eStopDecel;
                m_kv = kv;
                m_kp = kp;
                m_ki = ki;
                m_sampleRate = sampleRate;
                m_cmdTuneReg = cmdTuneReg;
            }
            else
            {
                throw new Exception();
            }
        }

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KfaTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // Turns fine tuning off and anti-hunt and linear-only gains on for this stage;
            // TransitionOutOf turns fine tuning and non-linear gains back on but leaves anti-hunt
            // set.
            m_fineTuneField.ValueSetRequest(0);
            m_configAntiHunt.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(1);

            m_initKi = m_ki.Value;
            m_initKfa = m_kfa.Value;
            // The StepResponse case moves on to Setup once MinorStateComplete is true after
            // TestPosnStep.
            inputs.MinorStateComplete = true;
            m_kfaState = KfaTuneState.StepResponse;
            inputs.MinorState = "STEP RESP";
            m_status = StateStatus.InProgress;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // An alert aborts the stage from any sub-state and puts back only the starting
                // Kfa.
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_kfa.ValueSetRequest(m_initKfa);
                    m_status = StateStatus.Failed;
                    m_kfaState = KfaTuneState.Idle;
                }
                else
                {
                    switch (m_kfaState)
                    {
                        case KfaTuneState.StepResponse:
                            m_autoTuneUtils.TestPosnStep(true);
                            if (inputs.MinorStateComplete)
                            {
                                m_kfaState = KfaTuneState.Setup;
                                inputs.MinorState = "SETUP";
                            }
                            break;
                        // Setup runs in a single call and sets MinorStateComplete so that the
                        // first TuneKfa call starts a fresh pass.
                        case KfaTuneState.Setup:
                            KfaTuneSetup(inputs);
                            m_kfaState = KfaTuneState.CoarseTuning;
                            inputs.MinorState = "COARSE";
                            inputs.MinorStateComplete = true;
                            break;
                        case KfaTuneState.CoarseTuning:
                            TuneKfa(inputs, false);
                            // The completion flag that ends coarse tuning is left true, so the
                            // first fine-tuning call also starts a new pass.
                            if (inputs.MinorStateComplete)
                            {
                                m_atLogger.LogStatus("Kfa Coarse Complete", "");
                                m_kfaState = KfaTuneState.FineTuning;
                                inputs.MinorState = "FINE";
                            }
                            break;
                        case KfaTuneState.FineTuning:
                            TuneKfa(inputs, true);
                            if (inputs.MinorStateComplete)
                            {
                                m_atLogger.LogStatus("Kfa Fine Complete", "");
                                m_status = StateStatus.Completed;
                                inputs.MinorState = "CLEANUP";
                                m_kfaState = KfaTuneState.Idle;
                            }
                            break;
                        case KfaTuneState.Idle:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Both gains go back to their starting values, and the exception is rethrown after
                // the stage is marked failed.
                m_atLogger.LogStatus("Kfa Error", e.Message);
                m_kfa.ValueSetRequest(m_initKfa);
                m_ki.ValueSetRequest(m_initKi);
                m_kfaState = KfaTuneState.Idle;
                m_status = StateStatus.Failed;
                throw e;
            }
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Restores the modes changed in TransitionInto and the starting Ki; ExpertRAS goes
            // back to the value the caller saved in inputs.
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_ki.ValueSetRequest(m_initKi);
            m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
            m_kfaState = KfaTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_atLogger.LogStatus("Kfa Complete", "");
        }

        void KfaTuneSetup(Inputs inputs)
        {
            // Coarse tuning starts from a Kfa of zero, so its gain step is measured with no Kfa
            // applied.
            m_kfa.ValueSetRequest(0);
            m_vrsEnable?.ValueSetRequest(1);
            // Aggressiveness 1 gives an acceleration ceiling of ten times the velocity.
            SetKfaMoveSpec(inputs, 1);
            inputs.ScopeRangeFactor = 1;
            // Raises the tracking error limit to the larger of the step response limit and the
            // move distance, so SetKfaMoveSpec has to run first.
            m_trackingErrLim.ValueSetRequest((int)Math.Max(m_stepResActive.Value, inputs.FeedForwardDistLim));
            m_expertRas?.ValueSetRequest(1);
            // Moves longer than 64 select one register mask value, shorter ones the other.
            m_cmdTuneReg.ValueSetRequest((m_ffMoveDuration > 64) ? "0x4" : "0x1");
            // Scope range is 256 / ServoCntsPerCmdCnt times ScopeRangeFactor, just reset to 1;
            // TuneKfa doubles the factor when readings near full scale.
            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking, (256 / inputs.ServoCntsPerCmdCnt) * inputs.ScopeRangeFactor, 0);
        }

        /// <summary>
        /// Builds a triangular move that reaches m_ffVelLim at m_ffAccLim and then decelerates, so
        /// its duration is 2 * vel / acc (times 1000) and its distance is half the duration times
        /// the velocity. Example: vel 100 and acc 1000 give a duration of 200 and a distance of 0.5
        /// * 0.2 * 100 = 10, before dividing by ScaleVelAccFactor.
        /// </summary>
        void SetKfaMoveSpec(Inputs inputs, double aggressiveness)
        {
            m_ffVelLim = m_autoTuneUtils.SpeedMax(true, 0.25);
            m_ffAccLim = m_ffVelLim * aggressiveness * 10;

            // Caps acceleration at |PosnStepSize| * ScaleVelAccFactor / (t / 2000)^2. Here t is
            // 1.5 times the reference crossing time when that is known and below the settle time,
            // otherwise the settle time; if neither is positive, the ceiling of ten times the
            // velocity stands.
            if ((inputs.RefCrossTime > 0) && ((inputs.RefCrossTime * 3 / 2) < inputs.SettleTime))  // We have time data and it's shorter than settle time
            {
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor
                    / Math.Pow((inputs.RefCrossTime * 3 / 2) / (2 * KfaAgg * 1000), 2));
            }
            else if (inputs.SettleTime > 0)
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor
                    / Math.Pow(inputs.SettleTime / (2 * KfaAgg * 1000), 2));

            m_ffMoveDuration = m_ffVelLim * 2000 / (m_ffAccLim);

            inputs.FeedForwardDistLim = 0.5 * (m_ffMoveDuration / 1000) * m_ffVelLim;
            inputs.FeedForwardDistLim = inputs.FeedForwardDistLim / inputs.ScaleVelAccFactor;

            var strokeRange = inputs.StrokeMax - inputs.StrokeMin;
            // A move may use at most a third of the stroke. At fixed acceleration, distance goes
            // with duration squared, so duration shrinks by the square root of the ratio: distance
            // 10 in a stroke of 24 becomes 8, and duration 200 becomes about 178.9.
            if (inputs.FeedForwardDistLim > (strokeRange / 3))
            {
                m_ffMoveDuration *= Math.Sqrt(strokeRange / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = strokeRange / 3;
            }

            // A duration above 1000 is cut to 1000 and the distance scaled by the squared ratio;
            // 2000 cut to 1000 quarters the distance.
            if (m_ffMoveDuration > (m_maxCurDblTmConst * 1000))
            {
                inputs.FeedForwardDistLim = inputs.FeedForwardDistLim * Math.Pow((m_maxCurDblTmConst * 1000) / m_ffMoveDuration, 2);
                m_ffMoveDuration = m_maxCurDblTmConst * 1000;
            }
        }

        /// <summary>
        /// Runs one tuning pass over several calls, returning whenever it must wait for the data
        /// task or the scope. A pass starts when MinorStateComplete or m_retest is set and ends by
        /// setting MinorStateComplete again; refinement false is the coarse pass and true the fine
        /// pass.
        /// </summary>
        void TuneKfa(Inputs inputs, bool refinement)
        {
            if (inputs.MinorStateComplete || m_retest)
            {
                inputs.MinorStateComplete = false;
                m_tracking = 0;
                m_maxVal = 0;

                // A retest or fine pass keeps the current reduction factor, so fine moves use
                // whatever factor coarse tuning ended on.
                if ((!m_retest && !refinement) || m_moveReductionFactor < 1)
                {
                    m_moveReductionFactor = 1;
                }

                m_retest = false;
                m_saturated = false;
                m_moveSent = false;
                m_moveDirPos = inputs.StepDirPositive;
                m_analyzeResults = false;
                // used as a delay
                m_rasDelaySamples = (int)(m_cmdTuneDelay.Value / m_scope.SampleTimeMs);

                inputs.SetupTrigger = true;
                // Dividing velocity by k and acceleration by k squared keeps the distance v^2 / a
                // while the move takes k times as long; k = 2 gives half the speed, a quarter of
                // the acceleration and twice the duration.
                m_accLim.ValueSetRequest(m_ffAccLim / Math.Pow(m_moveReductionFactor, 2));
                m_velLim.ValueSetRequest(m_ffVelLim / m_moveReductionFactor);
                m_eStopDecel.ValueSetRequest(m_accLim.Value);

                // Fine tuning has nothing to rescale when Kfa reads zero, so the pass ends at
                // once.
                if (refinement && m_kfa.Value == 0)
                {
                    inputs.MinorStateComplete = true;
                    return;
                }
            }

            if (!m_moveSent)
            {
                // Data acquisition is armed once per move, sized to the slowed move plus the
                // command tune delay.
                if (inputs.SetupTrigger)
                {
                    m_autoTuneUtils.StartDataAcqTask(m_ffMoveDuration * m_moveReductionFactor + m_cmdTuneDelay.Value, true);
                    inputs.SetupTrigger = false;
                }

                if (m_autoTuneUtils.NotReadyForNextMove()) return;

                // Ki is held at zero while the move and capture run, and restored once the scope
                // has returned.
                m_ki.ValueSetRequest(0);
                inputs.WaitForScope = true;
                m_autoTuneUtils.ClearLastMove();

                // The distance is truncated to whole counts and signed by the current move
                // direction.
                var relativeMoveDist = (int)(m_moveDirPos ? inputs.FeedForwardDistLim : -inputs.FeedForwardDistLim);
                m_atLogger.LogStatus("Relative Move", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {relativeMoveDist}");
                m_relativeMove.Execute(relativeMoveDist);

                // Re-arms the trigger so that a reverse move starts its own acquisition.
                inputs.SetupTrigger = true;

                m_moveSent = true;
            }

            // Later calls stop here until WaitForScope is cleared outside this method.
            if (inputs.WaitForScope)
                return;

            m_ki.ValueSetRequest(m_initKi);

            if (m_autoTuneUtils.ScopeData == null)
                return;

            // Saturation and the peak are kept across both directions of the pass.
            m_saturated = m_saturated || m_autoTuneUtils.GetDataSaturated(m_autoTuneUtils.ScopeData);
            m_maxVal = Math.Max(m_maxVal, m_autoTuneUtils.GetMaxValue(m_autoTuneUtils.ScopeData));

            // Averages the first and second halves of the record, leaving out delay samples at the
            // start, delay/2 on each side of the midpoint and delay at the end. Half their
            // difference is added to m_tracking, so an error common to both halves cancels, while
            // one that flips sign between acceleration and deceleration adds up.
            var temp1 = m_autoTuneUtils.GetDataAverage(
                    m_autoTuneUtils.ScopeData,
                    m_rasDelaySamples,
                    inputs.VarPtsCount / 2 - m_rasDelaySamples / 2
                ) * inputs.ServoCntsPerCmdCnt;
            var temp2 = m_autoTuneUtils.GetDataAverage(
                    m_autoTuneUtils.ScopeData,
                    inputs.VarPtsCount / 2 + m_rasDelaySamples / 2,
                    inputs.VarPtsCount - m_rasDelaySamples
                ) * inputs.ServoCntsPerCmdCnt;
            m_tracking += (temp1 - temp2) / 2;

            // After the move in StepDirPositive's direction, a bidirectional pass sends the
            // reverse move next; after the reverse move, or a unidirectional move, the results are
            // analysed.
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
                // Coarse pass only: saturation slows the move by one more reduction step, up to 4,
                // and reruns the pass.
                if (m_saturated && !refinement && m_moveReductionFactor < 4)
                {
                    m_retest = true;
                    m_moveReductionFactor++;
                    m_atLogger.LogStatus("Saturated", $"Reduction factor changing to {m_moveReductionFactor}");
                    return;
                }
                // Readings above 0.95 of full scale double the scope range and rerun the coarse
                // pass at the same reduction factor.
                if (m_maxVal > 0.95 && !refinement)
                {
                    m_retest = true;
                    inputs.ScopeRangeFactor *= 2;
                    var ddd = (256 / inputs.ServoCntsPerCmdCnt) * inputs.ScopeRangeFactor;
                    m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking, (256 / inputs.ServoCntsPerCmdCnt) * inputs.ScopeRangeFactor, 0);
                    m_atLogger.LogStatus("ScopeRange", $"ScopeRange changing to {ddd}");
                    return;
                }

                // Two directions were summed, so halving gives their mean.
                if (!inputs.Unidirectional)
                    m_tracking /= 2;

                m_atLogger.LogStatus("Tracking", $"Tracking = {m_tracking:#,##0.##}");

                // The fine pass scales Kfa by coarse error / (coarse error - new error), capped at
                // 2; a new error equal to or above the coarse one doubles Kfa. Example: coarse 100
                // and new 20 give 1.25 times; new 60 gives 2.5, capped to 2; new -25 gives 0.8.
                if (refinement)
                {
                    if (m_ffTrackingErr - m_tracking <= 0)
                        m_kfa.ValueSetRequest(2 * m_kfa.Value);
                    else
                        m_kfa.ValueSetRequest((int)(Math.Min(2, m_ffTrackingErr / (m_ffTrackingErr - m_tracking)) * m_kfa.Value));
                }
                else if (m_tracking > 0)
                {
                    // Acceleration per sample squared in servo counts: the move's acceleration,
                    // converted from scaled units and slowed by the reduction factor, times
                    // (m_sampleRate / 1,000,000) squared.
                    var ffAccSample = (m_ffAccLim * inputs.ServoCntsPerCmdCnt / inputs.ScaleVelAccFactor)
                                     / Math.Pow(m_moveReductionFactor, 2) * Math.Pow(m_sampleRate.Value / 1000000.0, 2);
                    // Saves the coarse error for the fine pass, then adds error * Kv * Kp /
                    // (acceleration per sample * 2^24) to the current Kfa.
                    m_ffTrackingErr = m_tracking;
                    m_kfa.ValueSetRequest((int)(m_kfa.Value + m_ffTrackingErr * m_kv.Value * m_kp.Value / (ffAccSample * Math.Pow(2, 24))));
                }
                else
                {
                    // A non-positive error sets Kfa to zero and reruns the pass with a slower move
                    // until the factor reaches 4; after that, coarse tuning finishes with Kfa at
                    // zero.
                    m_kfa.ValueSetRequest(0);
                    if (m_moveReductionFactor < 4 && !refinement)
                    {
                        m_retest = true;
                        m_moveReductionFactor++;
                        m_atLogger.LogStatus("Negative", $"Reduction factor changing to {m_moveReductionFactor}");
                        return;
                    }
                }

                // Tells PerformActions that this pass is done.
                inputs.MinorStateComplete = true;
            }
        }
    }
}
