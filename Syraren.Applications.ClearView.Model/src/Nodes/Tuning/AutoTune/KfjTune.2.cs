/*
 * Tunes the Kfj gain as one stage of an auto-tune sequence by running fast triangle relative moves
 * and picking the multiple of Kfa that gives the least directional tracking error in captured
 * scope data. The caller is expected to call TransitionInto once, then PerformActions repeatedly
 * as a polled step, and finally TransitionOutOf. PerformActions steps an internal state machine:
 * step response, a one-time move setup, then a coarse sweep that sets Kfj to Kfa times 0, 0.5, up
 * to 4. The Inputs object carries the minor-state flags, the scope handshakes and the move
 * distance between ticks.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    using System;
    using sFndCLIWrapper;
    using Syraren.Applications.ClearView.Model.Logging;
    using Syraren.Applications.ClearView.Model.Nodes.Commands;
    using Syraren.Applications.ClearView.Model.Nodes.Scope;
    using Syraren.Applications.ClearView.Model.Parameters;

    /// <summary>
    /// Holds its progress in fields between calls to PerformActions, so each instance runs one
    /// tuning pass at a time.
    /// </summary>
    internal class KfjTune : IAutoTuneState<Inputs, Outputs>
    {
        // Kfj State
        private enum KfjTuneState
        {
            /// <summary>
            /// Idle makes PerformActions do nothing, and it is the state left after completion,
            /// failure or an alert.
            /// </summary>
            Idle = 0,
            StepResp = 1,
            Setup = 2,
            CoarseTune = 3,
        }

        // Overall auto-tune state
        private StateStatus m_status;

        /// <summary>
        /// Read only inside PerformActions; TransitionInto moves it out of Idle only when Kfa is in
        /// range.
        /// </summary>
        private KfjTuneState m_kfjState = KfjTuneState.Idle;

        // Autotune boilerplate parameter/command/utility references
        private readonly IParamCollection m_paramCollection;
        /// <summary>
        /// Supplies speed limits, alert checks, the step test, scope acquisition and data-reduction
        /// helpers used across the tuning steps.
        /// </summary>
        private readonly AutoTuneUtilities m_autoTuneUtils;

        private readonly IAutoTuneLogger m_atLogger;

        // Parameter references
        private readonly IParamField m_fineTuneField;
        private readonly IParamField m_configAntiHunt;
        private readonly IParamField m_disableNonLinear;
        private readonly IParameter<int> m_kfa;
        private readonly IParameter<int> m_kfj;
        private readonly IParamField m_expertRas;
        private readonly IParameter<int> m_trackingErrLim;
        private readonly IParameter<int> m_stepResActive;
        private readonly IBitFieldParam m_cmdTuneReg;
        private readonly IParameter<double> m_velLim;
        private readonly IParameter<double> m_accLim;
        private readonly IParameter<double> m_cmdTuneDelay;

        // Command references
        private readonly RelativePositionMove m_relativeMove;

        // Test state values
        private double m_ffVelLim;          // Feed-forward velocity used in analysis move(s)

        private double m_ffAccLim;          // Feed-forward acceleration used in analysis move(s)

        private double m_ffMoveDuration;    // Calculated duration (ms) of analysis move(s)

        /// <summary>
        /// Cleared to request a new move and set once a move is commanded, so each move is sent
        /// only once while its scope data is pending.
        /// </summary>
        private bool m_moveSent;

        /// <summary>
        /// Direction of the current move; it starts in inputs.StepDirPositive and flips once per
        /// sweep point unless the test is unidirectional.
        /// </summary>
        private bool m_moveDirPos;

        /// <summary>
        /// Largest scope value seen since the last reset; above 0.95 on the first sweep point it
        /// doubles the scope range and reruns the sweep.
        /// </summary>
        private double m_maxVal;

        /// <summary>
        /// Set once every move for the current sweep point is captured, which starts the analysis
        /// branch.
        /// </summary>
        private bool m_analyzeResults;

        /// <summary>
        /// Sum of half peak-to-peak ranges from both halves of each capture; it is halved for a
        /// bidirectional test so both directions are averaged.
        /// </summary>
        private double m_tracking;

        /// <summary>
        /// Asks the next TuneKfj call to reset and restart the whole sweep, keeping the current
        /// move reduction factor.
        /// </summary>
        private bool m_retest;

        /// <summary>
        /// Divides velocity by this value and acceleration by its square, so a triangle move takes
        /// this many times longer; it ranges from 1 to 4.
        /// </summary>
        private int m_moveReductionFactor;

        /// <summary>
        /// Multiple of Kfa applied as Kfj for the sweep point being measured; zero means the
        /// baseline test with Kfj at zero.
        /// </summary>
        private double m_kfaFactor;

        /// <summary>
        /// Multiple of Kfa that gave the lowest tracking so far; it becomes the final Kfj
        /// multiplier.
        /// </summary>
        private double m_bestKfaFactor;

        /// <summary>
        /// Tracking level a sweep point must beat; it is seeded from the baseline at a reduced
        /// level.
        /// </summary>
        private double m_bestTracking;

        /// <summary>
        /// Once any capture in a sweep point is saturated this stays true until the next reset.
        /// </summary>
        private bool m_saturated;

        public KfjTune(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils, ICommandShepherd commandShepherd, IAutoTuneLogger atLogger)
        {
            this.m_paramCollection = paramCollection;
            this.m_autoTuneUtils = autoTuneUtils;
            this.m_atLogger = atLogger;
            // ExpertRAS is looked up outside the required set, so it may stay null; every later
            // write to it uses a null-conditional call.
            this.m_paramCollection.TryGetField(ParameterKeys.kCmdTuneReg, "ExpertRAS", out this.m_expertRas);

            // The relative move command is required; if it is null, construction fails below with
            // the other required parameters.
            var relativeMove = (RelativePositionMove)commandShepherd.TryGetCommand(CommandKeysEnum.RelativePositionMove);

            /// Param cleanup
            IParameter<int> kfa, kfj;
            IParamField fineTuneField, configAntiHunt, disableNonLinear;
            IParameter<int> trackingErrLim, stepResActive;
            IParameter<double> velLim, accLim, cmdTuneDelay;
            IBitFieldParam cmdTuneReg;

            // Each lookup is short-circuited, so the first missing parameter stops the chain and
            // construction throws without assigning any field.
            if (relativeMove != null
                && this.m_paramCollection.TryGetParam(ParameterKeys.kGainKfa, out kfa)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kGainKfj, out kfj)
                && this.m_paramCollection.TryGetField(ParameterKeys.kCmdTuneReg, "EnableFineTuning", out fineTuneField)
                && this.m_paramCollection.TryGetField(ParameterKeys.kCmdTuneReg, "AntiHunt", out configAntiHunt)
                && this.m_paramCollection.TryGetField(ParameterKeys.kCmdTuneReg, "DisableNonLinearGains", out disableNonLinear)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kTrackingErrorLimit, out trackingErrLim)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kActiveStepResponse, out stepResActive)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kVelLim, out velLim)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kAccLim, out accLim)
                && this.m_paramCollection.TryGetParam(ParameterKeys.kCmdTuneDelay, out cmdTuneDelay)
                && this.m_paramCollection.TryGetBitFieldParam(ParameterKeys.kCmdTuneCtlReg, out cmdTuneReg))
            {
                this.m_relativeMove = relativeMove;
                this.m_kfa = kfa;
                this.m_kfj = kfj;
                this.m_fineTuneField = fineTuneField;
                this.m_configAntiHunt = configAntiHunt;
                this.m_disableNonLinear = disableNonLinear;
                this.m_trackingErrLim = trackingErrLim;
                this.m_stepResActive = stepResActive;
                this.m_velLim = velLim;
                this.m_accLim = accLim;
                this.m_cmdTuneDelay = cmdTuneDelay;
                this.m_cmdTuneReg = cmdTuneReg;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Reports which major auto-tune state this object implements, so the caller can identify
        /// it.
        /// </summary>
        public AtMajorState AutoTuneState()
        {
            return AtMajorState.KfjTune;
        }

        public StateStatus Status()
        {
            return this.m_status;
        }

        /// <summary>
        /// Kfa above 300e3 scaled by the resolution gain adjustment, or Kfa at zero or below, ends
        /// the stage at once with Kfj zeroed and no moves. Otherwise fine tuning and anti-hunt are
        /// turned off and non-linear gains disabled for the test. MinorStateComplete is set so the
        /// step response state can advance.
        /// </summary>
        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // If Kfa is zero or exceeds drive limitation, then skip Kfj and return to prior state
            if (this.m_kfa.Value <= 0 || this.m_kfa.Value > 300e3 * this.m_autoTuneUtils.ResolutionGainAdj)
            {
                this.m_kfj.ValueSetRequest(0);
                this.m_status = StateStatus.Completed;
            }
            else
            {
                this.m_status = StateStatus.InProgress;
                this.m_fineTuneField.ValueSetRequest(0);
                this.m_disableNonLinear.ValueSetRequest(1);
                this.m_configAntiHunt.ValueSetRequest(0);
                this.m_kfjState = KfjTuneState.StepResp;
                inputs.MinorState = "STEP RESP";
                inputs.MinorStateComplete = true;
            }
        }

        /// <summary>
        /// Each call runs one tick of the state machine; an alert ends the stage as failed before
        /// any state work is done.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            // Generic exception handling - logs error status, restores ExpertRAS, and passes exception up the chain
            try
            {
                // Regardless of state, if an alert arises, stop what we're doing and enter a failed state
                if (this.m_autoTuneUtils.AlertPresent())
                {
                    this.m_kfjState = KfjTuneState.Idle;
                    this.m_status = StateStatus.Failed;
                    return;
                }

                switch (this.m_kfjState)
                {
                    // The step test is run with true on every tick in this state, and the state
                    // advances only when inputs.MinorStateComplete is true.
                    case KfjTuneState.StepResp:
                        this.m_autoTuneUtils.TestPosnStep(true);
                        if (inputs.MinorStateComplete)
                        {
                            this.m_kfjState = KfjTuneState.Setup;
                            inputs.MinorState = "SETUP";
                        }

                        break;
                    // Setup runs for one tick only; setting MinorStateComplete makes the first
                    // TuneKfj call reset all sweep variables.
                    case KfjTuneState.Setup:
                        this.KfjTuneSetup(inputs);
                        this.m_kfjState = KfjTuneState.CoarseTune;
                        inputs.MinorState = "COARSE";
                        inputs.MinorStateComplete = true;
                        break;
                    // TuneKfj sets MinorStateComplete only after the last sweep point, when Kfj
                    // has been written with the best multiplier.
                    case KfjTuneState.CoarseTune:
                        this.TuneKfj(inputs);
                        if (inputs.MinorStateComplete)
                        {
                            this.m_atLogger.LogStatus("Kfj Coarse Complete", "");
                            this.m_kfjState = KfjTuneState.Idle;
                            this.m_status = StateStatus.Completed;
                            inputs.MinorState = "CLEANUP";
                        }

                        break;
                    case KfjTuneState.Idle:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Undoes the register changes from TransitionInto and KfjTuneSetup before
                // rethrowing, so the drive does not keep the test settings; unlike
                // TransitionOutOf, the tune control register is not rewritten.
                this.m_atLogger.LogStatus("Kfj Error", e.Message);
                this.m_fineTuneField.ValueSetRequest(1);
                this.m_disableNonLinear.ValueSetRequest(0);
                this.m_configAntiHunt.ValueSetRequest(1);
                this.m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
                this.m_kfjState = KfjTuneState.Idle;
                this.m_status = StateStatus.Failed;
                throw e;
            }
        }

        /// <summary>
        /// Restores fine tuning, linear gains, anti-hunt and the initial ExpertRAS value, and
        /// writes 0x4 to the tune control register after Setup wrote 0x1.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            this.m_fineTuneField.ValueSetRequest(1);
            this.m_disableNonLinear.ValueSetRequest(0);
            this.m_configAntiHunt.ValueSetRequest(1);
            this.m_cmdTuneReg.ValueSetRequest("0x4");
            this.m_expertRas?.ValueSetRequest(inputs.InitExpertRas);
            this.m_kfjState = KfjTuneState.Idle;
            inputs.MinorState = "IDLE";
            this.m_atLogger.LogStatus("Kfj Complete", "");
        }

        /// <summary>
        /// The move spec must be computed first, because the tracking error limit uses the
        /// FeedForwardDistLim it produces; the limit is the larger of that distance and the active
        /// step response value.
        /// </summary>
        private void KfjTuneSetup(Inputs inputs)
        {
            this.m_kfj.ValueSetRequest(0);
            this.SetKfjMoveSpec(inputs, 10);
            inputs.ScopeRangeFactor = 1;
            this.m_trackingErrLim.ValueSetRequest((int)Math.Max((double)this.m_stepResActive.Value, inputs.FeedForwardDistLim));
            this.m_expertRas?.ValueSetRequest(1);
            this.m_cmdTuneReg.ValueSetRequest("0x1");
            // Scope range is 256 divided by servo counts per command count, times the range
            // factor, which is reset to 1 just above.
            this.m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking, 256d / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor, 0d);
        }

        /// <summary>
        /// Derives velocity, acceleration, duration and distance for the triangle test move and
        /// writes the distance to inputs. Example with aggressiveness 10: acceleration starts at
        /// 100 times velocity, so duration is 4000*V/(100*V) = 40 ms and distance 0.75*0.04*V =
        /// 0.03*V before scaling.
        /// </summary>
        private void SetKfjMoveSpec(Inputs inputs, double aggressiveness, double speedLimScaleFactor = 0.25)
        {
            this.m_ffVelLim = this.m_autoTuneUtils.SpeedMax(true, speedLimScaleFactor);  // Get max velocity allowed by motor and mechanical limitations, with a safety factor applied
            this.m_ffAccLim = this.m_ffVelLim * aggressiveness * 10;  // Set initial aggressiveness of move

            // Limit acceleration based on square wave settling time from configuration script
            if (inputs.RefCrossTime > 0 && inputs.RefCrossTime * 3 / 2 < inputs.SettleTime)
            {
                // Ramped square wave - see FFGenerator.cpp; 0.75*Amp/CrossTime2 calculates initial slope, later generated waypoint 2x the initial slope as ramp kicks in
                this.m_ffAccLim = Math.Min(this.m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow(inputs.RefCrossTime * 3 / 2 / 2000, 2)); // Initial FF Acc limit estimate to complete ramp in ~ 1.5*(RefCrossover time)
            }
            else if (inputs.SettleTime > 0)
            {
                // Here acceleration is capped so the step fits in half the settle time; with
                // neither time positive the velocity-based acceleration stays.
                var testTime = inputs.SettleTime / 1000;
                this.m_ffAccLim = Math.Min(this.m_ffAccLim, Math.Abs(inputs.PosnStepSize) * inputs.ScaleVelAccFactor / Math.Pow(testTime / 2, 2));  // Initial FF Acc limit estimate based on SettleTime
            }

            // Calculate Move Time - Triangle Move
            this.m_ffMoveDuration = this.m_ffVelLim * 2000 / this.m_ffAccLim * 2;

            inputs.FeedForwardDistLim = 0.75 * (this.m_ffMoveDuration / 1000) * this.m_ffVelLim;  // Estimated distance of analysis move
            inputs.FeedForwardDistLim = inputs.FeedForwardDistLim / inputs.ScaleVelAccFactor;  // Scale distance by PosnStepSize scaling factor
            // Scales the move to 500 ms. Example: a 1000 ms move has its distance multiplied by
            // 0.25 and its velocity by 0.5.
            if (this.m_ffMoveDuration > 0.5e3)
            {
                // If move is longer than a half-second limit move to 0.5s, adjust distance accordingly
                inputs.FeedForwardDistLim = inputs.FeedForwardDistLim * Math.Pow((0.5e3 / this.m_ffMoveDuration), 2);
                this.m_ffVelLim = this.m_ffVelLim * 1e3 / 2 / this.m_ffMoveDuration;
                this.m_ffMoveDuration = 0.5e3;
            }

            // Keeps the move within a third of the stroke range; duration and velocity shrink by
            // the square root of the distance ratio, so acceleration stays the same.
            var maxStep = inputs.StrokeMax - inputs.StrokeMin;
            if (inputs.FeedForwardDistLim > maxStep / 3)
            {
                this.m_ffMoveDuration = this.m_ffMoveDuration * Math.Sqrt(maxStep / 3 / inputs.FeedForwardDistLim);
                this.m_ffVelLim = this.m_ffVelLim * Math.Sqrt(maxStep / 3 / inputs.FeedForwardDistLim);
                inputs.FeedForwardDistLim = maxStep / 3;
            }

            return;
        }

        /// <summary>
        /// Called once per tick in the coarse state and returns early while waiting; each sweep
        /// point needs one move, or two when the test is bidirectional.
        /// </summary>
        private void TuneKfj(Inputs inputs)
        {
            // The first call after Setup, or a retest, zeroes Kfj and restarts the sweep from Kfa
            // factor 0.
            if (inputs.MinorStateComplete || this.m_retest)
            {
                inputs.MinorStateComplete = false;
                this.m_moveSent = false;
                this.m_saturated = false;
                this.m_maxVal = 0;
                if (!this.m_retest)
                {
                    this.m_moveReductionFactor = 1;
                }

                this.m_retest = false;
                this.m_moveDirPos = inputs.StepDirPositive;
                this.m_analyzeResults = false;
                this.m_tracking = 0;
                this.m_kfaFactor = 0;
                this.m_bestKfaFactor = 0;
                this.m_bestTracking = 0;
                this.m_kfj.ValueSetRequest(0);
            }

            // Scope acquisition starts only when SetupTrigger is set; it is set after each move,
            // so the next move's capture is armed before that move is sent.
            if (!this.m_moveSent)
            {
                if (inputs.SetupTrigger)
                {
                    // The capture window stretches with the reduction factor, as the move itself
                    // takes that many times longer, and adds the command tune delay.
                    var scopeDuration = (this.m_ffMoveDuration * this.m_moveReductionFactor) + this.m_cmdTuneDelay.Value;
                    this.m_autoTuneUtils.StartDataAcqTask(scopeDuration, true);
                    inputs.SetupTrigger = false;
                }

                if (this.m_autoTuneUtils.NotReadyForNextMove())
                {
                    return;
                }

                // Set axis to fairly aggressive profile
                this.m_accLim.ValueSetRequest(this.m_ffAccLim / (Math.Pow(this.m_moveReductionFactor, 2)));
                this.m_velLim.ValueSetRequest(this.m_ffVelLim / this.m_moveReductionFactor);
                // Then command a triangle move
                inputs.WaitForScope = true;

                this.m_autoTuneUtils.ClearLastMove();

                // Distance is truncated to whole counts and signed by the current move direction.
                var dist = this.m_moveDirPos ? (int)inputs.FeedForwardDistLim : (int)-inputs.FeedForwardDistLim;
                this.m_atLogger.LogStatus("Relative Move", string.Format("Vel: {0}\tAccel: {1}\tDist: {2}", this.m_velLim.Value, this.m_accLim.Value, dist));
                this.m_relativeMove.Execute(dist);

                inputs.SetupTrigger = true;
                this.m_moveSent = true;
            }

            // WaitForScope stays set from the move above until cleared outside this method; until
            // then and until scope data exists, the tick ends here.
            if (inputs.WaitForScope)
            {
                return;
            }

            if (this.m_autoTuneUtils.ScopeData == null)
            {
                return;
            }

            // Saturation and peak are accumulated across the moves of a sweep point.
            this.m_saturated = this.m_saturated || this.m_autoTuneUtils.GetDataSaturated(this.m_autoTuneUtils.ScopeData);

            // Capture max position shown in graph
            this.m_maxVal = Math.Max(this.m_maxVal, this.m_autoTuneUtils.GetMaxValue(this.m_autoTuneUtils.ScopeData));

            // Find tracking magnitude
            this.m_tracking += (this.m_autoTuneUtils.GetValueRange(this.m_autoTuneUtils.ScopeData, 0, inputs.VarPtsCount / 2) / 2d);
            // Each half of the captured points adds half its value range, so a capture adds the
            // mean of its two halves' peak-to-peak ranges.
            this.m_tracking += (this.m_autoTuneUtils.GetValueRange(this.m_autoTuneUtils.ScopeData, inputs.VarPtsCount / 2, inputs.VarPtsCount) / 2d);

            // After the move in the step direction a bidirectional test sends a reverse move, and
            // analysis waits for the second capture.
            if (this.m_moveDirPos == inputs.StepDirPositive)
            {
                if (inputs.Unidirectional)
                {
                    this.m_analyzeResults = true;
                }
                else
                {
                    this.m_moveDirPos = !inputs.StepDirPositive;
                    this.m_moveSent = false;
                }
            }
            else
            {
                this.m_analyzeResults = true;
            }

            if (this.m_analyzeResults)
            {
                // If move is saturated, we must trim down the move size and retry; looking for mag in graph like 0.25 (approx)
                if (this.m_saturated && inputs.FeedForwardDistLim / this.m_moveReductionFactor > inputs.PosnStepSize && this.m_moveReductionFactor < 4)
                {
                    this.m_retest = true;
                    this.m_moveReductionFactor++;
                    this.m_atLogger.LogStatus("Saturated", string.Format("Reduction factor changing to {0}", this.m_moveReductionFactor));
                    return; // Move to next iteration
                }

                // If graph magnitude exceeds 0.95 after the first move we need to change the scale and retry;
                // this makes analysis easier since we're nearly maxing the graph limit; changes magnitude to 0.5 --> 0.25
                if (this.m_maxVal > 0.95 && this.m_kfaFactor == 0d)
                {
                    this.m_retest = true;
                    inputs.ScopeRangeFactor *= 2;
                    var scopeRange = 256d / inputs.ServoCntsPerCmdCnt * inputs.ScopeRangeFactor;
                    this.m_autoTuneUtils.ChangeMonState(ScopeVariablesEnum.DirectionalTracking, scopeRange, 0d);
                    this.m_atLogger.LogStatus("ScopeRange", string.Format("ScopeRange changing to {0}", scopeRange));
                    return; // Move to next iteration
                }

                if (!inputs.Unidirectional)
                {
                    this.m_tracking = this.m_tracking / 2;
                }

                this.m_atLogger.LogStatus("Tracking", string.Format("Pk-Pk Tracking = {0:#,##0.##}", this.m_tracking * inputs.ServoCntsPerCmdCnt));

                // The baseline always becomes the best at factor zero; later points replace it
                // only with strictly lower tracking.
                if (this.m_kfaFactor == 0d || this.m_tracking < this.m_bestTracking)
                {
                    this.m_bestKfaFactor = this.m_kfaFactor;
                    if (this.m_kfaFactor == 0d)
                    {
                        // This was the first iteration of kfj testing, therefore we need to bring it down to some
                        // Degree below the untuned tracking level of 4 counts (4 relative) or 0.8*TrackingBelowUpperBoundary (whichever is smaller)
                        this.m_tracking = Math.Min(this.m_tracking - 4 / inputs.ServoCntsPerCmdCnt, this.m_tracking * 0.8);
                    }

                    this.m_bestTracking = this.m_tracking;
                }

                // Factors 0 to 4 in steps of 0.5 give nine sweep points; moving past 4 ends the
                // sweep.
                this.m_kfaFactor += 0.5;
                if (this.m_kfaFactor > 4)
                {
                    // Example: Kfa 1000 with best factor 1.5 writes Kfj 1500, truncated to an
                    // integer.
                    this.m_kfj.ValueSetRequest((int)(this.m_kfa.Value * this.m_bestKfaFactor));
                    inputs.MinorStateComplete = true;
                }
                else
                {
                    this.m_moveSent = false;
                    this.m_moveDirPos = inputs.StepDirPositive;
                    this.m_tracking = 0;
                    this.m_analyzeResults = false;
                    // The next factor is applied to Kfj before its move is sent on the next tick.
                    this.m_kfj.ValueSetRequest((int)(this.m_kfa.Value * this.m_kfaFactor));
                }
            }
        }
    }
}
