/*
 * Runs test motions on one servo node and reports whether motion is active. A UI calls CanExecute
 * and Execute with a signed direction input: 0 stops, positive or negative starts a move, and
 * ToggleParam reverses the last single move. The four profiled types go through
 * RequestProfiledMove, which briefly writes the user's limits to the node and then restores them.
 * Position, velocity and torque go through UpdateStimulus, and the tracking error limit is
 * restored when the stimulus is turned off. Node status bits, alerts and access level feed change
 * handlers that raise the CanExecuteChanged and MotionActiveChanged weak events and keep
 * m_stopping current.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

#endregion // Using Directives

namespace Syraren.Applications.ClearView.Model.MotionGen
{
    /// <summary>
    /// Owns a set of local, range-checked copies of the motion settings and a set of live node
    /// parameters and status fields. The node sees the local values only for the length of a move
    /// request or a stimulus call.
    /// </summary>
    public class MotionGenerator : IDisposable
    {
        #region Fields
        /// <summary>
        /// CalculateAndSetPosnTrkErrLimit multiplies the position amplitude by this factor to get
        /// the tracking error limit for a position stimulus.
        /// </summary>
        private const double POSN_TRK_ERR_LIM_MULTIPLIER = 2;
        /// <summary>
        /// Lower bound for that tracking error limit, so a small position amplitude still gets a
        /// limit of at least 20.
        /// </summary>
        private const int MIN_TRK_ERR_LIM = 20;
        /// <summary>
        /// Upper bound for the dwell and also for the velocity and position stimulus periods.
        /// </summary>
        private const int MAX_DWELL_TIME = 9000;
        private const int MIN_DWELL_TIME = 1;
        /// <summary>
        /// Upper bound on the local Distance value. Distance has no lower bound here, and negative
        /// entries are turned positive by Distance_ValueChanged.
        /// </summary>
        private const int MAX_DISTANCE_LIMIT = 99999999;

        #endregion // Fields

        #region Fields
        /// <summary>
        /// Weak events, so listeners are not kept alive by this object. Dispose disposes all of
        /// them.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_motionTypeChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_motionActiveChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_motionTypeWriteAccessChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_singleMoveChangedDir = new WeakEvent<EventArgs>();

        #endregion // Fields

        #region Features

        /// <summary>
        /// Sentinel input for Execute and CanExecute. With SingleProfiled it means "move opposite
        /// to the last single move". With any other motion type it is just a negative input, so the
        /// move goes in reverse.
        /// </summary>
        public int ToggleParam => int.MinValue;
        #endregion // Features

        #region Construction and Destruction

        /// <summary>
        /// Fails fast: if any required node parameter or status field is missing, the object is
        /// never created. The operating mode and the shutdown mask are optional and may stay null.
        /// </summary>
        internal MotionGenerator(INodeAccessLevel accessLevel, IParameterTable paramTable, ISimpleMotion simpleMotion)
        {
            // Confirm required parameters are not null
            if (!paramTable.TryGetParam(ParameterKeys.VelocityLimit, out INodeParameter<double> paramVelLimit) ||
                !paramTable.TryGetParam(ParameterKeys.AccelLimit, out INodeParameter<double> paramAccelLimit) ||
                !paramTable.TryGetParam(ParameterKeys.MoveDwell, out INodeParameter<double> paramDwell) ||
                !paramTable.TryGetParam(ParameterKeys.VelocityCmd, out IParameter<double> paramVelCmd) ||
                !paramTable.TryGetParam(ParameterKeys.TrackingErrorLimit, out IParameter<int> paramTrackingErrLimit) ||
                !paramTable.TryGetParam(ParameterKeys.HLFB_SCALED_ENCODERS_PER_REV, out IParameter<int> paramHlfbScaledEncPerRev) ||
                !paramTable.TryGetParam(ParameterKeys.HLFB_LOAD_EFFECTIVE_ENCODERS_PER_REV, out IParameter<int> paramHlfbLoadEffEncPerRev) ||
                !paramTable.TryGetParam(ParameterKeys.CmdTuneDelay, out IParameter<double> paramCmdTuneDelay) ||
                !paramTable.TryGetBitFieldParam(ParameterKeys.AlertRegister, out IBitFieldParam paramAlertReg) ||
                !paramTable.TryGetBitFieldParam(ParameterKeys.Status1Rt, out IBitFieldParam paramStatusRT) ||
                !paramTable.TryGetBitFieldParam(ParameterKeys.CMD_STATUS_RT, out IBitFieldParam cmdStatusParam) ||
                !paramTable.TryGetParam(ParameterKeys.DEV_ID, out IParameter<double> devIDParam) ||
                !paramStatusRT.TryGetField("MoveBufAvail", out IParamField moveBufAvailable) ||
                !paramStatusRT.TryGetField("Ready", out IParamField ready) ||
                !paramStatusRT.TryGetField("MoveCmdComplete", out IParamField commandGenDone) ||
                !paramStatusRT.TryGetField("MoveCmdNeg", out IParamField moveCmdNeg) ||
                !paramStatusRT.TryGetField("Enabled", out IParamField enabled) ||
                !paramStatusRT.TryGetField("Homing", out IParamField homing) ||
                !paramStatusRT.TryGetField("MoveDone", out IParamField moveDone) ||
                !paramStatusRT.TryGetField("MoveCancelled", out IParamField moveCancelled) ||
                !paramStatusRT.TryGetField("InPosLimit", out IParamField inPosLimit) ||
                !paramStatusRT.TryGetField("InNegLimit", out IParamField inNegLimit) ||
                !paramStatusRT.TryGetField("AlertPresent", out IParamField alertPresent))
            {
                // Thrown before any field is assigned or any handler is attached, so a failed
                // construction leaves no subscriptions behind.
                throw new InvalidOperationException("MotionGenerator Required parameters are not available");
            }

            m_devID = devIDParam;
            m_accessLevel = accessLevel;
            m_motion = simpleMotion;
            m_paramAccelLimit = paramAccelLimit;
            m_paramVelLimit = paramVelLimit;
            m_paramDwell = paramDwell;
            m_paramVelCmd = paramVelCmd;
            m_paramTrackingErrLimit = paramTrackingErrLimit;
            m_paramAlertReg = paramAlertReg;
            CmdTuneDelay = paramCmdTuneDelay;

            // Casts the device ID to uint and drops its low 8 bits, then compares the rest with
            // the model value. Only these two models get an operating-mode parameter; for all
            // others m_opMode stays null, and Execute then skips writing it.
            if (((uint)m_devID.Value >> 8) == (double)NetworkNodeModels.HLFBNetNodeModel)
            {
                paramTable.TryGetParam(ParameterKeys.SimulatedOpMode, out m_opMode);
            }
            else if (((uint)m_devID.Value >> 8) == (double)NetworkNodeModels.HLFB2NetNodeModel)
            {
                paramTable.TryGetParam(ParameterKeys.SimulatedOpMode, out m_opMode);
            }

            // A missing shutdown mask leaves the field null. NonLimitAlertsPresent then never
            // reports an alert.
            paramTable.TryGetBitFieldParam(ParameterKeys.EventShutdownMask, out m_paramEventShutdownMask);
            m_moveBufAvailable = moveBufAvailable;
            m_commandGenDone = commandGenDone;
            m_ready = ready;
            // Seeds the toggle direction from the node's current move-negative bit, so the first
            // toggle moves away from the direction of the last commanded move.
            SingleMoveDir = moveCmdNeg.Value != 0;
            m_enabled = enabled;
            m_homing = homing;
            m_moveDone = moveDone;
            m_moveCancelled = moveCancelled;
            m_moveCmdNeg = moveCmdNeg;
            m_inPosLimit = inPosLimit;
            m_inNegLimit = inNegLimit;
            m_alertPresent = alertPresent;

            // The first baseline for restoring the tracking error limit. Execute takes a new
            // baseline before each position or velocity stimulus started from rest.
            m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;

            // A local setting, not a node parameter, capped at MAX_DISTANCE_LIMIT.
            m_distance = new ParamApplication<int>("Distance", 4, cliUnitTypes.DX_TICK, true)
            {
                MaxValue = MAX_DISTANCE_LIMIT,
                UseMinMax = true
            };
            m_velLimit = new ParamApplication<double>(paramVelLimit);
            m_accelLimit = new ParamApplication<double>(paramAccelLimit);
            // Wraps the node's dwell parameter but clamps the local copy to 1..9000.
            m_dwell = new ParamApplication<double>(paramDwell)
            {
                MinValue = MIN_DWELL_TIME,
                MaxValue = MAX_DWELL_TIME,
                UseMinMax = true
            };

            // Velocity and position amplitudes are limited to the signed 16-bit range. Negative
            // entries are still turned positive by their change handlers, and the sign comes only
            // from the direction at Execute time.
            m_velAmplitude = new ParamApplication<double>("VelAmplitude", 8, cliUnitTypes.VEL_RPM, true)
            {
                MinValue = short.MinValue,
                MaxValue = short.MaxValue,
                UseMinMax = true
            };
            m_velPeriod = new ParamApplication<double>("VelPeriod", 8, cliUnitTypes.TIME_MSEC, true)
            {
                MaxValue = MAX_DWELL_TIME,
                UseMinMax = true
            };
            m_posnAmplitude = new ParamApplication<int>("PosnAmplitude", 4, cliUnitTypes.DX_TICK, true)
            {
                MinValue = short.MinValue ,
                MaxValue = short.MaxValue,
                UseMinMax = true
            };
            m_posnPeriod = new ParamApplication<double>("PosnPeriod", 8, cliUnitTypes.TIME_MSEC, true)
            {
                MaxValue = MAX_DWELL_TIME ,
                UseMinMax = true
            };
            // Torque amplitude is limited to ±100, with the same sign handling as the other
            // amplitudes.
            m_trqAmplitude = new ParamApplication<double>("TrqAmplitude", 8, cliUnitTypes.PERCENT_MAX, true)
            {
                MinValue = -100,
                MaxValue = 100,
                UseMinMax = true
            };
            m_trqPeriod = new ParamApplication<double>("TrqPeriod", 8, cliUnitTypes.TIME_MSEC, true)
            {
                MaxValue = 9000,
                UseMinMax = true
            };

            // This model uses the load-effective encoder density. All other models use the scaled
            // density. Every density-based default below depends on this choice.
            if (((uint)m_devID.Value >> 8) == (double)NetworkNodeModels.ClearPathSCNetNodeModel)
            {
                EffEncDens = paramHlfbLoadEffEncPerRev;
            }
            else
            {
                EffEncDens = paramHlfbScaledEncPerRev;
            }
            
            // These are integer expressions, so they truncate before ValueInitialize. For example,
            // with a density of 6400: accel = 1000*6400/60 = 106666, vel = 250*6400/60 = 26666,
            // velocity amplitude = 6400/120 = 53, and distance and position amplitude = 6400.
            m_accelLimit.ValueInitialize(1000 * EffEncDens.Value / 60);
            m_velLimit.ValueInitialize(250 * EffEncDens.Value / 60);
            m_dwell.ValueInitialize(250);
            m_distance.ValueInitialize(EffEncDens.Value);
            // Setting the type here already runs UpdateParamAccess once. The explicit call below
            // covers the amplitude and period fields, which that pass leaves alone.
            MotionType = MotionTypes.SingleProfiled;
            m_velAmplitude.ValueInitialize(EffEncDens.Value / 120);
            m_velPeriod.ValueInitialize(250);
            m_posnAmplitude.ValueInitialize(EffEncDens.Value);
            m_posnPeriod.ValueInitialize(1000);
            m_trqAmplitude.ValueInitialize(10);
            m_trqPeriod.ValueInitialize(250);
            UpdateParamAccess();

            // Handlers are attached only after the defaults are seeded, so the seeding calls are
            // not seen by them. Every AddHandler here has a matching RemoveHandler in Dispose.
            m_distance.ValueChanged.AddHandler(Distance_ValueChanged);
            m_posnAmplitude.ValueChanged.AddHandler(PosnAmpl_ValueChanged);
            m_velAmplitude.ValueChanged.AddHandler(VelAmpl_ValueChanged);
            m_trqAmplitude.ValueChanged.AddHandler(TrqAmpl_ValueChanged);
            m_accessLevel.AccessLevelChanged.AddHandler(Value_AccessLevelChanged);
            m_moveBufAvailable.ValueChanged.AddHandler(MoveBufAvailable_ValueChanged);
            m_commandGenDone.ValueChanged.AddHandler(CommandGenDone_ValueChanged);
            m_ready.ValueChanged.AddHandler(CanExecute_ValueChanged);
            m_homing.ValueChanged.AddHandler(CanExecute_ValueChanged);
            m_moveDone.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_moveDone.ValueChanged.AddHandler(MoveDone_ValueChanged);
            m_enabled.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_moveCancelled.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_moveCancelled.ValueChanged.AddHandler(CanExecute_ValueChanged);
            m_paramAlertReg.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_alertPresent.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_inPosLimit.ValueChanged.AddHandler(MotionActive_ValueChanged);
            m_inNegLimit.ValueChanged.AddHandler(MotionActive_ValueChanged);

        }
        #endregion // Construction and Destruction

        #region Properties

        public INodeParameter<int> Distance => m_distance;
        public INodeParameter<double> AccelLimit => m_accelLimit;
        public INodeParameter<double> VelLimit => m_velLimit;
        public INodeParameter<double> Dwell => m_dwell;
        public INodeParameter<double> VelAmplitude => m_velAmplitude;
        public INodeParameter<double> VelPeriod => m_velPeriod;
        public INodeParameter<int> PosnAmplitude => m_posnAmplitude;
        public INodeParameter<double> PosnPeriod => m_posnPeriod;
        public INodeParameter<double> TrqAmplitude => m_trqAmplitude;
        public INodeParameter<double> TrqPeriod => m_trqPeriod;
        public IParameter<double> CmdTuneDelay { get; } // CMD_TUNE_DELAY only written to on device and not needed for streaming.


        /// <summary>
        /// Picks the positive limit when the last commanded move was not negative, otherwise the
        /// negative limit.
        /// </summary>
        private bool MoveInDirectionOfLimit => m_moveCmdNeg.Value == 0 ? InPosLimit : InNegLimit;
        private bool InPosLimit => m_inPosLimit.Value == 1;
        private bool InNegLimit => m_inNegLimit.Value == 1;
        /// <summary>
        /// Set once in the constructor from the model check. It is the scale for the default
        /// distances, speeds and amplitudes.
        /// </summary>
        public IParameter<int> EffEncDens { get; private set; }

        #endregion // Properties

        #region Operations



        /// <summary>
        /// The four amplitude and distance handlers just flip a negative entry to positive.
        /// Direction is always applied later, as a separate sign.
        /// </summary>
        private void Distance_ValueChanged(object sender, EventArgs args)
        {
            ForcePositive(m_distance);
        }

        private void PosnAmpl_ValueChanged(object sender, EventArgs args)
        {
            ForcePositive(m_posnAmplitude);
        }

        private void VelAmpl_ValueChanged(object sender, EventArgs args)
        {
            ForcePositive(m_velAmplitude);
        }

        private void TrqAmpl_ValueChanged(object sender, EventArgs args)
        {
            ForcePositive(m_trqAmplitude);
        }

        /// <summary>
        /// Only negative values are changed. Zero and positive values are left as they are.
        /// int.MinValue has no positive counterpart, so it is mapped to int.MaxValue instead of
        /// being passed to Math.Abs, which would throw on that value.
        /// </summary>
        private static void ForcePositive(IParameter<int> param)
        {
            if (param.Value < 0)
            {
                if (param.Value == int.MinValue)
                {
                    param.ValueSetRequest(int.MaxValue);
                }
                else
                {
                    param.ValueSetRequest(Math.Abs(param.Value));
                }
            }
        }

        /// <summary>
        /// The double version mirrors the int version: the most negative finite double maps to
        /// double.MaxValue, and any other negative value maps to its absolute value.
        /// </summary>
        private static void ForcePositive(IParameter<double> param)
        {
            if (param.Value < 0)
            {
                if (param.Value == double.MinValue)
                {
                    param.ValueSetRequest(double.MaxValue);
                }
                else
                {
                    param.ValueSetRequest(Math.Abs(param.Value));
                }
            }
        }

        /// <summary>
        /// Restores the persisted settings. A NaN field means "not persisted" and keeps the current
        /// value. The motion type is set first, so write access matches the restored type before
        /// the values land. Distance and position amplitude are truncated by the int casts.
        /// </summary>
        public void InitializeMotionParams(PersistedMotionSettings settings)
        {
            MotionType = settings.MotionGenType;
            m_distance.ValueInitialize(!double.IsNaN(settings.MotionGenProfiledDistance) ? (int)settings.MotionGenProfiledDistance : Distance.Value);
            m_velLimit.ValueInitialize(!double.IsNaN(settings.MotionGenProfiledVelocity) ? settings.MotionGenProfiledVelocity : VelLimit.Value);
            m_accelLimit.ValueInitialize(!double.IsNaN(settings.MotionGenProfiledAcceleration) ? settings.MotionGenProfiledAcceleration : AccelLimit.Value);
            m_dwell.ValueInitialize(!double.IsNaN(settings.MotionGenDwell) ? settings.MotionGenDwell : Dwell.Value);
            m_velAmplitude.ValueInitialize(!double.IsNaN(settings.VelAmplitude) ? settings.VelAmplitude : VelAmplitude.Value);
            m_velPeriod.ValueInitialize(!double.IsNaN(settings.VelPeriod) ? settings.VelPeriod : VelPeriod.Value);
            m_posnAmplitude.ValueInitialize(!double.IsNaN(settings.PosnAmplitude) ? (int)settings.PosnAmplitude : PosnAmplitude.Value);
            m_posnPeriod.ValueInitialize(!double.IsNaN(settings.PosnPeriod) ? settings.PosnPeriod : PosnPeriod.Value);
            m_trqAmplitude.ValueInitialize(!double.IsNaN(settings.TrqAmplitude) ? settings.TrqAmplitude : TrqAmplitude.Value);
            m_trqPeriod.ValueInitialize(!double.IsNaN(settings.TrqPeriod) ? settings.TrqPeriod : TrqPeriod.Value);
        }
        #endregion // Operations

        #region Methods

        /// <summary>
        /// Only a real change updates write access and raises the change events. Assigning the same
        /// type does nothing.
        /// </summary>
        public MotionTypes MotionType
        {
            get => m_motionType;
            set
            {
                if (m_motionType != value)
                {
                    m_motionType = value;
                    UpdateParamAccess();
                    m_motionTypeChanged.Invoke(this, EventArgs.Empty);
                    m_canExecuteChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each case sets write access only for the fields its motion type uses. Fields of other
        /// types keep whatever access they had before. Dwell is read-only for single and
        /// constant-velocity moves because those requests never write the dwell.
        /// </summary>
        private void UpdateParamAccess()
        {
            switch (m_motionType)
            {
                case MotionTypes.SingleProfiled:
                    m_distance.WriteAccess = MotionTypeWriteAccess;
                    m_velLimit.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = MotionTypeWriteAccess;
                    m_dwell.WriteAccess = false;
                    break;
                case MotionTypes.BackAndForthProfiled:
                case MotionTypes.RepeatingProfiled:
                    m_distance.WriteAccess = MotionTypeWriteAccess;
                    m_velLimit.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = MotionTypeWriteAccess;
                    m_dwell.WriteAccess = MotionTypeWriteAccess;
                    break;
                case MotionTypes.ConstantVelocityProfiled:
                    m_distance.WriteAccess = false;
                    m_velLimit.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = MotionTypeWriteAccess;
                    m_dwell.WriteAccess = false;
                    break;
                // The stimulus types lock the acceleration and velocity limits, because the
                // stimulus calls do not use them.
                case MotionTypes.Velocity:
                    m_velAmplitude.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = false;
                    m_velLimit.WriteAccess = false;
                    m_velPeriod.WriteAccess = MotionTypeWriteAccess;
                    break;
                case MotionTypes.Position:
                    m_posnAmplitude.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = false;
                    m_velLimit.WriteAccess = false;
                    m_posnPeriod.WriteAccess = MotionTypeWriteAccess;
                    break;
                case MotionTypes.Torque:
                    m_trqAmplitude.WriteAccess = MotionTypeWriteAccess;
                    m_accelLimit.WriteAccess = false;
                    m_velLimit.WriteAccess = false;
                    m_trqPeriod.WriteAccess = MotionTypeWriteAccess;
                    break;
            }

            // Raised on every call, including type changes and access-level changes, so bound
            // controls can re-read WriteAccess.
            m_motionTypeWriteAccessChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Editing requires at least Configurator access, the same threshold that CanExecute uses.
        /// </summary>
        public bool MotionTypeWriteAccess => (int)m_accessLevel.Current >= (int)sFndCLIWrapper.cliNodeAccessLevel.TUNE;

        #endregion // Methods

        #region IRelayCommand<int>

        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;
        public IWeakEvent<EventArgs> Executed => m_executed;
        public IWeakEvent<EventArgs> MotionTypeChanged => m_motionTypeChanged;
        public IWeakEvent<EventArgs> MotionActiveChanged => m_motionActiveChanged;
        public IWeakEvent<EventArgs> MotionTypeWriteAccessChanged => m_motionTypeWriteAccessChanged;
        /// <summary>
        /// True means the last single move was in the negative direction. The setter raises its
        /// event on every assignment, even when the value does not change.
        /// </summary>
        public bool SingleMoveDir
        {
            get => m_singleMoveDir;
            private set
            {
                m_singleMoveDir = value;
                m_singleMoveChangedDir.Invoke(this, EventArgs.Empty);
            }
        }
        public IWeakEvent<EventArgs> SingleMoveDirChanged => m_singleMoveChangedDir;
        /// <summary>
        /// Stops whichever stimulus matches the current type, passing the current amplitude and
        /// period along with the OFF mode. Profiled types fall through and do nothing.
        /// </summary>
        public void SetStimStateOff()
        {

            if (m_motionType == MotionTypes.Position)
            {
                UpdateStimulus(cliStimModes.STIM_OFF, m_posnAmplitude.Value, m_posnPeriod.Value);
                // Puts back the tracking error limit that Execute saved before the position or
                // velocity stimulus changed it.
                m_paramTrackingErrLimit.ValueSetRequest(m_initialTrackingErrLimit);
            }
            else if (m_motionType == MotionTypes.Velocity)
            {
                UpdateStimulus(cliStimModes.STIM_OFF, m_velAmplitude.Value, m_velPeriod.Value);
                m_paramTrackingErrLimit.ValueSetRequest(m_initialTrackingErrLimit);
            }
            else if (m_motionType == MotionTypes.Torque)
            {
                // Torque never changes the tracking error limit, so nothing is restored here.
                UpdateStimulus(cliStimModes.STIM_OFF, m_trqAmplitude.Value, m_trqPeriod.Value);
            }
        }

        /// <summary>
        /// Calculate how long the stimulus should take based on the profile parameters. This is independent of direction - it accounts for both acceleration/deceleration, and dwell times between moves.
        /// </summary>
        /// <returns>Estimated move duration in ms.</returns>
        public double MeasureMoveDuration()
        {
            int distance = Distance.Value; // Total distance we're moving, in encoder counts
            double accelTime;
            double triangularSectionWindowS;
            double constantVelocityWindowS;
            double velLimit = VelLimit.Value;
            double accelLimit = AccelLimit.Value;

            // Trapezoidal move uses full vel limit. Triangular move caused by moves too short to reach full limit uses the max vel achievable.
            accelTime = velLimit / accelLimit;
            // The time to reach full speed is v/a. Accelerating and then decelerating covers v*t
            // counts in total, which this line computes.
            triangularSectionWindowS = accelTime * velLimit;
            // If the full ramp would be longer than the distance, the profile is triangular.
            // Distance grows with the square of the ramp time, so the ramp time is scaled by the
            // square root of the ratio. Example: v=1000, a=10000, distance=25 gives t=0.1,
            // window=100, t=0.1*sqrt(0.25)=0.05, and a result of 100 ms plus the tune delay.
            if (triangularSectionWindowS >= distance)
            {
                accelTime *= Math.Sqrt(distance / triangularSectionWindowS);
                constantVelocityWindowS = 0;
            }
            else
            {
                // Trapezoid case, for example v=1000, a=10000, distance=6400: window=100,
                // cruise=(6400-100)/1000=6.3 s, total=(0.2+6.3)*1000=6500 ms plus the tune delay.
                // The dwell is not part of this sum.
                constantVelocityWindowS = (distance - triangularSectionWindowS) / velLimit;
            }

            // Add up components of the move: 2 * accel time (both the accelerate and decelerate sections), plus the constant velocity time.
            return ((accelTime * 2) + constantVelocityWindowS) * 1000 + CmdTuneDelay.Value; // delay for next move is added to duration;
        }

        /// <summary>
        /// Input 0 stops motion. ToggleParam with SingleProfiled reverses the last single move. Any
        /// other input gives a direction from its sign. The stop path returns early and never
        /// touches direction, the operating mode or the tracking limit.
        /// </summary>
        public void Execute(int input)
        {
            // A refused command raises an error and returns without any node writes.
            if (!CanExecute(input))
            {
                HelperFunctions.RaiseCommandFailedError($"MotionGenerator command with input of {input} cannot execute.");
                return;
            }

            if (input == 0)
            {
                // Stimulus types, which are not in the profiled list, are stopped by switching the
                // stimulus off, not by a stop request.
                if (!FilteredMotionTypes.Contains(m_motionType))
                {
                    SetStimStateOff();
                }
                else
                {
                    // Single and constant-velocity moves stop harshly at once. The repeating types
                    // first ask for a soft stop, and a second stop while m_stopping is still set
                    // escalates to a harsh stop.
                    if (m_motionType == MotionTypes.SingleProfiled || m_motionType == MotionTypes.ConstantVelocityProfiled)
                    {
                        m_stopping = true;
                        m_motion.StopRequest(NodeStopType.Abrupt);
                    }
                    else
                    {
                        // m_stopping stays set until a new profiled move is requested, or the move
                        // buffer or command generator reports done. Until then, further stops are
                        // harsh.
                        if (!m_stopping)
                        {
                            m_stopping = true;
                            m_motion.StopRequest(NodeStopType.Ramp);
                        }
                        else
                        {
                            m_motion.StopRequest(NodeStopType.Abrupt);
                        }
                    }
                    
                }
                return;
            }

            int directionModifier;
            // Toggle trace: if SingleMoveDir is true (last move negative), the modifier is +1, the
            // flag is flipped to false, and the SingleProfiled case then sets it to (1<0)=false
            // again. So the flag always records the sign of the move just requested.
            if (m_motionType == MotionTypes.SingleProfiled && input == ToggleParam)
            {
                directionModifier = SingleMoveDir ? 1 : -1;
                SingleMoveDir = !SingleMoveDir;
            }
            else
            {
                // ToggleParam with any other type lands here as a negative input, giving -1.
                directionModifier = input > 0 ? 1 : -1;
                // On the two models that have it, the operating-mode parameter is set to 0 before
                // every non-toggle move. Toggled single moves skip this write.
                if (m_opMode != null)
                {
                    m_opMode.ValueSetRequest(0);
                }
            }
            switch (m_motionType)
            {
                case MotionTypes.BackAndForthProfiled:
                    RequestProfiledMove(directionModifier, shouldRepeat: true, shouldReciprocate: true, velocityMove: false);
                    break;
                case MotionTypes.RepeatingProfiled:
                    RequestProfiledMove(directionModifier, shouldRepeat: true, shouldReciprocate: false, velocityMove: false);
                    break;
                case MotionTypes.SingleProfiled:
                    SingleMoveDir = directionModifier < 0;
                    RequestProfiledMove(directionModifier, shouldRepeat: false, shouldReciprocate: false, velocityMove: false);
                    break;
                case MotionTypes.ConstantVelocityProfiled:
                    RequestProfiledMove(directionModifier, shouldRepeat: false, shouldReciprocate: false, velocityMove: true);
                    break;
                case MotionTypes.Position:
                {
                    // The sign comes only from the direction, since the stored amplitude is kept
                    // non-negative.
                    double amplitude = m_posnAmplitude.Value * directionModifier;
                    if (!Moving)
                    {
                        m_paramTrackingErrLimit.Refresh();
                        // Refreshes first so that the baseline used by SetStimStateOff is the node's
                        // current limit, not a stale cached one.
                        m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;
                    }
                    // Must run before the stimulus starts, so the widened limit is already in
                    // place when motion begins.
                    CalculateAndSetPosnTrkErrLimit();
                    UpdateStimulus(cliStimModes.STIM_POSN, amplitude, m_posnPeriod.Value);
                    m_executed.Invoke(this, EventArgs.Empty);
                    break;
                }
                case MotionTypes.Velocity:
                {
                    double amplitude = m_velAmplitude.Value * directionModifier;
                    if (!Moving)
                    {
                        m_paramTrackingErrLimit.Refresh();
                        m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;
                    }
                    // Same refresh-and-save step as position. The limit is then set to -1 on one
                    // model and 0 on all others, and SetStimStateOff later writes the saved value
                    // back.
                    m_paramTrackingErrLimit.ValueSetRequest((((uint)m_devID.Value) >> 8) == (double)NetworkNodeModels.HLFBNetNodeModel ? -1 : 0);
                    UpdateStimulus(cliStimModes.STIM_VEL, amplitude, m_velPeriod.Value);
                    m_executed.Invoke(this, EventArgs.Empty);
                    break;
                }
                case MotionTypes.Torque:
                {
                    // Torque skips the tracking error limit entirely, and SetStimStateOff likewise
                    // restores nothing for it.
                    double amplitude = m_trqAmplitude.Value * directionModifier;
                    UpdateStimulus(cliStimModes.STIM_TRQ, amplitude, m_trqPeriod.Value);
                    m_executed.Invoke(this, EventArgs.Empty);
                    break;
                }
            }
        }

        /// <summary>
        /// Do a move based on the current profile parameters
        /// </summary>
        /// <param name="directionModifier">Positive to move Forward, Negative to move Reverse.</param>
        /// <param name="shouldRepeat">Repeat the move instead of performing a single move</param>
        /// <param name="shouldReciprocate">Whether the move we repeatedly perform is reciprocating between our position and position +/- distance</param>
        /// <param name="velocityMove">bool indication this is a move at constant velocity.</param>
        private void RequestProfiledMove(int directionModifier, bool shouldRepeat = false, bool shouldReciprocate = false, bool velocityMove = false)
        {
            // Make note of previous values for restoration after the move is requested
            double prevAccelLimit = m_paramAccelLimit.Value;
            // These are the node's live values, read before any write, so the finally block can
            // put them back.
            double prevVelLimit = m_paramVelLimit.Value;
            double prevDwell = m_paramDwell.Value;


            // The check runs before any write, so a too-fast request leaves the node's limits
            // untouched and raises neither Executed nor the motion-active events.
            if (VelLimit.Value > m_paramVelLimit.MaxValue)
            {
                MessageWindowLogger.LogMessage(new cnException(cliCNErrCode.cnSTIM_ERRORS_READY_FAILED_AMP_LIMIT_EXCEEDED));
                // The move is too fast
                return;
            }
            // Request our limits
            m_paramAccelLimit.ValueSetRequest(AccelLimit.Value);
            // The local values are pushed to the node only around the request. A constant-velocity
            // move does not write or restore the dwell.
            m_paramVelLimit.ValueSetRequest(VelLimit.Value);
            if (!velocityMove)
            {
                m_paramDwell.ValueSetRequest(Dwell.Value);
            }

            // Perform the action, and then restore our limits
            try
            {
               
                // A velocity move uses the velocity limit itself as the signed target speed.
                // Distance and dwell are not used.
                if (velocityMove)
                {
                    m_motion.VelocityMoveRequest(directionModifier * VelLimit.Value);
                }
                else
                {
                    // Actually perform our move!
                    int moveDistance = Distance.Value * directionModifier;
                    // Repeating moves pass shouldRepeat both as the repeat flag and as the last
                    // argument. Reciprocation is set only for back-and-forth.
                    m_motion.RelativePositionMoveRequest(moveDistance,
                        shouldRepeat,
                        shouldReciprocate,
                        shouldRepeat);
                }

                // Cleared only after the request returns without throwing, so a new move resets
                // the soft-then-harsh stop sequence.
                m_stopping = false;
                m_executed.Invoke(this, EventArgs.Empty);
                UpdateMotionActive();
            }
            catch (Exception ex)
            {
                MessageWindowLogger.LogMessage(ex);
                throw;
            }
            finally
            {
                // Runs on success, on exception and after the rethrow, so the node always ends
                // with its earlier acceleration, velocity and (for position moves) dwell values.
                m_paramAccelLimit.ValueSetRequest(prevAccelLimit);
                m_paramVelLimit.ValueSetRequest(prevVelLimit);
                if (!velocityMove)
                {
                    m_paramDwell.ValueSetRequest(prevDwell);
                }
            }
        }

        /// <summary>
        /// For constant-velocity moves, motion means the generator is not done or the refreshed
        /// velocity command is nonzero, unless a stop is in progress. All other types count as
        /// moving while the stimulus mode is anything but OFF.
        /// </summary>
        private bool Moving
        {
            get
            {
                if (m_motionType == MotionTypes.ConstantVelocityProfiled)
                {
                    m_paramVelCmd.Refresh();
                    return ((m_commandGenDone.Value == 0 || m_paramVelCmd.Value != 0) && !m_stopping);
                }
                else
                {
                    // Any failure to read the stimulus mode is reported as not moving, not thrown.
                    try
                    {
                        cliStimModes mode = m_motion.GetStimMode();
                        return !mode.Equals(cliStimModes.STIM_OFF);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Active only while moving, enabled, and free of alerts other than limit alerts. Limit
        /// hits alone do not clear this flag.
        /// </summary>
        public bool MotionActive => Moving && !NonLimitAlertsPresent && m_enabled.Value != 0;

        // Checks if there are alerts present in the direction in question.  When passing ToggleParam, it checks in the single move direction.
        private bool CheckAlertsInDirection(int dir)
        {
            // Resolves the toggle sentinel into the stored single-move direction. Any other input
            // is clamped to -1, 0 or +1. For example, 5 becomes +1 and ToggleParam with a
            // non-single type becomes -1.
            if (m_motionType == MotionTypes.SingleProfiled && (dir == ToggleParam)) //special case for single move toggle
            {
                dir = SingleMoveDir ? +1 : -1;
            }
            else
            {
                // After clamping, a limit in the move's own direction blocks the move. A limit in
                // the opposite direction does not.
                dir = Math.Clamp(dir, -1, +1);
            }

            switch (dir)
            {
                // -1 represents reverse
                case -1:
                    return (InNegLimit ? true : NonLimitAlertsPresent);
                // 1 represents forward
                case 1:
                    return (InPosLimit ? true : NonLimitAlertsPresent);
            }
            // Reached only for a clamped value of 0, where any limit or alert blocks.
            return NonLimitAlertsPresent || InNegLimit || InPosLimit;
        }

        /// <summary>
        /// True only when the summary alert bit is set and at least one raised alert bit is neither
        /// a limit bit nor masked off. An alert with no matching shutdown mask field counts as able
        /// to stop the move. If there is no shutdown mask parameter, the result is always false.
        /// </summary>
        private bool NonLimitAlertsPresent
        {
            get
            {
                if (m_alertPresent.Value != 0)
                {
                    // Check for individual alert bits
                    foreach (var bit in m_paramAlertReg.GetAllFields())
                    {
                        if (bit.Value != 0)
                        {
                            switch (bit.Key)
                            {
                                case "LimSwitchActivated":
                                case "SoftLimitExceeded":
                                    // ignore LimSWActivated and SoftLimitExceeded bit
                                    break;
                                default:
                                    // Check if the specific alert has been masked off in the shutdown register
                                    if (m_paramEventShutdownMask != null)
                                    {
                                        // A missing mask field or a nonzero mask bit means the
                                        // alert stops the move, and the scan ends early with true.
                                        if (!m_paramEventShutdownMask.TryGetField(bit.Key, out IParamField shutdownMaskField) ||
                                                shutdownMaskField.Value != 0)
                                        {
                                            //Alert can stop our move
                                            return true;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Also the result when the summary bit is set but every raised bit is a limit bit
                // or is masked off.
                return false;
            }
        }

        /// <summary>
        /// Both events are always raised together, because every state change that affects motion
        /// also affects whether commands can run.
        /// </summary>
        private void UpdateMotionActive()
        {
            m_motionActiveChanged.Invoke(this, EventArgs.Empty);
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// On failure it logs a warning and the exception, then rethrows to the caller of Execute.
        /// The finally block still raises the motion-active and can-execute events, whether the
        /// call worked or not.
        /// </summary>
        private void UpdateStimulus(cliStimModes mode, double amplitude, double period)
        {
            try
            {
                m_motion.SetStimulus(mode, amplitude, period);
            }
            catch (Exception ex)
            {
                TekLogger.LogWarn($"{nameof(MotionGenerator)}: Failed to set stimulus state to stimulus mode {mode}.");
                MessageWindowLogger.LogMessage(ex);
                throw;
            }
            finally
            {
                UpdateMotionActive();
            }
        }

        private void CalculateAndSetPosnTrkErrLimit()
        {
            // Example: amplitude 6400 gives a limit of 12800. Amplitude 5 gives 10, which the next
            // line raises to MIN_TRK_ERR_LIM, 20.
            int posnTrkErrorLimit = (int)((POSN_TRK_ERR_LIM_MULTIPLIER) * Math.Abs(m_posnAmplitude.Value));
            int newErrorLimit = posnTrkErrorLimit < MIN_TRK_ERR_LIM ? MIN_TRK_ERR_LIM : posnTrkErrorLimit;
            m_paramTrackingErrLimit.ValueSetRequest(newErrorLimit);
        }

        /// <summary>
        /// Access changes re-evaluate both field write access and command availability, since both
        /// use the Configurator threshold.
        /// </summary>
        private void Value_AccessLevelChanged(object sender, EventArgs e)
        {
            UpdateParamAccess();
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any change of the buffer-available bit re-evaluates CanExecute. For the repeating types,
        /// a nonzero value also ends the stopping state.
        /// </summary>
        private void MoveBufAvailable_ValueChanged(object sender, ValueChangedEventArgs<uint> e)
        {
            if (m_motionType.Equals(MotionTypes.BackAndForthProfiled) || (m_motionType.Equals(MotionTypes.RepeatingProfiled)))
            {
                if (m_moveBufAvailable?.Value != 0)
                {
                    m_stopping = false;
                    UpdateMotionActive();
                }
            }
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The can-execute check runs for every motion type. Only a single move clears m_stopping
        /// when the command generator reports done.
        /// </summary>
        private void CommandGenDone_ValueChanged(object sender, ValueChangedEventArgs<uint> e)
        {
            CanExecute_ValueChanged(sender, e);
            if (m_motionType.Equals(MotionTypes.SingleProfiled))
            {
                if (m_commandGenDone?.Value != 0)
                {
                    m_stopping = false;
                    UpdateMotionActive();
                }
            }
        }

        private void CanExecute_ValueChanged(object sender, EventArgs e)
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        private void MotionActive_ValueChanged(object sender, EventArgs e)
        {
            UpdateMotionActive();
        }

        /// <summary>
        /// For constant-velocity moves, the first MoveDone edge sets m_stopping, and Moving then
        /// reports false even while the velocity command is still nonzero.
        /// </summary>
        private void MoveDone_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            if (!m_stopping && m_motionType == MotionTypes.ConstantVelocityProfiled && m_moveDone.Value == 1)
            {
                m_stopping = true;
            }
        }

        /// <summary>
        /// Stop needs only access and the Ready bit. A move also needs move-buffer space, no
        /// blocking alert or limit in its direction, and no homing in progress.
        /// </summary>
        public bool CanExecute(int input)
        {
            // no access, disposed, or moving (can't change stim types)
            if (m_disposed || (int)m_accessLevel.Current < (int)sFndCLIWrapper.cliNodeAccessLevel.TUNE)
            {
                return false;
            }

            // stop command has a very different logic
            if (input == 0)
            {
                return m_ready.Value != 0;
            }
            // no move buffer space, not ready, alerts already present in this direction, or currently in homing state
            return (m_ready.Value != 0 && m_moveBufAvailable.Value != 0 && !CheckAlertsInDirection(input) && m_homing.Value == 0);
        }

        #endregion // Methods

        #region Fields
        /// <summary>
        /// The profiled types. Execute uses membership in this collection to choose a stop request
        /// over switching the stimulus off.
        /// </summary>
        public static readonly ObservableCollection<MotionTypes> FilteredMotionTypes = new ObservableCollection<MotionTypes>()
        {
            MotionTypes.SingleProfiled,
            MotionTypes.BackAndForthProfiled,
            MotionTypes.ConstantVelocityProfiled,
            MotionTypes.RepeatingProfiled
        };

        private readonly ParamApplication<double> m_accelLimit;
        private readonly ParamApplication<double> m_velLimit;
        private readonly ParamApplication<double> m_dwell;
        private readonly ParamApplication<int> m_distance;
        private readonly ParamApplication<double> m_velAmplitude;
        private readonly ParamApplication<double> m_velPeriod;
        private readonly ParamApplication<int> m_posnAmplitude;
        private readonly ParamApplication<double> m_posnPeriod;
        private readonly ParamApplication<double> m_trqAmplitude;
        private readonly ParamApplication<double> m_trqPeriod;

        private readonly INodeAccessLevel m_accessLevel;
        private readonly ISimpleMotion m_motion;

        /// <summary>
        /// Holds the selected type. It starts as the enum default until the constructor sets
        /// SingleProfiled through the property.
        /// </summary>
        private MotionTypes m_motionType;
        /// <summary>
        /// Baseline that SetStimStateOff writes back after a position or velocity stimulus. It is
        /// refreshed from the node just before each such stimulus started from rest.
        /// </summary>
        private int m_initialTrackingErrLimit;
        private bool m_singleMoveDir;

        /// <summary>
        /// These wrap the node's live parameters. The local ParamApplication copies above are what
        /// the user edits.
        /// </summary>
        private readonly INodeParameter<double> m_paramAccelLimit;
        private readonly INodeParameter<double> m_paramVelLimit;
        private readonly INodeParameter<double> m_paramDwell;
        private readonly IParameter<double> m_paramVelCmd;
        private readonly IParameter<int> m_paramTrackingErrLimit;
        private readonly IParameter<double> m_devID;
        private readonly IParamField m_moveBufAvailable;
        private readonly IParamField m_commandGenDone;
        private readonly IParamField m_ready;
        private readonly IParamField m_enabled;
        private readonly IParamField m_homing;
        private readonly IParamField m_moveDone;
        private readonly IParamField m_moveCancelled;
        private readonly IParamField m_moveCmdNeg;
        private readonly IParamField m_inPosLimit;
        private readonly IParamField m_inNegLimit;
        private readonly IParamField m_alertPresent;
        private readonly IBitFieldParam m_paramAlertReg;
        private readonly IBitFieldParam m_paramEventShutdownMask;
        /// <summary>
        /// Null on models without a matching operating-mode parameter. Execute checks for null
        /// before writing it.
        /// </summary>
        private readonly IParameter<uint> m_opMode;
        private bool m_disposed;
        /// <summary>
        /// Set when a stop is requested or a constant-velocity move reports done. Cleared by a new
        /// profiled move, or by the buffer or generator signal for the matching motion type.
        /// </summary>
        private bool m_stopping;
        #endregion // Fields

        #region IDisposable

        /// <summary>
        /// Idempotent: a second call does nothing. Once m_disposed is set, CanExecute always
        /// returns false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    m_distance.ValueChanged.RemoveHandler(Distance_ValueChanged);
                    m_posnAmplitude.ValueChanged.RemoveHandler(PosnAmpl_ValueChanged);
                    m_velAmplitude.ValueChanged.RemoveHandler(VelAmpl_ValueChanged);
                    m_trqAmplitude.ValueChanged.RemoveHandler(TrqAmpl_ValueChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Value_AccessLevelChanged);
                    m_moveBufAvailable.ValueChanged.RemoveHandler(MoveBufAvailable_ValueChanged);
                    m_commandGenDone.ValueChanged.RemoveHandler(CommandGenDone_ValueChanged);
                    m_ready.ValueChanged.RemoveHandler(CanExecute_ValueChanged);
                    m_homing.ValueChanged.RemoveHandler(CanExecute_ValueChanged);
                    m_moveDone.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_moveDone.ValueChanged.RemoveHandler(MoveDone_ValueChanged);
                    m_enabled.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_moveCancelled.ValueChanged.RemoveHandler(CanExecute_ValueChanged);
                    m_moveCancelled.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_paramAlertReg.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_alertPresent.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_inPosLimit.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    m_inNegLimit.ValueChanged.RemoveHandler(MotionActive_ValueChanged);
                    // Events are disposed only after every node handler is removed, so no node
                    // change can fire into a disposed event afterwards.
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                    m_motionTypeChanged.Dispose();
                    m_motionActiveChanged.Dispose();
                    m_motionTypeWriteAccessChanged.Dispose();
                    m_singleMoveChangedDir.Dispose();
                }

                // Mark the base object disposed.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose(true) has already done all cleanup, so there is no need for finalization.
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable

    }
}
