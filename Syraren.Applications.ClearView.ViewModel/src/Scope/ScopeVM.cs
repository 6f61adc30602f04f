/*
 * Backs a two-channel scope view for one drive node. The constructor finds or creates the stored
 * scope settings for this motor, wraps the node's two monitor parameters (signal, filter,
 * amplitude per division) and the Ch 2 trigger level in view models, subscribes to node, scope and
 * app events, and starts or stops acquisition to match the stored trigger mode. Each sample from
 * the scope passes through ProcessDataPoint to ProcessTrigger, which compares it with the previous
 * sample and its stored motion and input flags, then raises PlotPoint with the triggered flag.
 * Trigger choices, the time base and the channel layout are written straight into the shared
 * ScopeSettings, and Dispose detaches every handler the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using DataAcquisition;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using System.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel.Scope
{
	/// <summary>
	/// Implements IRebindToActiveNode and IDisposable; Dispose must be called, because handlers on
	/// the node, the scope and app-wide settings keep references to this instance.
	/// </summary>
	public class ScopeVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		public static ModifierKeys[] HotKeyModifier { get; } = new[] { ModifierKeys.None, ModifierKeys.Control };
		/// <summary>
		/// Index 0 of ScopeVariableDetails is swapped between this entry and FollowingErrInfo; both
		/// carry the same variable and F3 key and differ only in description.
		/// </summary>
		private static readonly ScopeVariableInfo PositionErrInfo = new ScopeVariableInfo(ScopeVariable.PosnErr, "Position Error", ScopeVariableGroup.Standard, Key.F3);
		private static readonly ScopeVariableInfo FollowingErrInfo = new ScopeVariableInfo(ScopeVariable.PosnErr, "Following Error", ScopeVariableGroup.Standard, Key.F3);
		/// <summary>
		/// Static and shared by every instance: entries added for unknown monitor values, and the
		/// index 0 swap, persist for all later view models. Group decides visibility in MonVar0List
		/// and MonVar1List: Standard always, Expert only in expert mode, Firmware1R0 and
		/// Firmware2R0 by firmware major version, and Internal only while selected.
		/// </summary>
		internal static List<ScopeVariableInfo> ScopeVariableDetails = new List<ScopeVariableInfo>
		{
			new ScopeVariableInfo(ScopeVariable.PosnErr, "Position Error", ScopeVariableGroup.Standard, Key.F3),
			new ScopeVariableInfo(ScopeVariable.VelCmd, "Velocity, Commanded", ScopeVariableGroup.Standard, Key.F4),
			new ScopeVariableInfo(ScopeVariable.TrqMeasPeak, "Torque Measured, Peak", ScopeVariableGroup.Standard, Key.F5),
			new ScopeVariableInfo(ScopeVariable.TrqMeas, "Torque Measured", ScopeVariableGroup.Internal),
			new ScopeVariableInfo(ScopeVariable.TrqCmdUtil, "Torque Utilization", ScopeVariableGroup.Firmware2R0, Key.F6),
			new ScopeVariableInfo(ScopeVariable.VelErrGated, "Velocity Error, Gated", ScopeVariableGroup.Firmware2R0),
			new ScopeVariableInfo(ScopeVariable.VelErr, "Velocity Error", ScopeVariableGroup.Firmware1R0),
			new ScopeVariableInfo(ScopeVariable.BusVolts, "Bus Voltage", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.MaxPhaseVolts, "Max Phase Voltage", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.TrqCmd, "Torque, Commanded", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.PosnMeas, "Position, Measured", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.AccCmd, "Acceleration, Commanded", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.JrkCmd, "Jerk, Commanded", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.TrqTrackingPeak, "Torque Error, Peak", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.TrqErr, "Torque Error", ScopeVariableGroup.Internal),
			new ScopeVariableInfo(ScopeVariable.VelMeas, "Velocity, Measured", ScopeVariableGroup.Standard),
			new ScopeVariableInfo(ScopeVariable.Integrator, "Integrator", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.DCurrentMeas, "Current D, Measured", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.SineR, "Sine R", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.VoltsD, "Volts D", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.VoltsQ, "Volts Q", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.SgnCmdStep, "SGN (Vel)", ScopeVariableGroup.Expert),
			new ScopeVariableInfo(ScopeVariable.ECatTargetPosition, "Target Position (0x607A)", ScopeVariableGroup.Internal)
		};
		private readonly INode m_node;
		private readonly ISwScope m_swScope;
		private bool m_envelope;
		private readonly IUnitDisplayStyleSelector m_styleSelector;
		private readonly INodeParameter<ushort> m_monVar0;
		private readonly IParameter<double> m_monAmplPerDiv0;
		private readonly INodeParameter<double> m_monFilt0;
		private readonly INodeParameter<ushort> m_monVar1;
		private readonly IParameter<double> m_monAmplPerDiv1;
		private readonly INodeParameter<double> m_monFilt1;
		private readonly IParameterBase m_fwVersionBase;
		private readonly IParamVMFactory m_paramVmFactory;
		/// <summary>
		/// Previous sample seen by ProcessTrigger; null means the next sample becomes the baseline,
		/// so nothing can trigger from it.
		/// </summary>
		private IDataAcqPoint m_lastDataPoint;

		/// <summary>
		/// Motion flags from the latest move state. They persist across samples, because move
		/// states outside the handled cases leave them unchanged.
		/// </summary>
		private bool m_inMotion, m_inGeneration, m_posMotion;
		/// <summary>
		/// Copies of the motion flags from the previous sample, used to detect transitions; they
		/// are updated only at the end of ProcessTrigger.
		/// </summary>
		private bool m_lastInMotion, m_lastInGeneration, m_lastPosMotion;
		private bool m_lastInAState, m_lastInBState;
		/// <summary>
		/// Same IO fields as IoAState and IoBState, looked up with TryGetField, so they may be null
		/// on nodes without them; used only for label text.
		/// </summary>
		private readonly IParamField m_ecIoAState;
		private readonly IParamField m_ecIoBState;
		private readonly IParamField m_autoBrakeField;
		private readonly INodeAccessLevel m_accessLevel;
		private bool m_disposed;

		/// <summary>
		/// Raised once per received sample with the sample as sender and
		/// DataAcquisitionPointEventArgs carrying whether that sample triggered.
		/// </summary>
		public event EventHandler PlotPoint;

		public ScopeVM()
			: this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
				Field.FieldVMFactory.Instance, ClearView.Instance.Settings, UnitDisplayStyleDefault.Selector)
		{

		}

		internal ScopeVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory,
						 PersistentAppSettings settings, IUnitDisplayStyleSelector styleSelector)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			// Only the three node IDs listed may open this view unless the SoftwareDeveloper
			// setting is on; any other node throws NotSupportedException.
			if (node.NodeID != cliNodeIds.NODEID_EC &&
			    node.NodeID != cliNodeIds.NODEID_IP_NATIVE &&
				node.NodeID != cliNodeIds.NODEID_IP)
				if (!settings.SoftwareDeveloper())
					throw new NotSupportedException("Window not supported for non-EC/IP motors.");

			m_styleSelector = styleSelector;
			m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);

			m_node = node;
			m_paramVmFactory = paramVmFactory;
			m_node.TryGetParamBase(ParameterKeys.FirmwareVersion, out m_fwVersionBase);

			// Settings are kept in a nested dictionary, keyed first by the key returned here and
			// then by serial number; missing levels are created. For example, a second motor of a
			// known key with a new serial gets a fresh MotorSpecificSettings under the existing
			// inner dictionary.
			if (m_node.GetKeyAndSerialNumber(out var pk, out var sn))
			{
				var s = sn.Value;
				if (!settings.MotorSpecificSettings.ContainsKey(pk))
				{
					settings.MotorSpecificSettings[pk] = new Dictionary<int, MotorSpecificSettings> { [s] = new MotorSpecificSettings() };
				}
				else
				{
					if (!settings.MotorSpecificSettings[pk].ContainsKey(s))
					{
						settings.MotorSpecificSettings[pk][s] = new MotorSpecificSettings();
					}
				}
				Settings = settings.MotorSpecificSettings[pk][s].ScopeSettings;
			}
			else
			{
				// A node without key and serial gets a ScopeSettings that is not stored in the
				// persistent settings, so changes made in this window are not kept.
				Settings = new ScopeSettings();
			}

			if (m_node.Scope == null)
				throw new NotSupportedException("Window not supported if there is no scope.");

			m_swScope = m_node.Scope;
			// The scope shares the per-channel variable settings object from Settings rather than
			// holding its own.
			m_swScope.ChannelVarSpecificSettings = Settings.ChannelVarSpecificSettings;
			m_swScope.TechSupportMode = RuntimeAppSettings.Instance.ExpertMode;
			RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(App_ExpertModeChanged);

			// Static list: the node type of the most recently constructed instance decides which
			// description index 0 shows for all instances.
			ScopeVariableDetails[0] = IsEtherDrive ? FollowingErrInfo : PositionErrInfo;
			m_monAmplPerDiv0 = m_swScope.MonitorAmplPerDiv[0];
			m_monAmplPerDiv1 = m_swScope.MonitorAmplPerDiv[1];

			// Channel 0 is set up only if both its variable and its filter parameters exist;
			// otherwise MonVar0, MonFilter0 and MonAmplitude0 stay null and the UI getters return
			// 0 or null.
			if (m_node.TryGetParam(ParameterKeys.MonitorVariable, out m_monVar0) &&
				m_node.TryGetParam(ParameterKeys.MonitorFiltered, out m_monFilt0))
			{
				MonFilter0 = paramVmFactory.TryCreate(node, m_monFilt0, string.Empty).vm;
				m_monVar0.ValueChanged.AddHandler(MonVar0_Changed);

				// The amplitude view model is built only when the amplitude parameter is a
				// ParamApplication<double>; otherwise MonVar0 and MonAmplitude0 remain null.
				if (m_monAmplPerDiv0 is ParamApplication<double> appMpd0)
				{
					// A monitor value missing from the table is added as an Internal entry named
					// "Internal Mode: n" (for example, value 40 gives "Internal Mode: 40"), so the
					// First call below always finds a match.
					if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value))
					{
						ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar0.Value,
							$"Internal Mode: {m_monVar0.Value}", ScopeVariableGroup.Internal));
					}

					var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);
					MonVar0 = paramVmFactory.TryCreate(m_node, m_monVar0, scopeVariableInfo.Description,
						m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts).vm;
					MonAmplitude0 = paramVmFactory.TryCreate(m_node, appMpd0, scopeVariableInfo.Description,
						m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts).vm;
				}

				// Runs the change handler once so the amplitude format string and the list
				// bindings reflect the value already on the drive.
				MonVar0_Changed(this, EventArgs.Empty);
			}

			// Same setup for channel index 1, shown as Ch 2; this channel also supplies the format
			// string of the trigger level.
			if (m_node.TryGetParam(ParameterKeys.MonitorVariable1, out m_monVar1) &&
				m_node.TryGetParam(ParameterKeys.MonitorFiltered1, out m_monFilt1))
			{
				MonFilter1 = paramVmFactory.TryCreate(node, m_monFilt1, string.Empty).vm;
				m_monVar1.ValueChanged.AddHandler(MonVar1_Changed);

				if (m_monAmplPerDiv1 is ParamApplication<double> appMpd1)
				{
					if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value))
					{
						ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar1.Value,
							$"Internal Mode: {m_monVar1.Value}", ScopeVariableGroup.Internal));
					}
					var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
					MonVar1 = paramVmFactory.TryCreate(m_node, m_monVar1, scopeVariableInfo.Description,
						m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts).vm;
					MonAmplitude1 = paramVmFactory.TryCreate(m_node, appMpd1, scopeVariableInfo.Description,
						m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts).vm;
				}

				MonVar1_Changed(this, EventArgs.Empty);
			}
			m_swScope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

			// OpMode can be null when the node has no operating mode field; OpModeValue then
			// reports SoftwareCommand.
			OpMode = fieldVmFactory.TryCreate(node, ParameterKeys.ConfigApp, "Mode").Item2;
			OpMode?.ValueChanged.AddHandler(OpMode_ValueChanged);
			OpMode?.ValueChanged.AddHandler(UpdateInputLabels);

			m_node.TryGetField(ParameterKeys.InputMapReg, "IO A State", out m_ecIoAState);
			m_node.TryGetField(ParameterKeys.InputMapReg, "IO B State", out m_ecIoBState);
			m_ecIoAState?.ValueChanged.AddHandler(UpdateInputLabels);
			m_ecIoBState?.ValueChanged.AddHandler(UpdateInputLabels);
			// Sets the labels once now, since the handlers above fire only on later changes.
			UpdateInputLabels(this, EventArgs.Empty);
			m_node.TryGetField(ParameterKeys.InputMapReg, "AutoBrake", out m_autoBrakeField);
			m_autoBrakeField?.ValueChanged.AddHandler(AutobrakeMode_ValueChanged);

			if (m_swScope.TriggerLevel != null)
			{
				// Created with the "Trigger Level" label, but TriggerLevelUnits_Changed two lines
				// below replaces it with a view model made without a label and formatted for
				// channel 1.
				TriggerLevel = paramVmFactory.TryCreate(node, m_swScope.TriggerLevel, "Trigger Level").vm;
			}
			m_swScope.TriggerLevel?.UnitsChanged.AddHandler(TriggerLevelUnits_Changed);
			TriggerLevelUnits_Changed(this, EventArgs.Empty);
			// The value handler is attached before the stored level is requested, so if the
			// request raises ValueChanged the same value is written back into Settings.
			m_swScope.TriggerLevel?.ValueChanged.AddHandler(TriggerLevel_ValueChanged);
			m_swScope.TriggerLevel?.ValueSetRequest(Settings.TriggerLevelCh2);

			m_envelope = false;
			// Free trigger mode starts stopped; every other mode starts acquiring. StopDataAcq
			// does nothing while an auto-tune is running.
			if (Settings.TriggerMode == (int)TriggerModeEnum.CONTINUOUS)
			{
				StopDataAcq();
			}
			else
			{
				StartDataAcq();
			}
			// A plain event subscription, unlike the weak handlers above; Dispose removes it.
			m_swScope.DataPointReceived += ProcessDataPoint;
			// Goes through the Channel2Enabled setter, which sets the scope's acquisition mode,
			// clears the buffer (restarting acquisition unless in free mode) and revalidates the
			// selected trigger.
			Channel2Enabled = Settings.Channel2Enabled;

			// The argument is {channel, value}: for example, {1, 5} requests monitor variable 5 on
			// channel index 1. Arrays of any other length, channels other than 0 or 1, and any
			// exception thrown by the request are silently ignored.
			SetMonVar = new RelayCommandWrapper<ushort[]>(arg =>
			{
				try
				{
					if (arg == null || arg.Length != 2) return;
					switch (arg[0])
					{
						case 0:
							m_monVar0?.ValueSetRequest(arg[1]);
							break;
						case 1:
							m_monVar1?.ValueSetRequest(arg[1]);
							break;
					}
				}
				catch (Exception)
				{
				}
			});
			// Created with Create rather than TryCreate and used without null checks in
			// IOOverrideEnabled and Dispose.
			IoAState = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "IO A State");
			IoBState = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "IO B State");
			IoAState.ValueChanged.AddHandler(IoState_ValueChanged);
			IoBState.ValueChanged.AddHandler(IoState_ValueChanged);
			// Initial call so IOOverrideEnabled and its tooltip are evaluated against the current
			// IO state.
			IoState_ValueChanged(this, EventArgs.Empty);

			m_accessLevel = node.NodeAccessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

		private void Node_AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasFullAccess));
		}

		private void IoState_ValueChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(IOOverrideEnabled));
			OnPropertyChanged(nameof(IOOverrideTooltipText));
		}

		public bool HasFullAccess => m_accessLevel.Current >= cliNodeAccessLevel.FULL;

        public bool IsIp => m_node.NodeID == cliNodeIds.NODEID_IP;

        public bool IsNotIp => m_node.NodeID != cliNodeIds.NODEID_IP;

        /// <summary>
        /// Reapplies the RPM or counts format string to both amplitude view models, and the channel
        /// 1 format to the trigger level, after the unit style changes; unknown monitor values are
        /// added to the table as in the constructor.
        /// </summary>
        private void StyleSelector_StyleChanged(object sender, EventArgs e)
		{
			if (m_monVar0 != null)
			{
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar0.Value,
						$"Internal Mode: {m_monVar0.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);
				if (MonAmplitude0 != null)
				{
					MonAmplitude0.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}
			}

			if (m_monVar1 != null)
			{
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar1.Value,
						$"Internal Mode: {m_monVar1.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
				if (MonAmplitude1 != null)
				{
					MonAmplitude1.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}

				if (TriggerLevel != null)
				{
					TriggerLevel.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}
			}
		}

		public ScopeSettings Settings { get; set; }

		/// <summary>
		/// Falls back to SoftwareCommand when the field is missing or has no value.
		/// </summary>
		public OperatingMode OpModeValue => (OperatingMode?)OpMode?.ValueUInt ?? OperatingMode.SoftwareCommand;

		public IFieldVM OpMode { get; private set; }

		private void OpMode_ValueChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(OpModeValue));

		/// <summary>
		/// Only the step-and-direction node types listed first depend on the operating mode, and
		/// any other mode there leaves the previous labels in place; node IDs not listed keep the
		/// initial "A" and "B". Change notifications are raised in every case.
		/// </summary>
		private void UpdateInputLabels(object sender, EventArgs e)
		{
			if (m_node != null)
			{
				switch (m_node.NodeID)
				{
					case cliNodeIds.NODEID_CS:
					case cliNodeIds.NODEID_CP:
						switch (OpModeValue)
						{
							case OperatingMode.StepAndDirection:
								InputALabel = "Dir";
								InputBLabel = "Step";
								break;
							case OperatingMode.QuadratureAB:
								InputALabel = "Quad-A";
								InputBLabel = "Quad-B";
								break;
							case OperatingMode.SoftwareCommand:
								InputALabel = "Input A";
								InputBLabel = "Input B";
								break;
						}
						break;
					case cliNodeIds.NODEID_IP:
						InputALabel = "Input A";
						InputBLabel = "Input B";
						break;

					case cliNodeIds.NODEID_EC:
					case cliNodeIds.NODEID_IP_NATIVE:
						// For the EtherDrive node types, an IO field value of 1 shows the line as
						// an output; any other value, or a missing field, shows it as an input.
						InputALabel = m_ecIoAState?.Value == 1 ? "Output A" : "Input A";
						InputBLabel = m_ecIoBState?.Value == 1 ? "Output B" : "Input B";
						break;
				}
			}

			OnPropertyChanged(nameof(InputALabel));
			OnPropertyChanged(nameof(InputBLabel));
		}

		/// <summary>
		/// Expert mode changes which Expert-group entries the two lists include, so both are
		/// re-evaluated.
		/// </summary>
		private void App_ExpertModeChanged(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(MonVar0List));
			OnPropertyChanged(nameof(MonVar1List));
			m_swScope.TechSupportMode = RuntimeAppSettings.Instance.ExpertMode;
		}

		/// <summary>
		/// Samples that are not IDataAcqPoint are dropped without raising PlotPoint.
		/// </summary>
		private void ProcessDataPoint(object sender, EventArgs e)
		{
			if (sender is IDataAcqPoint point)
			{
				bool isTriggered = ProcessTrigger(point);
				PlotPoint?.Invoke(point, new DataAcquisitionPointEventArgs(isTriggered));
			}
		}

		/// <summary>
		/// Backed by Settings.TriggerMode as an int. Only leaving CONTINUOUS starts acquisition here;
		/// entering CONTINUOUS does not stop it in this setter.
		/// </summary>
		public TriggerModeEnum TriggerMode
		{
			get =>
				(TriggerModeEnum)Settings.TriggerMode;
			set
			{
				if (Settings.TriggerMode != (int)value)
				{
					if (Settings.TriggerMode == (int)TriggerModeEnum.CONTINUOUS)
					{
						StartDataAcq();
					}
					Settings.TriggerMode = (int)value;
					OnPropertyChanged(nameof(TriggerMode));
				}
			}
		}

		/// <summary>
		/// Stops (unless an auto-tune is running), empties the scope's points and forgets the
		/// previous sample, so the next sample is only a baseline and no edge is detected across
		/// the gap. Acquisition restarts unless the mode is CONTINUOUS.
		/// </summary>
		public void ClearBuffer()
		{
			StopDataAcq();
			m_swScope.ClearDataPoints();
			m_lastDataPoint = null;
			if (TriggerMode != TriggerModeEnum.CONTINUOUS)
			{
				StartDataAcq();
			}
		}

		/// <summary>
		/// Triggers are checked in three stages, and each later stage runs only if no earlier one
		/// fired: exception changes, then move-state changes, then level and input edges, which are
		/// checked on every sample. The "last" fields must be updated only after all stages,
		/// because every stage compares against them.
		/// </summary>
		private bool ProcessTrigger(IDataAcqPoint point)
		{
			var trigger = false;
			// Trace value 1 is read as an integer bit field: bit 2 (mask 4) is input A and bit 3
			// (mask 8) is input B. For example, 12 sets both and 4 sets A only.
			var ecIo = (int)point[1];

			var inAState = Convert.ToBoolean(ecIo & (int)Math.Pow(2, 2));
			var inBState = Convert.ToBoolean(ecIo & (int)Math.Pow(2, 3));

			// On the first sample after construction or ClearBuffer, the previous values equal the
			// current ones, so no change-based trigger can fire for this sample.
			if (m_lastDataPoint == null)
			{
				m_lastDataPoint = point;
				m_lastInAState = inAState;
				m_lastInBState = inBState;
			}

			// IDLE_DONE clears motion and generation; OUT_RANGE and SETTLING clear generation
			// only; NEG_OUT and NEG_IN mark negative motion in generation; POS_OUT and POS_IN mark
			// positive motion in generation.
			switch (point.MoveState)
			{
				case MoveStates.DACQ_MSTATE_IDLE_DONE:
					m_inMotion = false;
					m_inGeneration = false;
					break;
				case MoveStates.DACQ_MSTATE_OUT_RANGE:
				case MoveStates.DACQ_MSTATE_SETTLING:
					m_inGeneration = false;
					break;
				case MoveStates.DACQ_MSTATE_NEG_OUT:
				case MoveStates.DACQ_MSTATE_NEG_IN:
					m_posMotion = false;
					m_inMotion = true;
					m_inGeneration = true;
					break;
				case MoveStates.DACQ_MSTATE_POS_OUT:
				case MoveStates.DACQ_MSTATE_POS_IN:
					m_posMotion = true;
					m_inMotion = true;
					m_inGeneration = true;
					break;
			}
			// Drive Exception or Shutdown Trigger:
			if (m_lastDataPoint.Exception != point.Exception)
			{
				// Exception triggers fire only on the sample where the exception state changes,
				// and only if the new state is in the set for the selected trigger.
				switch (SelectedTrigger)
				{
					case ScopeDataAcqTrigger.DriveException:
						switch (point.Exception)
						{
							// Any Exception
							case ExceptionStates.DACQ_EXCP_SHUTDOWN_ENBL:
								trigger = true;
								break;
						}
						break;
					case ScopeDataAcqTrigger.DriveDisable:
						// Disabled:
						if (point.Exception == ExceptionStates.DACQ_EXCP_DISABLE)
						{
							trigger = true;
						}
						break;
					case ScopeDataAcqTrigger.DriveInSat:
						// Speed, Current, and Voltage Limiting:
						switch (point.Exception)
						{
							case ExceptionStates.DACQ_EXCP_OVER_SPEED:
							case ExceptionStates.DACQ_EXCP_TRQ_SAT:
							case ExceptionStates.DACQ_EXCP_VOLT_SAT:
							case ExceptionStates.DACQ_EXCP_TRQ_VOLT_SAT:
								trigger = true;
								break;
						}
						break;
				}
			}

			// Move Event Trigger
			if (!trigger && m_lastDataPoint.MoveState != point.MoveState)
			{
				// Example for PosMoveStart: the previous sample was MoveDone (last in motion
				// false) and this one is PosMoving2, so positive motion and in motion are both
				// true and it fires. A switch from negative to positive direction also fires while
				// the motor is still moving.
				switch (SelectedTrigger)
				{
					case ScopeDataAcqTrigger.PosMoveStart:
						trigger = ((m_posMotion && m_inMotion && (!m_lastInMotion || (m_inGeneration && !m_lastInGeneration))) ||
									(!m_lastPosMotion && m_posMotion));
						break;

					case ScopeDataAcqTrigger.NegMoveStart:
						trigger = ((!m_posMotion && m_inMotion && (!m_lastInMotion || (m_inGeneration && !m_lastInGeneration))) ||
									(m_lastPosMotion && !m_posMotion));
						break;

					case ScopeDataAcqTrigger.MoveStart:
						trigger = ((m_inMotion && (!m_lastInMotion || (m_inGeneration && !m_lastInGeneration))) ||
									(m_lastPosMotion && !m_posMotion) || (!m_lastPosMotion && m_posMotion));
						break;

					case ScopeDataAcqTrigger.PosMoveEnd:
						// End triggers fire when generation drops from true to false. For example,
						// PosMoving2 followed by PosMoving fires MoveEnd and PosMoveEnd, and
						// NegMoving followed by MoveDone fires MoveEnd and NegMoveEnd.
						trigger = m_posMotion && m_lastInGeneration && !m_inGeneration;
						break;

					case ScopeDataAcqTrigger.NegMoveEnd:
						trigger = (!m_posMotion && m_lastInGeneration && !m_inGeneration);
						break;

					case ScopeDataAcqTrigger.MoveEnd:
						trigger = m_lastInGeneration && !m_inGeneration;
						break;

					case ScopeDataAcqTrigger.PosMoveDone:
						// Done triggers fire on the first MoveDone sample, since this stage runs
						// only when the move state changed, and they use the direction of the
						// motion that just ended.
						trigger = (m_posMotion && point.MoveState == MoveStates.DACQ_MSTATE_IDLE_DONE);
						break;

					case ScopeDataAcqTrigger.NegMoveDone:
						trigger = (!m_posMotion && point.MoveState == MoveStates.DACQ_MSTATE_IDLE_DONE);
						break;

					case ScopeDataAcqTrigger.MoveDone:
						trigger = (point.MoveState == MoveStates.DACQ_MSTATE_IDLE_DONE);
						break;
				}
			}

			if (!trigger)
			{
				switch (SelectedTrigger)
				{
					// Level comparisons are made by the scope against the previous and current
					// samples. Rising needs the previous sample below the level and the current
					// one not below; falling is the mirror case.
					case ScopeDataAcqTrigger.ValueRise:
						trigger = (m_swScope.IsBelowTriggerLevel(m_lastDataPoint) && !m_swScope.IsBelowTriggerLevel(point));
						break;
					case ScopeDataAcqTrigger.ValueFall:
						trigger = (m_swScope.IsAboveTriggerLevel(m_lastDataPoint) && !m_swScope.IsAboveTriggerLevel(point));
						break;
					// Input edges use the bits decoded above, so these fire on the sample where
					// the bit changes, whether the line is configured as an input or an output.
					case ScopeDataAcqTrigger.InAOn:
						trigger = !m_lastInAState && inAState;
						break;
					case ScopeDataAcqTrigger.InAOff:
						trigger = m_lastInAState && !inAState;
						break;
					case ScopeDataAcqTrigger.InBOn:
						trigger = !m_lastInBState && inBState;
						break;
					case ScopeDataAcqTrigger.InBOff:
						trigger = m_lastInBState && !inBState;
						break;
				}
			}

			m_lastPosMotion = m_posMotion;
			m_lastInGeneration = m_inGeneration;
			m_lastInMotion = m_inMotion;

			m_lastDataPoint = point;
			m_lastInAState = inAState;
			m_lastInBState = inBState;
			return trigger;
		}

		public void StopDataAcq()
		{
			// Stopping is skipped while the node's auto-tuner is running; a null auto-tuner counts
			// as not running.
			if (m_node.AutoTuner?.State != AutoTuneRunState.Running)
			{
				m_swScope.StopDataAcquisition();
			}
		}

		public void StartDataAcq()
		{
			m_swScope.StartDataAcquisition();
		}

		/// <summary>
		/// Keeps the channel 0 amplitude format string in step with the selected signal and tells
		/// the UI to refresh the list and the selected value.
		/// </summary>
		private void MonVar0_Changed(object sender, EventArgs args)
		{
			if (m_monVar0 != null)
			{
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar0.Value,
						$"Internal Mode: {m_monVar0.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);
				if (MonAmplitude0 != null)
				{
					MonAmplitude0.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}

				OnPropertyChanged(nameof(MonVar0List));
				OnPropertyChanged(nameof(MonVar0UiVal));
			}
		}

		private void MonVar1_Changed(object sender, EventArgs args)
		{
			if (m_monVar1 != null)
			{
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar1.Value,
						$"Internal Mode: {m_monVar1.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
				if (MonAmplitude1 != null)
				{
					MonAmplitude1.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}

				// Channel index 1 is the trigger channel, so its signal also decides the trigger
				// level format.
				if (TriggerLevel != null)
				{
					TriggerLevel.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}

				OnPropertyChanged(nameof(MonVar1List));
				OnPropertyChanged(nameof(MonVar1UiVal));
			}
		}

		/// <summary>
		/// Replaces the trigger level view model whenever the level's units change, so displayed
		/// units follow the channel 1 signal, then reapplies the format string for that signal.
		/// </summary>
		private void TriggerLevelUnits_Changed(object sender, EventArgs args)
		{
			if (m_swScope.TriggerLevel != null)
			{
				TriggerLevel?.Dispose();
				TriggerLevel = m_paramVmFactory.TryCreate(m_node, m_swScope.TriggerLevel).vm;

				if (m_monVar1 != null)
				{
					if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value))
					{
						ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar1.Value,
							$"Internal Mode: {m_monVar1.Value}", ScopeVariableGroup.Internal));
					}
					var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
					TriggerLevel.FormatString = m_styleSelector.CurrentStyle == UnitStyle.Rpm ? scopeVariableInfo.FormatStringRpm : scopeVariableInfo.FormatStringCounts;
				}

				OnPropertyChanged(nameof(TriggerLevel));
			}
		}

		private void TriggerLevel_ValueChanged(object sender, EventArgs args)
		{
			if (m_swScope.TriggerLevel != null)
			{
				// Persists every level change so the constructor can restore it through
				// Settings.TriggerLevelCh2.
				Settings.TriggerLevelCh2 = m_swScope.TriggerLevel.Value;
			}
		}

		/// <summary>
		/// Handles mode changes made on the scope side, refreshing the bound values and writing the
		/// resulting channel 2 state back to Settings.
		/// </summary>
		private void AcquisitionMode_Changed(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(AcquisitionMode));
			OnPropertyChanged(nameof(SampleTimeMs));
			OnPropertyChanged(nameof(Channel2Enabled));
			Settings.Channel2Enabled = Channel2Enabled;
		}

		/// <summary>
		/// Example: with firmware major 2 and expert mode off, the list has Standard entries plus
		/// "Velocity Error, Gated", but not "Velocity Error" or Expert entries. An Internal entry
		/// appears only while it is the current channel 0 value.
		/// </summary>
		public IEnumerable<ScopeVariableInfo> MonVar0List => from v in ScopeVariableDetails
															 where ((v.Group == ScopeVariableGroup.Standard) ||
																	(RuntimeAppSettings.Instance.ExpertMode &&
																	 v.Group == ScopeVariableGroup.Expert) ||
																	(!FirmwareVersion2OrHigher &&
																	 v.Group == ScopeVariableGroup.Firmware1R0) ||
																	(FirmwareVersion2OrHigher &&
																	 v.Group == ScopeVariableGroup.Firmware2R0) ||
																	v.Variable == (ScopeVariable?)m_monVar0?.Value)
															 select v;

		public IEnumerable<ScopeVariableInfo> MonVar1List => from v in ScopeVariableDetails
															 where ((v.Group == ScopeVariableGroup.Standard) ||
																	(RuntimeAppSettings.Instance.ExpertMode &&
																	 v.Group == ScopeVariableGroup.Expert) ||
																	(!FirmwareVersion2OrHigher &&
																	 v.Group == ScopeVariableGroup.Firmware1R0) ||
																	(FirmwareVersion2OrHigher &&
																	 v.Group == ScopeVariableGroup.Firmware2R0) ||
																	v.Variable == (ScopeVariable?)m_monVar1?.Value)
															 select v;

		/// <summary>
		/// False when the firmware version parameter is missing or is not an IFirmwareVersionParam.
		/// </summary>
		public bool FirmwareVersion2OrHigher => m_fwVersionBase is IFirmwareVersionParam firmwareBase
											 && firmwareBase.Major >= 2;

		/// <summary>
		/// Maps filter values to display text: "OFF", and 2, 5, 10 or 25 in milliseconds.
		/// </summary>
		public IReadOnlyDictionary<string, string> MonFilterDictionary { get; } = new Dictionary<string, string>
		{
			{ "OFF", "OFF" },
			{ "2", "2 ms, light" },
			{ "5", "5 ms, med" },
			{ "10", "10 ms, med+" },
			{ "25", "25 ms, high" },
		};

		/// <summary>
		/// Reads 0 when channel 0 has no parameter, and ignores writes in that case. Writes are
		/// cast to ushort, so only values from 0 to 65535 keep their meaning.
		/// </summary>
		public int MonVar0UiVal
		{
			get => m_monVar0?.Value ?? 0;
			set
			{
				if (m_monVar0 == null) return;
				if (m_monVar0.Value != value)
				{
					m_monVar0.ValueSetRequest((ushort)value);
					OnPropertyChanged(nameof(MonVar0UiVal));
				}
			}
		}

		public IParameterVM MonVar0 { get; private set; }

		public IParameterVM MonFilter0 { get; }

		public IParameterVM MonAmplitude0 { get; private set; }

		/// <summary>
		/// Copies channel 0's signal, amplitude per division, units, label and format string into
		/// Settings.StoredCh1Info. Amplitude text is parsed with the current culture, so a
		/// non-numeric value throws FormatException. A null format string leaves the stored one
		/// unchanged.
		/// </summary>
		public void UpdateStoredMonAmplitude0()
		{
			if (m_monVar0 != null && MonAmplitude0 != null)
			{
				Settings.StoredCh1Info.Variable = m_monVar0.Value;
				Settings.StoredCh1Info.Amplitude = double.Parse(MonAmplitude0.Value, CultureInfo.CurrentCulture);
				Settings.StoredCh1Info.Units = MonAmplitude0.Units;
				Settings.StoredCh1Info.Label = MonAmplitude0.Label;
				if (MonAmplitude0.FormatString != null)
				{
					Settings.StoredCh1Info.FormatString = MonAmplitude0.FormatString;
				}
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar0.Value,
						$"Internal Mode: {m_monVar0.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);
				Settings.StoredCh1Info.VariableString = scopeVariableInfo.Description;
				OnPropertyChanged(nameof(StoredCh1Tooltip));
			}
		}

		/// <summary>
		/// Example: description "Bus Voltage", amplitude 5 and units "V" give "Bus Voltage (5
		/// V/div)"; the number is formatted with the current culture.
		/// </summary>
		public string StoredCh1Tooltip => Settings.StoredCh1Info.VariableString + " (" +
			Settings.StoredCh1Info.Amplitude.ToString() + " " + Settings.StoredCh1Info.Units + "/div)";

		/// <summary>
		/// Channel index 1 counterpart of MonVar0UiVal, with the same null and range behavior.
		/// </summary>
		public int MonVar1UiVal
		{
			get => m_monVar1?.Value ?? 0;
			set
			{
				if (m_monVar1 == null) return;
				if (m_monVar1.Value != value)
				{
					m_monVar1.ValueSetRequest((ushort)value);
					OnPropertyChanged(nameof(MonVar1UiVal));
				}
			}
		}

		public IParameterVM MonVar1 { get; private set; }

		public IParameterVM MonFilter1 { get; }

		public IParameterVM MonAmplitude1 { get; private set; }

		/// <summary>
		/// Channel index 1 counterpart of UpdateStoredMonAmplitude0, writing to StoredCh2Info.
		/// </summary>
		public void UpdateStoredMonAmplitude1()
		{
			if (m_monVar1 != null && MonAmplitude1 != null)
			{
				Settings.StoredCh2Info.Variable = m_monVar1.Value;
				Settings.StoredCh2Info.Amplitude = double.Parse(MonAmplitude1.Value, CultureInfo.CurrentCulture);
				Settings.StoredCh2Info.Units = MonAmplitude1.Units;
				Settings.StoredCh2Info.Label = MonAmplitude1.Label;
				if (MonAmplitude1.FormatString != null)
				{
					Settings.StoredCh2Info.FormatString = MonAmplitude1.FormatString;
				}
				if (!ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value))
				{
					ScopeVariableDetails.Add(new ScopeVariableInfo((ScopeVariable)m_monVar1.Value,
						$"Internal Mode: {m_monVar1.Value}", ScopeVariableGroup.Internal));
				}
				var scopeVariableInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
				Settings.StoredCh2Info.VariableString = scopeVariableInfo.Description;
				OnPropertyChanged(nameof(StoredCh2Tooltip));
			}
		}

		public string StoredCh2Tooltip => Settings.StoredCh2Info.VariableString + " (" +
			Settings.StoredCh2Info.Amplitude.ToString() + " " + Settings.StoredCh2Info.Units + "/div)";

		/// <summary>
		/// Kept only in this view model; neither Settings nor the scope reads it here.
		/// </summary>
		public bool EnvelopeMode0
		{
			get => m_envelope;
			set => SetProperty(ref m_envelope, value);
		}

		/// <summary>
		/// Derived from the scope's acquisition mode, not stored separately. Example: with
		/// ValueRise selected, turning channel 2 off removes the slope triggers from
		/// TriggerSourceDictionary, so the selection falls back to PosMoveStart.
		/// </summary>
		public bool Channel2Enabled
		{
			get => AcquisitionMode == AcqMode.DualChannel;
			set
			{
				AcquisitionMode = value ? AcqMode.DualChannel : AcqMode.SingleChannel;
				if (!TriggerSourceDictionary.ContainsKey(SelectedTrigger))
				{
					SelectedTrigger = ScopeDataAcqTrigger.PosMoveStart;
				}
				OnPropertyChanged(nameof(TriggerSourceDictionary));
				OnPropertyChanged(nameof(Channel2Enabled));
				Settings.Channel2Enabled = Channel2Enabled;
			}
		}

		/// <summary>
		/// Every mode change clears the buffer and restarts acquisition unless in free mode, so
		/// samples taken in the old mode are discarded.
		/// </summary>
		public AcqMode AcquisitionMode
		{
			get => m_swScope.AcquisitionMode;
			set
			{
				m_swScope.AcquisitionMode = value;
				ClearBuffer();
			}
		}

		public double SampleTimeMs => m_swScope.SampleTimeMs;

		/// <summary>
		/// True only for the slope triggers ValueRise and ValueFall, which need a level.
		/// </summary>
		public bool CursorTriggerEnabled => Channel2TriggerSourceDictionary.ContainsKey(SelectedTrigger);

		/// <summary>
		/// True when an IO line reports a true value and the selected trigger watches that line's
		/// edges; the tooltip below then explains that an output will be watched.
		/// </summary>
		public bool IOOverrideEnabled =>
			(IoAState.ValueBool && (SelectedTrigger == ScopeDataAcqTrigger.InAOn || SelectedTrigger == ScopeDataAcqTrigger.InAOff)) ||
			(IoBState.ValueBool && (SelectedTrigger == ScopeDataAcqTrigger.InBOn || SelectedTrigger == ScopeDataAcqTrigger.InBOff));

		public string IOOverrideTooltipText
		{
			get
			{
				switch (SelectedTrigger)
				{
					case ScopeDataAcqTrigger.InAOn:
						return "I/O Display Setup for I/O-A currently configured as an Output.\nScope will trigger when Output A turns on.";
					case ScopeDataAcqTrigger.InAOff:
						return "I/O Display Setup for I/O-A currently configured as an Output.\nScope will trigger when Output A turns off.";
					case ScopeDataAcqTrigger.InBOn:
						return "I/O Display Setup for I/O-B currently configured as an Output.\nScope will trigger when Output B turns on.";
					case ScopeDataAcqTrigger.InBOff:
						return "I/O Display Setup for I/O-B currently configured as an Output.\nScope will trigger when Output B turns off.";
					default:
						return string.Empty;
				}
			}
		}

		public IParameterVM TriggerLevel { get; private set; }

		/// <summary>
		/// Rebuilt on every read: the twelve default entries, plus either four input entries or two
		/// position-capture entries on IP nodes, plus two slope entries when channel 2 is on. For
		/// example, a non-IP node with channel 2 on gets 18 entries.
		/// </summary>
		public IDictionary<ScopeDataAcqTrigger, string> TriggerSourceDictionary
		{
			get
			{
				IDictionary<ScopeDataAcqTrigger, string> dict = new Dictionary<ScopeDataAcqTrigger, string>(DefaultTriggerSourceDictionary);
				dict = IsIp
					? dict.Concat(IpDriveInputDictionary).ToDictionary(x => x.Key, x => x.Value)
					: dict.Concat(NormalDriveInputDictionary).ToDictionary(x => x.Key, x => x.Value);
				if (Channel2Enabled)
				{
					dict = dict.Concat(Channel2TriggerSourceDictionary).ToDictionary(x => x.Key, x => x.Value);
				}
				return dict;
			}
		}

		private readonly IReadOnlyDictionary<ScopeDataAcqTrigger, string> DefaultTriggerSourceDictionary =
			new Dictionary<ScopeDataAcqTrigger, string>
			{
				{ ScopeDataAcqTrigger.PosMoveStart, "Start of Positive Command" },
				{ ScopeDataAcqTrigger.NegMoveStart, "Start of Negative Command" },
				{ ScopeDataAcqTrigger.MoveStart, "Start of Any Command" },
				{ ScopeDataAcqTrigger.PosMoveEnd, "End of Positive Command" },
				{ ScopeDataAcqTrigger.NegMoveEnd, "End of Negative Command" },
				{ ScopeDataAcqTrigger.MoveEnd, "End of Any Command" },
				{ ScopeDataAcqTrigger.PosMoveDone, "End of Positive Settled Move" },
				{ ScopeDataAcqTrigger.NegMoveDone, "End of Negative Settled Move" },
				{ ScopeDataAcqTrigger.MoveDone, "End of Any Settled Move" },
				{ ScopeDataAcqTrigger.DriveInSat, "Voltage/Torque/Speed Limit" },
				{ ScopeDataAcqTrigger.DriveException, "Drive Shutdown or Exception" },
				{ ScopeDataAcqTrigger.DriveDisable, "Drive Disable" }
			};

		private readonly IReadOnlyDictionary<ScopeDataAcqTrigger, string> NormalDriveInputDictionary =
			new Dictionary<ScopeDataAcqTrigger, string>
			{
				{ ScopeDataAcqTrigger.InAOn, "Input A Turns On" },
				{ ScopeDataAcqTrigger.InAOff, "Input A Turns Off" },
				{ ScopeDataAcqTrigger.InBOn, "Input B Turns On" },
				{ ScopeDataAcqTrigger.InBOff, "Input B Turns Off" },
			};

		/// <summary>
		/// On IP nodes only the A edges are offered, relabelled as position capture; the B edges
		/// are absent from the list.
		/// </summary>
		private readonly IReadOnlyDictionary<ScopeDataAcqTrigger, string> IpDriveInputDictionary =
			new Dictionary<ScopeDataAcqTrigger, string>
			{
				{ ScopeDataAcqTrigger.InAOn, "Position Capture Turns On" },
				{ ScopeDataAcqTrigger.InAOff, "Position Capture Turns Off" }
			};

		private readonly IReadOnlyDictionary<ScopeDataAcqTrigger, string> Channel2TriggerSourceDictionary = 
			new Dictionary<ScopeDataAcqTrigger, string>
			{
				{ ScopeDataAcqTrigger.ValueRise, "Rising Slope (Ch 2)" },
				{ ScopeDataAcqTrigger.ValueFall, "Falling Slope (Ch 2)" }
			};
		
		/// <summary>
		/// Backed by Settings.Trigger as an int; a change also re-evaluates the cursor trigger and
		/// the IO override state, which depend on the selection.
		/// </summary>
		public ScopeDataAcqTrigger SelectedTrigger
		{
			get => (ScopeDataAcqTrigger)Settings.Trigger;
			set
			{
				if (Settings.Trigger != (int)value)
				{
					Settings.Trigger = (int)value;
					OnPropertyChanged(nameof(SelectedTrigger));
					OnPropertyChanged(nameof(CursorTriggerEnabled));
					IoState_ValueChanged(this, EventArgs.Empty);
				}
			}
		}

		public IRelayCommand<ushort[]> SetMonVar { get; }

		/// <summary>
		/// Invalid text leaves the stored time base unchanged, but the change notification still
		/// fires, so the bound view rereads the stored value. For example, "abc" reverts to the
		/// previous value and "250" stores 250.
		/// </summary>
		public string TimeBase
		{
			get => Settings.TimeBase.ToString(CultureInfo.CurrentCulture);
			set
			{
				if (GetAsInt(value, out var timeBase))
				{
					Settings.TimeBase = timeBase.Value;
				}
				OnPropertyChanged(nameof(TimeBase));
			}
		}

		public string InputALabel { get; private set; } = "A";
		public string InputBLabel { get; private set; } = "B";

		/// <summary>
		/// Validates with the type converter for int before converting, so text that is not an
		/// integer, such as "2.5", returns false with a null result instead of throwing.
		/// </summary>
		private static bool GetAsInt(string value, [NotNullWhen(true)] out int? intValue)
		{
			intValue = null;
			var converter = TypeDescriptor.GetConverter(typeof(int));

			if (converter?.IsValid(value) != true)
			{
				return false;
			}
			intValue = (int)converter.ConvertFromString(value);
			return true;
		}

		public IFieldVM IoAState { get; }

        public IFieldVM IoBState { get; }

		public bool IsEtherDrive => m_node.NodeID == cliNodeIds.NODEID_EC ||
									m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE;

		private void AutobrakeMode_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
		{
			OnPropertyChanged(nameof(AutobrakeModeActive));
		}

		/// <summary>
		/// True only for the EtherDrive node types when the AutoBrake field exists and reads 1.
		/// </summary>
		public bool AutobrakeModeActive
		{
			get => IsEtherDrive && m_autoBrakeField != null && m_autoBrakeField.Value == 1;
		} 

		/// <summary>
		/// The m_disposed guard makes repeated calls do nothing. Handlers are removed before the
		/// child view models are disposed, the channel 2 state is saved, and then the sample
		/// handler is detached and acquisition stopped, with any exception from that step
		/// swallowed. This stop bypasses the auto-tune check in StopDataAcq.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);
					RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(App_ExpertModeChanged);

					m_monVar0?.ValueChanged.RemoveHandler(MonVar0_Changed);
					m_monVar1?.ValueChanged.RemoveHandler(MonVar1_Changed);
					m_swScope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);

					OpMode?.ValueChanged.RemoveHandler(OpMode_ValueChanged);
					OpMode?.ValueChanged.RemoveHandler(UpdateInputLabels);
					m_ecIoAState?.ValueChanged.RemoveHandler(UpdateInputLabels);
					m_ecIoBState?.ValueChanged.RemoveHandler(UpdateInputLabels);
					m_autoBrakeField?.ValueChanged.RemoveHandler(AutobrakeMode_ValueChanged);

					m_swScope.TriggerLevel?.UnitsChanged.RemoveHandler(TriggerLevelUnits_Changed);
					m_swScope.TriggerLevel?.ValueChanged.RemoveHandler(TriggerLevel_ValueChanged);
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

					IoAState.ValueChanged.RemoveHandler(IoState_ValueChanged);
					IoBState.ValueChanged.RemoveHandler(IoState_ValueChanged);

					OpMode?.Dispose();
					MonVar0?.Dispose();
					MonFilter0?.Dispose();
					MonAmplitude0?.Dispose();
					MonVar1?.Dispose();
					MonFilter1?.Dispose();
					MonAmplitude1?.Dispose();
					TriggerLevel?.Dispose();
					IoAState.Dispose();
					IoBState.Dispose();
					Settings.Channel2Enabled = Channel2Enabled;
					try
					{
						m_swScope.DataPointReceived -= ProcessDataPoint;
						m_swScope.StopDataAcquisition();
					}
					catch (Exception)
					{
					}
				}
				m_disposed = true;
			}
		}

		/// <summary>
		/// Releases all event subscriptions and child view models; no finalizer work remains
		/// afterward.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
