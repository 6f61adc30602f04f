/*
 * Presents one EtherCAT node's homing settings as bindable properties, translating between the
 * single homing-method number held by the drive parameter and the UI's separate choices of method
 * kind, direction and home-sensor polarity. The constructor looks up required and optional
 * parameters, creates sub view models, subscribes to their change events, and runs the sync and
 * warning updates once so state is valid before anything binds. User choices flow from the
 * HomingMethod, HomingDirection and HomeSwitchInverted setters through UpdateHomingMethod to the
 * parameter, and parameter changes come back through HomingMethod_ValueChanged, which fills the
 * backing fields directly. Warning properties are computed on read and only announced by small
 * handlers, and Dispose removes every subscription the constructor made.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.MvvmToolKit;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class EcHomingVM : ObservableObject, IRebindToActiveNode
	{
		/// <summary>
		/// Kind and direction as chosen in the UI; HomingMethod_ValueChanged assigns these fields
		/// directly rather than through the setters, so syncing from the parameter does not itself
		/// call UpdateHomingMethod.
		/// </summary>
		private EcHomingMethodEnum m_homingMethodEnum;
		private HomingDirectionEnum m_homingDir;
		private readonly IEcParameter<double> m_homingMethod;
		private readonly IEcParameter<double> m_opModeDisplay;
		private readonly IEcParameter<double> m_fastHomingVel;
		private readonly IEcParameter<double> m_slowHomingVel;
		private readonly IFieldVM m_negLimSwitch;
		private readonly IFieldVM m_negLimSwitchInverted;
		private readonly IFieldVM m_posLimSwitch;
		private readonly IFieldVM m_posLimSwitchInverted;
		private readonly IFieldVM m_interlockSrc;
		private readonly IFieldVM m_homeSwitch;
		/// <summary>
		/// Home-sensor polarity: true selects the Low home-sensor methods, labelled "Turns Off" in
		/// InputCapturePolarityDictionary.
		/// </summary>
		private bool m_homeSwitchInverted;
		private readonly IFieldVM m_isHoming;
		private readonly IParameter<int> m_shaftHomeTarget;
		private readonly IParameter<int> m_stepResActive;
		private readonly IParameter<int> m_mechanicalPosition;
		private readonly IParameter<int> m_indexCount;
		private readonly IParameter<double> m_distIntoSwitch;
		private readonly IParameter<double> m_rasDelayTime;
		private readonly IEcParameter<double> m_trqLim;
		private readonly IEcParameter<double> m_posTrqLim;
		private readonly IEcParameter<double> m_negTrqLim;
		private readonly IUnitDisplayStyleSelector m_styleSelector;

		/// <summary>
		/// Uses the network tree's active node and the shared factories; the other constructor
		/// throws if that node is null or is not EtherCAT.
		/// </summary>
		public EcHomingVM() : this(
			ClearView.Instance.NetworkTree.ActiveNode,
			ParamVMFactory.Instance,
			FieldVMFactory.Instance,
			UnitDisplayStyleDefault.Selector)
		{
		}

		/// <summary>
		/// Labels for the 12 supported method numbers; HomingMethodName falls back to "Unsupported"
		/// for any other value.
		/// </summary>
		private readonly IDictionary<SupportedEcHomingMethods, string> m_homingMethodToNameDict =
			new Dictionary<SupportedEcHomingMethods, string>
			{
				[SupportedEcHomingMethods.NegHardStop] = "Hard Stop, CW(-)",
				[SupportedEcHomingMethods.PosHardStop] = "Hard Stop, CCW(+)",
				[SupportedEcHomingMethods.NoMethod] = "No Method",
				[SupportedEcHomingMethods.PosLimitSwitch] = "Limit Switch, CCW(+)",
				[SupportedEcHomingMethods.NegLimitSwitch] = "Limit Switch, CW(-)",
				[SupportedEcHomingMethods.PosHighHomeSensor] = "Home Sensor (Turns On), CCW(+)",
				[SupportedEcHomingMethods.NegHighHomeSensor] = "Home Sensor (Turns On), CW(-)",
				[SupportedEcHomingMethods.PosLowHomeSensor] = "Home Sensor (Turns Off), CCW(+)",
				[SupportedEcHomingMethods.NegLowHomeSensor] = "Home Sensor (Turns Off), CW(-)",
				[SupportedEcHomingMethods.NegShaftAngle] = "Shaft Angle, CW(-)",
				[SupportedEcHomingMethods.PosShaftAngle] = "Shaft Angle, CCW(+)",
				[SupportedEcHomingMethods.CurrentPosition] = "Current Position",
			};

		/// <summary>
		/// Keyed by HomeSwitchInverted, so false pairs with the High (turns on) sensor methods and
		/// true with the Low (turns off) ones.
		/// </summary>
		public IReadOnlyDictionary<bool, string> InputCapturePolarityDictionary { get; } = new Dictionary<bool, string>
		{
			[false] = "Turns On",
			[true] = "Turns Off"
		};

		public EcHomingVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory,
			IUnitDisplayStyleSelector styleSelector)
		{
			// A null node is rejected here, before any member of it is read.
			if (node == null || node.HardwarePlatform != sFnd.cliMNOptionReg._hwPlatforms._OPTION_IS_EtherCAT)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// Every one of these objects must exist; the short-circuit stops at the first failed
			// lookup and construction aborts before any field is assigned.
			if (!node.TryGetParam(0x6098, 0, out IEcParameter<double> homingMethodParam) ||
			    !node.TryGetParam(0x6060, 0, out IEcParameter<double> opModeParam) ||
			    !node.TryGetParam(0x6099, 1,
				    out IEcParameter<double> fastHomingVelParam) ||
			    !node.TryGetParam(0x6099, 2,
				    out IEcParameter<double> slowHomingVelParam) ||
			    !node.TryGetParam(0x609A, 0, out IEcParameter<double> homingDecelParam) ||
			    !node.TryGetParam(0x607C, 0, out IEcParameter<double> homingOffsetParam) ||
			    !node.TryGetParam(0x6061, 0,
				    out IEcParameter<double> opModeDisplayParam) ||
			    !node.TryGetParam(0x6072, 0, out IEcParameter<double> maxTorqueParam) ||
			    !node.TryGetParam(0x60E0, 0, out IEcParameter<double> posTrqLimParam) ||
			    !node.TryGetParam(0x60E1, 0, out IEcParameter<double> negTrqLimParam))
			{
				throw new Exception("Required parameters are not present");
			}

			m_homingMethod = homingMethodParam;
			m_opModeDisplay = opModeDisplayParam;
			m_fastHomingVel = fastHomingVelParam;
			m_slowHomingVel = slowHomingVelParam;

			// Wraps the required objects in display view models with fixed labels; Dispose
			// releases them.
			HomingVelocityFast =
				EcParamVmFactory.Instance.Create(node, fastHomingVelParam, "Speed During Search for Sensor");
			HomingVelocitySlow = EcParamVmFactory.Instance.Create(node, slowHomingVelParam, "Homing Speed");
			HomingAcceleration = EcParamVmFactory.Instance.Create(node, homingDecelParam, "Homing Accel/Decel");
			EcHomingOffset = EcParamVmFactory.Instance.Create(node, homingOffsetParam, "Home Offset");
			m_trqLim = maxTorqueParam;
			m_posTrqLim = posTrqLimParam;
			m_negTrqLim = negTrqLimParam;

			m_homeSwitch = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "HomeSwitchSrc");
			m_negLimSwitch = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "NegLimSwitchSrc");
			m_negLimSwitchInverted =
				fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "NegLimSwitchSrcIsInverted");
			m_posLimSwitch = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "PosLimSwitchSrc");
			m_posLimSwitchInverted =
				fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "PosLimSwitchSrcIsInverted");
			m_interlockSrc = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "InterlockSrc");
			HomeSwitch = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.C_IO_SRC_CONFIG, "HomeSwitchSrc");

			HomingTorque = paramViewModelFactory.TryCreate(node, sFnd.ParameterKeys.HomingTorque,
				ParamNameFormatEnum.Long).vm;
			HomingOffset =
				paramViewModelFactory.TryCreate(node, sFnd.ParameterKeys.HomingOffset, ParamNameFormatEnum.Long).vm;

			// Optional lookups whose results are not checked here; later code reads
			// m_shaftHomeTarget, m_stepResActive, m_mechanicalPosition, m_indexCount,
			// m_distIntoSwitch and m_rasDelayTime only behind null checks or ?.
			node.TryGetParam(sFnd.ParameterKeys.PID_HOMETARGET, out m_shaftHomeTarget);
			node.TryGetParam(sFnd.ParameterKeys.EncoderResAdjusted, out m_stepResActive);
			node.TryGetParam(sFnd.ParameterKeys.MECHANICALPOSITION, out m_mechanicalPosition);
			node.TryGetParam(sFnd.ParameterKeys.INDEXCOUNT, out m_indexCount);
			
			m_isHoming = fieldViewModelFactory.Create(node, sFnd.ParameterKeys.MN_DO_NOT_USE, "Homing");
			
			node.TryGetParam(sFnd.ParameterKeys.PID_HOME_DISTANCE, out m_distIntoSwitch);
			node.TryGetParam(sFnd.ParameterKeys.TimeRasSend, out m_rasDelayTime);

			m_isHoming.ValueChanged.AddHandler(UpdateHomingActive);

			m_homingMethod.ValueChanged.AddHandler(HomingMethod_ValueChanged);
			// Runs the sync once so HomingMethod, HomingDirection and HomeSwitchInverted reflect
			// the drive's current value before any binding reads them.
			HomingMethod_ValueChanged(this, EventArgs.Empty);

			m_homingMethod.WriteAccessChanged.AddHandler(HomingMethod_WriteAccessChanged);

			// A change to either limit-switch inversion field re-runs UpdateHomingMethod, which
			// requests the method number again from the current kind and direction.
			m_posLimSwitchInverted.ValueChanged.AddHandler(UpdateHomingMethod);
			m_negLimSwitchInverted.ValueChanged.AddHandler(UpdateHomingMethod);

			// Any change to the method number or to the home, limit or interlock sources
			// recomputes all five input warnings; the call below sets them once at startup.
			m_homingMethod.ValueChanged.AddHandler(UpdateHomeTargetWarnings);
			m_homeSwitch.ValueChanged.AddHandler(UpdateHomeTargetWarnings);
			m_posLimSwitch.ValueChanged.AddHandler(UpdateHomeTargetWarnings);
			m_negLimSwitch.ValueChanged.AddHandler(UpdateHomeTargetWarnings);
			m_interlockSrc.ValueChanged.AddHandler(UpdateHomeTargetWarnings);
			UpdateHomeTargetWarnings(this, EventArgs.Empty);

			// TorqueWarning depends on the homing torque and all three torque limits, so a change
			// to any of them re-announces it.
			m_trqLim?.ValueChanged.AddHandler(UpdateTorqueWarning);
			m_posTrqLim?.ValueChanged.AddHandler(UpdateTorqueWarning);
			m_negTrqLim?.ValueChanged.AddHandler(UpdateTorqueWarning);
			HomingTorque.ValueChanged.AddHandler(UpdateTorqueWarning);

			HomingOffset.ValueChanged.AddHandler(UpdateOffsetWarning);
			m_homingMethod.ValueChanged.AddHandler(UpdateOffsetWarning);
			
			// Shaft-angle state depends on the method, the index count, and the home target's
			// value and write access; the handler re-announces both SetHomeShaftWarning and
			// SetHomeAngleEnabled.
			m_homingMethod.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);
			m_indexCount?.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);
			m_shaftHomeTarget?.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);
			m_shaftHomeTarget?.WriteAccessChanged.AddHandler(UpdateSetHomeShaftWarning);
			SetShaftHomePositionCommand = new RelayCommand(SetShaftHomePosition);
			
			m_opModeDisplay.ValueChanged.AddHandler(UpdateOpMode);

			m_distIntoSwitch?.ValueChanged.AddHandler(UpdateDistIntoSwitch);
			m_rasDelayTime?.ValueChanged.AddHandler(UpdateDistIntoSwitch);
			HomingVelocityFast.ValueChanged.AddHandler(UpdateDistIntoSwitch);
			HomingAcceleration.ValueChanged.AddHandler(UpdateDistIntoSwitch);

			// StyleSetup applies decimal formatting now, and StyleChanged reapplies it whenever
			// the unit style switches.
			m_styleSelector = styleSelector;
			m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
			StyleSetup();

			// The velocity warnings compare the value with the maximum, so a change to either one
			// re-announces them.
			m_fastHomingVel.ValueChanged.AddHandler(FastVelocity_ValueChanged);
			m_fastHomingVel.MaxValueChanged.AddHandler(FastVelocity_ValueChanged);
			m_slowHomingVel.ValueChanged.AddHandler(SlowVelocity_ValueChanged);
			m_slowHomingVel.MaxValueChanged.AddHandler(SlowVelocity_ValueChanged);
		}

		private void StyleSelector_StyleChanged(object sender, EventArgs e)
		{
			StyleSetup();
		}

		/// <summary>
		/// Indexes the formatting tables by the current style; the fast and slow velocities share
		/// the velocity table.
		/// </summary>
		private void StyleSetup()
		{
			var style = m_styleSelector.CurrentStyle;
			HomingAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
			HomingVelocityFast.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
			HomingVelocitySlow.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
		}

		public bool HomingActive => !m_isHoming.ValueBool;

		public double HomingMethodNumber => m_homingMethod.Value;

		/// <summary>
		/// Casts the stored number to the enum and looks up its label; any number outside the 12
		/// keys shows "Unsupported".
		/// </summary>
		public string HomingMethodName =>
			m_homingMethodToNameDict.TryGetValue((SupportedEcHomingMethods) m_homingMethod.Value, out var name)
				? name
				: "Unsupported";

		/// <summary>
		/// Enablement follows the parameter's write access and is re-announced through
		/// HomingMethod_WriteAccessChanged.
		/// </summary>
		public bool HomingMethodEnabled => m_homingMethod.WriteAccess;
		
		private void HomingMethod_WriteAccessChanged(object sender, EventArgs args) => 
			OnPropertyChanged(nameof(HomingMethodEnabled));

		/// <summary>
		/// The setter stores the kind and immediately composes and requests a method number;
		/// SetProperty's result is ignored, so the request goes out even when the value is
		/// unchanged. HomingDirection below behaves the same way.
		/// </summary>
		public EcHomingMethodEnum HomingMethod
		{
			get => m_homingMethodEnum;
			set
			{
				SetProperty(ref m_homingMethodEnum, value);
				UpdateHomingMethod(this, EventArgs.Empty);
			}
		}

		public HomingDirectionEnum HomingDirection
		{
			get => m_homingDir;
			set
			{
				SetProperty(ref m_homingDir, value);
				UpdateHomingMethod(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Combines kind, direction and, for home sensors, polarity into one method number and
		/// requests it. Example: HomeSensor, CCW with HomeSwitchInverted true requests
		/// PosLowHomeSensor. If the parameter then raises ValueChanged, HomingMethod_ValueChanged
		/// decodes that number back into the same three values.
		/// </summary>
		private void UpdateHomingMethod(object sender, EventArgs e)
		{
			switch (HomingMethod)
			{
				case EcHomingMethodEnum.LimitSwitch:
					switch (HomingDirection)
					{
						case HomingDirectionEnum.CW:
							m_homingMethod.ValueSetRequest((int) SupportedEcHomingMethods.NegLimitSwitch);
							break;
						case HomingDirectionEnum.CCW:
							m_homingMethod.ValueSetRequest(
								(int) SupportedEcHomingMethods.PosLimitSwitch);
							break;
					}

					break;
				case EcHomingMethodEnum.HardStop:
					// Compares the raw direction value: 0 gives NegHardStop and any other value
					// gives PosHardStop.
					m_homingMethod.ValueSetRequest((int) HomingDirection == 0
						? (int) SupportedEcHomingMethods.NegHardStop
						: (int) SupportedEcHomingMethods.PosHardStop);
					// Selecting hard stop here changes which direction-specific limit
					// TorqueWarning checks, so it is re-announced.
					OnPropertyChanged(nameof(TorqueWarning));
					break;
				case EcHomingMethodEnum.HomeSensor:
					switch (HomingDirection)
					{
						case HomingDirectionEnum.CW:
							if (HomeSwitchInverted)
							{
								m_homingMethod.ValueSetRequest(
									(int) SupportedEcHomingMethods.NegLowHomeSensor);
							}
							else
							{
								m_homingMethod.ValueSetRequest(
									(int) SupportedEcHomingMethods.NegHighHomeSensor);
							}

							break;
						case HomingDirectionEnum.CCW:
							if (HomeSwitchInverted)
							{
								m_homingMethod.ValueSetRequest(
									(int) SupportedEcHomingMethods.PosLowHomeSensor);
							}
							else
							{
								m_homingMethod.ValueSetRequest(
									(int) SupportedEcHomingMethods.PosHighHomeSensor);
							}

							break;
					}

					break;
				case EcHomingMethodEnum.ShaftAngle:
					switch (HomingDirection)
					{
						case HomingDirectionEnum.CW:
							m_homingMethod.ValueSetRequest(
								(int) SupportedEcHomingMethods.NegShaftAngle);
							break;
						case HomingDirectionEnum.CCW:
							m_homingMethod.ValueSetRequest(
								(int) SupportedEcHomingMethods.PosShaftAngle);
							break;
					}

					break;
				case EcHomingMethodEnum.CurrentPosition:
					// Current-position homing takes no direction, so HomingDirection is not read.
					m_homingMethod.ValueSetRequest((int) SupportedEcHomingMethods.CurrentPosition);
					break;
			}
		}

		/// <summary>
		/// Decodes the method number into kind, direction and polarity, the inverse of
		/// UpdateHomingMethod. Numbers not listed, such as NoMethod, leave the fields unchanged,
		/// and CurrentPosition keeps the last direction. The four notifications are raised in every
		/// case, so the number and name always refresh.
		/// </summary>
		private void HomingMethod_ValueChanged(object sender, EventArgs e)
		{
			switch ((SupportedEcHomingMethods) m_homingMethod.Value)
			{
				case SupportedEcHomingMethods.PosHardStop:
					m_homingDir = HomingDirectionEnum.CCW;
					m_homingMethodEnum = EcHomingMethodEnum.HardStop;
					break;
				case SupportedEcHomingMethods.NegHardStop:
					m_homingDir = HomingDirectionEnum.CW;
					m_homingMethodEnum = EcHomingMethodEnum.HardStop;
					break;
				case SupportedEcHomingMethods.CurrentPosition:
					m_homingMethodEnum = EcHomingMethodEnum.CurrentPosition;
					break;
				case SupportedEcHomingMethods.PosLimitSwitch:
					m_homingDir = HomingDirectionEnum.CCW;
					m_homingMethodEnum = EcHomingMethodEnum.LimitSwitch;
					break;
				case SupportedEcHomingMethods.NegLimitSwitch:
					m_homingDir = HomingDirectionEnum.CW;
					m_homingMethodEnum = EcHomingMethodEnum.LimitSwitch;
					break;
				case SupportedEcHomingMethods.PosHighHomeSensor:
					m_homingDir = HomingDirectionEnum.CCW;
					m_homingMethodEnum = EcHomingMethodEnum.HomeSensor;
					// Kind and direction are assigned before this setter runs, so if polarity
					// actually changes, its call to UpdateHomingMethod requests the same number
					// that arrived. Example: PosHighHomeSensor sets CCW, HomeSensor, then false,
					// which recomposes PosHighHomeSensor.
					HomeSwitchInverted = false;
					break;
				case SupportedEcHomingMethods.NegHighHomeSensor:
					m_homingDir = HomingDirectionEnum.CW;
					m_homingMethodEnum = EcHomingMethodEnum.HomeSensor;
					HomeSwitchInverted = false;
					break;
				case SupportedEcHomingMethods.NegLowHomeSensor:
					m_homingDir = HomingDirectionEnum.CW;
					m_homingMethodEnum = EcHomingMethodEnum.HomeSensor;
					HomeSwitchInverted = true;
					break;
				case SupportedEcHomingMethods.PosLowHomeSensor:
					m_homingDir = HomingDirectionEnum.CCW;
					m_homingMethodEnum = EcHomingMethodEnum.HomeSensor;
					HomeSwitchInverted = true;
					break;
				case SupportedEcHomingMethods.NegShaftAngle:
					m_homingDir = HomingDirectionEnum.CW;
					m_homingMethodEnum = EcHomingMethodEnum.ShaftAngle;
					break;
				case SupportedEcHomingMethods.PosShaftAngle:
					m_homingDir = HomingDirectionEnum.CCW;
					m_homingMethodEnum = EcHomingMethodEnum.ShaftAngle;
					break;
			}

			OnPropertyChanged(nameof(HomingDirection));
			OnPropertyChanged(nameof(HomingMethod));
			OnPropertyChanged(nameof(HomingMethodNumber));
			OnPropertyChanged(nameof(HomingMethodName));
		}

		/// <summary>
		/// Recomputes the input-configuration warnings from the current method and the source
		/// values of the home, limit and interlock inputs.
		/// </summary>
		private void UpdateHomeTargetWarnings(object sender, EventArgs e)
		{
			switch ((SupportedEcHomingMethods) m_homingMethod.Value)
			{
				case SupportedEcHomingMethods.NegLowHomeSensor:
				case SupportedEcHomingMethods.NegHighHomeSensor:
				case SupportedEcHomingMethods.PosLowHomeSensor:
				case SupportedEcHomingMethods.PosHighHomeSensor:
					// For a home-sensor method, a home source of 0 raises the home-switch warning;
					// the limit cases below check only the limit on the matching side. Example:
					// PosLimitSwitch with a positive-limit source of 0 sets
					// ShowLimitSwitchWarning.
					ShowHomeSwitchWarning = m_homeSwitch.ValueUInt == 0;
					ShowLimitSwitchWarning = false;
					break;
				case SupportedEcHomingMethods.PosLimitSwitch:
					ShowHomeSwitchWarning = false;
					ShowLimitSwitchWarning = m_posLimSwitch.ValueUInt == 0;
					break;
				case SupportedEcHomingMethods.NegLimitSwitch:
					ShowHomeSwitchWarning = false;
					ShowLimitSwitchWarning = m_negLimSwitch.ValueUInt == 0;
					break;
				default:
					ShowHomeSwitchWarning = false;
					ShowLimitSwitchWarning = false;
					break;
			}

			// These checks ignore the method: a home source equal to 1 (or 2 below) that matches
			// either limit or the interlock source sets the matching warning. Example: home 1 with
			// interlock 1 sets ShowInputAWarning.
			ShowInputAWarning = (m_homeSwitch.ValueUInt == 1) &&
			                    ((m_posLimSwitch.ValueUInt == 1) || (m_negLimSwitch.ValueUInt == 1) || (m_interlockSrc.ValueUInt == 1));
			ShowInputBWarning = (m_homeSwitch.ValueUInt == 2) &&
			                    ((m_posLimSwitch.ValueUInt == 2) || (m_negLimSwitch.ValueUInt == 2) || (m_interlockSrc.ValueUInt == 2));

			// Flags both limits sharing one source, or either limit sharing a source with home or
			// interlock. Example: negative 2, positive 0 and home 2 make the third term true.
			var posAndNegLimNotInUse = ((m_negLimSwitch.ValueUInt == 1) && (m_posLimSwitch.ValueUInt == 1)) ||
			                           ((m_negLimSwitch.ValueUInt == 2) && (m_posLimSwitch.ValueUInt == 2));
			var posLimOrNegLimAndHomeInputA = ((m_negLimSwitch.ValueUInt == 1) || (m_posLimSwitch.ValueUInt == 1)) &&
			                                  ((m_homeSwitch.ValueUInt == 1) || (m_interlockSrc.ValueUInt == 1));
			var posLimOrNegLimAndHomeInputB = ((m_negLimSwitch.ValueUInt == 2) || (m_posLimSwitch.ValueUInt == 2)) &&
			                                  ((m_homeSwitch.ValueUInt == 2) || (m_interlockSrc.ValueUInt == 2));
			ShowLimitSwitchInUseWarning = posAndNegLimNotInUse ||
			                              posLimOrNegLimAndHomeInputA ||
			                              posLimOrNegLimAndHomeInputB;

			// The five warning properties have private setters that do not notify, so each one is
			// announced here explicitly.
			OnPropertyChanged(nameof(ShowInputAWarning));
			OnPropertyChanged(nameof(ShowInputBWarning));
			OnPropertyChanged(nameof(ShowHomeSwitchWarning));
			OnPropertyChanged(nameof(ShowLimitSwitchWarning));
			OnPropertyChanged(nameof(ShowLimitSwitchInUseWarning));
		}

		public IEcParameterVM HomingVelocityFast { get; }

		private void FastVelocity_ValueChanged(object sender, EventArgs eventArgs) => 
			OnPropertyChanged(nameof(ShowFastVelocityWarning));

		/// <summary>
		/// True once the value is within 1 of the maximum. Example: with MaxValue 4000, a value of
		/// 3999 gives true and 3998.5 gives false.
		/// </summary>
		public bool ShowFastVelocityWarning =>
			m_fastHomingVel == null ? false : m_fastHomingVel.Value >= m_fastHomingVel.MaxValue - 1;

		public IEcParameterVM HomingVelocitySlow { get; }

		private void SlowVelocity_ValueChanged(object sender, EventArgs eventArgs) => 
			OnPropertyChanged(nameof(ShowSlowVelocityWarning));

		public bool ShowSlowVelocityWarning =>
			m_slowHomingVel == null ? false : m_slowHomingVel.Value >= m_slowHomingVel.MaxValue - 1;

		public IEcParameterVM HomingAcceleration { get; }

		public IEcParameterVM EcHomingOffset { get; }

		public IParameterVM HomingTorque { get; }

		public IParameterVM HomingOffset { get; }

		private void UpdateHomingActive(object s, EventArgs e) => OnPropertyChanged(nameof(HomingActive));

		public IFieldVM HomeSwitch { get; }

		/// <summary>
		/// Changing polarity requests a new method number only when SetProperty reports an actual
		/// change.
		/// </summary>
		public bool HomeSwitchInverted
		{
			get => m_homeSwitchInverted;
			set
			{
				if (SetProperty(ref m_homeSwitchInverted, value))
					UpdateHomingMethod(HomeSwitchInverted, new ValueChangedEventArgs<bool>(m_homeSwitchInverted, false));
			}
		}

		/// <summary>
		/// Set only by UpdateHomeTargetWarnings.
		/// </summary>
		public bool ShowInputAWarning { get; private set; }
		public bool ShowInputBWarning { get; private set; }
		public bool ShowHomeSwitchWarning { get; private set; }
		public bool ShowLimitSwitchWarning { get; private set; }
		public bool ShowLimitSwitchInUseWarning { get; private set; }
		
		/// <summary>
		/// While shaft-angle homing is selected, a negative home target, such as the -1 that
		/// SetShaftHomePosition writes when it cannot take a position, makes this true; it is false
		/// when the target object is absent.
		/// </summary>
		public bool UseShaftWarning => (m_shaftHomeTarget != null) &&
		                               (m_homingMethodEnum == EcHomingMethodEnum.ShaftAngle) &&
		                               (m_shaftHomeTarget.Value < 0);

		private void UpdateSetHomeShaftWarning(object sender, EventArgs e) {
			OnPropertyChanged(nameof(SetHomeShaftWarning));
			OnPropertyChanged(nameof(SetHomeAngleEnabled));
		}

		/// <summary>
		/// Complements SetHomeAngleEnabled on the index count. With shaft angle selected, a count
		/// of 1 or less shows this warning, while enabling needs a count above 1 plus write access
		/// to the home target. Example: a count of 1 gives warning true and enabled false.
		/// </summary>
		public bool SetHomeShaftWarning =>
			(m_homingMethodEnum == EcHomingMethodEnum.ShaftAngle) && (m_indexCount != null) && (m_indexCount.Value <= 1);
		
		public bool SetHomeAngleEnabled => 
			(m_homingMethodEnum == EcHomingMethodEnum.ShaftAngle) && 
			(m_shaftHomeTarget?.WriteAccess == true) && 
			(m_indexCount != null) &&
			(m_indexCount.Value > 1);

		/// <summary>
		/// Returns false when the torque text does not parse or the maximum-torque object is
		/// absent. Otherwise it first compares against a tenth of the maximum. Example: maximum
		/// 1000 and torque 120 exceed 100, so it warns in either direction.
		/// </summary>
		public bool TorqueWarning
		{
			get
			{
				if (!double.TryParse(HomingTorque.Value, out var tq) || m_trqLim == null)
				{
					return false;
				}

				if (tq > m_trqLim.Value / 10)
				{
					return true;
				}

				// Then checks the direction-specific limit: CCW uses the positive limit and any
				// other direction uses the negative one, and an absent limit gives false.
				return HomingDirection == HomingDirectionEnum.CCW
					? m_posTrqLim != null && tq > m_posTrqLim.Value / 10
					: m_negTrqLim != null && tq > m_negTrqLim.Value / 10;
			}
		}

		private void UpdateTorqueWarning(object sender, EventArgs e) => OnPropertyChanged(nameof(TorqueWarning));

		/// <summary>
		/// Applies only to hard-stop homing: it warns when the offset is below half the encoder
		/// resolution value. Example: resolution 6400 gives 3200, so an offset of 1000 warns and
		/// 4000 does not. Unparseable text or a missing resolution gives false.
		/// </summary>
		public bool OffsetWarning =>
			(HomingMethod == EcHomingMethodEnum.HardStop) &&
			(double.TryParse(HomingOffset.Value, out var offset)) &&
			(m_stepResActive != null) &&
			(offset < (m_stepResActive.Value / 2));

		private void UpdateOffsetWarning(object sender, EventArgs e) => OnPropertyChanged(nameof(OffsetWarning));

		public IRelayCommand SetShaftHomePositionCommand { get; }
		/// <summary>
		/// With a mechanical-position object and an index count above 1, it calls Refresh and then
		/// writes the position as the home target. Otherwise it writes -1, which UseShaftWarning
		/// treats as negative. Neither branch writes anything when the home-target object is
		/// absent.
		/// </summary>
		private void SetShaftHomePosition()
		{
			if ((m_mechanicalPosition != null) && (m_indexCount != null) && (m_indexCount.Value > 1))
			{
				m_mechanicalPosition.Refresh();
				m_shaftHomeTarget?.ValueSetRequest(m_mechanicalPosition.Value);
			}
			else
			{
				m_shaftHomeTarget?.ValueSetRequest(-1);
			}
		}

		private void UpdateOpMode(object sender, EventArgs e) => OnPropertyChanged(nameof(OpMode));

		/// <summary>
		/// Names the mode reported by the operating-mode display object; values missing from
		/// EcOpModeNames.Names show error text.
		/// </summary>
		public string OpMode =>
			EcOpModeNames.Names.TryGetValue((EcOperatingModes) m_opModeDisplay.Value, out var name)
				? name
				: "ERR: Unsupported mode";

		private void UpdateDistIntoSwitch(object sender, EventArgs e) => OnPropertyChanged(nameof(DistIntoSwitch));

		/// <summary>
		/// Returns NaN when the distance object is absent, so bindings receive a non-number instead
		/// of an exception.
		/// </summary>
		public double DistIntoSwitch =>
			m_distIntoSwitch == null ? double.NaN : m_distIntoSwitch.Value;

		#region IDisposable methods

		/// <summary>
		/// Skipped when IsDisposed is already set. Base disposal runs first; then, for managed
		/// disposal only, every handler the constructor added is removed before the view models
		/// owning those events and the command are disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					m_isHoming.ValueChanged.RemoveHandler(UpdateHomingActive);

					m_homingMethod.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
					m_homingMethod.WriteAccessChanged.RemoveHandler(HomingMethod_WriteAccessChanged);

					m_posLimSwitchInverted.ValueChanged.RemoveHandler(UpdateHomingMethod);
					m_negLimSwitchInverted.ValueChanged.RemoveHandler(UpdateHomingMethod);

					m_homingMethod.ValueChanged.RemoveHandler(UpdateHomeTargetWarnings);
					m_homeSwitch.ValueChanged.RemoveHandler(UpdateHomeTargetWarnings);
					m_posLimSwitch.ValueChanged.RemoveHandler(UpdateHomeTargetWarnings);
					m_negLimSwitch.ValueChanged.RemoveHandler(UpdateHomeTargetWarnings);
					m_interlockSrc.ValueChanged.RemoveHandler(UpdateHomeTargetWarnings);

					m_trqLim?.ValueChanged.RemoveHandler(UpdateTorqueWarning);
					m_posTrqLim?.ValueChanged.RemoveHandler(UpdateTorqueWarning);
					m_negTrqLim?.ValueChanged.RemoveHandler(UpdateTorqueWarning);
					HomingTorque.ValueChanged.RemoveHandler(UpdateTorqueWarning);

					HomingOffset.ValueChanged.RemoveHandler(UpdateOffsetWarning);
					m_homingMethod.ValueChanged.RemoveHandler(UpdateOffsetWarning);
					
					m_homingMethod.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);
					m_indexCount?.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);
					m_shaftHomeTarget?.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);
					m_shaftHomeTarget?.WriteAccessChanged.RemoveHandler(UpdateSetHomeShaftWarning);
					
					m_opModeDisplay.ValueChanged.RemoveHandler(UpdateOpMode);

					m_distIntoSwitch?.ValueChanged.RemoveHandler(UpdateDistIntoSwitch);
					m_rasDelayTime?.ValueChanged.RemoveHandler(UpdateDistIntoSwitch);
					HomingVelocityFast.ValueChanged.RemoveHandler(UpdateDistIntoSwitch);
					HomingAcceleration.ValueChanged.RemoveHandler(UpdateDistIntoSwitch);

					m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

					m_fastHomingVel.ValueChanged.RemoveHandler(FastVelocity_ValueChanged);
					m_fastHomingVel.MaxValueChanged.RemoveHandler(FastVelocity_ValueChanged);
					m_slowHomingVel.ValueChanged.RemoveHandler(SlowVelocity_ValueChanged);
					m_slowHomingVel.MaxValueChanged.RemoveHandler(SlowVelocity_ValueChanged);

					HomingVelocityFast.Dispose();
					HomingVelocitySlow.Dispose();
					HomingAcceleration.Dispose();
					EcHomingOffset.Dispose();
					m_homeSwitch.Dispose();
					m_negLimSwitch.Dispose();
					m_negLimSwitchInverted.Dispose();
					m_posLimSwitch.Dispose();
					m_posLimSwitchInverted.Dispose();
					m_interlockSrc.Dispose();
					m_isHoming.Dispose();
					HomeSwitch.Dispose();
					HomingTorque.Dispose();
					HomingOffset.Dispose();
					((IDisposable) SetShaftHomePositionCommand).Dispose();
				}
			}
		}

		#endregion
	}
}
