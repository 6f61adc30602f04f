/*
 * Represents one networked drive: it builds the drive's motion, tuning, scope, auto-tune and
 * refinement helpers, and keeps the allowed ranges of dependent parameters in line with the
 * settings they derive from. ConfigureBounds runs each Update method once to set the first ranges.
 * Only when that call bounds at least one parameter does it attach the matching handler to the
 * source parameters' ValueChanged events, so later edits repeat the same calculation. Every
 * attached (parameter, handler) pair is recorded in m_hookedParams or m_hookedFieldEvents, and
 * Dispose removes those pairs. AddApplicationParams extends the drive's parameter list with
 * derived and application-level entries chosen by node type and firmware version.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Representation of a Sc drive.
    /// </summary>
    internal class ScNode : NodeBase, IScNode
    {
        /// <summary>
        /// These indices are used only through the EcNode index/subindex lookups: 0x6080 subindex 0
        /// is the value the code calls cycleTime, 0x6099 subindices 1 and 2 receive the homing
        /// velocity range, and 0x609A subindex 0 receives the homing accel range.
        /// </summary>
        private const uint EC_MAX_MOTOR_SPEED_INDEX = 0x6080;
        private const uint EC_HOMING_SPEEDS_INDEX = 0x6099;
        private const uint EC_HOMING_ACCEL_INDEX = 0x609A;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node">the wrapper type node this node is to represent</param>
        public ScNode(cliINode node)
            : this(node,
                  new NodeParamGenerator())
        {
        }
        /// <summary>
        /// Records each handler that ConfigureBounds attaches, together with the parameter it was
        /// attached to, so Dispose can remove exactly those pairs. One parameter such as
        /// VELOCITY_MAX can appear several times, once for each handler hooked to it.
        /// </summary>
        private readonly IList<(IParameterBase Parameter, IWeakEvent<ValueChangedEventArgs<byte[]>>.EventHandler Handler)> m_hookedParams = new List<(IParameterBase Parameter, IWeakEvent<ValueChangedEventArgs<byte[]>>.EventHandler Handler)>();
        /// <summary>
        /// Same bookkeeping for bit-field parameters, whose ValueChanged events carry a uint
        /// instead of a byte array.
        /// </summary>
        private readonly IList<(IParamField Param, IWeakEvent<ValueChangedEventArgs<uint>>.EventHandler Handler)> m_hookedFieldEvents = new List<(IParamField Param, IWeakEvent<ValueChangedEventArgs<uint>>.EventHandler Handler)>();
        /// <summary>
        /// Takes the parameter generator as an argument so another generator can be supplied; the
        /// public constructor passes a new NodeParamGenerator. IoControl is built outside any try
        /// block, so a failure there escapes the constructor, while each helper below is built in
        /// its own try block.
        /// </summary>
        internal ScNode(cliINode node, INodeParamGenerator paramGenerator)
            :base (node, paramGenerator)
        {
            // IO
            IoControl = new BrakeIoControl(m_node.Port.BrakeControl, NetworkSource, NodeID);

            // API Command for Motion related commands
            try
            {
                // A helper that fails to build is only logged. Its property keeps whatever value
                // it already held, and construction goes on with the next helper.
                MotionGenerator = new MotionGenerator(NodeAccessLevel, this, new SimpleMotion(node.Motion));
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create MotionGenerator:", e);
            }

            try
            {
                TuningAdjuster = new TuningAdjuster(m_node, this);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create TuningAdjuster:", e);
            }

            try
            {
                // Scope, MotionGenerator and TuningAdjuster must be built before the helpers
                // below, because AutoTuner, AccuracyEnhancementSetup and ROSetup receive them as
                // constructor arguments. If one of them failed above, the later helpers get the
                // property's current value instead.
                Scope = new SwScope(Address, this);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create Scope:", e);
            }

            // Auto Tuner
            try
            {
                // AutoTuner receives a fresh AutoTuneSettings instance, so its settings start new
                // with each node object.
                AutoTuner = new AutoTuner(this, Scope, CommandFactory, MotionGenerator, TuningAdjuster, new AutoTuneSettings(), m_node);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create AutoTuner:", e);
            }

            // GStop Characterization
            try
            {
                RASManager = new RASManager(m_node, this);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create RASManager:", e);
            }

            // Accuracy Enhancement
            try
            {
                AccuracyEnhancementSetup = new AccuracyEnhancementSetup(m_node, this, Scope, CommandFactory);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create AccuracyEnhancementSetup:", e);
            }

            try
            {
                // ROSetup also receives NodeAccessLevel, the same value MotionGenerator was built
                // with.
                RORefinementSetup = new ROSetup(m_node, this, Scope, CommandFactory, MotionGenerator, NodeAccessLevel);
            }
            catch (Exception e)
            {
                TekLogger.LogError("Failed to create RORefinementSetup:", e);
            }
        }

        /// <summary>
        /// Gets the firmware name for the node associated with this motion controller.
        /// </summary>
        /// <returns></returns>
        public override string GetFirmwareNameString()
        {
            try
            {
                // Reads the first two bytes of raw parameter 0 as a little- or big-endian ushort,
                // according to BitConverter on this platform. The high byte selects the name
                // prefix and the low byte is the revision.
                ushort fwCode = BitConverter.ToUInt16(m_node.Info.Ex.ParameterRaw(0u));
                int fwRev = fwCode & 0xFF;
                // Example: fwCode 0x0F07 gives high byte 15, which selects the NODEID_EC prefix, and
                // revision 7, which the :00 format prints as "07".
                switch (fwCode >> 8)
                {
                    case (int)cliNodeIds.NODEID_MD:
                        return $"TEK32MD{fwRev:00}";
                    case (int)cliNodeIds.NODEID_CP:
                        return $"TEK32CP{fwRev:00}";
                    case (int)cliNodeIds.NODEID_CS:
                        return $"TEK32CS{fwRev:00}";
                    case (int)cliNodeIds.NODEID_GS:
                        return $"TEK32GS{fwRev:00}";
                    case (int)cliNodeIds.NODEID_EC:
                        return $"TEK32EC{fwRev:00}";
                    case (int)cliNodeIds.NODEID_IP_NATIVE:
                        return $"TEK32IN{fwRev:00}";
                    case (int)cliNodeIds.NODEID_IP:
                        return $"TEK32IP{fwRev:00}";
                    default:
                        return FW_NAME_FALLBACK;
                }
            }
            catch (Exception)
            {
                // Any exception from reading or converting the raw value, such as a buffer shorter
                // than two bytes, gives the same fallback name as an unknown high byte.
                return FW_NAME_FALLBACK;
            }
        }

        /// <inheritdoc/>
        void INode.ConfigureBounds()
        {
            // Min and Max Velocity -> Max Accel
            this.TrySetMax(ParameterKeys.VelocityLimit, out INodeParameter<double>? _, NodeID == cliNodeIds.NODEID_CP ? 2000000 : 13_000_000);
            // Everything that depends on VELOCITY_MAX is hooked only when that parameter exists.
            // Each Update method runs once here to set the first bounds, and its handler is
            // attached only if that run bounded something. The MOVE_VELMAX cap set just above is
            // 2,000,000 on MC nodes and 13,000,000 on all others.
            if (this.TryGetParam(ParameterKeys.VELOCITY_MAX, out IParameter<int>? velMax))
            {
                // VELOCITY_MAX is the only input of the accel bounds, so it is the only parameter
                // hooked for them.
                if (UpdateAccelParameters())
                {
                    velMax.ValueChanged.AddHandler(UpdateAccelParams_ValueChanged);
                    m_hookedParams.Add((velMax, UpdateAccelParams_ValueChanged));
                }
                // The velocity bounds depend on both VELOCITY_MAX and MOVE_VELMAX, so both get the
                // handler and both pairs are recorded.
                if (UpdateVelocityParameters() && this.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double>? moveVelMax))
                {
                    moveVelMax.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
                    velMax.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
                    m_hookedParams.Add((moveVelMax, UpdateVelParams_ValueChanged));
                    m_hookedParams.Add((velMax, UpdateVelParams_ValueChanged));
                    // The cycle-time value also limits velocityMax in UpdateVelocityParameters, so
                    // it is hooked too. EC nodes read it from EC_MAX_MOTOR_SPEED_INDEX subindex 0,
                    // and IP-native nodes read it from CYCLETIME.
                    if (this is IEcNode ecNode
                        && ecNode.TryGetParam(EC_MAX_MOTOR_SPEED_INDEX, 0, out IParameter<double>? cycleTime))
                    {
                        cycleTime.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
                        m_hookedParams.Add((cycleTime, UpdateVelParams_ValueChanged));
                    }
                    else if (this is IIpNativeNode && this.TryGetParam(ParameterKeys.CYCLETIME, out cycleTime))
                    {
                        cycleTime.ValueChanged.AddHandler(UpdateVelParams_ValueChanged);
                        m_hookedParams.Add((cycleTime, UpdateVelParams_ValueChanged));
                    }
                }
                // The distance limits and the in-range window both need COUNTS_PER_REV as well as
                // VELOCITY_MAX, so they are set up only when the drive has that parameter.
                if (this.TryGetParam(ParameterKeys.EncoderResolution, out IParameter<int>? cpr))
                {
                    if (UpdateDistanceParameters())
                    {
                        velMax.ValueChanged.AddHandler(UpdateDistParams_ValueChanged);
                        cpr.ValueChanged.AddHandler(UpdateDistParams_ValueChanged);

                        m_hookedParams.Add((velMax, UpdateDistParams_ValueChanged));
                        m_hookedParams.Add((cpr, UpdateDistParams_ValueChanged));
                    }
                    // UpdateInRangeWin throws InvalidCastException when INPOS_BAND_TOPLEVEL is not
                    // an IFirmwareVersionParam. That exception is not caught here and leaves
                    // ConfigureBounds before the current and thermal bounds below are set.
                    if (UpdateInRangeWin())
                    {
                        velMax.ValueChanged.AddHandler(InRangeWin_ValueChanged);
                        cpr.ValueChanged.AddHandler(InRangeWin_ValueChanged);

                        m_hookedParams.Add((velMax, InRangeWin_ValueChanged));
                        m_hookedParams.Add((cpr, InRangeWin_ValueChanged));
                    }
                }
            }

            // I^2T -> Demand Filt
            if (UpdateRMSinteractions()
                && this.TryGetParam(ParameterKeys.RmsLevel, out IParameter<double>? rmsCurrent)
                && this.TryGetParam(ParameterKeys.PEAK_CURRENT_LIMIT, out IParameter<double>? maxCurrent))
            {
                // Changing either the RMS current or the peak current limit re-caps CURRENT_RMS
                // and ECMODE_CURREF at the peak limit.
                rmsCurrent.ValueChanged.AddHandler(RMSInteractions_ValueChanged);
                maxCurrent.ValueChanged.AddHandler(RMSInteractions_ValueChanged);
                m_hookedParams.Add((rmsCurrent, RMSInteractions_ValueChanged));
                m_hookedParams.Add((maxCurrent, RMSInteractions_ValueChanged));
            }

            // Thermal Specificiations
            if (SetUserOverTempValue())
            {
                // The user over-temperature cap depends on the thermistor trip value and on
                // whether a blower is in use, so both sources are hooked.
                if (this.TryGetParam(ParameterKeys.TempLimit, out IParameter<double>? overTempValue))
                {
                    overTempValue.ValueChanged.AddHandler(OverTempValue_ValueChanged);
                    m_hookedParams.Add((overTempValue, OverTempValue_ValueChanged));
                }
                // UsingBlower is a field of ConfigHardware, so its handler goes into the field
                // list and uses the uint event signature.
                if (TryGetField(ParameterKeys.ConfigHardware, "UsingBlower", out IParamField? usingBlower))
                {
                    usingBlower.ValueChanged.AddHandler(OverTempValue_ValueChanged);
                    m_hookedFieldEvents.Add((usingBlower, OverTempValue_ValueChanged));
                }
            }

            if (this.TryGetParam(ParameterKeys.CURRENT_LIMIT, out IParameter<double>? cLimit))
            {
                // This bound is set once and is not hooked. Example: CURRENT_LIMIT 100 caps
                // ILIMIT_SETTING at 95, and a later change to CURRENT_LIMIT leaves that cap as it
                // is.
                this.TrySetMax(ParameterKeys.ILIMIT_SETTING, out INodeParameter<double>? _, cLimit.Value - 5);
            }
            if (this.TryGetParam(ParameterKeys.IMax, out IParameter<double>? iMax))
            {
                // Unlike the Update methods, these handlers return nothing, so they are called
                // directly once to set the first bounds and then always hooked.
                IMax_ValueChanged(this, EventArgs.Empty);
                iMax.ValueChanged.AddHandler(IMax_ValueChanged);
                m_hookedParams.Add((iMax, IMax_ValueChanged));
            }
            if (this.TryGetParam(ParameterKeys.IbTrip, out IParameter<double>? tripLevel)
                && TryGetParamBase(ParameterKeys.ITrip, out IParameterBase? iTrip))
            {
                // iTrip is checked only as an IParameterBase here. IbTrip_ValueChanged fetches it
                // again as INodeParameter<double> and does nothing if that lookup fails.
                IbTrip_ValueChanged(this, EventArgs.Empty);
                tripLevel.ValueChanged.AddHandler(IbTrip_ValueChanged);
                m_hookedParams.Add((tripLevel, IbTrip_ValueChanged));
            }
        }

        private void UpdateAccelParams_ValueChanged(object? sender, EventArgs args)
        {
            UpdateAccelParameters();
        }
        /// <summary>
        /// Bounds every accel-type parameter to a range proportional to VELOCITY_MAX. Returns true
        /// if at least one of the keys exists on this drive.
        /// </summary>
        private bool UpdateAccelParameters()
        {
            if (!this.TryGetParam(ParameterKeys.VELOCITY_MAX, out IParameter<int>? velMax))
            {
                return false;
            }
            ParameterKeys[] accelKeys = new[] {
                ParameterKeys.AccelLimit,
                ParameterKeys.AccelLimit,
                ParameterKeys.CPA_ACCEL,
                ParameterKeys.STEP_ACCEL,
                ParameterKeys.HomingAccel,
                ParameterKeys.CASCADED_ACCEL,
                ParameterKeys.INRANGE_ACCEL,
                ParameterKeys.INTORQUE_ACCEL,
                ParameterKeys.INTORQUE_DECEL
            };
            bool retVal = false;
            // Example: VELOCITY_MAX 6 gives minAccel 0.2 and maxAccel 2,000,000.
            double minAccel = velMax.Value * (1.0 / 30.0);
            double maxAccel = velMax.Value * 333333.3333333333;
            foreach (ParameterKeys accelKey in accelKeys)
            {
                retVal |= this.TrySetMinMax(accelKey, out _, minAccel, maxAccel);
            }
            if (NodeID == cliNodeIds.NODEID_EC)
            {
                // The homing accel object on EC nodes gets the same minimum but a lower maximum.
                // For VELOCITY_MAX 6 this is 6 × 60,000,000 / 720 = 500,000.
                retVal |= this.TrySetMinMax(EC_HOMING_ACCEL_INDEX, 0, out _, minAccel, velMax.Value * (60_000_000.0 / 720.0));
            }
            return retVal;
        }

        private void UpdateVelParams_ValueChanged(object? sender, EventArgs args)
        {
            UpdateVelocityParameters();
        }
        /// <returns>True if the Accel bounds were updated</returns>
        private bool UpdateVelocityParameters()
        {
            // Bounds the jog, move and homing velocities below MOVE_VELMAX, using steps of
            // moveToJogRounding. Returns true if any velocity-type parameter or homing object was
            // bounded.
            if (!this.TryGetParam(ParameterKeys.VELOCITY_MAX, out IParameter<int>? velMax)
                || !this.TryGetParam(ParameterKeys.VelocityLimit, out IParameter<double>? moveVelMax))
            {
                return false;
            }
            bool retVal = false;
            double moveToJogRounding = velMax.Value * 100.0 / 60.0;
            // The minimum is always 1 % of VELOCITY_MAX. It is lowered further only if a
            // cycle-time limit pushes velocityMax below it.
            double velocityMin = 0.01 * velMax.Value;

            double velocityMax = moveVelMax.Value - moveToJogRounding;
            // velocityMax is snapped to a whole multiple of moveToJogRounding, with midpoints
            // rounded away from zero. Example: VELOCITY_MAX 6 gives a step of 10. MOVE_VELMAX 6005
            // gives 5995, and 599.5 steps round to 600, so velocityMax becomes 6000.
            velocityMax = Math.Round(velocityMax / moveToJogRounding, 0, MidpointRounding.AwayFromZero) * moveToJogRounding;

            if (this is IEcNode
                && (this as IEcNode)!.TryGetParam(EC_MAX_MOTOR_SPEED_INDEX, 0, out IParameter<double>? cycleTime))
            {
                // On EC nodes the cycleTime object is capped at MOVE_VELMAX. If its current value
                // is above MOVE_VELMAX × 60 / VELOCITY_MAX, a new value is requested.
                TrySetMax(EC_MAX_MOTOR_SPEED_INDEX, 0, out _, moveVelMax.Value);

                double maxCycleTime = moveVelMax.Value * 60.0 / velMax.Value;
                if (cycleTime.Value > maxCycleTime) { cycleTime.ValueSetRequest(maxCycleTime); }

                // maxVelDemand reads cycleTime.Value right after the request. Example:
                // VELOCITY_MAX 6 and a cycleTime of 50,000 give 5,000, which lowers velocityMax
                // from 6000 to 5000.
                double maxVelDemand = velMax.Value * cycleTime.Value / 60.0;
                velocityMax = Math.Min(velocityMax, maxVelDemand);
                if (velocityMin > velocityMax)
                {
                    velocityMin = velocityMax;
                }
                // Homing speed subindices 1 and 2 get the same range as the velocity keys below.
                retVal |= this.TrySetMinMax(EC_HOMING_SPEEDS_INDEX, 1, out _, velocityMin, velocityMax);
                retVal |= this.TrySetMinMax(EC_HOMING_SPEEDS_INDEX, 2, out _, velocityMin, velocityMax);
            }
            else if (this is IIpNativeNode
                && this.TryGetParam(ParameterKeys.CYCLETIME, out IParameter<double>? ipCycleTime))
            {
                // On IP-native nodes CYCLETIME is compared with MOVE_VELMAX directly, without the
                // 60 / VELOCITY_MAX scaling used on EC nodes. It is capped at MOVE_VELMAX and then
                // caps velocityMax.
                TrySetMax(ParameterKeys.CYCLETIME, out _, moveVelMax.Value);
                if (ipCycleTime.Value > moveVelMax.Value) { ipCycleTime.ValueSetRequest(moveVelMax.Value); }

                velocityMax = Math.Min(velocityMax, ipCycleTime.Value);
                if (velocityMin > velocityMax)
                {
                    velocityMin = velocityMax;
                }
                // CYCLETIME_MIN gets a range symmetric about zero, from -velocityMax to
                // +velocityMax.
                retVal |= this.TrySetMinMax(ParameterKeys.CYCLETIME_MIN, out _, -velocityMax, velocityMax);
            }

            // These keys get the final [velocityMin, velocityMax] range after any cycle-time limit
            // has been applied. Keys the drive does not have are skipped by TrySetMinMax.
            ParameterKeys[] keys = new[] {
                ParameterKeys.JogVelocityLimit,
                ParameterKeys.JogVelocityLimit,
                ParameterKeys.JOG_VELNLINIT,
                ParameterKeys.CPA_VELMAX,
                ParameterKeys.STEP_VELMAX,
                ParameterKeys.AbsolutePositionHomingVelocity,
                ParameterKeys.INTORQUE_JOG_VEL,
                ParameterKeys.H_BREAK_POINT_VEL,
            };
            foreach (ParameterKeys key in keys)
            {
                retVal |= this.TrySetMinMax(key, out _, velocityMin, velocityMax);
            }

            return retVal;
        }


        private void UpdateDistParams_ValueChanged(object? sender, EventArgs args)
        {
            UpdateDistanceParameters();
        }
        private bool UpdateDistanceParameters()
        {
            // Bounds the position and error parameters so they stay within the distance the drive
            // can represent for the current counts-per-rev and VELOCITY_MAX.
            if (!this.TryGetParam(ParameterKeys.EncoderResolution, out IParameter<int>? cpr)
                || !this.TryGetParam(ParameterKeys.VELOCITY_MAX, out IParameter<int>? velMax))
            {
                return false;
            }

            int distanceMax;
            if (cpr.Value > 0 && velMax.Value > 0)
            {
                // Example: COUNTS_PER_REV 6400 and VELOCITY_MAX 4 give a ratio of 1600. 2^30 /
                // 1600 = 671088.64, which is truncated to 671088, so distanceMax is 671087.
                distanceMax = (int)((1 << 30) / (cpr.Value / (double)velMax.Value)) - 1;
            }
            else
            {
                // A zero or negative COUNTS_PER_REV or VELOCITY_MAX would make the division
                // meaningless, so a fixed limit is used instead.
                distanceMax = 8388607;
            }
            // The minimum is one below the negated maximum, as in two's-complement ranges.
            // Example: 671087 gives -671088.
            int distanceMin = (-1 * distanceMax) - 1;

            INodeParameter<int>?
                adminSendRef,
                adminSfbk,
                adminCur,
                dspPos,
                dsPfbk,
                psuediSend,
                psuediCurRef;
            // Keys that are missing leave their variable null, and the loop below skips them. This
            // is why the discards are safe to ignore.
            _ = this.TryGetParam(ParameterKeys.CPA_SENDERR, out adminSendRef);
            _ = this.TryGetParam(ParameterKeys.CPA_SREF, out adminSfbk);
            _ = this.TryGetParam(ParameterKeys.CPA_CURRENT, out adminCur);
            _ = this.TryGetParam(ParameterKeys.STEP_POSITION, out dspPos);
            _ = this.TryGetParam(ParameterKeys.STEP_FBK, out dsPfbk);
            _ = this.TryGetParam(ParameterKeys.INTORQUE_SENDERR, out psuediSend);
            _ = this.TryGetParam(ParameterKeys.INTORQUE_CURREF, out psuediCurRef);

            INodeParameter<int>?[] parameters = new[]
            {
                adminSendRef,
                adminSfbk,
                adminCur,
                dspPos,
                dsPfbk,
                psuediSend,
                psuediCurRef
            };
            bool retVal = false;
            foreach (var param in parameters)
            {
                if (param != null)
                {
                    param.MaxValue = distanceMax;
                    // Parameters in the summary group get only the upper bound, so their existing
                    // minimum is kept.
                    if (param.ParamGroup != ParamGroups.DriveInfo)
                    {
                        param.MinValue = distanceMin;
                    }
                    param.UseMinMax = true;
                    retVal = true;
                }
            }
            return retVal;
        }

        private void InRangeWin_ValueChanged(object? sender, EventArgs args)
        {
            UpdateInRangeWin();
        }
        /// <returns>True if the InRange Window bounds were updated</returns>
        private bool UpdateInRangeWin()
        {
            // Needs COUNTS_PER_REV, VELOCITY_MAX and INPOS_BAND_TOPLEVEL. If any is missing,
            // nothing is bounded and the handlers are never hooked.
            if (!this.TryGetParam(ParameterKeys.EncoderResolution, out IParameter<int>? cpr)
                || !this.TryGetParam(ParameterKeys.VELOCITY_MAX, out IParameter<int>? velMax)
                || !TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase? topLevel))
            {
                return false;
            }
            bool retVal = false;
            // With COUNTS_PER_REV at 0, the window gets the fixed cap 32767. The early return
            // below then skips the firmware-dependent cap.
            if (this.TryGetParam(ParameterKeys.InRangeWindow, out INodeParameter<int>? inRangeWindow)
                && cpr.Value == 0)
            {
                inRangeWindow.MaxValue = 32767;
                inRangeWindow.UseMinMax = true;
                retVal = true;
            }
            // Returning here also avoids dividing by zero in sendErrMax.
            if (cpr.Value == 0 || velMax.Value == 0)
            {
                return retVal;
            }
            if (topLevel is IFirmwareVersionParam)
            {
                // Integer division, clamped to at least 1 so the next division is never by zero.
                // Example: 6400 / 4 = 1600.
                int sendErrMax = cpr.Value / velMax.Value;
                if (sendErrMax <= 0) { sendErrMax = 1; }
                int maxTravel;
                // With sendErrMax 1600, firmware at or above 0x1601 gives maxTravel int.MaxValue /
                // 1600 = 1342177. Older firmware gives 32767 / 1600 = 20.
                if (m_node.Info.FirmwareVersionCode.Value() >= 0x1601)
                {
                    maxTravel = int.MaxValue / sendErrMax;
                }
                else
                {
                    maxTravel = 32767 / sendErrMax;
                }
                if (inRangeWindow != null)
                {
                    inRangeWindow.MaxValue = maxTravel;
                    inRangeWindow.UseMinMax = true;
                    retVal = true;
                }

                // CPA_POSERRMAX gets the same cap except on EC nodes.
                if (NodeID != cliNodeIds.NODEID_EC)
                {
                    retVal |= this.TrySetMax(ParameterKeys.CPA_POSERRMAX, out _, maxTravel);
                }
                return retVal;
            }
            else
            {
                // Thrown whenever the top-level parameter is some other type, even when
                // COUNTS_PER_REV and VELOCITY_MAX are valid. This happens on the first call from
                // ConfigureBounds and on any later event.
                throw new InvalidCastException("Firmware Parameter could not be read.");
            }
        }

        private void RMSInteractions_ValueChanged(object? sender, EventArgs args)
        {
            UpdateRMSinteractions();
        }
        /// <returns>True if the RMS Interaction bounds were updated</returns>
        private bool UpdateRMSinteractions()
        {
            // The CURRENT_RMS parameter is named demandFilt here. It is capped at the current
            // PEAK_CURRENT_LIMIT value.
            if (!this.TryGetParam(ParameterKeys.RmsLevel, out INodeParameter<double>? demandFilt)
                || !this.TryGetParam(ParameterKeys.PEAK_CURRENT_LIMIT, out IParameter<double>? maxCurrent))
            {
                return false;
            }

            demandFilt.MaxValue = maxCurrent.Value;
            demandFilt.UseMinMax = true;

            // ECMODE_CURREF is capped only on nodes that are not MC nodes and that have
            // ECCONTROL_MODE; ecMode is used only to check that it exists.
            if (NodeID != cliNodeIds.NODEID_CP
                && TryGetParamBase(ParameterKeys.ECCONTROL_MODE, out IParameterBase? ecMode)
                && this.TryGetParam(ParameterKeys.ECMODE_CURREF, out INodeParameter<double>? ecCurref))
            {
                ecCurref.MaxValue = maxCurrent.Value;
                ecCurref.UseMinMax = true;
            }

            // Returns true whenever both inputs exist, so ConfigureBounds always hooks the handler
            // in that case.
            return true;
        }

        private void OverTempValue_ValueChanged(object? sender, EventArgs args)
        {
            SetUserOverTempValue();
        }
        private bool SetUserOverTempValue()
        {
            // Both the user value and THERMISTOR_TRIP must exist. Otherwise nothing is bounded and
            // ConfigureBounds hooks neither handler.
            if (!this.TryGetParam(ParameterKeys.TempLimitUser, out INodeParameter<double>? userOverTempValue))
            {
                return false;
            }
            if (!this.TryGetParam(ParameterKeys.TempLimit, out IParameter<double>? overTempValue))
            {
                return false;
            }

            // With a blower in use, the cap comes from BlowerKitHelper, and a current value above
            // it is requested down to the cap. The other branch only moves the cap and leaves the
            // value unchanged.
            if (BlowerKitHelper.CanHaveBlower(this) && BlowerKitHelper.UsingBlower(this))
            {
                userOverTempValue.MaxValue = BlowerKitHelper.MaxTempWithBlower(this);
                if (userOverTempValue.Value > userOverTempValue.MaxValue)
                {
                    userOverTempValue.ValueSetRequest(userOverTempValue.MaxValue);
                }
            }
            else
            {
                // Without a blower, the helper's no-blower limit is used when it returns one.
                // Otherwise the THERMISTOR_TRIP value is the cap.
                double? noBlowerTemp = BlowerKitHelper.MaxTempWithoutBlower(this);
                if (noBlowerTemp.HasValue)
                {
                    userOverTempValue.MaxValue = noBlowerTemp.Value;
                }
                else
                {
                    userOverTempValue.MaxValue = overTempValue.Value;
                }
            }

            userOverTempValue.UseMinMax = true;
            return true;
        }

        private void IMax_ValueChanged(object? sender, EventArgs args)
        {
            // Keeps break current, break dead time and several current limits within IMAX. It runs
            // once from ConfigureBounds and again on each IMAX change.
            if (!this.TryGetParam(ParameterKeys.IMax, out IParameter<double>? iMax))
            {
                return;
            }
            // Example: IMAX 20 gives IBREAK the range -20 to 20 and IBREAK_DEADTIME the range 0.02
            // to 20.
            this.TrySetMinMax(ParameterKeys.IBREAK, out INodeParameter<double>? _, -1 * iMax.Value, iMax.Value);
            this.TrySetMinMax(ParameterKeys.IBREAK_DEADTIME, out _, 0.001 * iMax.Value, iMax.Value);

            // These keys get only a new maximum of IMAX. Their minimum stays as it was, and
            // missing keys are skipped.
            ParameterKeys[] keys = new[] {
                ParameterKeys.POSITIVE_PEAK_CURRENT,
                ParameterKeys.INERTIA_RATIO,
                ParameterKeys.ECMAX_CURRENT,
                ParameterKeys.ECAUTO_CURLIMIT,
                ParameterKeys.ECTRACK_CURLIMIT,
                ParameterKeys.INTORQUE_POS_CURLIMIT,
                ParameterKeys.INTORQUE_NEG_CURLIMIT,
            };
            foreach (ParameterKeys key in keys)
            {
                this.TrySetMax(key, out INodeParameter<double>? _, iMax.Value);
            }
        }

        private void IbTrip_ValueChanged(object? sender, EventArgs args)
        {
            // ITRIP_SETTING is capped at the current TRIP_LEVEL value. If either parameter is
            // missing or has another value type, nothing changes.
            if (this.TryGetParam(ParameterKeys.IbTrip, out IParameter<double>? tripLevel)
                && this.TryGetParam(ParameterKeys.ITrip, out INodeParameter<double>? iTrip))
            {
                iTrip.MaxValue = tripLevel.Value;
                iTrip.UseMinMax = true;
            }
        }

        /// <returns>True if param was found and set</returns>
        private bool TrySetMinMax<T>(
            ParameterKeys key,
            [NotNullWhen(true)] out INodeParameter<T>? param,
            T min,
            T max)
            where T : IConvertible, IComparable
        {
            // Sets both bounds and turns on UseMinMax. The out parameter is non-null exactly when
            // this returns true.
            if (this.TryGetParam(key, out param))
            {
                param.MinValue = min;
                param.MaxValue = max;
                param.UseMinMax = true;
                return true;
            }
            return false;
        }
        private bool TrySetMinMax<T>(
            uint index,
            uint subindex,
            [NotNullWhen(true)] out IEcParameter<T>? param,
            T min,
            T max)
            where T : IConvertible, IComparable
        {
            // Applies only when this object is an EcNode and has an entry for the index/subindex
            // pair. It sets MinValue and MaxValue only; UseMinMax is not touched here.
            param = null;
            if (this is EcNode ecNode
                && ecNode.TryGetParam<T>(index, subindex, out param!))
            {
                param.MinValue = min;
                param.MaxValue = max;
                return true;
            }
            return false;
        }
        private bool TrySetMax<T>(
            ParameterKeys key,
            [NotNullWhen(true)] out INodeParameter<T>? param,
            T max)
            where T : IConvertible, IComparable
        {
            // Only the maximum is set, and the existing minimum is kept.
            if (this.TryGetParam(key, out param))
            {
                param.MaxValue = max;
                param.UseMinMax = true;
                return true;
            }
            return false;
        }
        private bool TrySetMax<T>(
            uint index,
            uint subindex,
            [NotNullWhen(true)] out IEcParameter<T>? param,
            T max)
            where T : IConvertible, IComparable
        {
            // The EC form of TrySetMax: it changes only MaxValue and only when this object is an
            // EcNode that has the object.
            param = null;
            if (this is EcNode ecNode
                && ecNode.TryGetParam(index, subindex, out param!))
            {
                param.MaxValue = max;
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        protected override void AddApplicationParams(cliINode node, IList<INodeParameterBase> parameters)
        {
            // Several of the added parameters receive the parameter list itself, so they can see
            // every entry added before them. StatusSwAccumReg is added only when the drive already
            // provides STATUS_SW_ACCUM.
            if (parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.Status1SwAccum) != null)
            {
                parameters.Add(new StatusSwAccumReg(node, parameters));
            }

            // RecommendedSpeedLimit is added only on MC nodes.
            if (NodeID == cliNodeIds.NODEID_CP)
            {
                parameters.Add(new RecommendedSpeedLimit(parameters));
            }

            // DistIntoSwitch is built with true on SC nodes and with false on every other node
            // except EC nodes, which get none.
            if (NodeID == cliNodeIds.NODEID_CS)
            {
                parameters.Add(new DistIntoSwitch(parameters, true));
            }
            else if (NodeID != cliNodeIds.NODEID_EC)
            {
                parameters.Add(new DistIntoSwitch(parameters, false));
            }
            parameters.Add(new InputActionsBitFieldParam(parameters));
            parameters.Add(new TuneAttackParam());
            parameters.Add(new TuneGStopParam());
            parameters.Add(new RmsPeak(parameters));
            parameters.Add(new VelMeasFilt(parameters));

            #region Application View
            parameters.Add(new ParamApplication<double>(ParameterKeys.INERTIA_RATIO, 8, cliUnitTypes.NO_UNIT, ParamGroups.ConfigurationInfo));

            var profileMoveAccel = new ParamApplication<int>(ParameterKeys.U_PROFILE_MOVE_ACCEL, 4, cliUnitTypes.VEL_TICKS_S2, ParamGroups.ConfigurationInfo, null, false);
            // Starts the profile move accel application setting at 700000 rather than leaving it
            // unset.
            profileMoveAccel.ValueInitialize(700000);
            parameters.Add(profileMoveAccel);

            // The scope's first monitor channel: full scale, filter and variable, held by the program.
            parameters.Add(new ParamApplication<double>(ParameterKeys.MonitorAmplitude, 8, cliUnitTypes.NO_UNIT, ParamGroups.ConfigurationInfo));

            parameters.Add(new ParamApplication<double>(ParameterKeys.MonitorFiltered, 8, cliUnitTypes.VEL_RPM, ParamGroups.ConfigurationInfo));
            parameters.Add(new ParamApplication<ushort>(ParameterKeys.MonitorVariable, 2, cliUnitTypes.NO_UNIT, ParamGroups.ConfigurationInfo, null));
            // Firmware version codes at or above 0x2000 add the second monitor channel's full
            // scale, filter and variable.
            if (node.Info.FirmwareVersionCode.Value() >= 0x2000u) // second monitor channel supported
            {
                parameters.Add(new ParamApplication<double>(ParameterKeys.MonitorAmplitude1, 8, cliUnitTypes.NO_UNIT, ParamGroups.ConfigurationInfo));

                parameters.Add(new ParamApplication<double>(ParameterKeys.MonitorFiltered1, 8, cliUnitTypes.VEL_RPM, ParamGroups.ConfigurationInfo));

                parameters.Add(new ParamApplication<ushort>(ParameterKeys.MonitorVariable1, 2, cliUnitTypes.NO_UNIT, ParamGroups.ConfigurationInfo, null));
            }
            #endregion

            #region Servo View
            // Each outer-loop gain is exposed under its own display name in the PID group.
            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKpout, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff KpOut", false));

            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKpzero, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff KpZero", false));

            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKiout, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff KiOut", false));

            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKizero, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff KiZero", false));

            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKii, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff Kii", false));

            parameters.Add(new ParamApplication<int>(ParameterKeys.EffKip, 4, cliUnitTypes.NO_UNIT, ParamGroups.TuningInfo,
                "Eff Kip", false));
            #endregion
        }

        /// <summary>
        /// Unhooks from the WeakEvents for Parameter Configuration.
        /// </summary>
        /// <param name="disposing">
        /// True is explicit disposal was requested
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes repeat calls do nothing. Handlers are removed only on
            // explicit disposal.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Removes each recorded pair. A parameter hooked by several handlers appears
                    // once per handler, so every one is removed.
                    foreach (var tuple in m_hookedParams)
                    {
                        (var param, var evtHandler) = tuple;
                        param.ValueChanged.RemoveHandler(evtHandler);
                    }
                    foreach (var tuple in m_hookedFieldEvents)
                    {
                        (var param, var evtHandler) = tuple;
                        param.ValueChanged.RemoveHandler(evtHandler);
                    }
                }
                // Base cleanup runs after the handlers are removed, on explicit disposal and
                // otherwise.
                base.Dispose(disposing); // let base class cleanup
            }
        }
    }
}
