/*
 * Tunes the acceleration feed-forward gain held in m_kfa by driving a small state machine from
 * repeated PerformActions calls: a step-response check, a setup pass that sizes a test move, a
 * coarse pass and a fine pass. Each pass issues one relative move, or two opposite moves if the
 * test is not unidirectional, while the scope captures directional tracking. It then averages the
 * tracking error from the two halves of the capture and corrects the gain from that error. The
 * constructor must find every required parameter or it throws. TransitionInto must run before
 * PerformActions, and TransitionOutOf puts back the gains and settings that tuning changed.
 */
using sFnd = sFndCLIWrapper;
using System;
using System.Linq;
using Syraren.Utilities.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;


namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// Holds the tuning flow between calls in m_kfaState and the per-pass measurement fields below,
    /// so one instance runs one tuning sequence at a time.
    /// </summary>
    internal class KfaTune : IAutoTuneState<Inputs, Outputs>, IDisposable
    {
        StateStatus m_status;
        KfaTuneState m_kfaState;
        readonly IParameterTable m_paramTable;

        readonly INodeCommand<int> m_relativeMove;
        readonly AutoTuneUtilities m_autoTuneUtils;
        readonly ISwScope m_scope;
        readonly AutoTuneLogger m_atLogger;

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
        /// Kfa and Ki as they were on entry, read in TransitionInto so that failure paths and
        /// TransitionOutOf can write them back.
        /// </summary>
        int m_initKfa;
        int m_initKi;
        double m_ffVelLim;
        /// <summary>
        /// Velocity, acceleration and duration of the test move, computed by SetKfaMoveSpec before
        /// any scaling by the move reduction factor.
        /// </summary>
        double m_ffAccLim;
        double m_ffMoveDuration;

        bool m_moveSent;
        bool m_moveDirPos;
        /// <summary>
        /// Delay from m_cmdTuneDelay expressed in scope samples, used to trim the averaging windows
        /// in TuneKfa.
        /// </summary>
        int m_rasDelaySamples;
        bool m_saturated;
        double m_maxVal;
        bool m_analyzeResults;
        double m_tracking;

        /// <summary>
        /// Set when a pass must run again with a larger reduction factor or scope range; it makes
        /// TuneKfa reinitialise even though MinorStateComplete is still false.
        /// </summary>
        bool m_retest;
        /// <summary>
        /// Divides velocity by this factor and acceleration by its square, so the move keeps the
        /// same distance but lasts longer; for example, 2 gives half the velocity and a quarter of
        /// the acceleration.
        /// </summary>
        int m_moveReductionFactor;
        /// <summary>
        /// Tracking error measured by the coarse pass with Kfa at 0; the fine pass compares its own
        /// residual error against this value.
        /// </summary>
        double m_ffTrackingErr;

        bool m_disposed;

        public KfaTune(IParameterTable paramTable, AutoTuneUtilities autoTuneUtils, ICommandFactory commandFactory, ISwScope scope, AutoTuneLogger atLogger)
        {
            m_paramTable = paramTable;
            m_autoTuneUtils = autoTuneUtils;
            m_scope = scope;
            m_atLogger = atLogger;

            // These two fields are optional and may stay null, which is why later writes to them
            // use ?.; everything in the condition below is required.
            m_paramTable.TryGetField(sFnd.ParameterKeys.ConfigTune, "ExpertRAS", out m_expertRas);
            m_paramTable.TryGetField(sFnd.ParameterKeys.ConfigHardware, "VRSEnable", out m_vrsEnable);

            // All lookups must succeed or the constructor throws. The Kp and Ki entries each
            // accept either of two parameter keys.
            var tempRelativeMove = commandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);
            if ((tempRelativeMove != null) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.Kfa, out IParameter<int> tempKfa) &&
                m_paramTable.TryGetField(sFnd.ParameterKeys.ConfigTune, "EnableFineTuning", out IParamField tempFineTune) &&
                m_paramTable.TryGetField(sFnd.ParameterKeys.ConfigTune, "AntiHunt", out IParamField tempAH) &&
                m_paramTable.TryGetField(sFnd.ParameterKeys.ConfigTune, "DisableNonLinearGains", out IParamField tempDNLG) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.TrackingErrorLimit, out IParameter<int> tempTrckngLim) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.StepResActive, out IParameter<int> tempStepResActive) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.VelocityLimit, out IParameter<double> tempMaxVelocity) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.AccelLimit, out IParameter<double> tempMaxAccel) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.CmdTuneDelay, out IParameter<double> tempTuneDelay) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.EstopDecel, out IParameter<double> tempEStopDecel) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.Kv, out IParameter<int> tempKv) &&
                (m_paramTable.TryGetParam(sFnd.ParameterKeys.Kp, out IParameter<int> tempKp) || m_paramTable.TryGetParam(sFnd.ParameterKeys.KpOut, out tempKp)) &&
                (m_paramTable.TryGetParam(sFnd.ParameterKeys.Ki, out IParameter<int> tempKi) || m_paramTable.TryGetParam(sFnd.ParameterKeys.KiOut, out tempKi)) &&
                m_paramTable.TryGetParam(sFnd.ParameterKeys.SampleRate, out IParameter<double> tempSampleRate) &&
                m_paramTable.TryGetBitFieldParam(sFnd.ParameterKeys.CmdTuneRegister, out IBitFieldParam tempCmdTuneReg))
            {
                m_relativeMove = tempRelativeMove;
                m_kfa = tempKfa;
                m_fineTuneField = tempFineTune;
                m_configAntiHunt = tempAH;
                m_disableNonLinear = tempDNLG;
                m_trackingErrLim = tempTrckngLim;
                m_stepResActive = tempStepResActive;
                m_velLim = tempMaxVelocity;
                m_accLim = tempMaxAccel;
                m_cmdTuneDelay = tempTuneDelay;
                m_eStopDecel = tempEStopDecel;
                m_kv = tempKv;
                m_kp = tempKp;
                m_ki = tempKi;
                m_sampleRate = tempSampleRate;
                m_cmdTuneReg = tempCmdTuneReg;
            }
            else
            {
                tempRelativeMove?.Dispose();
                throw new InvalidOperationException("Error initializing AutoTune - KfaTune: Node Parameter or Command missing.");
            }
        }

        #region IAutoTuneState Implementation
        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KfaTune;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        /// <summary>
        /// Sets fine tuning off, anti-hunt on and nonlinear gains off for the test moves. It then
        /// saves the gains and starts at StepResponse.
        /// </summary>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // prepare
            m_fineTuneField.ValueSetRequest(0);
            m_configAntiHunt.ValueSetRequest(1); // enables AntiHunt control
            m_disableNonLinear.ValueSetRequest(1); // disables nonlinear gains

            // save for abort
            m_initKi = m_ki.Value;
            m_initKfa = m_kfa.Value;

            // set state flow
            inputs.MinorStateComplete = true;
            m_kfaState = KfaTuneState.StepResponse;
            inputs.MinorState = "STEP RESP";
            m_status = StateStatus.InProgress;
        }

        /// <summary>
        /// Called repeatedly by the state driver. Each call advances at most one minor state, and
        /// coarse and fine tuning take several calls because they wait for moves and scope data.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            try
            {
                // Checked before any other work on every call, so an alert during a move ends
                // tuning with Kfa restored.
                if (m_autoTuneUtils.AlertPresent())
                {
                    TekLogger.LogError("Shutdown while tuning Kfa");
                    m_kfa.ValueSetRequest(m_initKfa);
                    m_status = StateStatus.Failed;
                    m_kfaState = KfaTuneState.Idle;
                    return;
                }

                // A gain already at the parameter's maximum fails the state rather than letting
                // further passes push it higher.
                if (m_kfa.Value >= m_kfa.MaxValue)
                {
                    TekLogger.LogError("Max Tuning Value");
                    m_kfa.ValueSetRequest(m_initKfa);
                    m_kfaState = KfaTuneState.Idle;
                    m_status = StateStatus.Failed;
                    return;
                }

                switch (m_kfaState)
                {
                    case KfaTuneState.StepResponse:
                        {
                            m_autoTuneUtils.TestPosnStep(true);
                            if (inputs.MinorStateComplete)
                            {
                                m_kfaState = KfaTuneState.Setup;
                                inputs.MinorState = "SETUP";
                            }
                        }
                        break;
                    case KfaTuneState.Setup:
                        {
                            KfaTuneSetup(inputs);
                            m_kfaState = KfaTuneState.CoarseTuning;
                            inputs.MinorState = "COARSE";
                            // Marking the minor state complete makes the first TuneKfa call of the
                            // coarse pass run its initialisation block.
                            inputs.MinorStateComplete = true;
                        }
                        break;
                    case KfaTuneState.CoarseTuning:
                        {
                            TuneKfa(inputs);
                            if (inputs.MinorStateComplete)
                            {
                                m_atLogger.LogStatus("Kfa Coarse Complete", "");
                                m_kfaState = KfaTuneState.FineTuning;
                                inputs.MinorState = "FINE";
                            }
                        }
                        break;
                    case KfaTuneState.FineTuning:
                        {
                            TuneKfa(inputs, true);
                            if (inputs.MinorStateComplete)
                            {
                                m_atLogger.LogStatus("Kfa Fine Complete", "");
                                m_status = StateStatus.Completed;
                                inputs.MinorState = "CLEANUP";
                                m_kfaState = KfaTuneState.Idle;
                            }
                        }
                        break;
                    case KfaTuneState.Idle:
                        break;
                }
            }
            catch (Exception ex)
            {
                m_atLogger.LogStatus("Kfa Error", ex.Message);
                TekLogger.LogError(ex);
                m_kfa.ValueSetRequest(m_initKfa);
                m_ki.ValueSetRequest(m_initKi);
                m_kfaState = KfaTuneState.Idle;
                m_status = StateStatus.Failed;
                throw;
            }
        }

        /// <summary>
        /// Undoes the settings changed for tuning and returns Ki and ExpertRAS to their saved
        /// values. Kfa keeps its tuned value.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            m_fineTuneField.ValueSetRequest(1);
            m_disableNonLinear.ValueSetRequest(0);
            m_ki.ValueSetRequest(m_initKi);
            m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
            m_kfaState = KfaTuneState.Idle;
            inputs.MinorState = "IDLE";
            m_atLogger.LogStatus("Kfa Complete", "");
        }

        #region Helper Functions
        /// <summary>
        /// Starts from Kfa 0 so the coarse pass measures the tracking error with no acceleration
        /// feed-forward.
        /// </summary>
        void KfaTuneSetup(Inputs inputs)
        {
            m_kfa.ValueSetRequest(0);
            m_vrsEnable?.ValueSetRequest(1);

            SetKfaMoveSpec(inputs, 1);

            // initial data capture setup for tuning
            inputs.ScopeRangeFactor = 1;
            // Uses whichever is larger, the step-response active time or the feed-forward distance
            // just computed by SetKfaMoveSpec, so this call must stay after it.
            m_trackingErrLim.ValueSetRequest((int)Math.Max(m_stepResActive.Value, inputs.FeedForwardDistLim));
            m_expertRas?.ValueSetRequest(1);
            // The command-tuning register value depends on whether the move duration exceeds 64.
            m_cmdTuneReg.ValueSetRequest(m_ffMoveDuration > 64 ? new byte[] { 4 } : new byte[] { 1 });
            // Scope range is 256 / ServoCntsPerCmdCnt × ScopeRangeFactor; for example, 4 servo
            // counts per command count and factor 1 give 64.
            m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking, 256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor, 0);
        }

        /// <summary>
        /// Derives a triangular test move from a velocity limit. For example, V = 100 and
        /// aggressiveness 1 give acceleration 1000, duration 100 × 2000 / 1000 = 200, and distance
        /// 0.5 × 0.2 × 100 = 10 before dividing by ScaleVelAccFactor.
        /// </summary>
        void SetKfaMoveSpec(Inputs inputs, double aggressiveness)
        {
            m_ffVelLim = m_autoTuneUtils.SpeedMax(0.25);
            m_ffAccLim = m_ffVelLim * aggressiveness * 10;

            // Caps acceleration so the step distance fits in a time of 1.5 × RefCrossTime, or
            // SettleTime when that is not shorter. For example, RefCrossTime 20 with SettleTime 40
            // gives t = 30 / 2000, and step size 10 allows about 44,444, so 1000 stands.
            if (inputs.RefCrossTime > 0 && inputs.RefCrossTime * 3 / 2 < inputs.SettleTime)
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow(inputs.RefCrossTime * 3 / 2 / 2000, 2));
            else if (inputs.SettleTime > 0)
                m_ffAccLim = Math.Min(m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow(inputs.SettleTime / 2000, 2));

            m_ffMoveDuration = m_ffVelLim * 2000 / m_ffAccLim;
            inputs.FeedForwardDistLim = 0.5 * (m_ffMoveDuration / 1000) * m_ffVelLim;
            inputs.FeedForwardDistLim /= inputs.ScaleVelAccFactor;

            double strokeWidth = inputs.StrokeMax - inputs.StrokeMin;
            // Limits the move to a third of the stroke. Distance goes as duration squared, so the
            // duration shrinks by the square root; for example, distance 10 on a stroke of 15
            // becomes 5 and duration 200 becomes about 141.
            if (inputs.FeedForwardDistLim > strokeWidth / 3)
            {
                m_ffMoveDuration *= Math.Sqrt(strokeWidth / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = strokeWidth / 3;
            }
            // Caps the duration at 1000 and scales the distance by the square of the same ratio,
            // which keeps acceleration unchanged.
            if (m_ffMoveDuration > 1000)
            {
                inputs.FeedForwardDistLim *= Math.Pow(1000 / m_ffMoveDuration, 2);
                m_ffMoveDuration = 1000;
            }
        }

        /// <summary>
        /// Handles one pass, coarse or fine, across several calls. It sends the moves, waits for
        /// scope data, accumulates the tracking error and, once all moves are in, updates Kfa or
        /// asks for a retest.
        /// </summary>
        void TuneKfa(Inputs inputs, bool refinement = false)
        {
            if (inputs.MinorStateComplete || m_retest)
            {
                inputs.MinorStateComplete = false;
                m_tracking = 0;
                m_maxVal = 0;
                // A fresh coarse pass resets the reduction factor. Retests and the fine pass keep
                // the factor the coarse pass ended with, so fine tuning repeats the same move.
                if ((!m_retest && !refinement) || m_moveReductionFactor < 1)
                    m_moveReductionFactor = 1;
                m_retest = false;
                m_saturated = false;
                m_moveSent = false;
                m_moveDirPos = inputs.StepDirPositive;
                m_analyzeResults = false;
                m_rasDelaySamples = (int)(m_cmdTuneDelay.Value / m_scope.SampleTimeMs);

                inputs.SetupTrigger = true;
                m_accLim.ValueSetRequest(m_ffAccLim / Math.Pow(m_moveReductionFactor, 2));
                m_velLim.ValueSetRequest(m_ffVelLim / m_moveReductionFactor);
                // The e-stop deceleration follows the acceleration just requested for the test
                // move.
                m_eStopDecel.ValueSetRequest(m_accLim.Value);
                // A fine pass cannot scale a zero gain, so it finishes at once.
                if (refinement && (m_kfa.Value == 0))
                {
                    inputs.MinorStateComplete = true;
                    return;
                }
            }

            if (!m_moveSent)
            {
                if (inputs.SetupTrigger)
                {
                    // The capture length covers the stretched move plus the command delay; for
                    // example, duration 200, factor 2 and delay 10 give 410.
                    m_autoTuneUtils.StartDataAcqTask(m_ffMoveDuration * m_moveReductionFactor + m_cmdTuneDelay.Value, true);
                    inputs.SetupTrigger = false;
                }

                // Returns and retries on a later call until the previous move and capture allow a
                // new move.
                if (m_autoTuneUtils.NotReadyForNextMove())
                    return;

                // Ki is held at 0 only while the move runs and is restored once the scope data is
                // in.
                m_ki.ValueSetRequest(0);
                inputs.WaitForScope = true; // set before command issued for rare case where this program makes it execute before NotReadyForNextMove() returns false

                m_autoTuneUtils.ClearLastMove();
                // The first move goes in the step direction, and the second, if any, goes the
                // opposite way.
                int ffSteppingDist = (int)(m_moveDirPos ? inputs.FeedForwardDistLim : -inputs.FeedForwardDistLim);
                m_atLogger.LogStatus("Relative Move", $"Vel: {m_velLim.Value}\tAccel: {m_accLim.Value}\tDist: {ffSteppingDist}");
                m_relativeMove.Execute(ffSteppingDist);

                // Re-arming the trigger makes the next move, if one is needed, start its own
                // capture.
                inputs.SetupTrigger = true;
                m_moveSent = true;
            }

            if (inputs.WaitForScope)
                return;
            m_ki.ValueSetRequest(m_initKi);

            if (m_autoTuneUtils.ScopeData == null)
                return;

            // Saturation and the peak value accumulate over both moves of a pass, so either move
            // can trigger a retest.
            m_saturated = (m_saturated || AutoTuneUtilities.GetDataSaturated(m_autoTuneUtils.ScopeData));
            m_maxVal = Math.Max(m_maxVal, AutoTuneUtilities.GetMaxValue(m_autoTuneUtils.ScopeData));
            // Compares the average over the first half with the average over the second half, each
            // trimmed by the delay. For example, with 1000 points and a delay of 20, the first
            // window starts at 20 and the second at 510.
            var avg1 = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, m_rasDelaySamples, (inputs.VarPtsCount) / 2 - m_rasDelaySamples / 2) * inputs.ServoCntsPerCmdCnt;
            var avg2 = m_autoTuneUtils.GetDataAverage(m_autoTuneUtils.ScopeData, (inputs.VarPtsCount) / 2 + m_rasDelaySamples / 2, (inputs.VarPtsCount) - m_rasDelaySamples) * inputs.ServoCntsPerCmdCnt;
            m_tracking += (avg1 - avg2) / 2;

            // After the step-direction move, a bidirectional test sends the opposite move next;
            // analysis waits until the return move's data has been added.
            if (m_moveDirPos == inputs.StepDirPositive)
            {
                if (inputs.Unidirectional)
                    m_analyzeResults = true;
                else
                {
                    m_moveDirPos = !inputs.StepDirPositive;
                    m_moveSent = false;
                }
            }
            else
                m_analyzeResults = true;

            if (m_analyzeResults)
            {
                // A saturated coarse capture is retried with a slower move, up to a factor of 4;
                // after that the result is used as is.
                if (m_saturated && !refinement && m_moveReductionFactor < 4)
                {
                    m_retest = true;
                    m_moveReductionFactor++;
                    m_atLogger.LogStatus("Saturated", $"Reduction factor changing to {m_moveReductionFactor}");
                    return;
                }

                // A coarse capture near the top of the scope range doubles the range and repeats
                // the pass at the same move speed.
                if (m_maxVal > .95 && !refinement)
                {
                    m_retest = true;
                    inputs.ScopeRangeFactor *= 2;
                    double newRange = 256 / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor;
                    m_autoTuneUtils.ChangeMonState(ScopeVariable.DirectionalTracking, newRange, 0);
                    m_atLogger.LogStatus("ScopeRange", $"ScopeRange changing to {newRange}");
                    return;
                }

                // With two moves the sum of both errors becomes their mean.
                if (!inputs.Unidirectional)
                    m_tracking /= 2;

                m_atLogger.LogStatus("Tracking", $"Tracking = {m_tracking:#,##0.##}");
                if (refinement)
                {
                    // A residual that has not fallen below the coarse error doubles the gain.
                    // Otherwise the gain scales by E / (E − t), capped at 2; for example, E = 100
                    // and t = 20 give ×1.25, while t = 60 gives 2.5, capped to ×2.
                    if ((m_ffTrackingErr - m_tracking) <= 0)
                    {
                        var newKfa = 2.0 * m_kfa.Value;
                        // Clamping before the int cast keeps the requested value inside int range.
                        newKfa = Math.Clamp(newKfa, int.MinValue, int.MaxValue);
                        m_kfa.ValueSetRequest((int)newKfa);
                    }
                    else
                    {
                        var newKfa = Math.Min(2, m_ffTrackingErr / (m_ffTrackingErr - m_tracking)) * m_kfa.Value;
                        newKfa = Math.Clamp(newKfa, int.MinValue, int.MaxValue);
                        m_kfa.ValueSetRequest((int)newKfa);
                    }
                }
                else if (m_tracking > 0)
                {
                    // Converts the test acceleration to servo counts and the sample period, and
                    // includes the reduction factor squared because the measured move used the
                    // reduced acceleration.
                    double ffAccLimctsus = m_ffAccLim * inputs.ServoCntsPerCmdCnt / inputs.ScaleVelAccFactor / Math.Pow(m_moveReductionFactor, 2) * (Math.Pow(m_sampleRate.Value / 1e6, 2)); // convert units to servo ct and us
                    m_ffTrackingErr = m_tracking;
                    // Adds to the current gain, which the setup pass has set to 0, a correction
                    // proportional to the measured error over the acceleration, using a 2^24
                    // scale.
                    double newKfa = m_kfa.Value + (m_ffTrackingErr * m_kv.Value * m_kp.Value / (ffAccLimctsus * Math.Pow(2, 24)));
                    newKfa = Math.Clamp(newKfa, int.MinValue, int.MaxValue);
                    m_kfa.ValueSetRequest((int)newKfa);
                }
                else
                {
                    // A non-positive coarse error sets the gain to 0 and retries with slower moves
                    // up to factor 4; at the limit the pass completes with Kfa at 0, so the fine
                    // pass then ends at once.
                    m_kfa.ValueSetRequest(0);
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
        #endregion
        #endregion
        /// <summary>
        /// Standard dispose pattern. The flag makes repeat calls do nothing, and only the relative
        /// move command is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose member variables here
                    m_relativeMove.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Normal order is StepResponse, Setup, CoarseTuning, FineTuning, then Idle. Failures also
        /// go to Idle, where PerformActions does nothing.
        /// </summary>
        enum KfaTuneState
        {
            Idle,
            StepResponse,
            Setup,
            CoarseTuning,
            FineTuning,
        }
    }
}
