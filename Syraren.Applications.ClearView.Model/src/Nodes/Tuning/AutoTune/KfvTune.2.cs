/*
 * Runs one auto-tune stage that sets the gain held in m_kfv (the KV_FF_Gain parameter) by
 * commanding relative moves and averaging the directional tracking signal captured by the scope.
 * The driver calls TransitionInto once, then PerformActions repeatedly, then TransitionOutOf.
 * PerformActions steps a private sub-state machine: step response, setup, coarse tuning, fine
 * tuning. TuneKfv spreads each test over many calls, keeping its progress in fields and using
 * inputs.MinorStateComplete, SetupTrigger and WaitForScope as handshakes. The starting Kfv and Ki
 * are saved on entry so a failure can put them back.
 */
using System;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Holds no loop of its own: every step reads and writes fields so work resumes where the
    /// previous PerformActions call stopped.
    /// </summary>
    internal class KfvTune : IAutoTuneState<Inputs, Outputs>
    {
        private StateStatus m_status;
        private readonly IParamCollection m_paramCollection;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly ISwScope m_scope;
        private readonly IAutoTuneLogger m_atLogger;
        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_configAntiHunt;
        private readonly IParamField m_disableNonLinear;
        private readonly IParamField m_expertRas;
        private readonly IParameter<int> m_kfv;
        private readonly IParameter<int> m_ki;
        private readonly IParameter<int> m_trackingErrLim;
        private readonly IParameter<int> m_stepResActive;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IParameter<double> m_velLim;
        private readonly IParameter<double> m_accLim;
        private readonly IParameter<double> m_cmdTuneDelay;
        private readonly RelativePositionMove m_relativeMove;
        private readonly IParameter<int> m_kv;
        private readonly IParameter<int> m_kp;
        private readonly IParameter<double> m_sampleRate;

        private double m_ffVelLim;
        private double m_ffAccLim;
        private double m_ffMoveDuration;
        private bool m_moveSent;
        private bool m_moveDirPos;
        private bool m_moveHalfVel;
        /// <summary>
        /// Scope samples covered by the settling time; both ends of the averaging window are pulled
        /// in by this many samples.
        /// </summary>
        private int m_rasDelaySamples;
        private bool m_saturated;
        /// <summary>
        /// Largest scope value across all moves of one test; above 0.95 the coarse pass doubles the
        /// scope range and retests.
        /// </summary>
        private double m_maxVal;
        private bool m_analyzeResults;
        /// <summary>
        /// Signed sum of per-move averages: full-speed moves add and half-speed moves subtract, so
        /// only the speed-dependent part of the error remains.
        /// </summary>
        private double m_tracking;
        private bool m_retest;
        /// <summary>
        /// Divides the velocity, divides the acceleration by its square and stretches the capture
        /// time; it runs from 1 to 4.
        /// </summary>
        private int m_moveReductionFactor;
        /// <summary>
        /// Tracking error measured by the last coarse test that gave a positive result, used as the
        /// reference by the fine pass.
        /// </summary>
        private double m_ffTrackingErr;
        /// <summary>
        /// Values read on entry, written back on alert, on exception or, for Ki, on exit.
        /// </summary>
        private int m_initKfv, m_initKi;
        private KfvTuneState m_kfvState;

        /// <summary>
        /// Construction fails unless the move command and every required parameter exist; Kp falls
        /// back to KPS and Ki to KI_Secondary, while ExpertRAS may stay null and is always used
        /// through "?.".
        /// </summary>
        public KfvTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, ICommandShepherd commandShepherd, ISwScope scope, IAutoTuneLogger atLogger)
        {
            m_paramCollection = paramCollection;
            m_autoTuneUtils = autoTuneUtils;
            m_scope = scope;
            m_atLogger = atLogger;
            //Optional: if present, update it
            m_paramCollection.TryGetField(ParameterKeys.EmStop_Config, "ExpertRAS", out m_expertRas);
            if (!(commandShepherd.TryGetCommand(CommandKeysEnum.RelativePositionMove) is RelativePositionMove relativePositionMove) ||
                !m_paramCollection.TryGetParam(ParameterKeys.KV_FF_Gain, out IParameter<int> kfv) ||
                !m_paramCollection.TryGetField(ParameterKeys.EmStop_Config, "EnableFineTuning", out IParamField fineTuneField) ||
                !m_paramCollection.TryGetField(ParameterKeys.EmStop_Config, "AntiHunt", out IParamField configAntiHunt) ||
                !m_paramCollection.TryGetField(ParameterKeys.EmStop_Config, "DisableNonLinearGains", out IParamField disableNonLinear) ||
                !m_paramCollection.TryGetParam(ParameterKeys.PositionErrorLimit, out IParameter<int> trackingErrLim) ||
                !m_paramCollection.TryGetParam(ParameterKeys.StepResponsePosErrLimit, out IParameter<int> stepResActive) ||
                !m_paramCollection.TryGetParam(ParameterKeys.VelLimit, out IParameter<double> velLim) ||
                !m_paramCollection.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> accLim) ||
                !m_paramCollection.TryGetParam(ParameterKeys.SettlingTime, out IParameter<double> cmdTuneDelay) ||
                !m_paramCollection.TryGetParam(ParameterKeys.Kv, out IParameter<int> kv) ||
                (!m_paramCollection.TryGetParam(ParameterKeys.KpPos, out IParameter<int> kp) && !m_paramCollection.TryGetParam(ParameterKeys.KPS, out kp)) ||
                (!m_paramCollection.TryGetParam(ParameterKeys.KI, out IParameter<int> ki) && !m_paramCollection.TryGetParam(ParameterKeys.KI_Secondary, out ki)) ||
                !m_paramCollection.TryGetParam(ParameterKeys.SampleRate, out IParameter<double> sampleRate) ||
                !m_paramCollection.TryGetBitFieldParam(ParameterKeys.CmdTuneReg, out IBitFieldParam cmdTuneReg))
            {
                throw new Exception();
            }
            m_relativeMove = relativePositionMove;
            m_kfv = kfv;
            m_fineTuneField = fineTuneField;
            m_configAntiHunt = configAntiHunt;
            m_disableNonLinear = disableNonLinear;
            m_trackingErrLim = trackingErrLim;
            m_stepResActive = stepResActive;
            m_velLim = velLim;
            m_accLim = accLim;
            m_cmdTuneDelay = cmdTuneDelay;
            m_kv = kv;
            m_kp = kp;
            m_ki = ki;
            m_sampleRate = sampleRate;
            m_cmdTuneReg = cmdTuneReg;
        }

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KfvTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        /// <summary>
        /// Saves Ki and Kfv before any change so every failure path can restore them.
        /// </summary>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            m_fineTuneField.ValueSetRequest(0);
            m_disableNonLinear.ValueSetRequest(1);
            m_configAntiHunt.ValueSetRequest(1);
            m_initKi = m_ki.Value;
            m_initKfv = m_kfv.Value;
            m_kfvState = KfvTuneState.StepResponse;
            inputs.MinorState = "STEP RESP";
            inputs.MinorStateComplete = true;
        }


        /// <summary>
        /// An alert restores only Kfv and stops the stage; an exception restores both Kfv and Ki,
        /// logs the message and rethrows it to the driver.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                if (m_autoTuneUtils.AlertPresent())
                {
                    m_kfv.ValueSetRequest(m_initKfv);
                    m_status = StateStatus.Failed;
                    m_kfvState = KfvTuneState.Idle;
                    return;
                }
                switch (m_kfvState)
                {
                    case KfvTuneState.StepResponse:
                        m_autoTuneUtils.TestPosnStep(true);
                        if (inputs.MinorStateComplete)
                        {
                            m_kfvState = KfvTuneState.Setup;
                            inputs.MinorState = "SETUP";
                        }
                        break;
                    // Setup runs once and leaves MinorStateComplete true, which makes the first
                    // TuneKfv call reset its per-test fields.
                    case KfvTuneState.Setup:
                        KfvTuneSetup(inputs);
                        m_kfvState = KfvTuneState.CoarseTuning;
                        inputs.MinorState = "COARSE";
                        inputs.MinorStateComplete = true;
                        break;
                    case KfvTuneState.CoarseTuning:
                        TuneKfv(inputs, false);
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Kfv Coarse Complete", "");
                            m_kfvState = KfvTuneState.FineTuning;
                            inputs.MinorState = "FINE";
                        }
                        break;
                    // The fine pass starts with MinorStateComplete already true from the coarse
                    // pass, so it also begins with a reset.
                    case KfvTuneState.FineTuning:
                        TuneKfv(inputs, true);
                        if (inputs.MinorStateComplete)
                        {
                            m_atLogger.LogStatus("Kfv Fine Complete", "");
                            m_status = StateStatus.Completed;
                            inputs.MinorState = "CLEANUP";
                            m_kfvState = KfvTuneState.Idle;
                        }
                        break;
                    default: // KfvTuneState.Idle
                        break;
                }
            }
            catch (Exception ex)
            {
                m_atLogger.LogStatus("Kfv Error", ex.Message);
                m_kfv.ValueSetRequest(m_initKfv);
                m_ki.ValueSetRequest(m_initKi);
                m_kfvState = KfvTuneState.Idle;
                m_status = StateStatus.Failed;
                throw ex;
            }
        }

        /// <summary>
        /// Re-enables fine tuning and restores Ki and ExpertRAS; the tuned Kfv is kept.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_ki.ValueSetRequest(m_initKi);
            m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
            m_kfvState = KfvTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_atLogger.LogStatus("Kfv Complete", "");
        }

        /// <summary>
        /// Kfv is zeroed so the coarse measurement sees the full error without this gain. The error
        /// limit is at least the larger of the step-response limit and the move distance. Setup
        /// must run after SetKfvMoveSpec, because the register value depends on the computed
        /// duration.
        /// </summary>
        private void KfvTuneSetup(Inputs inputs)
        {
            m_kfv.ValueSetRequest(0);
            SetKfvMoveSpec(inputs, 1, 0.25);
            inputs.ScopeRangeFactor = 1;
            m_trackingErrLim.ValueSetRequest((int)Math.Max(m_stepResActive.Value, inputs.FeedForwardDistLim));
            m_expertRas?.ValueSetRequest(1); // Expert RAS
            m_cmdTuneReg.ValueSetRequest(m_ffMoveDuration > 64 ? "0x4" : "0x1");
            m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking,
                256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor, 0);
        }

        /// <summary>
        /// Picks the velocity, acceleration, duration and distance of the test move. Example:
        /// velocity 100 and aggressiveness 1 give acceleration 1000 and duration 100*2000/1000*2 =
        /// 400, then distance 0.75*0.4*100 = 30 with ScaleVelAccFactor 1. With a 0 to 60 stroke the
        /// cap is 20, so duration and velocity scale by sqrt(20/30), giving about 326.6 and 81.6,
        /// and the distance becomes 20.
        /// </summary>
        private void SetKfvMoveSpec(Inputs inputs, double aggressiveness, double speedLimScaleFactor = 0.25)
        {
            m_ffVelLim = m_autoTuneUtils.SpeedMax(true, speedLimScaleFactor);
            m_ffAccLim = m_ffVelLim * aggressiveness * 10;
            // When a crossing time shorter than the settle time is known, 1.5 times it sets the
            // time scale; otherwise the settle time does, if positive. The acceleration is capped
            // so that a move of the step size fits that time.
            if (inputs.RefCrossTime > 0 && inputs.RefCrossTime * 3 / 2 < inputs.SettleTime)
            {
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor /
                    Math.Pow(inputs.RefCrossTime * 3 / 2 / (2 * 1000d), 2));
            }
            else if (inputs.SettleTime > 0)
            {
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor /
                    Math.Pow(inputs.SettleTime / (2 * 1000d), 2));
            }
            m_ffMoveDuration = m_ffVelLim * (2 * 1000d) / m_ffAccLim * 2d;
            inputs.FeedForwardDistLim = 0.75 * (m_ffMoveDuration / 1000) * m_ffVelLim; // some safety factor
            // compensate for speeds that might be clipped
            inputs.FeedForwardDistLim = inputs.FeedForwardDistLim / inputs.ScaleVelAccFactor;
            // Scaling velocity by 500/duration and distance by its square leaves the acceleration
            // unchanged while capping the duration at 500.
            if (m_ffMoveDuration > 500)
            {
                inputs.FeedForwardDistLim *= Math.Pow(500 / m_ffMoveDuration, 2);
                m_ffVelLim = m_ffVelLim * 1000 / 2 / m_ffMoveDuration;
                m_ffMoveDuration = 500;
            }
            double travelLimit = inputs.StrokeMax - inputs.StrokeMin;
            // Scaling duration and velocity by the same square root cuts the distance to a third
            // of the travel, again with the acceleration unchanged.
            if (inputs.FeedForwardDistLim > travelLimit / 3) // Maximum travel for long or short stroke is stroke direction
            {
                m_ffMoveDuration *= Math.Sqrt(travelLimit / 3 / inputs.FeedForwardDistLim);
                m_ffVelLim *= Math.Sqrt(travelLimit / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = travelLimit / 3;
            }
        }

        /// <summary>
        /// A bidirectional test makes four moves: full speed forward, full speed back, half speed
        /// forward, half speed back. The result is the two full-speed averages minus the two
        /// half-speed averages, halved. A unidirectional test makes a full-speed and then a
        /// half-speed move in the step direction. A retest returns early with m_retest set, so the
        /// next call restarts the test.
        /// </summary>
        private void TuneKfv(Inputs inputs, bool refinement)
        {
            if (inputs.MinorStateComplete || m_retest)
            {
                inputs.MinorStateComplete = false;
                m_moveSent = false;
                m_maxVal = 0;
                // Only a new coarse test returns the reduction factor to 1; retests and the fine
                // pass keep the value found so far.
                if (!m_retest && !refinement || m_moveReductionFactor < 1)
                {
                    m_moveReductionFactor = 1;
                }
                m_retest = false;
                m_moveDirPos = inputs.StepDirPositive;
                m_moveHalfVel = false;
                m_saturated = false;
                m_analyzeResults = false;
                m_tracking = 0;
                inputs.SetupTrigger = true;
                // Coarse tuning that ended with Kfv at zero skips the fine pass.
                if (refinement && m_kfv.Value == 0)
                {
                    inputs.MinorStateComplete = true;
                    return;
                }
            }
            if (!m_moveSent)
            {
                if (inputs.SetupTrigger)
                {
                    // Half speed gives velocity × 0.5 and acceleration × 0.25. With reduction
                    // factor 2 these become × 0.25 and × 0.0625, and a 400 ms move needs 400*2/0.5
                    // = 1600 ms plus the delay of capture.
                    double accelFactor = m_moveHalfVel ? 0.5 : 1;
                    m_accLim.ValueSetRequest(m_ffAccLim * Math.Pow(accelFactor / m_moveReductionFactor, 2));
                    m_velLim.ValueSetRequest(m_ffVelLim * accelFactor / m_moveReductionFactor);
                    m_rasDelaySamples = (int)(m_cmdTuneDelay.Value / m_scope.SampleTimeMs);
                    m_autoTuneUtils.StartDataAcqTask(m_ffMoveDuration * m_moveReductionFactor / accelFactor + m_cmdTuneDelay.Value, true);
                    inputs.SetupTrigger = false;
                }
                if (m_autoTuneUtils.NotReadyForNextMove())
                {
                    return;
                }
                // Ki is held at zero while the move runs and is restored once the scope has
                // answered.
                m_ki.ValueSetRequest(0);
                inputs.WaitForScope = true;
                m_autoTuneUtils.ClearLastMove();
                // Send move
                int ffDist = (int)(m_moveDirPos ? inputs.FeedForwardDistLim : -inputs.FeedForwardDistLim);
                m_atLogger.LogStatus("Relative Move", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {ffDist}");
                m_relativeMove.Execute(ffDist);
                inputs.SetupTrigger = true;
                m_moveSent = true;
            }
            if (inputs.WaitForScope)
            {
                return;
            }
            m_ki.ValueSetRequest(m_initKi);
            if (m_autoTuneUtils.ScopeData == null)
            {
                return;
            }
            m_saturated = m_saturated || m_autoTuneUtils.GetDataSaturated(m_autoTuneUtils.ScopeData);
            m_maxVal = Math.Max(m_maxVal, m_autoTuneUtils.GetMaxValue(m_autoTuneUtils.ScopeData));
            // Averages the middle half of the capture minus the settling delay at each end. For
            // example, 1000 points and 50 delay samples give bounds 300 and 700. The average is
            // then converted with ServoCntsPerCmdCnt.
            double currTracking = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, inputs.VarPtsCount / 4 + m_rasDelaySamples,
                inputs.VarPtsCount * 3 / 4 - m_rasDelaySamples) * inputs.ServoCntsPerCmdCnt;
            m_tracking += m_moveHalfVel ? -currTracking : currTracking;
            // Decides the next move or ends the test, following the move order given above.
            if (m_moveDirPos == inputs.StepDirPositive)
            {
                if (inputs.Unidirectional)
                {
                    if (m_moveHalfVel)
                    {
                        m_analyzeResults = true;
                    }
                    else
                    {
                        m_moveHalfVel = true;
                        m_moveSent = false;
                    }
                }
                else
                {
                    m_moveDirPos = !inputs.StepDirPositive;
                    m_moveSent = false;
                }
            }
            else
            {
                if (m_moveHalfVel)
                {
                    m_analyzeResults = true;
                }
                else
                {
                    m_moveDirPos = inputs.StepDirPositive;
                    m_moveSent = false;
                    m_moveHalfVel = true;
                }
            }
            if (m_analyzeResults)
            {
                // Coarse tests that saturated retest with a larger reduction factor while the
                // reduced distance still exceeds the step size and the factor is below 4.
                if (m_saturated && !refinement && inputs.FeedForwardDistLim / m_moveReductionFactor > inputs.PosnStepSize && m_moveReductionFactor < 4)
                {
                    m_retest = true;
                    m_moveReductionFactor++;
                    m_atLogger.LogStatus("Saturated", $"Reduction factor changing to {m_moveReductionFactor}");
                    return;
                }
                if (m_maxVal > 0.95 && !refinement)
                {
                    m_retest = true;
                    inputs.ScopeRangeFactor = inputs.ScopeRangeFactor * 2;
                    double scopeRange = 256.0 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor;
                    m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking,
                        scopeRange, 0);
                    m_atLogger.LogStatus("ScopeRange", $"changing to {scopeRange}");
                    return;
                }
                if (!inputs.Unidirectional)
                {
                    // Bidirectional tests summed two move pairs, so halving gives their mean.
                    m_tracking *= 0.5;
                }
                m_atLogger.LogStatus("Tracking", $"Tracking = {m_tracking:#,##0.##}");
                if (refinement)
                {
                    // Fine pass: Kfv is scaled by E/(E−t), where E is the coarse error and t the
                    // remaining error, capped at 2. For example, E=100 and t=20 give ×1.25, and
                    // t=60 gives 2.5, capped to ×2. No improvement doubles it.
                    if (m_ffTrackingErr - m_tracking <= 0)
                    {
                        m_kfv.ValueSetRequest(m_kfv.Value * 2);
                    }
                    else
                    {
                        m_kfv.ValueSetRequest((int)(Math.Min(2.0, m_ffTrackingErr / (m_ffTrackingErr - m_tracking)) *
                            m_kfv.Value));
                    }
                }
                else if (m_tracking > 0)
                {
                    // The required velocity is expressed in servo counts per sample, and the
                    // measured error times Kv·Kp over that velocity and 2^18 is added to Kfv.
                    double reqVel = m_ffVelLim * inputs.ServoCntsPerCmdCnt / inputs.ScaleVelAccFactor * (m_sampleRate.Value / 1e6) / m_moveReductionFactor;
                    m_ffTrackingErr = m_tracking;
                    m_kfv.ValueSetRequest((int)(m_kfv.Value + m_ffTrackingErr *
                        m_kv.Value * m_kp.Value / (reqVel * Math.Pow(2, 18))));
                }
                else
                {
                    // A zero or negative result clears Kfv and retests with slower moves until the
                    // factor reaches 4; after that the test completes with Kfv at zero.
                    m_kfv.ValueSetRequest(0);
                    if (m_moveReductionFactor < 4 && !refinement)
                    {
                        m_retest = true;
                        m_moveReductionFactor++;
                        m_atLogger.LogStatus("Negative", $"Reduction factor changing to {m_moveReductionFactor}");
                        return;
                    }
                }
                inputs.MinorStateComplete = true;
            }
        }

        /// <summary>
        /// PerformActions walks these stages in declared order after Idle, and returns to Idle when
        /// finished or when a failure occurs.
        /// </summary>
        private enum KfvTuneState
        {
            Idle,
            StepResponse,
            Setup,
            CoarseTuning,
            FineTuning
        }
    }
}
