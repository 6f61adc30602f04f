/*
 * Prepares a servo node for auto-tuning as the first state of a tune, then moves the axis to a
 * starting position. The constructor looks up every command and parameter it needs and throws if
 * any is missing. TransitionInto runs once: it resets the shared inputs, caps torque, velocity and
 * acceleration limits, picks the step size and direction, and works out the home and optional
 * offset positions. It ends by syncing position when needed and issuing the enable request.
 * PerformActions is then polled repeatedly, sending at most one move per call (offset first, then
 * home) and waiting for each to go idle before marking the state Completed.
 */
using System;
using System.Diagnostics;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Parameters;

using Syraren.Utilities.MvvmToolKit;
using DataAcquisition;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    class Init : IAutoTuneState<Inputs, Outputs>
    {
        /// <summary>
        /// Set to InProgress by TransitionInto and to Completed by PerformActions once no moves
        /// remain; before TransitionInto it holds the enum's default value.
        /// </summary>
        private StateStatus m_status;
        #region Class Persistent State
        // Class constructor sets all class persistent attributes, so there is no need to declare them
        // as null here.
        private readonly IParamCollection m_paramCollection;
        private readonly cliIInfo._nodeTypes m_nodeType;
        private readonly AutoTuneUtilities m_autoTuneUtils;
        private readonly IAutoTuneLogger m_atLogger;
        private readonly MotionGenerator m_motionGen;
        private readonly AbsolutePositionMove m_absolutePositionMove;
        private readonly IRelayCommand m_enableCommand;
        private readonly ISwScope m_scope;
        private readonly IRelayCommand m_syncPosition;
        private readonly IParameter<double> m_busVoltMeas;
        private readonly IParameter<double> m_trqLim;
        private readonly IParameter<double> m_imax;
        private readonly IParameter<int> m_posnMeas;
        private readonly IParameter<int> m_trackingErrLim;
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameter<int> m_kfa;
        private readonly IParameter<int> m_kfv;
        private readonly IParameter<int> m_kfj;
        private readonly IFirmwareVersionParam m_firmwareVersion;
        private readonly IParameter<double> m_watchdogTime;
        private readonly IParameter<double> m_rmsPeak;
        private readonly IParamField m_opModeFld;
        private readonly IParamField m_inOptFld;
        private readonly IParamField m_enabledFld;
        private readonly IParamField m_statusShutdownFld;
        private readonly IParamField m_notReadyFld;
        /// <summary>
        /// Pending-move flags set in TransitionInto; PerformActions clears each one when it sends
        /// that move, so each move is issued at most once per transition.
        /// </summary>
        private bool m_sendOffsetMove;
        private bool m_sendHomeMove;
        /// <summary>
        /// Offset target computed in TransitionInto; it is truncated to int when sent.
        /// </summary>
        private double m_offsetPosn;
        private readonly IParameter<double> m_velLimit;
        private readonly IParameter<double> m_accelLimit;
        #endregion

        /// <summary>
        /// Construction is all-or-nothing: the &amp;&amp; chain stops at the first failed lookup,
        /// and any failure throws a plain Exception with no message. The explicit casts on the
        /// command lookups pass null through to that check.
        /// </summary>
        public Init(IParamCollection paramCollection, AutoTuneUtilities autoTuneUtils,
            ISwScope scope, ICommandShepherd commandShepherd, cliIInfo._nodeTypes nodeType, IAutoTuneLogger atLogger)
        {
            m_paramCollection = paramCollection;
            m_nodeType = nodeType;
            m_autoTuneUtils = autoTuneUtils;
            m_atLogger = atLogger;

            m_scope = scope;

            var motionGen = (MotionGenerator)commandShepherd.TryGetCommand(CommandKeysEnum.MotionGenerator);
            var absolutePositionMove = (AbsolutePositionMove)commandShepherd.TryGetCommand(CommandKeysEnum.AbsolutePositionMove);
            var enableCommand = commandShepherd.TryGetCommandAsRelay(CommandKeysEnum.EnableRequestSet);
            var nodeStop = (NodeStop)commandShepherd.TryGetCommand(CommandKeysEnum.NodeStop);
            var syncPosition = commandShepherd.TryGetCommandAsRelay(CommandKeysEnum.SyncPosition);

            if (motionGen != null && absolutePositionMove != null && enableCommand != null
                && nodeStop != null && syncPosition != null
                && m_paramCollection.TryGetParam(ParameterKeys.BusVoltageMeasured, out IParameter<double> busVoltMeas)
                && m_paramCollection.TryGetParam(ParameterKeys.TorqueLimit, out IParameter<double> trqLim)
                && m_paramCollection.TryGetParam(ParameterKeys.CurrentLimitMaximum, out IParameter<double> imax)
                && m_paramCollection.TryGetParam(ParameterKeys.PositionMeasured, out IParameter<int> posnMeas)
                && m_paramCollection.TryGetParam(ParameterKeys.TrackingErrorLimit, out IParameter<int> trackingErrLim)
                && m_paramCollection.TryGetParam(ParameterKeys.StepResponseBandwidth, out IParameter<int> stepResActive)
                && m_paramCollection.TryGetParam(ParameterKeys.SpeedLimit, out IParameter<double> speedLimit)
                && m_paramCollection.TryGetParam(ParameterKeys.Kfa, out IParameter<int> kfa)
                && m_paramCollection.TryGetParam(ParameterKeys.Kfv, out IParameter<int> kfv)
                && m_paramCollection.TryGetParam(ParameterKeys.Kfj, out IParameter<int> kfj)
                && m_paramCollection.TryGetParam(ParameterKeys.WatchdogTime, out IParameter<double> watchdogTime)
                && m_paramCollection.TryGetParam(ParameterKeys.ResonanceRmsPeak, out IParameter<double> rmsPeak)
                && m_paramCollection.TryGetField(ParameterKeys.ParameterAutoTune, "OptimizerRunning", out IParamField inOptFld)
                && m_paramCollection.TryGetField(ParameterKeys.HardwareStatus, "Enabled", out IParamField enabledFld)
                && m_paramCollection.TryGetField(ParameterKeys.HardwareStatus, "ShutdownState", out IParamField statusShutdownFld)
                && m_paramCollection.TryGetField(ParameterKeys.HardwareStatus, "NotReady", out IParamField notReadyFld)
                && m_paramCollection.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double> velLimit)
                && m_paramCollection.TryGetParam(ParameterKeys.AccelLimit, out IParameter<double> accelLimit)
                && m_paramCollection.TryGetParamBase(ParameterKeys.FirmwareVersion, out var firmwareVersion)
                && firmwareVersion is IFirmwareVersionParam firmwareVersionParam
            )
            {
                // The operating-mode field is optional: its lookup is outside the required chain,
                // so m_opModeFld may stay null, and TransitionInto checks for that.
                m_paramCollection.TryGetField(ParameterKeys.Motion, "Mode", out m_opModeFld);

                m_motionGen = motionGen;
                m_absolutePositionMove = absolutePositionMove;
                m_enableCommand = enableCommand;
                m_syncPosition = syncPosition;
                m_busVoltMeas = busVoltMeas;
                m_trqLim = trqLim;
                m_imax = imax;
                m_posnMeas = posnMeas;
                m_trackingErrLim = trackingErrLim;
                m_stepResActive = stepResActive;
                m_speedLimit = speedLimit;
                m_kfa = kfa;
                m_kfv = kfv;
                m_kfj = kfj;
                m_watchdogTime = watchdogTime;
                m_rmsPeak = rmsPeak;
                m_firmwareVersion = firmwareVersionParam;
                m_inOptFld = inOptFld;
                m_enabledFld = enabledFld;
                m_statusShutdownFld = statusShutdownFld;
                m_notReadyFld = notReadyFld;
                m_velLimit = velLimit;
                m_accelLimit = accelLimit;
            }
            else
            {
                throw new System.Exception();
            }
        }

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.Init;
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            // Clears both move flags before recomputing them, so moves left pending from an
            // earlier run are not repeated.
            m_status = StateStatus.InProgress;
            m_motionGen.MotionType = MotionTypes.Position;
            m_sendHomeMove = false;
            m_sendOffsetMove = false;
            inputs.WaitForIdle = false;
            inputs.StepRmsIncrease = 0;
            inputs.ResonanceMoveComplete = true;
            inputs.StepRespComplete = true;
            inputs.FullStrokeStarted = false;
            inputs.DetectLowResonances = true;
            inputs.DetuneTorque = false;

            // The current ExpertRAS value is kept in inputs.InitExpertRas before the field is
            // switched off.
            if (m_paramCollection.TryGetField(ParameterKeys.ParameterAutoTune, "ExpertRAS",
                out IParamField exRASfld))
            {
                inputs.InitExpertRas = exRASfld.Value;
                exRASfld.ValueSetRequest(ExpertRAS.ExpRAS_Off);
            }

            if (m_paramCollection.TryGetField(ParameterKeys.ParameterAutoTune, "UseVelocityController",
                out IParamField useVelCtlFld))
            {
                useVelCtlFld.ValueSetRequest(0);
            }

            // Example: with a 48 V bus and imax 10, (48 - 18) / 12 * 10 = 25. The torque limit is
            // lowered to 25 only if it is above that; it is never raised.
            var maxSafeTorqueLim = (m_busVoltMeas.Value - 18) / 12 * m_imax.Value; // bus voltage must be at least 18 V
            if (m_trqLim.Value > maxSafeTorqueLim) m_trqLim.ValueSetRequest(maxSafeTorqueLim);

            // Nominal torque lowers the limit further, but only when it is positive and below the
            // limit already in force.
            if (m_paramCollection.TryGetParam(ParameterKeys.NominalTorque, out IParameter<double> nomTorqueParam) &&
                nomTorqueParam.Value > 0 && nomTorqueParam.Value < m_trqLim.Value)
            {
                m_trqLim.ValueSetRequest(nomTorqueParam.Value);
            }

            // Example: a step response value of 720 gives 720 * 30 / 360 = 60. With a stroke of
            // 0..150 the second term is 50, so the step is 50.
            inputs.PosnStepSize = Math.Min(m_stepResActive.Value * 30 / 360, (inputs.StrokeMax - inputs.StrokeMin) / 3);
            // Any of these four flags means only a refresh is wanted. In that case both moves are
            // skipped and the gains are left untouched.
            var justRefresh = (inputs.TuneTorque || inputs.FindSpecMove || inputs.CapturePosnStim || inputs.CaptureProfMove);
            m_sendHomeMove = (justRefresh == false);
            m_posnMeas.Refresh();
            inputs.HomePosition = m_posnMeas.Value;
            m_scope.StopDataAcquisition();
            m_scope.AcquisitionMode = AcqMode.PrimaryFast;
            // Example: step response 720 and scale factor 1 give 2880. With a speed limit of 2000
            // the cap is 1500, so the smaller value, 1500, is requested. Acceleration is then set
            // from the velocity limit's value.
            m_velLimit.ValueSetRequest(Math.Min(4 * m_stepResActive.Value * inputs.ScaleVelAccFactor,
                m_speedLimit.Value * 0.75));
            m_accelLimit.ValueSetRequest(2 * m_velLimit.Value);
            m_trackingErrLim.ValueSetRequest(m_stepResActive.Value);
            // determine if an offset move needs to be performed for a stroke measurement

            if (!inputs.Unidirectional && justRefresh == false)
            {
                // The step points toward the middle of the stroke, and its sign follows that
                // direction. Example: stroke 0..1000 at position 200 gives a positive direction
                // with a step of 50. Since 200 - 50 = 150 is in range, the offset goes to 175 and
                // home stays at 200, so the home move covers half a step. At position 30, 30 - 50
                // = -20 is out of range, so no offset move is made.
                m_sendOffsetMove = true;
                inputs.StepDirPositive = m_posnMeas.Value < (inputs.StrokeMin + inputs.StrokeMax) / 2;
                if (!inputs.StepDirPositive) inputs.PosnStepSize = -inputs.PosnStepSize;
                if (((m_posnMeas.Value - inputs.PosnStepSize) < inputs.StrokeMin) ||
                    ((m_posnMeas.Value - inputs.PosnStepSize) > inputs.StrokeMax))
                    m_sendOffsetMove = false;
                else m_offsetPosn = m_posnMeas.Value - 0.5 * inputs.PosnStepSize;
            }
            else if (!inputs.Unidirectional)
            {
                // In refresh mode only the direction is set; PosnStepSize keeps its positive sign.
                inputs.StepDirPositive = m_posnMeas.Value < (inputs.StrokeMin + inputs.StrokeMax) / 2;
            }

            if (justRefresh == false && m_sendOffsetMove == false)
            {
                // Without an offset move, home is placed one step ahead of the current position.
                // In the position-30 example that is 80.
                inputs.HomePosition = m_posnMeas.Value + inputs.PosnStepSize;
            }

            if (justRefresh == false)
            {
                if (inputs.TuneKvKp)
                {
                    // When Kv/Kp are tuned the utilities set the starting gains. Otherwise, each
                    // feedforward gain that will be tuned is zeroed so it starts from nothing.
                    m_autoTuneUtils.SetInitGains(inputs);
                }
                else
                {
                    if (inputs.TuneKfa) m_kfa.ValueSetRequest(0);
                    if (inputs.TuneKfv) m_kfv.ValueSetRequest(0);
                    if (inputs.TuneKfj) m_kfj.ValueSetRequest(0);
                }
            }

            // determine if using oversampling
            inputs.UseOverSampling = m_paramCollection.TryGetField(
                                         ParameterKeys.AutoTuneFeatures, "Scope Sampling",
                                         out var scopeSamplingFld) == true ||
                                     ((m_firmwareVersion.Major >= 2) &&
                                      ((m_nodeType == cliIInfo._nodeTypes.Axis_Stealth) ||
                                       (m_nodeType == cliIInfo._nodeTypes.Axis_Nema)));

            m_watchdogTime.ValueSetRequest(9000);

            if (m_paramCollection.TryGetField(ParameterKeys.Motion, "LimitMode", out var limitModeField))
            {
                // Records whether the limit-mode bit of value 4 was set. The request then clears
                // the bits in LimitModeMask.Soft and keeps the other bits.
                outputs.SoftLimAtStart = ((limitModeField.Value & 4) != 0);
                limitModeField.ValueSetRequest((uint)(limitModeField.Value & ~(ulong) Motion.LimitModeMask.Soft));
            }
            else
            {
                outputs.SoftLimAtStart = false;
            }

            if (m_paramCollection.TryGetField(ParameterKeys.AutoTuneFeatures, "VRSEnable", out var vrsEnable))
            {
                // VRSEnable is requested as 1 only when the platform field exists and is nonzero;
                // otherwise it gets 0. It is left alone if VRSEnable itself is absent.
                if (m_paramCollection.TryGetField(ParameterKeys.ConfigurationInfo, "HwPlatform",
                    out var hwPlatformField))
                    vrsEnable.ValueSetRequest(hwPlatformField.Value == 0 ? 0 : 1u);
                else
                    vrsEnable.ValueSetRequest(0);
            }

            // On repeated tests the position is synced only on the first iteration.
            if (inputs.RepeatTest == false || inputs.TuneIteration == 0)
            {
                m_syncPosition.Execute(null);
            }

            // The enabled state is captured before the enable request below, so it reflects the
            // node as it was found. The operating mode is forced to auto-tuning only on a disabled
            // node that exposes the mode field.
            outputs.EnabledAtStart = (m_enabledFld.Value == 1);
            if (m_opModeFld != null && m_enabledFld.Value == 0)
            {
                m_opModeFld.ValueSetRequest(Motion.OpMode.AutoTuning);
            }

            m_enableCommand.Execute(null);
            m_rmsPeak.ReloadDefault();

            m_status = StateStatus.InProgress;
        }

        /// <summary>
        /// Times the current move against m_moveTimeout. It is restarted when a move is sent and
        /// reset when that move goes idle.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        private double m_moveTimeout = 0.0; // milliseconds
        /// <summary>
        /// Allows one refresh of the idle status after a timeout before the wait is treated as
        /// failed.
        /// </summary>
        private bool m_triedRefresh = false;

        /// <summary>
        /// Polled repeatedly, each call does at most one of these things, in this order: bail out
        /// on shutdown, keep waiting for idle, send the offset move, send the home move, or
        /// complete.
        /// </summary>
        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            m_inOptFld.ValueSetRequest(1);

            // When the node reports shutdown state 3 or not-ready, a disable is requested and the
            // call returns. Status stays InProgress.
            if (m_statusShutdownFld.Value == 3u || m_notReadyFld.Value == 1u)
            {
                m_enabledFld.ValueSetRequest(0);
                return;
            }

            if (inputs.WaitForIdle)
            {
                // Once idle, execution falls through, so the next pending move can be sent in the
                // same call.
                if (m_autoTuneUtils.MoveWentIdle)
                {
                    inputs.WaitForIdle = false;
                    m_stopwatch.Reset();
                }
                else if (m_stopwatch.ElapsedMilliseconds > m_moveTimeout)
                {
                    // The stopwatch is not reset here. If the move is still not idle on the next
                    // call, the elapsed time is still past the timeout and the else branch throws.
                    if (m_triedRefresh == false)
                    {
                        m_triedRefresh = true;
                        m_autoTuneUtils.RefreshMoveWentIdle();
                        return;
                    }
                    else
                    {
                        m_stopwatch.Reset();
                        m_atLogger.LogStatus(nameof(Init) + " Error", "Spent too much time waiting for move idle.");
                        // The failure is logged before the exception leaves the state machine.
                        throw new Exception("Spent too much time waiting for move idle.");
                    }
                }
                else
                    return;
            }

            if (m_sendOffsetMove)
            {
                // If the node is not ready, the call returns and the move is retried on the next
                // call; the flag stays set.
                if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture())
                    return;
                // The flag is cleared and WaitForIdle is set before Execute, so the next call
                // enters the idle-wait branch rather than sending again.
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout((int)m_offsetPosn, true);
                m_triedRefresh = false;
                m_sendOffsetMove = false;
                m_autoTuneUtils.ClearLastMove();
                inputs.WaitForIdle = true;
                m_absolutePositionMove.Execute((int)m_offsetPosn);
                m_stopwatch.Restart();
                return;
            }

            // This only runs after any offset move has gone idle, because the wait branch above
            // returns until then.
            if (m_sendHomeMove)
            {
                if (m_autoTuneUtils.NotReadyForNextMove_NoDataCapture()) return;
                m_moveTimeout = m_autoTuneUtils.CalculateMoveTimeout(inputs.HomePosition, true);
                m_triedRefresh = false;
                m_sendHomeMove = false;
                m_autoTuneUtils.ClearLastMove();
                inputs.WaitForIdle = true;
                m_absolutePositionMove.Execute(inputs.HomePosition);
                m_stopwatch.Restart();
                return;
            }

            // Reached when no move is pending, either because both have finished or because
            // refresh mode skipped them.
            m_atLogger.LogStatus(nameof(Init), "");
            m_status = StateStatus.Completed;
        }

        /// <summary>
        /// Nothing is undone on exit; limits, gains and fields changed in TransitionInto stay as
        /// they were requested.
        /// </summary>
        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
        }
    }
}
