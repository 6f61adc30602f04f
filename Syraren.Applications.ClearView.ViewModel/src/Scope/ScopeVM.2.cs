/*
 * Connects a drive's software scope to the view. The view sees two monitor channels, each made of
 * a variable code, an amplitude per division and a filter, plus the trigger source and level, the
 * acquisition mode and the time base. All of these live in a ScopeSettings object kept per motor
 * by model key and serial number. Each sample comes in through the scope's DataPointEvent and goes
 * through ProcessTrigger, which compares it with the previous sample to find edges. The sample is
 * then raised again through PlotPoint. Every handler the constructor adds is removed in Dispose,
 * so the two lists have to change together.
 */
using DataAcquisition;
using Microsoft.Win32;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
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

namespace Syraren.Applications.ClearView.ViewModel.Scope
{
    /// <summary>
    /// View Model for a Scope on a node.
    /// </summary>
    /// <seealso cref="Syraren.Utilities.MvvmToolKit.ObservableObject" />
    /// <seealso>
    ///     <cref>IRebindToActiveNode"</cref>
    /// </seealso>
    /// <seealso>
    ///     <cref>IDisposable"</cref>
    /// </seealso>
    public class ScopeVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Enums

        #region MotionSshotKeys

        /// <summary>
        /// Gets the HotKey modifier.
        /// </summary>
        /// <value>The HotKey modifier.</value>
        public static System.Windows.Input.ModifierKeys[] HotKeyModifier { get; } = new[] {
            System.Windows.Input.ModifierKeys.None,
            System.Windows.Input.ModifierKeys.Control};

        #endregion MotionSshotKeys

        #endregion Enums

        #region Fields

        /// <summary>
        /// Catalogue of monitorable variables: each entry has a code, a display name, a group that
        /// decides which pick list shows it, and for some an F-key. The list is static, so every
        /// ScopeVM shares it. The lookups below add an Internal entry for any code not yet listed,
        /// so the list grows over time: code 200, for example, becomes "Internal Mode: 200". An
        /// Internal entry appears in a channel's list only while it is that channel's current
        /// selection.
        /// </summary>
        internal static List<ScopeVariableInfo> ScopeVariableDetails = new()
        {
            new ScopeVariableInfo(ScopeVariablesEnum.POSITION_ERROR, "Position Error", ScopeVariableGroup.Standard,
                System.Windows.Input.Key.F3),
            new ScopeVariableInfo(ScopeVariablesEnum.VELOCITY_COMMAND, "Velocity, Commanded",
                ScopeVariableGroup.Standard,
                System.Windows.Input.Key.F4),
            new ScopeVariableInfo(ScopeVariablesEnum.TQ_ANALOG_PEAK, "Torque Measured, Peak", ScopeVariableGroup.Standard,
                System.Windows.Input.Key.F5),
            new ScopeVariableInfo(ScopeVariablesEnum.TORQUE_MEASURED, "Torque Measured", ScopeVariableGroup.Internal),
            new ScopeVariableInfo(ScopeVariablesEnum.TQUTIL, "Torque Utilization", ScopeVariableGroup.Firmware2R0,
                System.Windows.Input.Key.F6),
            new ScopeVariableInfo(ScopeVariablesEnum.VELOCITY_ERR_GATED, "Velocity Error, Gated",
                ScopeVariableGroup.Firmware2R0),
            new ScopeVariableInfo(ScopeVariablesEnum.VELOCITY_ERROR, "Velocity Error", ScopeVariableGroup.Firmware1R0),
            new ScopeVariableInfo(ScopeVariablesEnum.BUS_VOLTAGE, "Bus Voltage", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.MAX_PH_VOLTAGE_MEAS, "Max Phase Voltage", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.TORQUE_COMMAND, "Torque, Commanded", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.POSITION_MEASURED, "Position, Measured", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.ACCEL_COMMAND, "Acceleration, Commanded", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.JERK_COMMAND, "Jerk, Commanded", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.TQ_WEIGHTED_PEAK, "Torque Error, Peak", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.TQ_ERROR, "Torque Error", ScopeVariableGroup.Internal),
            new ScopeVariableInfo(ScopeVariablesEnum.VELOCITY_MEASURED, "Velocity, Measured", ScopeVariableGroup.Standard),
            new ScopeVariableInfo(ScopeVariablesEnum.INTEGRATOR, "Integrator", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.CURRENT_D_MEASURED, "Current D, Measured", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.SINE_R, "Sine R", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.VOLTS_D, "Volts D", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.VOLTS_Q, "Volts Q", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.COS_OMEGA_E, "SGN (Vel)", ScopeVariableGroup.Expert),
            new ScopeVariableInfo(ScopeVariablesEnum.TARGET_POSITION_0x607A, "Target Position (0x607A)",
                ScopeVariableGroup.Internal)
        };

        private readonly Model.Nodes.INode m_node;
        /// <summary>
        /// Scope model of the node. It starts and stops acquisition, clears the data points, holds
        /// the acquisition mode and the trigger level parameter, and raises DataPointEvent for each
        /// sample.
        /// </summary>
        private readonly Model.Nodes.Scope.ISwScope m_swScope;
        /// <summary>
        /// Channel 0 parameters. The variable code and the filter come from the node and stay null
        /// if the node lacks them, so later code null-checks them. The amplitude per division comes
        /// from the scope model.
        /// </summary>
        private readonly Model.Parameters.IParameter<ushort> m_monVar0;
        private readonly Model.Parameters.IParameter<double> m_monAmplPerDiv0;
        private readonly Model.Parameters.IParameter<double> m_monFilt0;
        /// <summary>
        /// The same three parameters for channel 1. The trigger level VM also takes its format from
        /// this channel's variable.
        /// </summary>
        private readonly Model.Parameters.IParameter<ushort> m_monVar1;
        private readonly Model.Parameters.IParameter<double> m_monAmplPerDiv1;
        private readonly Model.Parameters.IParameter<double> m_monFilt1;
        private readonly Parameter.IParamVMFactory m_paramVmFactory;
        /// <summary>
        /// Backing field for EnvelopeMode0. The constructor sets it to false; it is not read from
        /// Settings.
        /// </summary>
        private bool m_envelope;
        private readonly IUnitDisplayStyleSelector m_styleSelector;
        /// <summary>
        /// Firmware version parameter, or null when the node has none. When it is null,
        /// FirmwareVersion2OrHigher reports false.
        /// </summary>
        private readonly IParameterBase m_fwVersionBase;
        /// <summary>
        /// Previous sample, the reference for every edge test in ProcessTrigger. Null means the
        /// next sample seeds it; ClearBuffer sets it back to null.
        /// </summary>
        private DataAcquisition.IDataAcqPoint m_lastDataPoint;
        /// <summary>
        /// Motion flags derived from each sample's move state. Each state changes only some of the
        /// flags, so values carry over from earlier samples. For example, m_posMotion keeps the
        /// last direction through READY, and the settled-move triggers rely on that.
        /// </summary>
        private bool m_inMotion;
        private bool m_inGeneration;
        private bool m_posMotion;

