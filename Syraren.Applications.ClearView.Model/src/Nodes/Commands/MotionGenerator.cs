/*
 * Runs operator-triggered test motion on one motor node and keeps command availability in step
 * with the node's status bits. The constructor looks up the node's limit, dwell, tracking-error
 * and status-register parameters, then creates local, range-checked copies of the move and
 * stimulus settings. Execute turns a signed input into a profiled move through the simple-motion
 * interface or into a velocity, position or torque stimulus; zero means stop, or for single moves,
 * move the other way. Profiled moves write the local limits into the node for the request and then
 * put the node's own values back. Stimulus modes save the node's tracking error limit and
 * SetStimStateOff restores it. Status and access-level changes reach weak-event handlers that
 * raise CanExecuteChanged and MotionActiveChanged, and Dispose unsubscribes them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using sFnd = sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class MotionGenerator : INodeCommand<int>, INodeCommand, IDisposable
	{
		#region Non-public fields

		/// <summary>
		/// The position stimulus tracking error limit is this multiple of the amplitude, but never
		/// below MIN_TRK_ERR_LIM; see CalculateAndSetPosnTrkErrLimit.
		/// </summary>
		private const double POSN_TRK_ERR_LIM_MULTIPLIER = 1.5;
		private const int MIN_TRK_ERR_LIM = 20;
		/// <summary>
		/// Upper bound for the dwell and for all three stimulus periods; MIN_DWELL_TIME is the
		/// lower bound for the dwell only.
		/// </summary>
		private const int MAX_DWELL_TIME = 9000;
		private const int MIN_DWELL_TIME = 1;
		/// <summary>
		/// Only Distance has this cap. Negative entries are turned positive by ForcePositive rather
		/// than rejected by a minimum.
		/// </summary>
		private const int MAX_DISTANCE_LIMIT = 99999999;

		private readonly ILogger<MotionGenerator> m_logger = LoggerFactorySingleton.Instance.CreateLogger<MotionGenerator>();

		/// <summary>
		/// Local values shown for editing. The node's real parameters are the m_param* fields
		/// below, and these values reach the node only while RequestProfiledMove runs.
		/// </summary>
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
		/// <summary>
		/// Node tracking error limit to put back when a velocity or position stimulus ends. It is
		/// read at construction and read again each time such a stimulus starts.
		/// </summary>
		private int m_initialTrackingErrLimit;
		/// <summary>
		/// Seeded from the node's MoveCmdNeg bit and flipped by each zero-input single move, so
		/// consecutive single moves alternate direction.
		/// </summary>
		private bool m_singleMoveDir = false;

		private readonly INodeAccessLevel m_accessLevel;
		private readonly ISimpleMotion m_motion;

		/// <summary>
		/// These weak events let listeners subscribe without this object keeping them alive; all
		/// are disposed in Dispose.
		/// </summary>
		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_motionTypeChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_motionActiveChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_motionTypeWriteAccessChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_singleMoveChangedDir = new WeakEvent<EventArgs>();

		/// <summary>
		/// Always change this through MotionType so that write access is recomputed and the change
		/// events fire.
		/// </summary>
		private MotionTypes m_motionType;

		private readonly IParameter<double> m_paramAccelLimit;
		private readonly IParameter<double> m_paramVelLimit;
		private readonly IParameter<double> m_paramDwell;
		private readonly IParameter<double> m_paramVelCmd;
		private readonly IParameter<int> m_paramTrackingErrLimit;
		/// <summary>
		/// Status-register fields whose ValueChanged events drive the handlers subscribed in the
		/// constructor.
		/// </summary>
		private readonly IParamField m_moveBufAvailable;
		private readonly IParamField m_commandGenDone;
		private readonly IParamField m_ready;
		private readonly IParamField m_hwPlatform;
		private readonly IParamField m_enabled;
		private readonly IParamField m_homing;
		private readonly IParamField m_moveDone;
		private readonly IParamField m_moveCancelled;
		private readonly IParamField m_moveCmdNeg;
		private readonly IParamField m_inPosLimit;
		private readonly IParamField m_inNegLimit;
		private readonly IBitFieldParam m_paramAlertReg;
		private readonly IBitFieldParam m_paramEventShutdownMask;
		/// <summary>
		/// Optional parameter that stays null when the node lacks it, so its only use is
		/// null-conditional, as is the shutdown mask's.
		/// </summary>
		private readonly IParameter<uint> m_simOpMode;

		private bool m_disposedValue = false;
		/// <summary>
		/// Set by stop requests and cleared when a new profiled move is accepted, when the move
		/// buffer frees up in repeating modes, or when the command completes in single mode.
		/// ConstantVelocityProfiled relies on it to report not moving after a stop, and the
		/// repeating modes use it to turn a second stop into a kill.
		/// </summary>
		private bool m_stopping = false;

		#endregion

		#region Constructors

		internal MotionGenerator(INodeAccessLevel accessLevel, IParamCollection paramCollection, ISimpleMotion simpleMotion)
		{
			// Every required parameter and status field must be found. If any lookup fails the
			// chain is false and construction throws, so every field assigned in the block below
			// is non-null afterwards.
			if (paramCollection.TryGetParam(sFnd.ParameterKeys.ACCEL_LIM_RPM_PER_SEC, out IParameter<double> accelLim) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.VEL_LIM_RPM, out IParameter<double> velLim) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.MOVE_TRIGGER_DWELL_TIME, out IParameter<double> dwellTime) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.VEL_CMD_RPM, out IParameter<double> velCmd) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.TRK_ERR_LIM_COUNTS, out IParameter<int> trkErrCmd) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.TRK_ERR_LIM_COUNTS_DEFAULT, out IParameter<int> defaultTrkErrCmd) &&
				paramCollection.TryGetParam(sFnd.ParameterKeys.EFF_ENC_DEN, out IParameter<int> effEncDen) &&
				paramCollection[sFnd.ParameterKeys.MOTION_ALERT_REG] is IBitFieldParam motionAlertReg &&
				paramCollection[sFnd.ParameterKeys.MOTION_STATUS_RGH] is IBitFieldParam motionStatusReg &&
				paramCollection[sFnd.ParameterKeys.CLEARVIEW_STATUS] is IBitFieldParam clearViewStatusReg &&
				motionStatusReg.TryGetField("MoveBufAvail", out IParamField moveBufAvailable) &&
				motionStatusReg.TryGetField("Ready", out IParamField ready) &&
				motionStatusReg.TryGetField("MoveCmdComplete", out IParamField commandGenDone) &&
				motionStatusReg.TryGetField("MoveCmdNeg", out IParamField moveCmdNeg) &&
				motionStatusReg.TryGetField("Enabled", out IParamField enabled) &&
				motionStatusReg.TryGetField("Homing", out IParamField homing) &&
				motionStatusReg.TryGetField("MoveDone", out IParamField moveDone) &&
				motionStatusReg.TryGetField("MoveCancelled", out IParamField moveCancelled) &&
				motionStatusReg.TryGetField("InPosLimit", out IParamField inPosLimit) &&
				motionStatusReg.TryGetField("InNegLimit", out IParamField inNegLimit) &&
				clearViewStatusReg.TryGetField("HwPlatform", out IParamField hwPlatform))
			{
				m_hwPlatform = hwPlatform;
				m_accessLevel = accessLevel;
				m_motion = simpleMotion;
				m_paramAccelLimit = accelLim;
				m_paramVelLimit = velLim;
				m_paramDwell = dwellTime;
				m_paramVelCmd = velCmd;
				m_paramTrackingErrLimit = trkErrCmd;
				m_paramAlertReg = motionAlertReg;
				// These two lookups are optional and leave their fields null when missing, unlike
				// the lookups in the condition above.
				paramCollection.TryGetParam<uint>(sFnd.ParameterKeys.SIM_OP_MODE, out m_simOpMode);
				paramCollection.TryGetBitFieldParam(sFnd.ParameterKeys.EVENT_SHUTDOWN_MASK, out m_paramEventShutdownMask);
				m_moveBufAvailable = moveBufAvailable;
				m_commandGenDone = commandGenDone;
				m_ready = ready;
				// Seeds the single-move alternation from the node's last commanded direction.
				SingleMoveDir = moveCmdNeg.Value != 0; //if false move in positive direction; if true move in negative direction
				m_enabled = enabled;
				m_homing = homing;
				m_moveDone = moveDone;
				m_moveCancelled = moveCancelled;
				m_moveCmdNeg = moveCmdNeg;
				m_inPosLimit = inPosLimit;
				m_inNegLimit = inNegLimit;
			}
			else
			{
				throw new NullReferenceException($"{nameof(MotionGenerator)}." + "Required parameters are not available");
			}

			// Snapshot taken before any stimulus changes the node value, so SetStimStateOff has a
			// value to restore even if it is called first.
			m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;

			// Distance and the stimulus settings are standalone values with their own ranges. The
			// velocity limit, acceleration limit and dwell are built from the node's own
			// parameters.
			m_distance      = new ParamApplication<int>   ("Distance"     , 4, sFnd.cliUnitTypes.NONE    , true) { MaxValue =     MAX_DISTANCE_LIMIT, UseMinMax = true };
			m_velLimit      = new ParamApplication<double>(m_paramVelLimit  , null                                                                                      );
			m_accelLimit    = new ParamApplication<double>(m_paramAccelLimit, null                                                                                      );
			m_dwell         = new ParamApplication<double>(m_paramDwell     , null                                    ) { MinValue =  MIN_DWELL_TIME, MaxValue = MAX_DWELL_TIME, UseMinMax = true };
			m_velAmplitude  = new ParamApplication<double>("VelAmplitude" , 8, sFnd.cliUnitTypes.DOUBLE_RPM_VALUE, true) { MinValue =      -32768, MaxValue =      32767, UseMinMax = true };
			m_velPeriod     = new ParamApplication<double>("VelPeriod"    , 8, sFnd.cliUnitTypes.LONG_TIME       , true) { MaxValue =  MAX_DWELL_TIME,                          UseMinMax = true };
			m_posnAmplitude = new ParamApplication<int>   ("PosnAmplitude", 4, sFnd.cliUnitTypes.NONE           , true) { MinValue = Int16.MinValue, MaxValue =      32767, UseMinMax = true };
			m_posnPeriod    = new ParamApplication<double>("PosnPeriod"   , 8, sFnd.cliUnitTypes.LONG_TIME       , true) { MaxValue =  MAX_DWELL_TIME,                          UseMinMax = true };
			m_trqAmplitude  = new ParamApplication<double>("TrqAmplitude" , 8, sFnd.cliUnitTypes.DOUBLE_PERCENT  , true) { MinValue =         -100, MaxValue =        100, UseMinMax = true };
			m_trqPeriod     = new ParamApplication<double>("TrqPeriod"    , 8, sFnd.cliUnitTypes.LONG_TIME       , true) { MaxValue =  MAX_DWELL_TIME,                          UseMinMax = true };

			// On hardware platform 2 the defaults below scale from EFF_ENC_DEN; on any other
			// platform they scale from TRK_ERR_LIM_COUNTS_DEFAULT.
			EffEncDens = m_hwPlatform.Value == 2 ? effEncDen : defaultTrkErrCmd;

			// These are integer products divided by 60, so any fraction is dropped. With
			// EffEncDens at 6000, acceleration starts at 10000 * 6000 / 60 = 1,000,000 and
			// velocity at 1000 * 6000 / 60 = 100,000.
			m_accelLimit    .ValueInitialize(10000 * EffEncDens.Value / 60); //default 10000 rev/s
			m_velLimit      .ValueInitialize(1000  * EffEncDens.Value / 60); //default 1000  rev/s
			m_dwell         .ValueInitialize(100);
			m_distance      .ValueInitialize(EffEncDens.Value);
			// If the field's default already equals SingleProfiled, the setter returns early
			// without updating access. That is why UpdateParamAccess is also called explicitly
			// below.
			MotionType = MotionTypes.SingleProfiled;
			m_velAmplitude  .ValueInitialize(EffEncDens.Value / 120);
			m_velPeriod     .ValueInitialize(250);
			m_posnAmplitude .ValueInitialize(EffEncDens.Value);
			m_posnPeriod    .ValueInitialize(1000);
			m_trqAmplitude  .ValueInitialize(10);
			m_trqPeriod     .ValueInitialize(250);

			// Applies write access for the current type even when the MotionType setter raised
			// nothing.
			UpdateParamAccess();

			//Subscribe to events
			m_distance                .ValueChanged    .AddHandler(DistanceForcePositive);
			// Each amplitude handler folds a negative entry to its magnitude, so direction comes
			// only from the sign of Execute's input.
			m_posnAmplitude           .ValueChanged    .AddHandler(PosnAmpForcePositive);
			m_velAmplitude            .ValueChanged    .AddHandler(VelAmpForcePositive);
			m_trqAmplitude            .ValueChanged    .AddHandler(TrqAmpForcePositive);
			m_accessLevel             .AccessLevelChanged.AddHandler(AccessLevelChangedHandler);
			// Move-buffer and command-complete changes also clear m_stopping in their matching
			// profiled mode. The remaining subscriptions only refresh CanExecute or MotionActive.
			m_moveBufAvailable        .ValueChanged    .AddHandler(MoveBufAvailableChangedHandler);
			m_commandGenDone          .ValueChanged    .AddHandler(CommandGenDoneChangedHandler);
			m_ready                   .ValueChanged    .AddHandler(InvokeCanExecuteChangedHandler);
			m_homing                  .ValueChanged    .AddHandler(InvokeCanExecuteChangedHandler);
			m_moveDone                .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
			m_enabled                 .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
			m_moveCancelled           .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
			m_moveCancelled           .ValueChanged    .AddHandler(InvokeCanExecuteChangedHandler);
			m_paramAlertReg           .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
			m_inPosLimit              .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
			m_inNegLimit              .ValueChanged    .AddHandler(UpdateMotionActiveHandler);
		}

		#endregion

		#region MotionGenerator Parameters

		public IParameter<double> AccelLimit { get { return m_accelLimit; } }

		public IParameter<double> VelLimit { get { return m_velLimit; } }

		public IParameter<double> Dwell { get { return m_dwell; } }

		public IParameter<int> Distance { get { return m_distance; } }

		public IParameter<double> VelAmplitude { get { return m_velAmplitude; } }

		public IParameter<double> VelPeriod { get { return m_velPeriod; } }

		public IParameter<int> PosnAmplitude { get { return m_posnAmplitude; } }

		public IParameter<double> PosnPeriod { get { return m_posnPeriod; } }

		public IParameter<double> TrqAmplitude { get { return m_trqAmplitude; } }

		public IParameter<double> TrqPeriod { get { return m_trqPeriod; } }

		/// <summary>
		/// Node parameter chosen at construction by hardware platform; in this class it only seeds
		/// the default values.
		/// </summary>
		public IParameter<int> EffEncDens { get; private set; }
		#endregion

		/// <summary>
		/// Forwarders that adapt the weak-event signature to the matching ForcePositive overload.
		/// </summary>
		private void DistanceForcePositive(object sender, EventArgs args) => ForcePositive(m_distance);

		private void PosnAmpForcePositive(object sender, EventArgs args) => ForcePositive(m_posnAmplitude);

		private void VelAmpForcePositive(object sender, EventArgs args) => ForcePositive(m_velAmplitude);

		private void TrqAmpForcePositive(object sender, EventArgs args) => ForcePositive(m_trqAmplitude);

		/// <summary>
		/// A negative value is replaced by its magnitude, so -500 becomes 500. Math.Abs throws
		/// OverflowException on int.MinValue, so that value becomes int.MaxValue instead. Negating
		/// Distance in RequestProfiledMove and taking Math.Abs of PosnAmplitude depend on the value
		/// never being int.MinValue.
		/// </summary>
		private void ForcePositive(IParameter<int> param)
		{
			if (param.Value < 0)
			{
				if (param.Value == int.MinValue)
				{
					// Do not allow minvalue as an abs is needed later
					param.ValueSetRequest(int.MaxValue);
				}
				else
				{
					param.ValueSetRequest(Math.Abs(param.Value));
				}
			}
		}

		/// <summary>
		/// Same rule for doubles: a negative value becomes its magnitude, and double.MinValue maps
		/// to double.MaxValue.
		/// </summary>
		private void ForcePositive(IParameter<double> param)
		{
			if (param.Value < 0)
			{
				if (param.Value == double.MinValue)
				{
					// Do not allow minvalue as an abs is needed later
					param.ValueSetRequest(double.MaxValue);
				}
				else
				{
					param.ValueSetRequest(Math.Abs(param.Value));
				}
			}
		}

		/// <summary>
		/// Restores persisted settings, where a NaN field means keep the current value. MotionType
		/// is set first so write access already matches the restored type. The casts to int
		/// truncate, so a stored distance of 1234.9 becomes 1234.
		/// </summary>
		public void InitializeMotionParams(PersistedMotionSettings settings)
		{
			// Motion Type
			//  Save MotionType to ensure other properties are set. Order of parameter initialization is important.
			//  Also, ParamApplication values can be explicitly initialized to NaN or null to discard it.
			MotionType = settings.MotionGenType;


			m_distance      .ValueInitialize((int) (!Double.IsNaN(settings.MotionGenProfiledDistance) ? settings.MotionGenProfiledDistance : this.Distance.Value)); 
			m_velLimit      .ValueInitialize((double)(!Double.IsNaN(settings.MotionGenProfiledVelocity ) ? settings.MotionGenProfiledVelocity : this.VelLimit .Value)); 
			m_accelLimit    .ValueInitialize(!Double.IsNaN(settings.MotionGenProfiledAcceleration) ? settings.MotionGenProfiledAcceleration : this.AccelLimit.Value); 
			m_dwell         .ValueInitialize(!Double.IsNaN(settings.MotionGenDwell               ) ? settings.MotionGenDwell : this.Dwell       .Value);
			m_velAmplitude  .ValueInitialize(!Double.IsNaN(settings.VelAmplitude                 ) ? settings.VelAmplitude : this.VelAmplitude.Value);
			m_velPeriod     .ValueInitialize(!Double.IsNaN(settings.VelPeriod                    ) ? settings.VelPeriod : this.VelPeriod    .Value);
			m_posnAmplitude .ValueInitialize((int)(!Double.IsNaN(settings.PosnAmplitude) ? settings.PosnAmplitude : this.PosnAmplitude.Value));
			m_posnPeriod    .ValueInitialize(!Double.IsNaN(settings.PosnPeriod                   ) ? settings.PosnPeriod : this.PosnPeriod   .Value);
			m_trqAmplitude  .ValueInitialize(!Double.IsNaN(settings.TrqAmplitude                 ) ? settings.TrqAmplitude : this.TrqAmplitude .Value); 
			m_trqPeriod     .ValueInitialize(!Double.IsNaN(settings.TrqPeriod) ? settings.TrqPeriod : this.TrqPeriod.Value);
		}


		#region INodeCommand<int> Implementation

		/// <summary>
		/// The current mode of the Motion Generator.
		/// </summary> 
		public MotionTypes MotionType
		{
			get { return m_motionType; }
			set
			{
				// Equal values are ignored, so listeners hear only real changes. Write access is
				// updated before the events fire, so handlers read the new access.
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
		/// Grants write access only to the settings the current type uses, and only at Operator
		/// level or above. Settings not named in a case keep whatever access they had before, so a
		/// switch changes only those listed for the new type. A type outside the switch changes
		/// nothing but still raises MotionTypeWriteAccessChanged.
		/// </summary>
		private void UpdateParamAccess()
		{
			switch (m_motionType)
			{
				case MotionTypes.SingleProfiled:
					m_distance.WriteAccess      =  MotionTypeWriteAccess; // Operator only
					m_velLimit.WriteAccess      =  MotionTypeWriteAccess; // Operator only
					m_accelLimit.WriteAccess    =  MotionTypeWriteAccess; // Operator only
					m_dwell.WriteAccess         =  false;
					break;
				case MotionTypes.BackAndForthProfiled:
				case MotionTypes.RepeatingProfiled:
					m_distance.WriteAccess      =  MotionTypeWriteAccess; // Operator only
					m_velLimit.WriteAccess      =  MotionTypeWriteAccess; // Operator only
					m_accelLimit.WriteAccess    =  MotionTypeWriteAccess; // Operator only
					m_dwell.WriteAccess       =  MotionTypeWriteAccess; // Operator only
					break;
				case MotionTypes.ConstantVelocityProfiled:
					m_distance.WriteAccess      = false;
					m_velLimit.WriteAccess      =  MotionTypeWriteAccess; // Operator only
					m_accelLimit.WriteAccess    =  MotionTypeWriteAccess; // Operator only
					m_dwell.WriteAccess         = false;
					break;
				case MotionTypes.Velocity:
					m_velAmplitude.WriteAccess  =  MotionTypeWriteAccess;
					m_accelLimit.WriteAccess         = false;
					m_velLimit.WriteAccess     = false;
					m_velPeriod.WriteAccess     =  MotionTypeWriteAccess;
					break;
				case MotionTypes.Position:
					m_posnAmplitude.WriteAccess =  MotionTypeWriteAccess;
					m_accelLimit.WriteAccess         = false;
					m_velLimit.WriteAccess     = false;
					m_posnPeriod.WriteAccess    =  MotionTypeWriteAccess;
					break;
				case MotionTypes.Torque:
					m_trqAmplitude.WriteAccess  =  MotionTypeWriteAccess;
					m_accelLimit.WriteAccess         = false;
					m_velLimit.WriteAccess     = false;
					m_trqPeriod.WriteAccess     =  MotionTypeWriteAccess;
					break;
			}
			
			m_motionTypeWriteAccessChanged.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reads the live access level on every call, so AccessLevelChangedHandler only needs to
		/// re-run UpdateParamAccess and raise events.
		/// </summary>
		public bool MotionTypeWriteAccess => m_accessLevel.Current >= AccessLevels.Operator;

		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;
		/// <summary>
		/// Executing is not offered; reading it throws NotSupportedException.
		/// </summary>
		public IWeakEvent<EventArgs> Executing => throw new NotSupportedException();
		public IWeakEvent<EventArgs> Executed => m_executed;
		public IWeakEvent<EventArgs> MotionTypeChanged => m_motionTypeChanged;
		public IWeakEvent<EventArgs> MotionActiveChanged => m_motionActiveChanged;
		public IWeakEvent<EventArgs> MotionTypeWriteAccessChanged => m_motionTypeWriteAccessChanged;

		public bool SingleMoveDir
		{
			get { return m_singleMoveDir; }
			// Raises SingleMoveDirChanged on every assignment, even when the value does not
			// change.
			private set
			{
				m_singleMoveDir = value;
				m_singleMoveChangedDir.Invoke(this, EventArgs.Empty);
			}
		}

		public IWeakEvent<EventArgs> SingleMoveDirChanged => m_singleMoveChangedDir;
		/// <summary>
		/// Sends NO_STIM_REQUEST with the current amplitude and period. Position and velocity also
		/// put back the tracking error limit saved when the stimulus started. Torque never changed
		/// that limit, and profiled types do nothing here.
		/// </summary>
		public void SetStimStateOff()
		{
			if (m_motionType == MotionTypes.Position)
			{
				UpdateStimulus(sFnd.cliStimModes.NO_STIM_REQUEST, m_posnAmplitude.Value, m_posnPeriod.Value);
				m_paramTrackingErrLimit.ValueSetRequest(m_initialTrackingErrLimit);
			}
			else if (m_motionType == MotionTypes.Velocity)
			{
				UpdateStimulus(sFnd.cliStimModes.NO_STIM_REQUEST, m_velAmplitude.Value, m_velPeriod.Value);
				m_paramTrackingErrLimit.ValueSetRequest(m_initialTrackingErrLimit);
			}
			else if (m_motionType == MotionTypes.Torque)
			{
				UpdateStimulus(sFnd.cliStimModes.NO_STIM_REQUEST, m_trqAmplitude.Value, m_trqPeriod.Value);
			}
		}

		/// <summary>
		/// The sign of the input picks the direction and zero means stop. For stimulus types zero
		/// switches the stimulus off. For SingleProfiled zero starts a move opposite to the
		/// previous one. For ConstantVelocityProfiled zero kills with deceleration. For repeating
		/// types the first zero asks for a decelerated stop, and a second zero while m_stopping is
		/// still set kills.
		/// </summary>
		public void Execute(int input)
		{
			int dir; // The requested direction, -1 or 1
			if (input == 0) // Attempt to stop
			{
				// Is motion type not enumerated in Filtered_Motion_Types list?
				if (!FILTERED_MOTION_TYPES.Contains(m_motionType))
				{
					// Motion type is not filtered
					// Stop setting stim state first in attempt to stop motion
					SetStimStateOff();
					return;
				}
				// Motion profiled SINGLE? Alternate moves in positive/negative directions upon each call
				else if (m_motionType == MotionTypes.SingleProfiled)
				{
					// If SingleMoveDir is true (last command negative) this move goes positive,
					// then the flag flips. Repeated zero inputs therefore give +1, -1, +1 and so
					// on.
					dir = SingleMoveDir ? 1 : -1;
					SingleMoveDir = !SingleMoveDir;
				}
				// Motion type is filtered, but is motion profiled CONTINUOUS?
				else if (m_motionType == MotionTypes.ConstantVelocityProfiled)
				{
					m_stopping = true; // MotionActive is not updated when finishing the profiled velocity command because the velocity is 0. Explicitly set to false.
					m_motion.StopRequest(NodeStopTypeEnum.KILL_DECEL);
					return;
				}
				// Repeating or back-and-forth profiled motion: decelerate first, abort on a second request
				else
				{
					// Trace: the first zero sets m_stopping and sends STOP_DECEL. A second zero
					// before any handler or new move clears m_stopping sends KILL_DECEL.
					if (!m_stopping)
					{
						m_stopping = true;
						m_motion.StopRequest(NodeStopTypeEnum.STOP_DECEL);
						return;
					}
					else
					{
						m_motion.StopRequest(NodeStopTypeEnum.KILL_DECEL);
						return;
					}
				}
			}
			else
			{
				// Input is not to attempt to stop, but to move
				dir = input > 0 ? 1 : -1;
				// Written only for nonzero input, and only when SIM_OP_MODE exists on the node.
				m_simOpMode?.ValueSetRequest(0);
			}

			switch (m_motionType)
			{
				// MotionTypes values not listed below do nothing, even after the stop branch chose
				// a direction.
				default:
					return; // No reaction if MotionType is none.
				case MotionTypes.BackAndForthProfiled:
					// Note - Dwell time is managed by MotionLib for reciprocating moves
					RequestProfiledMove(dir, shouldRepeat: true, shouldReciprocate: true, velocityMove: false);
					break;
				case MotionTypes.RepeatingProfiled:
					// Note - Dwell time is managed by MotionLib for repeating moves
					RequestProfiledMove(dir, shouldRepeat: true, shouldReciprocate: false, velocityMove: false);
					break;
				case MotionTypes.SingleProfiled:
					RequestProfiledMove(dir, shouldRepeat: false, shouldReciprocate: false, velocityMove: false);
					break;
				case MotionTypes.ConstantVelocityProfiled:
					RequestProfiledMove(dir, shouldRepeat: false, shouldReciprocate: false, velocityMove: true);
					break;
				case MotionTypes.Position:
					// Apply Amplitude with appropriate direction (not modifying parameter value)
					double posnAmpMod = m_posnAmplitude.Value * dir;

					// Get latest soft parameter values
					m_paramTrackingErrLimit.Refresh();

					// To restore user's original settings after motion is over, store SOFT trk err lim before overwriting it
					m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;

					// Position stimulus. Set default Trk Err Lim for specified amplitude
					CalculateAndSetPosnTrkErrLimit();
					// Order matters: the limit is refreshed, saved, and raised for the amplitude
					// before the stimulus starts. The sign of posnAmpMod carries the direction.
					UpdateStimulus(sFnd.cliStimModes.POSITION_STEP, posnAmpMod, m_posnPeriod.Value);
					m_executed.Invoke(this, EventArgs.Empty);
					break;
				case MotionTypes.Velocity:
					// Apply Amplitude with appropriate direction (not modifying parameter value)
					double velAmpMod = m_velAmplitude.Value * dir;

					// Get latest soft parameter values
					m_paramTrackingErrLimit.Refresh();

					// To restore user's original settings after motion is over, store SOFT trk err lim before overwriting it
					m_initialTrackingErrLimit = m_paramTrackingErrLimit.Value;

					// Set platform-specific Trk Err Lim to 0 for velocity stimulus (or -1 on hardware platform 3)
					if (m_hwPlatform.Value == 3)
					{
						// The value saved just above is the one SetStimStateOff restores.
						m_paramTrackingErrLimit.ValueSetRequest(-1);
					}
					else
					{
						m_paramTrackingErrLimit.ValueSetRequest(0); // This overwrites the node's tracking error limit, so it is saved before calling
					}

					UpdateStimulus(sFnd.cliStimModes.VELOCITY_SQUARE_WAVE, velAmpMod, m_velPeriod.Value);
					m_executed.Invoke(this, EventArgs.Empty);
					break;
				case MotionTypes.Torque:
					// Apply Amplitude with appropriate direction (not modifying parameter value)
					double trqAmpMod = m_trqAmplitude.Value * dir;

					// Torque leaves the tracking error limit untouched, so nothing is saved before
					// starting.
					UpdateStimulus(sFnd.cliStimModes.TORQUE_SQUARE_WAVE, trqAmpMod, m_trqPeriod.Value);
					m_executed.Invoke(this, EventArgs.Empty);
					break;
			}
		}

		/// <summary>
		/// Saves the node's acceleration, velocity limit and dwell, writes the local values, then
		/// issues the move. The finally block restores the saved node values whether the request
		/// succeeded or threw. Dwell is neither changed nor restored for velocity moves, and
		/// allowReversing follows shouldRepeat.
		/// </summary>
		private void RequestProfiledMove(int directionModifier, bool shouldRepeat = false, bool shouldReciprocate = false, bool velocityMove = false)
		{
			// Capture the node parameter values that are modified for the move
			// Always save accel and vel limits regardless of motion type
			double initialAccel = m_paramAccelLimit.Value;
			double initialVelLimit = m_paramVelLimit.Value;

			// Save dwell time
			double initialDwell = m_paramDwell.Value;

			// Always set node accel and vel limits regardless of motion type
			m_paramAccelLimit.ValueSetRequest(AccelLimit.Value);
			m_paramVelLimit.ValueSetRequest(VelLimit.Value);

			// Set node dwell time only when is relevant
			if (!velocityMove)
				m_paramDwell.ValueSetRequest(Dwell.Value);

			try
			{
				// Attempt to request a specific motion.
				if (velocityMove)
				{
					// Direction is carried by the sign, so a VelLimit of 500 with
					// directionModifier -1 requests -500.
					m_motion.VelocityMoveRequest(directionModifier * VelLimit.Value);
				}
				else
				{
					// Both direction modifier and distance have been checked for negative values so they are both fine to be negated by eachother

					int distance = Distance.Value * directionModifier;
					m_motion.RelativePositionMoveRequest(distance, shouldRepeat, shouldReciprocate, allowReversing: shouldRepeat);
				}

				// Set the state to be stopping when it is false.  This shouldn't be necessary however the Continuous motion type requires it.
				m_stopping = false;
				m_executed.Invoke(this, EventArgs.Empty);
				
				UpdateMotionActive();
			}
			catch (Exception e)
			{
				// The exception is recorded as an event and rethrown; the finally block below
				// still restores the node values.
				EventCollection.Instance.Add(new ExceptionEvent(e));
				throw;
			}
			finally
			{
				// Set the parameter values back to what they were. No pending request commands
				m_paramAccelLimit.ValueSetRequest(initialAccel);
				m_paramVelLimit.ValueSetRequest(initialVelLimit);
				if (!velocityMove)
					m_paramDwell.ValueSetRequest(initialDwell);
			}
		}

		private bool Moving
		{
			get
			{
				// For every other type, the stimulus mode reported by the simple-motion object is
				// the only moving indicator.
				if (m_motionType == MotionTypes.ConstantVelocityProfiled)
				{
					// This motion type always has MoveDone[] bit as 'true' and MoveBufAvailble[] as 'false'. Using these bits would mean 
					// the command will never execute. Use MoveCmdComplete[] and VelCmd as indicators of whether moving or not
					m_paramVelCmd.Refresh(); // Assuming hard param collection is regularly refreshed, this should not be called
					// Example: CommandGenDone 0 or a nonzero VelCmd counts as moving. Once a stop
					// sets m_stopping, the result is false regardless of both bits.
					return (m_commandGenDone.Value == 0 || m_paramVelCmd.Value != 0) && !m_stopping;
				}

				// Check stim mode. If 'NO_STIM_REQUEST', motor is not moving
				return !m_motion.GetStimMode().Equals(sFnd.cliStimModes.NO_STIM_REQUEST);
			}
		}

		public bool MotionActive
		{
			// Requires moving, no non-limit alerts and an enabled drive; an active limit by itself
			// does not clear it.
			get { return Moving && !NonLimitAlertsPresent && m_enabled.Value != 0; }
		}

		///<summary>
		///Checks if there are any alert bits that will block the motor from motioning in the given direction right now.
		///Does not watch for E-stop, it is assumed that is checked by other calls and does not return TRUE when E-Stop is active.
		///</summary>
		///<param name="dir">Direction to check if motion is blocked in. Must be -1 or 1, other values will be clamped</param>
		///<return>True if there is a fault that will prevent motion. False if there are no faults that will prevent motion.</return>
		private bool CheckAlertsInDirection(int dir)
		{
			// Any positive input becomes 1 and any negative input -1, so an input of 250 checks
			// the positive limit.
			dir = Math.Clamp(dir, -1, 1);
			switch(dir)
			{
				case -1://Moving away from an inactive limit only depends on the other alerts
					if (!InNegLimit)
						return NonLimitAlertsPresent;
					
					return true;

				case 1://Moving away from an inactive limit only depends on the other alerts
					if (!InPosLimit)
						return NonLimitAlertsPresent;
					
					return true;

				default:
					// Reached only with zero, which CanExecute passes for a SingleProfiled
					// direction toggle; any alert or either limit then blocks.
					return NonLimitAlertsPresent || InNegLimit || InPosLimit;
			}
		}

		private bool MoveInDirectionOfLimit => m_moveCmdNeg.Value != 0 ? InNegLimit : InPosLimit;

		/// <summary>
		/// Only a field value of exactly 1 counts as being in the limit.
		/// </summary>
		private bool InPosLimit => m_inPosLimit.Value == 1;

		private bool InNegLimit => m_inNegLimit.Value == 1;

		///<summary>Returns true if there are any alert bits in MOTION_ALERT_REG that are not
		///limit switch events or soft limit exceeded errors</summary>
		private bool NonLimitAlertsPresent
		{
			// Other alert bits count only when the shutdown mask parameter exists. A set bit
			// counts when the mask has no field of that name or when the mask's field is set.
			// Without the mask every alert is ignored and this returns false.
			get
			{
				// If any relevant MOTION_ALERT_REG bits are true, return true
				foreach (var bit in m_paramAlertReg.GetAllFields())
				{
					if (bit.Value != 0)
					{
						switch (bit.Key)
						{
							case "LimSwitchActivated":
							case "SoftLimitExceeded":
								break; //These are expected and ok according to clearview's messages
							default:
								if (m_paramEventShutdownMask != null)
								{
									bool ShutdownIsTriggered = m_paramEventShutdownMask.TryGetField(bit.Key, out IParamField shutDownBit);

									// ShutdownIsTriggered will be true if the parameter is found, or false otherwise. We don't care about the value
									// if a parameter was not found. If a parameter was found, we can then evaluate the value of shutDownBit
									if (!ShutdownIsTriggered || shutDownBit.Value != 0)
									{
										// ShutdownIsTriggered is false (this check shouldn't be necessary, eg. EventShutdown can't be strobed)
										// or shutDownBit.Value is 1 - label these as NonLimitAlertBits as are not motion related. 
										return true;
									}
								}
								break;
						}
					}
				}
				return false;
			}
		}

		private void UpdateMotionActive()
		{
			// Both events fire together so listeners re-read MotionActive and CanExecute after any
			// status change.
			m_motionActiveChanged.Invoke(this, EventArgs.Empty);
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		private void UpdateStimulus(sFnd.cliStimModes mode, double amplitude, double period)
		{
			// Events fire in finally, so listeners refresh on both success and failure. A failure
			// is logged, recorded as an event and rethrown to the caller.
			try
			{
				m_motion.SetStimulus(mode, amplitude, period);
			}
			catch (Exception e)
			{
				m_logger.LogWarning("{0}: Failed to set stimulus state to stimulus mode {1}.", nameof(MotionGenerator), mode);
				EventCollection.Instance.Add(new ExceptionEvent(e));
				throw e;
			}
			finally
			{
				UpdateMotionActive();
			}
		}

		private void CalculateAndSetPosnTrkErrLimit()
		{
			// Example: amplitude 10 gives (int)(1.5 * 10) = 15, which is raised to the minimum 20.
			// Amplitude 7 gives 10.5, truncated to 10 and then raised to 20. Amplitude 1000 gives
			// 1500.
			int trkErrLim = (int)(POSN_TRK_ERR_LIM_MULTIPLIER * Math.Abs(m_posnAmplitude.Value));
			int TrkErrSetting = (trkErrLim < MIN_TRK_ERR_LIM) ? MIN_TRK_ERR_LIM : trkErrLim;

			// Enforce minimum default tracking error limit for position commands
			m_paramTrackingErrLimit.ValueSetRequest(TrkErrSetting);
		}

		/// <inheritdoc cref="EventHandlers.WeakEventHandler"/>
		private void AccessLevelChangedHandler(object sender, EventArgs e)
		{
			// Write access depends on both access level and motion type, so it is recomputed
			// before command availability is re-announced.
			UpdateParamAccess();
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		private void MoveBufAvailableChangedHandler(object sender, ValueChangedEventArgs<uint> e)
		{
			// MoveBufAvail[] bit is initialized in constructor and assumed to never be null
			// Enable multiple SOFT move commands if command parser is ready
			if (m_motionType.Equals(MotionTypes.BackAndForthProfiled) || m_motionType.Equals(MotionTypes.RepeatingProfiled))
			{
				if (m_moveBufAvailable?.Value != 0)
				{
					// MotionActive[] is cleared at execute command
					// Wait until MoveBufAvailable[] is cleared to set MotionActive[] indicator
					// Mask CommandGenDone[] change
					m_stopping = false;
					UpdateMotionActive();
				}
			}
			// Raised for every type, because CanExecute reads MoveBufAvail for starting moves.
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		/// <inheritdoc cref="EventHandlers.WeakEventHandler"/>
		private void CommandGenDoneChangedHandler(object sender, ValueChangedEventArgs<uint> e)
		{
			// CanExecute is refreshed on every change; the stop clearing below applies only to
			// SingleProfiled.
			InvokeCanExecuteChangedHandler(sender, e);

			// CommandGenDone[] bit ValueChanged is assumed to never be null
			if (m_motionType.Equals(MotionTypes.SingleProfiled))
			{
				if (m_commandGenDone?.Value != 0)
				{
					// MotionActive[] is cleared at execute command
					// Wait until CommandGenDone[] is cleared to set MotionActive[] indicator
					m_stopping = false;		// Set the state to not be stopping as it's ok to move now.
					UpdateMotionActive();
				}
			}
		}

		private void InvokeCanExecuteChangedHandler(object sender, EventArgs e)
		{
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		private void UpdateMotionActiveHandler(object sender, EventArgs e)
		{
			UpdateMotionActive();
		}
		#endregion

		#region ICommand Implementation
		/// <summary>
		/// Executes a parameterless version of <see cref="INodeCommand{T}.Execute(T)"/>.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// <paramref name="T"/> must be implemented as <see cref="int"/>.
		/// </exception>
		public void Execute()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether this instance can be executed.
		/// </summary>
		/// <returns><see langword="true"/> if enabled; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="NotSupportedException">
		/// <paramref name="T"/> must be implemented as <see cref="int"/>.
		/// </exception>
		public bool CanExecute()
		{
			throw new NotSupportedException();
		}

		public bool CanExecute(int input)
		{
			// Commands cannot be written if the motion generator is disposed or if the user does not have sufficient access
			if (m_disposedValue || m_accessLevel.Current < AccessLevels.Operator)
				return false;

			// If attempting to stop, check logic against whether or not the node is moving
			if (input == 0 && m_motionType != MotionTypes.SingleProfiled)
			{
				// Stopping is offered only while motion is active and the node is not homing.
				return MotionActive && m_homing.Value == 0;
			}
			// If attempting to start a command, check a different set of logic
			else
				return (m_ready          .Value != 0                   &&
						m_moveBufAvailable.Value != 0                   &&
						!Moving                                         &&
						!CheckAlertsInDirection(input)       &&
						m_homing.Value == 0);
		}
		#endregion

		#region IDispose Implementation

		// This code added to correctly implement the disposable pattern.
		protected virtual void Dispose(bool disposing)
		{
			// Only the first call does any work; later calls see m_disposedValue and return.
			if (!m_disposedValue)
			{
				// If disposing == true, managed and unmanaged resources are disposed.
				// If disposing == false, only unmanaged resources are disposed.
				if (disposing)
				{
					// Unsubscribe from events
					m_distance                .ValueChanged    .RemoveHandler(DistanceForcePositive);
					m_posnAmplitude           .ValueChanged    .RemoveHandler(PosnAmpForcePositive);
					m_velAmplitude            .ValueChanged    .RemoveHandler(VelAmpForcePositive);
					m_trqAmplitude            .ValueChanged    .RemoveHandler(TrqAmpForcePositive);
					m_accessLevel             .AccessLevelChanged.RemoveHandler(AccessLevelChangedHandler);
					m_moveBufAvailable        .ValueChanged    .RemoveHandler(MoveBufAvailableChangedHandler);
					m_commandGenDone          .ValueChanged    .RemoveHandler(CommandGenDoneChangedHandler);
					m_ready                   .ValueChanged    .RemoveHandler(InvokeCanExecuteChangedHandler);
					m_homing                  .ValueChanged    .RemoveHandler(InvokeCanExecuteChangedHandler);
					m_moveDone                .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);
					m_enabled                 .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);
					// Each subscription made in the constructor is removed here with the same
					// handler it was added with.
					m_moveCancelled           .ValueChanged    .RemoveHandler(InvokeCanExecuteChangedHandler);
					m_moveCancelled           .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);
					m_paramAlertReg           .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);
					m_inPosLimit              .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);
					m_inNegLimit              .ValueChanged    .RemoveHandler(UpdateMotionActiveHandler);

					// Dispose of local events
					m_canExecuteChanged         .Dispose();
					m_executed                  .Dispose();
					m_motionTypeChanged         .Dispose();
					m_motionActiveChanged       .Dispose();
					m_motionTypeWriteAccessChanged.Dispose();
					m_singleMoveChangedDir.Dispose();
				}
				// Set even when disposing is false, so CanExecute returns false from then on.
				m_disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			// There is no finalizer in this class, but suppressing one keeps the standard
			// disposable pattern intact for subclasses.
			GC.SuppressFinalize(this);
		}
		#endregion

		/// ​<summary>
		/// All enumerations in <see cref="MotionTypes"/> for which node commands are applicable and enabled.
		/// </summary>
		public static readonly ObservableCollection<MotionTypes> FILTERED_MOTION_TYPES = new ObservableCollection<MotionTypes>()
		{
			MotionTypes.SingleProfiled,
			MotionTypes.BackAndForthProfiled,
			MotionTypes.ConstantVelocityProfiled,
			MotionTypes.RepeatingProfiled,
		};
	}
}