        /// <summary>
        /// Copies of the motion flags and input bits from the previous sample, refreshed at the end
        /// of every ProcessTrigger call. ClearBuffer does not reset them, so the first comparisons
        /// after a clear still use the flags from before it.
        /// </summary>
        private bool m_lastInMotion;
        private bool m_lastInGeneration;
        private bool m_lastPosMotion;
        private bool m_lastInAState;
        private bool m_lastInBState;
        /// <summary>
        /// Fields read by name from the node; each is null when the node does not have it. An IO
        /// state value of 1 labels that pin as an output, and an AutoBrake value of 1 makes
        /// AutobrakeModeActive true.
        /// </summary>
        private readonly IParamField m_ecIoAState;
        private readonly IParamField m_ecIoBState;
        private readonly IParamField m_autoBrakeField;
        /// <summary>
        /// Source of the node's access level; its change event re-raises HasFullAccess.
        /// </summary>
        private readonly INodeAccessLevel m_nodeAccessLevel;

        #endregion Fields

        #region Events

        /// <summary>
        /// Occurs when a data point is ready to be plotted.
        /// </summary>
        public event EventHandler PlotPoint;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeVM"/> class.
        /// </summary>
        public ScopeVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
                Field.FieldVMFactory.Instance, ClearView.Instance.Settings,
                UnitDisplayStyleDefault.Selector)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Syraren.Applications.ClearView.ViewModel.Scope.ScopeVM" /> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="paramVmFactory">The param vm factory.</param>
        /// <param name="fieldVmFactory">The field vm factory.</param>
        /// <param name="settings">The settings.</param>
        /// Added all of the View Model factories in order to create various controls in this View Model.
        /// <param name="styleSelector">The style selector.</param>
        /// <exception cref="ArgumentNullException">node</exception>
        /// <exception cref="Exception">'Window not supported for non-EC motors.'</exception>
        internal ScopeVM(Model.Nodes.INode node, Parameter.IParamVMFactory paramVmFactory,
            Field.IFieldVMFactory fieldVmFactory, PersistentAppSettings settings,
            IUnitDisplayStyleSelector styleSelector)
        {
            // The node is required, since every later step reads from it.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Only EtherCAT nodes are accepted. When the settings report software developer mode,
            // any hardware platform passes.
            if (node.HardwarePlatform != cliMNOptionReg._hwPlatforms.ECAT && !settings.SoftwareDeveloper())
            {
                throw new Exception("Window not supported for non-EC motors.");
            }

            // A switch between the Rpm and counts styles re-picks the format strings of the
            // amplitude and trigger level VMs. StyleSelector_StyleChanged null-checks each one and
            // skips any that does not exist yet.
            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
            m_node = node;

            #region General

            m_paramVmFactory = paramVmFactory;

            // Fills m_fwVersionBase if the node has this parameter. If it does not, the field
            // stays null and construction goes on.
            m_node.TryGetParamBase((ParameterKeys)516, out m_fwVersionBase);

            // Scope settings are kept per motor, by model key and then by serial number. The
            // nested dictionaries are created the first time a model or serial is seen, so the
            // lookup at the end always finds an entry. Settings then refers to that stored object,
            // so every change made through this VM lands in settings.MotorSpecificSettings.
            if (m_node.GetKeyAndSerialNumber(out var _modelKey, out var motorSerialNumber))
            {
                var serialNum = motorSerialNumber.Value;
                if (!settings.MotorSpecificSettings.ContainsKey(_modelKey))
                {
                    settings.MotorSpecificSettings[_modelKey] =
                        new Dictionary<int, MotorSpecificSettings>
                        {
                            {serialNum, new MotorSpecificSettings()}
                        };
                }
                else if (!settings.MotorSpecificSettings[_modelKey].ContainsKey(serialNum))
                {
                    settings.MotorSpecificSettings[_modelKey][serialNum] = new MotorSpecificSettings();
                }

                Settings = settings.MotorSpecificSettings[_modelKey][serialNum].ScopeSettings;
            }
            else
            {
                // With no model key or serial number, a fresh ScopeSettings is used that only this
                // VM holds, so its changes are not kept in the application settings.
                Settings = new ScopeSettings();
            }

            #endregion General

            #region Monitor signal values

            m_swScope = node.Scope;
            // Gives the scope model the per-variable channel settings from the stored
            // ScopeSettings.
            m_swScope.ChannelVarSpecificSettings = Settings.ChannelVarSpecificSettings;

            // Tech support mode follows expert mode, both now and on every later change through
            // App_ExpertModeChanged.
            m_swScope.TechSupportMode = RuntimeAppSettings.Instance.ExpertMode;
            RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(App_ExpertModeChanged);

            // Value type drilling
            m_monAmplPerDiv0 = m_swScope.MonitorAmplPerDiv[0];
            m_monAmplPerDiv1 = m_swScope.MonitorAmplPerDiv[1];

            // Channel 0 is set up only when the node has both its variable parameter and its
            // filter parameter. Otherwise MonVar0, MonFilter0 and MonAmplitude0 stay null.
            if (m_node.TryGetParam((ParameterKeys)30, out m_monVar0) &&
                m_node.TryGetParam((ParameterKeys)52, out m_monFilt0))
            {
                // Only Item2 of the pair that TryCreate returns is kept, as the filter VM.
                MonFilter0 = paramVmFactory.TryCreate(node, m_monFilt0, string.Empty).Item2;

                m_monVar0.ValueChanged.AddHandler(MonVar0_Changed);

                // The variable and amplitude VMs are built only when the amplitude parameter is a
                // ParamApplication<double>. When it is not, both stay null, while the filter VM
                // and the change handler are still set up.
                if (m_monAmplPerDiv0 is ParamApplication<double> paramMonAmplPerDiv0)
                {
                    // Adds the current code to the catalogue if it is missing, so that First below
                    // cannot throw.
                    if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value) == false)
                    {
                        ScopeVariableDetails.Add(new ScopeVariableInfo(
                            (ScopeVariablesEnum)m_monVar0.Value,
                            string.Format("Internal Mode: {0}", m_monVar0.Value),
                            ScopeVariableGroup.Internal));
                    }

                    var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);

                    // Both VMs take their label from the catalogue description and their format
                    // from the current display style: the Rpm format when the style is Rpm, the
                    // counts format otherwise.
                    MonVar0 = paramVmFactory.TryCreate(m_node, m_monVar0, monVarInfo.Description,
                            m_styleSelector.CurrentStyle == StyleEnum.Rpm
                                ? monVarInfo.FormatStringRpm
                                : monVarInfo.FormatStringCounts)
                        .Item2;
                    MonAmplitude0 = paramVmFactory.TryCreate(m_node, paramMonAmplPerDiv0, monVarInfo.Description,
                            m_styleSelector.CurrentStyle == StyleEnum.Rpm
                                ? monVarInfo.FormatStringRpm
                                : monVarInfo.FormatStringCounts)
                        .Item2;
                }

                // Runs the change handler once, so the format strings and the bound list match the
                // value read at start-up.
                MonVar0_Changed(this, EventArgs.Empty);
            }

            // Channel 1 repeats the channel 0 setup with its own variable and filter parameters.
            if (m_node.TryGetParam((ParameterKeys)502, out m_monVar1) &&
                m_node.TryGetParam((ParameterKeys)503, out m_monFilt1))
            {
                MonFilter1 = paramVmFactory.TryCreate(node, m_monFilt1, string.Empty).Item2;

                m_monVar1.ValueChanged.AddHandler(MonVar1_Changed);

                if (m_monAmplPerDiv1 is ParamApplication<double> paramMonAmplPerDiv1)
                {
                    if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value) == false)
                    {
                        ScopeVariableDetails.Add(new ScopeVariableInfo(
                            (ScopeVariablesEnum)m_monVar1.Value,
                            string.Format("Internal Mode: {0}", m_monVar1.Value),
                            ScopeVariableGroup.Internal));
                    }

                    var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
                    MonVar1 = paramVmFactory.TryCreate(m_node, m_monVar1, monVarInfo.Description,
                            m_styleSelector.CurrentStyle == StyleEnum.Rpm
                                ? monVarInfo.FormatStringRpm
                                : monVarInfo.FormatStringCounts)
                        .Item2;
                    MonAmplitude1 = paramVmFactory.TryCreate(m_node, paramMonAmplPerDiv1, monVarInfo.Description,
                            m_styleSelector.CurrentStyle == StyleEnum.Rpm
                                ? monVarInfo.FormatStringRpm
                                : monVarInfo.FormatStringCounts)
                        .Item2;
                }

                // MonVar1_Changed also formats the trigger level, but TriggerLevel is still null
                // at this point. That step waits for TriggerLevelUnits_Changed below.
                MonVar1_Changed(this, EventArgs.Empty);
            }

            // A mode change made on the scope model itself raises AcquisitionMode_Changed, which
            // re-raises the derived properties and stores Channel2Enabled.
            m_swScope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

            #endregion Monitor signal values

            #region Operation mode

            // OpMode may be null, in which case OpModeValue falls back to FULL_READ. Its changes
            // re-raise OpModeValue and rebuild the input labels.
            OpMode = fieldVmFactory.TryCreate(node, (ParameterKeys)171, "Mode").Item2;
            OpMode?.ValueChanged.AddHandler(OpMode_ValueChanged);
            OpMode?.ValueChanged.AddHandler(UpdateInputLabels);

            m_node.TryGetField((ParameterKeys)519, "IO A State", out m_ecIoAState);
            m_node.TryGetField((ParameterKeys)519, "IO B State", out m_ecIoBState);
            m_ecIoAState?.ValueChanged.AddHandler(UpdateInputLabels);
            m_ecIoBState?.ValueChanged.AddHandler(UpdateInputLabels);
            // The IO state fields are looked up before this first call, so the start-up labels
            // already reflect them.
            UpdateInputLabels(this, EventArgs.Empty);

            #endregion Operation mode

            #region IO A/B Logic

            // A change to AutoBrake only re-raises AutobrakeModeActive; the field value is read
            // when the view asks for it.
            m_node.TryGetField((ParameterKeys)519, "AutoBrake", out m_autoBrakeField);
            m_autoBrakeField?.ValueChanged.AddHandler(UpdateAutobrakeModeActive);

            #endregion IO A/B Logic

            #region Trigger level

            // The trigger level VM exists only when the scope model has a trigger level parameter,
            // and every later use null-checks it.
            if (m_swScope.TriggerLevel is not null)
            {
                TriggerLevel = paramVmFactory.TryCreate(node,
                    m_swScope.TriggerLevel, "Trigger Level").Item2;
            }

            m_swScope.TriggerLevel?.UnitsChanged.AddHandler(TriggerLevelUnits_Changed);
            // TriggerLevelUnits_Changed rebuilds the VM from the scope model's parameter and gives
            // it channel 1's format. It runs once here, so the VM at start-up already carries that
            // format; it replaces the VM created just above.
            TriggerLevelUnits_Changed(this, EventArgs.Empty);

            m_swScope.TriggerLevel?.ValueChanged.AddHandler(TriggerLevel_ValueChanged);
            // Restores the stored level. The value handler is hooked first, so any ValueChanged
            // this request raises writes the value back into Settings.TriggerLevelCh2.
            m_swScope.TriggerLevel?.ValueSetRequest(Settings.TriggerLevelCh2);

            #endregion Trigger level

            #region Data buffer

            m_envelope = false;

            // A stored trigger mode of 3 keeps acquisition stopped, and any other value starts it.
            // StopDataAcq does nothing while the auto-tuner is processing.
            if (Settings.TriggerMode == 3)
            {
                StopDataAcq();
            }
            else
            {
                StartDataAcq();
            }

            // From here on each sample goes through ProcessTrigger and is then raised again
            // through PlotPoint.
            m_swScope.DataPointEvent += ProcessDataPoint;

            #endregion Data buffer

            #region Trigger definition

            // Writing Channel2Enabled sets the acquisition mode, which runs ClearBuffer: it stops,
            // clears and restarts acquisition unless the trigger mode is NEVER. It also swaps a
            // slope trigger that the restored mode cannot offer for the default trigger.
            Channel2Enabled = Settings.Channel2Enabled;

            //Create command that allows the setting of any Scope variable.
            SetMonVar = new RelayCommand<ushort[]>(arg =>
            {
                try
                {
                    // The argument is {channel, code}. For example, {0, 12} requests code 12 on
                    // channel 0 and {1, 12} requests it on channel 1. Any other length or channel
                    // number does nothing, and an exception from the request is swallowed.
                    if (arg is { Length: 2 })
                    {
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
                }
                catch (Exception)
                {
                    // ignored
                }
            });

            #endregion Trigger definition

            #region EC IO State

            // View models for the two IO state fields, for the view to bind. UpdateInputLabels
            // reads the model fields m_ecIoAState and m_ecIoBState instead.
            IoAState = fieldVmFactory.Create(node, (ParameterKeys)519, "IO A State");
            IoBState = fieldVmFactory.Create(node, (ParameterKeys)519, "IO B State");

            #endregion EC IO State

            #region General

            // A change of access level re-raises HasFullAccess.
            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            #endregion General
        }

        #endregion Constructors

        #region General

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        /// <summary>
        /// Gets a value indicating whether this instance has full access.
        /// </summary>
        public bool HasFullAccess => m_nodeAccessLevel.Current >= Model.Nodes.AccessLevel.NodeAccessLevel.IsFull;

        /// <summary>
        /// Re-picks the Rpm or counts format for both amplitude VMs and for the trigger level,
        /// which always follows channel 1's variable. A channel is skipped when its variable
        /// parameter is missing; without channel 1, the trigger level keeps its current format.
        /// </summary>
        private void StyleSelector_StyleChanged(object? sender, EventArgs e)
        {
            if (m_monVar0 is not null)
            {
                // Adds a missing code first, so First always finds an entry.
                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar0.Value,
                        string.Format("Internal Mode: {0}", m_monVar0.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);

                if (MonAmplitude0 is not null)
                {
                    MonAmplitude0.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }
            }

            if (m_monVar1 is not null)
            {
                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar1.Value,
                        string.Format("Internal Mode: {0}", m_monVar1.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);
                if (MonAmplitude1 is not null)
                {
                    MonAmplitude1.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }

                if (TriggerLevel is not null)
                {
                    TriggerLevel.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }
            }
        }

        /// <summary>
        /// OpModeValue is computed from OpMode, so its change has to be raised by hand.
        /// </summary>
        private void OpMode_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(OpModeValue));
        }

        /// <summary>
        /// Names the two input traces by hardware platform. For platforms from DIGITAL_OLD through
        /// ANALOG_IX the op mode decides: DIR_STEP gives Dir/Step, QD gives Quad-A/Quad-B and
        /// FULL_READ gives Input A/Input B. Other op modes leave the labels unchanged. On EtherCAT,
        /// an IO state of 1 gives "Output", while any other value or a missing field gives "Input".
        /// Other platforms keep the "A" and "B" defaults or the labels set earlier.
        /// </summary>
        private void UpdateInputLabels(object? sender, EventArgs e)
        {
            if (m_node is not null)
            {
                switch (m_node.HardwarePlatform)
                {
                    case >= cliMNOptionReg._hwPlatforms.DIGITAL_OLD and <= cliMNOptionReg._hwPlatforms.ANALOG_IX:
                        switch (OpModeValue)
                        {
                            case Controls.Scope.OpModeEnum.DIR_STEP:
                                InputALabel = "Dir";
                                InputBLabel = "Step";
                                break;

                            case Controls.Scope.OpModeEnum.QD:
                                InputALabel = "Quad-A";
                                InputBLabel = "Quad-B";
                                break;

                            case Controls.Scope.OpModeEnum.FULL_READ:
                                InputALabel = "Input A";
                                InputBLabel = "Input B";
                                break;
                        }

                        break;

                    case cliMNOptionReg._hwPlatforms.ECAT:
                        InputALabel = m_ecIoAState?.Value == 1 ? "Output A" : "Input A";
                        InputBLabel = m_ecIoBState?.Value == 1 ? "Output B" : "Input B";
                        break;
                }
            }

            // Raised in every case, because the labels have plain setters that do not notify the
            // view.
            OnPropertyChanged(nameof(InputALabel));
            OnPropertyChanged(nameof(InputBLabel));
        }

        /// <summary>
        /// Expert mode decides whether Expert-group variables appear in both lists, so both lists
        /// are re-evaluated.
        /// </summary>
        private void App_ExpertModeChanged(object? sender, EventArgs args)
        {
            OnPropertyChanged(nameof(MonVar0List));
            OnPropertyChanged(nameof(MonVar1List));
            m_swScope.TechSupportMode = RuntimeAppSettings.Instance.ExpertMode;
        }

        /// <summary>
        /// Handler for the scope's DataPointEvent, where the sample arrives as the sender; a sender
        /// that is not an IDataAcqPoint is ignored. ProcessTrigger keeps the previous sample, so it
        /// has to see every sample in arrival order.
        /// </summary>
        private void ProcessDataPoint(object? sender, EventArgs e)
        {
            if (sender is DataAcquisition.IDataAcqPoint point)
            {
                var trigger = ProcessTrigger(point);
                // The sample is passed on as PlotPoint's sender, and the trigger result travels in
                // the DataAcquisitionPointEventArgs.
                PlotPoint?.Invoke(point, new DataAcquisitionPointEventArgs(trigger));
            }
        }

        #endregion General

        #region Scope area

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public ScopeSettings Settings { get; set; }

        #endregion Scope area

        #region Scope buffer

        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>
        /// The operation mode.
        /// </value>
        public Controls.Scope.OpModeEnum OpModeValue => (Controls.Scope.OpModeEnum?)OpMode?.ValueUInt ??
                                                        Controls.Scope.OpModeEnum.FULL_READ;

        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        /// <value>
        /// The operation mode.
        /// </value>
        public IFieldVM OpMode { get; private set; }

        /// <summary>
        /// Gets or sets the trigger mode.
        /// </summary>
        /// <value>The trigger mode.</value>
        public Controls.Scope.TriggerModeEnum TriggerMode
        {
            // The trigger mode is stored as an int in Settings and cast both ways, so any stored
            // int is accepted.
            get => (Controls.Scope.TriggerModeEnum)Settings.TriggerMode;
            set
            {
                // Setting the same value does nothing. Leaving value 3, which keeps acquisition
                // stopped at start-up, restarts acquisition. Moving to 3 does not stop acquisition
                // in this setter.
                if (Settings.TriggerMode != (int)value)
                {
                    if (Settings.TriggerMode == 3)
                    {
                        StartDataAcq();
                    }

                    Settings.TriggerMode = (int)value;
                    OnPropertyChanged(nameof(TriggerMode));
                }
            }
        }

        #endregion Scope buffer

        #region Trigger mode

        /// <summary>
        /// Clears the buffer 0/1.
        /// </summary>
        public void ClearBuffer()
        {
            // Stops acquisition, clears the data and resets m_lastDataPoint, so the next sample
            // seeds ProcessTrigger afresh instead of being compared with a point from before the
            // clear. While auto-tune is processing, StopDataAcq does nothing, so the clear then
            // happens with acquisition running.
            StopDataAcq();

            // Clear buffers
            m_swScope.ClearDataPoints();
            m_lastDataPoint = null;

            // Restarts acquisition for every trigger mode except NEVER.
            if (TriggerMode != Controls.Scope.TriggerModeEnum.NEVER)
            {
                StartDataAcq();
            }
        }

        /// <summary>
        /// Processes the trigger.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Boolean indicating whether trigger criteria met.</returns>
        private bool ProcessTrigger(IDataAcqPoint point)
        {
            // Decides whether this sample triggers, by comparing it with the previous sample in
            // three stages: a change of drive exception, a change of move state, then level and
            // input edges. A stage runs only if no earlier stage fired, and each stage reacts only
            // to the selected trigger. The previous-state fields are updated at the end whatever
            // the result.
            var trigger = false;
            // Trace 1 carries the input bits. Each bit is tested with a mask of 2 raised to the
            // bit index: for index 3 the mask is 8, and a trace value of 10 (binary 1010) has that
            // bit set. The double from Math.Pow is cast back to int to form the mask.
            var inputState = (int)point.get_TraceValue(1);
            var inputAState = Convert.ToBoolean(inputState & (int)Math.Pow(2, (int)DataAcqInputBits.INPUT_A));
            var inputBState = Convert.ToBoolean(inputState & (int)Math.Pow(2, (int)DataAcqInputBits.INPUT_B));

            // Initialize
            if (m_lastDataPoint is null)
            {
                // The first sample after construction or ClearBuffer becomes its own previous
                // sample. Every comparison below then sees no change, so this sample does not
                // trigger.
                m_lastDataPoint = point;
                m_lastInAState = inputAState;
                m_lastInBState = inputBState;
            }

            // Infer motions states for below algorithms based upon 2 bit state
            switch (point.MoveState)
            {
                // READY and ERR_RETREAT clear the motion and generation flags. The GENERATION
                // states clear only the generation flag. NEG and POS states set motion and
                // generation and record the direction. States not listed here leave all three
                // flags unchanged.
                case MoveStates.READY:
                case MoveStates.ERR_RETREAT:
                    m_inMotion = false;
                    m_inGeneration = false;
                    break;

                case MoveStates.GENERATION:
                case MoveStates.GENERATION_NORATE:
                    m_inGeneration = false;
                    break;

                case MoveStates.NEG_RETREAT:
                case MoveStates.NEG_SETTLE:
                case MoveStates.NEG_MOVE:
                    m_posMotion = false;
                    m_inMotion = true;
                    m_inGeneration = true;
                    break;

                case MoveStates.POS_RETREAT:
                case MoveStates.POS_SETTLE:
                case MoveStates.POS_MOVE:
                    m_posMotion = true;
                    m_inMotion = true;
                    m_inGeneration = true;
                    break;
            }

            // Check drive exception trigger conditions
            if (m_lastDataPoint.Exception != point.Exception)
            {
                // Exception triggers fire only on a sample whose exception state differs from the
                // previous one, and only when the new state is in the list for the selected
                // trigger. For example, a change into TRQ_LIMIT_USED fires the limit trigger,
                // while a change back out of it does not.
                switch (SelectedTrigger)
                {
                    case ScopeTriggersEnum.DACQ_TRIG_DRV_LIMITED:

                        switch (point.Exception)
                        {
                            case ExceptionStates.AMP_TEMP_LIMIT:
                            case ExceptionStates.MTR_TEMP_LIMIT:
                            case ExceptionStates.I2T_LIMIT_REACHED:
                            case ExceptionStates.SPD_LIMIT_REACHED:
                            case ExceptionStates.TRQ_LIMIT_USED:
                                trigger = true;
                                break;
                        }

                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_DRV_EXCEPTION:

                        switch (point.Exception)
                        {
                            case ExceptionStates.OVER_TEMP:
                            case ExceptionStates.UNDER_VOLTAGE:
                            case ExceptionStates.OVER_VOLTAGE:
                            case ExceptionStates.OVER_CURRENT:
                            case ExceptionStates.BUS_VOLTAGE_ERROR:
                                trigger = true;
                                break;
                        }

                        break;
                }
            }

            // Check motion trigger conditions when the move state changes
            if (!trigger && m_lastDataPoint.MoveState != point.MoveState)
            {
                // Motion triggers are tested only on samples whose move state differs from the
                // previous sample's. They compare the flags just updated with the m_last copies.
                switch (SelectedTrigger)
                {
                    case ScopeTriggersEnum.DACQ_TRIG_POS_MV_START:

                        // For example, previous READY and now POS_MOVE: posMotion and inMotion are
                        // true and lastInMotion is false, so this fires. The second clause catches
                        // a reversal, such as previous NEG_MOVE and now POS_MOVE. It also fires
                        // when generation restarts during motion, for example POS_SETTLE, then
                        // GENERATION, then POS_MOVE.
                        trigger = m_posMotion && m_inMotion && (!m_lastInMotion || m_inGeneration && !m_lastInGeneration) ||
                                  !m_lastPosMotion && m_posMotion;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_NEG_MV_START:

                        // Mirror of the positive case with the direction flag inverted. For
                        // example, previous POS_MOVE and now NEG_MOVE fires through the reversal
                        // clause.
                        trigger = !m_posMotion && m_inMotion && (!m_lastInMotion || m_inGeneration && !m_lastInGeneration) ||
                                  m_lastPosMotion && !m_posMotion;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_MV_START:

                        // Either direction counts: a start from rest, a restart of generation
                        // during motion, or any reversal.
                        trigger = m_inMotion && (!m_lastInMotion || m_inGeneration && !m_lastInGeneration) ||
                                  !m_lastPosMotion && m_posMotion ||
                                  m_lastPosMotion && !m_posMotion;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_POS_MV_END:

                        // A command ends when generation turns off. For example, previous POS_MOVE
                        // and now GENERATION clears m_inGeneration while m_posMotion stays true,
                        // so the positive end fires. READY clears generation as well.
                        trigger = m_posMotion && m_lastInGeneration && !m_inGeneration;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_NEG_MV_END:

                        trigger = !m_posMotion && m_lastInGeneration && !m_inGeneration;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_MV_END:

                        trigger = m_lastInGeneration && !m_inGeneration;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_POS_MV_DONE:

                        // A move is done on arriving at READY. Its direction is the one kept from
                        // the last NEG or POS state, because READY does not change m_posMotion.
                        trigger = m_posMotion && point.MoveState == MoveStates.READY;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_NEG_MV_DONE:

                        trigger = !m_posMotion && point.MoveState == MoveStates.READY;

                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_MV_DONE:

                        trigger = point.MoveState == MoveStates.READY;
                        break;
                }
            }

            // Check signal level and input trigger conditions
            if (!trigger)
            {
                // Level and input edges are checked on every sample, not only on a change of move
                // state.
                switch (SelectedTrigger)
                {
                    case ScopeTriggersEnum.DACQ_TRIG_RISE_VALUE:

                        // Rising edge: the previous sample was below the trigger level and the
                        // current one is not. The scope model does the level test itself.
                        trigger = m_swScope.IsBelowTriggerLevel(m_lastDataPoint) && !m_swScope.IsBelowTriggerLevel(point);

                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_FALL_VALUE:

                        // Falling edge: the previous sample was above the trigger level and the
                        // current one is no longer above it.
                        trigger = m_swScope.IsAboveTriggerLevel(m_lastDataPoint) && !m_swScope.IsAboveTriggerLevel(point);
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_INA_ON:

                        // Input edges compare the bits decoded above: off on the previous sample
                        // and on now, or the reverse for the Off triggers.
                        trigger = !m_lastInAState & inputAState;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_INA_OFF:

                        trigger = m_lastInAState && !inputAState;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_INB_ON:

                        trigger = !m_lastInBState & inputBState;
                        break;

                    case ScopeTriggersEnum.DACQ_TRIG_INB_OFF:

                        trigger = m_lastInBState && !inputBState;
                        break;
                }
            }

            // Record states for change detection for some of the above algorithms
            m_lastPosMotion = m_posMotion;
            m_lastInGeneration = m_inGeneration;
            m_lastInMotion = m_inMotion;
            m_lastDataPoint = point;
            m_lastInAState = inputAState;
            m_lastInBState = inputBState;
            return trigger;
        }

        /// <summary>
        /// Stops the data acq.
        /// </summary>
        public void StopDataAcq()
        {
            // While the node's auto-tuner is processing, this returns without stopping
            // acquisition.
            if (m_node.AutoTuner.State != AutoTuneRunState.Processing)
            {
                m_swScope.StopDataAcquisition();
            }
        }

        /// <summary>
        /// Starts the data acq.
        /// </summary>
        public void StartDataAcq()
        {
            // Starts acquisition without checking the auto-tune state.
            m_swScope.StartDataAcquisition();
        }

        #endregion Trigger mode

        #region Channel 0

        /// <summary>
        /// Runs when channel 0's variable changes on the node, and once at construction. It makes
        /// sure the code has a catalogue entry, re-picks the amplitude format for the new variable,
        /// and re-raises the list and MonVar0UiVal, since the list always includes the current
        /// code.
        /// </summary>
        private void MonVar0_Changed(object? sender, EventArgs args)
        {
            if (m_monVar0 is not null)
            {
                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar0.Value,
                        string.Format("Internal Mode: {0}", m_monVar0.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);

                if (MonAmplitude0 is not null)
                {
                    MonAmplitude0.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }

                OnPropertyChanged(nameof(MonVar0List));
                OnPropertyChanged(nameof(MonVar0UiVal));
            }
        }

        /// <summary>
        /// Channel 1 version of the same handler. It also re-formats the trigger level, which takes
        /// its format from channel 1's variable.
        /// </summary>
        private void MonVar1_Changed(object? sender, EventArgs args)
        {
            if (m_monVar1 is not null)
            {
                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar1.Value,
                        string.Format("Internal Mode: {0}", m_monVar1.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);

                if (MonAmplitude1 is not null)
                {
                    MonAmplitude1.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }

                if (TriggerLevel is not null)
                {
                    TriggerLevel.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }

                OnPropertyChanged(nameof(MonVar1List));
                OnPropertyChanged(nameof(MonVar1UiVal));
            }
        }

        /// <summary>
        /// Each time the trigger level's units change, this builds a new TriggerLevel VM from the
        /// scope model's parameter and gives it channel 1's format if that channel exists. It then
        /// re-raises TriggerLevel so the view binds to the new VM.
        /// </summary>
        private void TriggerLevelUnits_Changed(object? sender, EventArgs args)
        {
            if (m_swScope.TriggerLevel is not null)
            {
                TriggerLevel?.Dispose();
                TriggerLevel = m_paramVmFactory.TryCreate(m_node, m_swScope.TriggerLevel).Item2;

                if (m_monVar1 is not null)
                {
                    if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value) == false)
                    {
                        ScopeVariableDetails.Add(new ScopeVariableInfo(
                            (ScopeVariablesEnum)m_monVar1.Value,
                            string.Format("Internal Mode: {0}", m_monVar1.Value),
                            ScopeVariableGroup.Internal));
                    }

                    var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);

                    TriggerLevel.FormatString = m_styleSelector.CurrentStyle == StyleEnum.Rpm
                        ? monVarInfo.FormatStringRpm
                        : monVarInfo.FormatStringCounts;
                }

                OnPropertyChanged(nameof(TriggerLevel));
            }
        }

        /// <summary>
        /// Keeps Settings.TriggerLevelCh2 equal to the parameter value, so the level restored at
        /// construction is the last one set.
        /// </summary>
        private void TriggerLevel_ValueChanged(object? sender, EventArgs args)
        {
            if (m_swScope.TriggerLevel is not null)
            {
                Settings.TriggerLevelCh2 = m_swScope.TriggerLevel.Value;
            }
        }

        /// <summary>
        /// Re-raises the properties derived from the scope model's mode, then stores the
        /// two-channel choice. Channel2Enabled is only read here, not set, so no buffer clear
        /// happens.
        /// </summary>
        private void AcquisitionMode_Changed(object? sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AcquisitionMode));
            OnPropertyChanged(nameof(SampleTimeMs));
            OnPropertyChanged(nameof(Channel2Enabled));

            Settings.Channel2Enabled = Channel2Enabled;
        }

        /// <summary>
        /// Gets the monitor variable list.
        /// </summary>
        /// <value>The monitor variable list.</value>
        public IEnumerable<ScopeVariableInfo> MonVar0List => ScopeVariableDetails.Where(
            v => v.Group == ScopeVariableGroup.Standard ||
                 (RuntimeAppSettings.Instance.ExpertMode && v.Group == ScopeVariableGroup.Expert) ||
                 (!FirmwareVersion2OrHigher && v.Group == ScopeVariableGroup.Firmware1R0) ||
                 (FirmwareVersion2OrHigher && v.Group == ScopeVariableGroup.Firmware2R0) ||
                 v.VariableInt == (int?)m_monVar0?.Value);

        /// <summary>
        /// Gets the monitor variable list.
        /// </summary>
        /// <value>The monitor variable list.</value>
        public IEnumerable<ScopeVariableInfo> MonVar1List => ScopeVariableDetails.Where(
            v => v.Group == ScopeVariableGroup.Standard ||
                 (RuntimeAppSettings.Instance.ExpertMode && v.Group == ScopeVariableGroup.Expert) ||
                 (!FirmwareVersion2OrHigher && v.Group == ScopeVariableGroup.Firmware1R0) ||
                 (FirmwareVersion2OrHigher && v.Group == ScopeVariableGroup.Firmware2R0) ||
                 v.VariableInt == (int?)m_monVar1?.Value);

        /// <summary>
        /// Gets a value indicating whether [firmware version2 or higher].
        /// </summary>
        /// <value><c>true</c> if [firmware version2 or higher]; otherwise, <c>false</c>.</value>
        public bool FirmwareVersion2OrHigher
        {
            get
            {
                // Only the major number counts: version 1.9 gives false and 2.0 or later gives
                // true. A missing parameter, or one that is not a firmware version parameter, also
                // gives false.
                if (m_fwVersionBase is IFirmwareVersionParam fwVer)
                {
                    return fwVer.Major >= 2;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the monitor filter dictionary.
        /// </summary>
        /// <value>The monitor filter dictionary.</value>
        public IReadOnlyDictionary<string, string> MonFilterDictionary { get; } =
            new Dictionary<string, string>
            {
                {"OFF", "OFF"},
                {"2", "2 ms, light"},
                {"5", "5 ms, med"},
                {"10", "10 ms, med+"},
                {"25", "25 ms, high"}
            };

        /// <summary>
        /// Gets or sets the ui setting for the variable 0.
        /// </summary>
        /// <value>The UI value variable.</value>
        public int MonVar0UiVal
        {
            // Reads 0 when channel 0 has no variable parameter.
            get => m_monVar0?.Value ?? 0;
            set
            {
                // Writes are ignored without the parameter, and a write of the current value sends
                // no request.
                if (m_monVar0 is null)
                {
                    return;
                }

                if (m_monVar0.Value != value)
                {
                    // The int is cast to ushort, so in an unchecked context a value outside 0 to
                    // 65535 wraps: 65537 becomes 1. The change is raised right after the request,
                    // and MonVar0_Changed raises it again when the parameter's ValueChanged fires.
                    m_monVar0.ValueSetRequest((ushort)value);
                    OnPropertyChanged(nameof(MonVar0UiVal));
                }
            }
        }

        /// <summary>
        /// Gets the mon var0.
        /// </summary>
        /// <value>The mon var0.</value>
        public IParameterVM MonVar0 { get; private set; }

        /// <summary>
        /// Gets the monitor filter.
        /// </summary>
        /// <value>The mon filter0.</value>
        public IParameterVM MonFilter0 { get; }

        /// <summary>
        /// Gets the monitor amplitude.
        /// </summary>
        /// <value>The mon amplitude.</value>
        public IParameterVM MonAmplitude0 { get; private set; }

        /// <summary>
        /// Sets the stored monitor amplitude0.
        /// </summary>
        public void UpdateStoredMonAmplitude0()
        {
            // Copies channel 0's variable, amplitude, units, label and format into
            // Settings.StoredCh1Info, so channel 0 is stored as Ch1. It does nothing unless both
            // the parameter and the amplitude VM exist.
            if (m_monVar0 is not null && MonAmplitude0 is not null)
            {
                Settings.StoredCh1Info.Variable = m_monVar0.Value;
                // The amplitude VM returns text, and double.Parse reads it in the current culture.
                // Text that is not a number throws a FormatException.
                Settings.StoredCh1Info.Amplitude = double.Parse(MonAmplitude0.Value);
                Settings.StoredCh1Info.Units = MonAmplitude0.Units;
                Settings.StoredCh1Info.Label = MonAmplitude0.Label;

                // A null format string leaves the previously stored format in place.
                if (MonAmplitude0.FormatString is not null)
                {
                    Settings.StoredCh1Info.FormatString = MonAmplitude0.FormatString;
                }

                // Looks up the description in the catalogue, adding the code first if it is
                // missing.
                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar0.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar0.Value,
                        string.Format("Internal Mode: {0}", m_monVar0.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar0.Value);

                Settings.StoredCh1Info.VariableString = monVarInfo.Description;
            }
        }

        /// <summary>
        /// Gets the stored CH1 Tooltip.
        /// </summary>
        /// <value>The stored CH1 tool tip.</value>
        public string StoredCh1Tooltip =>
            Settings.StoredCh1Info.VariableString + " (" + Settings.StoredCh1Info.Amplitude + " " +
            Settings.StoredCh1Info.Units + "/div)";

        #endregion Channel 0

        #region Channel 1

        /// <summary>
        /// Gets or sets the ui setting for the variable 1.
        /// </summary>
        /// <value>The UI value variable.</value>
        public int MonVar1UiVal
        {
            // Reads 0 when channel 1 has no variable parameter.
            get => m_monVar1?.Value ?? 0;
            set
            {
                if (m_monVar1 is null)
                {
                    return;
                }

                if (m_monVar1.Value != value)
                {
                    // Same ushort cast and double notification as channel 0.
                    m_monVar1.ValueSetRequest((ushort)value);
                    OnPropertyChanged(nameof(MonVar1UiVal));
                }
            }
        }

        /// <summary>
        /// Gets the mon var1.
        /// </summary>
        /// <value>The mon var1.</value>
        public IParameterVM MonVar1 { get; private set; }

        /// <summary>
        /// Gets the monitor filter.
        /// </summary>
        /// <value>The mon filter1.</value>
        public IParameterVM MonFilter1 { get; }

        /// <summary>
        /// Gets the monitor amplitude.
        /// </summary>
        /// <value>The mon amplitude.</value>
        public IParameterVM MonAmplitude1 { get; private set; }

        /// <summary>
        /// Sets the stored monitor amplitude1.
        /// </summary>
        public void UpdateStoredMonAmplitude1()
        {
            // Copies channel 1's variable, amplitude, units, label and format into StoredCh2Info,
            // under the same rules as channel 0.
            if (m_monVar1 is not null && MonAmplitude1 is not null)
            {
                Settings.StoredCh2Info.Variable = m_monVar1.Value;
                Settings.StoredCh2Info.Amplitude = double.Parse(MonAmplitude1.Value);
                Settings.StoredCh2Info.Units = MonAmplitude1.Units;
                Settings.StoredCh2Info.Label = MonAmplitude1.Label;

                if (MonAmplitude1.FormatString is not null)
                {
                    Settings.StoredCh2Info.FormatString = MonAmplitude1.FormatString;
                }

                if (ScopeVariableDetails.Any(v => v.VariableInt == m_monVar1.Value) == false)
                {
                    ScopeVariableDetails.Add(new ScopeVariableInfo(
                        (ScopeVariablesEnum)m_monVar1.Value,
                        string.Format("Internal Mode: {0}", m_monVar1.Value),
                        ScopeVariableGroup.Internal));
                }

                var monVarInfo = ScopeVariableDetails.First(x => x.VariableInt == m_monVar1.Value);

                Settings.StoredCh2Info.VariableString = monVarInfo.Description;
            }
        }

        /// <summary>
        /// Gets the stored CH2 Tooltip.
        /// </summary>
        /// <value>The stored CH2 tool tip.</value>
        public string StoredCh2Tooltip =>
            Settings.StoredCh2Info.VariableString + " (" + Settings.StoredCh2Info.Amplitude + " " +
            Settings.StoredCh2Info.Units + "/div)";

        /// <summary>
        /// Gets or sets the envelope mode.
        /// </summary>
        /// <value>The envelope mode.</value>
        public bool EnvelopeMode0
        {
            get => m_envelope;
            set => SetProperty(ref m_envelope, value);
        }

        #endregion Channel 1

        #region Acquisition

        /// <summary>
        /// Gets a value indicating whether [channel2 enabled].
        /// </summary>
        /// <value><c>true</c> if [channel2 enabled]; otherwise, <c>false</c>.</value>
        public bool Channel2Enabled
        {
            // Computed from the scope model rather than stored: DData means two channels and
            // SSData means one.
            get => AcquisitionMode == AcqMode.DData;
            set
            {
                // Goes through AcquisitionMode, which clears the buffer even when the mode does
                // not change.
                AcquisitionMode = value ? AcqMode.DData : AcqMode.SSData;

                // Slope triggers are offered only with two channels, so a selection the new list
                // lacks falls back to Start of Positive Command. For example, Rising Slope becomes
                // DACQ_TRIG_POS_MV_START when two channels are switched off.
                if (!TriggerSourceDictionary.ContainsKey(SelectedTrigger))
                {
                    SelectedTrigger = ScopeTriggersEnum.DACQ_TRIG_POS_MV_START;
                }

                // The trigger list depends on the mode, so it is re-raised.
                OnPropertyChanged(nameof(TriggerSourceDictionary));
                OnPropertyChanged(nameof(Channel2Enabled));

                // Stored from the getter, so it records the mode the scope model reports after the
                // change.
                Settings.Channel2Enabled = Channel2Enabled;
            }
        }

        /// <summary>
        /// Gets or sets the acquisition mode.
        /// </summary>
        /// <value>The acquisition mode.</value>
        public AcqMode AcquisitionMode
        {
            // The mode is held only on the scope model.
            get => m_swScope.AcquisitionMode;
            set
            {
                // Every write, even of the same mode, clears the data and restarts acquisition
                // unless the trigger mode is NEVER.
                m_swScope.AcquisitionMode = value;
                ClearBuffer();
            }
        }

        /// <summary>
        /// Gets the sample time ms.
        /// </summary>
        /// <value>The sample time ms.</value>
        public double SampleTimeMs => m_swScope.SampleTimeMs;

        #endregion Acquisition

        #region Trigger

        /// <summary>
        /// Gets a value indicating whether [cursor trigger enabled].
        /// </summary>
        /// <value><c>true</c> if [cursor trigger enabled]; otherwise, <c>false</c>.</value>
        public bool CursorTriggerEnabled => Channel2TriggerSourceDictionary.ContainsKey(SelectedTrigger);

        /// <summary>
        /// Gets the trigger level.
        /// </summary>
        /// <value>The trigger level.</value>
        public IParameterVM TriggerLevel { get; private set; }

        /// <summary>
        /// Gets the trigger source dictionary.
        /// </summary>
        /// <value>The trigger source dictionary.</value>
        public IDictionary<ScopeTriggersEnum, string> TriggerSourceDictionary
        {
            get
            {
                // Built anew on every read: the default triggers, plus the two slope triggers when
                // two channels are on. The two sets share no key, so ToDictionary never meets a
                // duplicate.
                var combinedDictionary = new Dictionary<ScopeTriggersEnum, string>(DefaultTriggerSourceDictionary);

                if (Channel2Enabled)
                {
                    combinedDictionary = combinedDictionary.Concat(Channel2TriggerSourceDictionary)
                        .ToDictionary(x => x.Key, x => x.Value);
                }

                return combinedDictionary;
            }
        }

        /// <summary>
        /// Triggers offered with one or with two channels. ProcessTrigger evaluates them from
        /// exceptions, move states and input bits.
        /// </summary>
        private IReadOnlyDictionary<ScopeTriggersEnum, string> DefaultTriggerSourceDictionary { get; } =
            new Dictionary<ScopeTriggersEnum, string>
            {
                {ScopeTriggersEnum.DACQ_TRIG_POS_MV_START, "Start of Positive Command"},
                {ScopeTriggersEnum.DACQ_TRIG_NEG_MV_START, "Start of Negative Command"},
                {ScopeTriggersEnum.DACQ_TRIG_MV_START, "Start of Any Command"},
                {ScopeTriggersEnum.DACQ_TRIG_POS_MV_END, "End of Positive Command"},
                {ScopeTriggersEnum.DACQ_TRIG_NEG_MV_END, "End of Negative Command"},
                {ScopeTriggersEnum.DACQ_TRIG_MV_END, "End of Any Command"},
                {ScopeTriggersEnum.DACQ_TRIG_POS_MV_DONE, "End of Positive Settled Move"},
                {ScopeTriggersEnum.DACQ_TRIG_NEG_MV_DONE, "End of Negative Settled Move"},
                {ScopeTriggersEnum.DACQ_TRIG_MV_DONE, "End of Any Settled Move"},
                {ScopeTriggersEnum.DACQ_TRIG_DRV_LIMITED, "Voltage/Torque/Speed Limit"},
                {ScopeTriggersEnum.DACQ_TRIG_DRV_EXCEPTION, "Drive Shutdown or Exception"},
                {ScopeTriggersEnum.DACQ_TRIG_INA_ON, "Input A Turns On"},
                {ScopeTriggersEnum.DACQ_TRIG_INA_OFF, "Input A Turns Off"},
                {ScopeTriggersEnum.DACQ_TRIG_INB_ON, "Input B Turns On"},
                {ScopeTriggersEnum.DACQ_TRIG_INB_OFF, "Input B Turns Off"}
            };

        /// <summary>
        /// Triggers offered only with two channels. The level edge tests in ProcessTrigger handle
        /// them, and CursorTriggerEnabled is true only for these.
        /// </summary>
        private IReadOnlyDictionary<ScopeTriggersEnum, string> Channel2TriggerSourceDictionary { get; } =
            new Dictionary<ScopeTriggersEnum, string>
            {
                {ScopeTriggersEnum.DACQ_TRIG_RISE_VALUE, "Rising Slope (Ch 2)"},
                {ScopeTriggersEnum.DACQ_TRIG_FALL_VALUE, "Falling Slope (Ch 2)"}
            };

        /// <summary>
        /// Gets or sets the selected trigger.
        /// </summary>
        /// <value>The selected trigger.</value>
        public ScopeTriggersEnum SelectedTrigger
        {
            // Stored as an int in Settings, so the choice is kept per motor and any int casts
            // back.
            get => (ScopeTriggersEnum)Settings.Trigger;
            set
            {
                // An equal value is ignored. A change also re-raises CursorTriggerEnabled, which
                // depends on the selection.
                if (Settings.Trigger != (int)value)
                {
                    Settings.Trigger = (int)value;
                    OnPropertyChanged(nameof(SelectedTrigger));
                    OnPropertyChanged(nameof(CursorTriggerEnabled));
                }
            }
        }

        /// <summary>
        /// Gets the toggle mon var command.
        /// </summary>
        /// <value>The toggle mon var command.</value>
        public IRelayCommand<ushort[]> SetMonVar { get; }

        /// <summary>
        /// Gets or sets the time base.
        /// </summary>
        /// <value>The time base.</value>
        public string TimeBase
        {
            // Shown to the view as text but stored in Settings as an int.
            get => Settings.TimeBase.ToString();
            set
            {
                // Only valid int text is stored: "50" sets 50, while "5.5" or "abc" keeps the old
                // value. The change is raised either way, so the view reads back and shows the
                // stored value.
                if (GetAsInt(value, out var valueD))
                {
                    Settings.TimeBase = (int)valueD;
                }

                OnPropertyChanged(nameof(TimeBase));
            }
        }

        /// <summary>
        /// Uses the int TypeConverter, whose IsValid checks the text first, so ConvertFromString is
        /// reached only for accepted text. Otherwise it returns false and leaves valueD null.
        /// </summary>
        private bool GetAsInt(string value, [NotNullWhen(true)] out int? valueD)
        {
            valueD = null;
            var converter = TypeDescriptor.GetConverter(typeof(int));
            if (converter?.IsValid(value) != true)
            {
                return false;
            }

            valueD = (int)converter.ConvertFromString(value)!;
            return true;
        }

        /// <summary>
        /// Gets the input_a label.
        /// </summary>
        /// <value>The input_a label.</value>
        public string InputALabel { get; private set; } = "A";

        /// <summary>
        /// Gets the input_b label.
        /// </summary>
        /// <value>The input_b label.</value>
        public string InputBLabel { get; private set; } = "B";

        /// <summary>
        /// Gets the io_a state.
        /// </summary>
        /// <value>The io_a state.</value>
        public IFieldVM IoAState { get; }
        /// <summary>
        /// Gets the io_b state.
        /// </summary>
        /// <value>The io_b state.</value>
        public IFieldVM IoBState { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is ether cat.
        /// </summary>
        public bool IsEtherCat => m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ECAT;

        /// <summary>
        /// AutobrakeModeActive is computed from the field, so only its change is raised.
        /// </summary>
        private void UpdateAutobrakeModeActive(object? sender, Model.Events.ValueChangedEventArgs<uint> args)
        {
            OnPropertyChanged(nameof(AutobrakeModeActive));
        }

        /// <summary>
        /// Gets a value indicating whether [autobrake mode active].
        /// </summary>
        /// <value><c>true</c> if [autobrake mode active]; otherwise, <c>false</c>.</value>
        public bool AutobrakeModeActive =>
            IsEtherCat && m_autoBrakeField is not null && m_autoBrakeField.Value == 1;

        #endregion Trigger

        #region Cleanup

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (IsDisposed)
            {
                return;
            }

            // Base cleanup runs first. When disposing is false, nothing below runs.
            base.Dispose(disposing);

            // Don't dispose native types
            if (!disposing)
            {
                return;
            }

            // Each handler added in the constructor has a matching removal here, so the two lists
            // must change together.
            m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

            RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(App_ExpertModeChanged);

            m_monVar0?.ValueChanged.RemoveHandler(MonVar0_Changed);
            m_monVar1?.ValueChanged.RemoveHandler(MonVar1_Changed);
            m_swScope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);
            OpMode?.ValueChanged.RemoveHandler(OpMode_ValueChanged);
            OpMode?.ValueChanged.RemoveHandler(UpdateInputLabels);
            m_ecIoAState?.ValueChanged.RemoveHandler(UpdateInputLabels);
            m_ecIoBState?.ValueChanged.RemoveHandler(UpdateInputLabels);
            m_autoBrakeField?.ValueChanged.RemoveHandler(UpdateAutobrakeModeActive);
            m_swScope.TriggerLevel?.UnitsChanged.RemoveHandler(TriggerLevelUnits_Changed);
            m_swScope.TriggerLevel?.ValueChanged.RemoveHandler(TriggerLevel_ValueChanged);
            m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

            // Disposes the child view models this VM created. Those from TryCreate may be null and
            // so use the ?. operator.
            OpMode?.Dispose();

            MonVar0?.Dispose();
            MonFilter0?.Dispose();
            MonAmplitude0?.Dispose();
            MonVar1?.Dispose();
            MonFilter1?.Dispose();
            MonAmplitude1?.Dispose();
            TriggerLevel?.Dispose();
            SetMonVar.Dispose();
            IoAState.Dispose();
            IoBState.Dispose();

            // Stores the final two-channel choice before the scope is stopped.
            Settings.Channel2Enabled = Channel2Enabled;

            try
            {
                // Detaches from samples before stopping acquisition. It calls the scope model
                // directly, so the auto-tune check in StopDataAcq is skipped, and any exception
                // here is swallowed.
                m_swScope.DataPointEvent -= ProcessDataPoint;
                m_swScope.StopDataAcquisition();
            }
            catch (Exception)
            {
                // Since we are exiting, ignore for now.
            }
        }

        #endregion Cleanup
    }
}
