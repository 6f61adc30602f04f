/*
 * Binds one drive node's homing settings to a screen and keeps the related flags consistent as
 * they change. The constructor builds parameter and bit-field view models from the node and
 * attaches handlers to their change events. Most handlers only raise PropertyChanged for a derived
 * flag (warnings, enabled state, precision status), but a few write back to the node: choosing the
 * homing type, picking a sensor input, and switching shaft homing on or off. These write-backs set
 * other bits (the home-sensor input roles, the home-move termination bit, the offset direction).
 * Dispose must detach the same handlers and dispose the view models the constructor created.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class HomingVM : ObservableObject, IRebindToActiveNode, System.IDisposable
    {
        /// <summary>
        /// Success flag from creating the precision-homing disable field; false makes
        /// PrecisionHomingEnabled always false.
        /// </summary>
        private readonly bool m_precisionHomingAvailable;
        /// <summary>
        /// Taken straight from the parameter table and may stay null, so every use goes through ?.
        /// or a null check.
        /// </summary>
        private readonly IParameter<int> m_precisionHomeTarget;
        private readonly IParameterBase m_fwVersionBase;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// May be null like m_precisionHomeTarget; OffsetWarning is then always false.
        /// </summary>
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameterVM m_mechanicalPosition;
        private readonly IParameterVM m_indexCount;
        
        #region Inputs

        private readonly IFieldVM m_aIsAttn;
        private readonly IFieldVM m_aIsEnable;
        private readonly IFieldVM m_aIsLimit;
        private readonly IFieldVM m_aIsNodeStop;
        private readonly IFieldVM m_aIsTimerReset;
        private readonly IFieldVM m_aIsTrigger;
        private readonly IFieldVM m_aIsTrqLim;
        private readonly IFieldVM m_aIsHomeSensor;
        
        private readonly IFieldVM m_bIsAttn;
        private readonly IFieldVM m_bIsEnable;
        private readonly IFieldVM m_bIsLimit;
        private readonly IFieldVM m_bIsNodeStop;
        private readonly IFieldVM m_bIsTimerReset;
        private readonly IFieldVM m_bIsTrigger;
        private readonly IFieldVM m_bIsTrqLim;
        private readonly IFieldVM m_bIsHomeSensor;
        
        #endregion
        
        /// <summary>
        /// Inverted flag: set means precision homing is off, which the PrecisionHomingEnabled
        /// setter accounts for.
        /// </summary>
        private readonly IFieldVM m_disablePrecisionHoming;
        private readonly IFieldVM m_invalidateHoming;
        private readonly IFieldVM m_isHoming;
        private readonly IFieldVM m_opMode;
        /// <summary>
        /// Bit written to the inverse of HomingType whenever the type or a sensor input changes,
        /// and toggled by the shaft-homing commands.
        /// </summary>
        private readonly IFieldVM m_xpsOutAtHome;
        /// <summary>
        /// Remembers that UpdateOffsetDirection cleared the offset-direction bit for hard-stop
        /// homing, so it can restore it on leaving that mode.
        /// </summary>
        private bool m_setByHardStop;
        /// <summary>
        /// Set when shaft homing is turned on; TurnOffShaftHoming uses it to decide whether to turn
        /// m_xpsOutAtHome back on.
        /// </summary>
        private bool m_fromShaftAngle;
        private bool m_disposed;
        private readonly IUnitDisplayStyleSelector m_styleSelector;

        /// <summary>
        /// Parameterless form for XAML creation; it binds to whichever node is active in the
        /// network tree at construction time.
        /// </summary>
        public HomingVM()
            : this(
                ClearView.Instance.NetworkTree.ActiveNode,
                ParamVMFactory.Instance,
                FieldVMFactory.Instance,
                UnitDisplayStyleDefault.Selector)
        {
        }

        /// <summary>
        /// All view models are created against the same node, and handlers are attached before the
        /// closing initial calls, so those calls can react through the normal change path.
        /// </summary>
        public HomingVM(
            INode node,
            IParamVMFactory paramVmFactory,
            IFieldVMFactory fieldVmFactory,
            IUnitDisplayStyleSelector styleSelector)
        {
            // Every later step reads from the node, so a null node is rejected before any handler
            // or view model is created.
            if (node == null)
            {
                throw new System.ArgumentNullException(nameof(node));
            }

            m_accessLevel = node.NodeAccessLevel;
            // Enabled depends on the access level, so a level change must re-raise it; the handler
            // is removed in Dispose through m_accessLevel.
            node.NodeAccessLevel.AccessLevelChanged.AddHandler(UpdateEnabledState);

            (_, HomingVelocity) =
                paramVmFactory.TryCreate(node, ParameterKeys.VelocityLimit, ParamNameFormat.DisplayLong,
                    nameOverride: "Max Velocity During Home Moves");
            (_, HomingAcceleration) =
                paramVmFactory.TryCreate(node, ParameterKeys.AccelLimit, ParamNameFormat.DisplayLong,
                    nameOverride: "Max Accel. During Home Moves");
            (_, HomingTorque) =
                paramVmFactory.TryCreate(node, ParameterKeys.HomingTorqueLimit, ParamNameFormat.DisplayLong);
            (_, HomingOffset) =
                paramVmFactory.TryCreate(node, ParameterKeys.HomingOffset, ParamNameFormat.DisplayLong);
            ((IParameterTable)node).TryGetParam(ParameterKeys.StepResActive, out m_stepResActive);
            ((IParameterTable)node).TryGetParamBase(ParameterKeys.FirmwareVersion, out m_fwVersionBase);
            (_, ShaftHomeTarget) =
                paramVmFactory.TryCreate(node, ParameterKeys.ShaftHomeTarget, ParamNameFormat.DisplayLong);
            (_, m_mechanicalPosition) =
                paramVmFactory.TryCreate(node, ParameterKeys.MechPosition, ParamNameFormat.DisplayLong);
            (_, m_indexCount) =
                paramVmFactory.TryCreate(node, ParameterKeys.IndexCount, ParamNameFormat.DisplayLong);
            ((IParameterTable)node).TryGetParam(ParameterKeys.PrecisionHomePosition,
                out m_precisionHomeTarget);
            
            // Several fields share one parameter key: each named field wraps a separate bit of the
            // same parameter value.
            HomingDirection = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "HomingDirection");
            HomingOffsetDirection = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "OffsetMoveInHomeDir");
            HomingType = fieldVmFactory.Create(node, ParameterKeys.ConfigHardware, "HomingType");
            m_aIsHomeSensor = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Home Sensor");
            m_bIsHomeSensor = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Home Sensor");
            XpsInputA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome, "Input A");
            XpsInputANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome, "Not Input A");
            XpsInputB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome, "Input B");
            XpsInputBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome, "Not Input B");
            m_xpsOutAtHome = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "TerminateHomeMove");
            m_invalidateHoming = fieldVmFactory.Create(node, ParameterKeys.SetFlags, "Homing Invalid");
            
            (m_precisionHomingAvailable, m_disablePrecisionHoming) =
                fieldVmFactory.TryCreate(node, ParameterKeys.ConfigApp, "DisablePrecisionHoming");
            // Shaft-angle homing flag; turning it on overrides precision homing in
            // PrecisionHomingEnabled and PrecisionHomingAllowed.
            HomingExtended = fieldVmFactory.Create(node, ParameterKeys.ConfigHardware, "HomingExtended");

            // Live status bit that is set while a homing move runs; Enabled turns false for as
            // long as it is set.
            m_isHoming = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "Homing");

            m_aIsAttn = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Attention");
            m_aIsEnable = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Enable");
            m_aIsLimit = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Limit Sensor");
            m_aIsNodeStop = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Node Stop");
            m_aIsTimerReset = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Timer Reset");
            m_aIsTrigger = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Trigger");
            m_aIsTrqLim = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Torque Limiter");
            
            m_bIsAttn = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Attention");
            m_bIsEnable = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Enable");
            m_bIsLimit = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Limit Sensor");
            m_bIsNodeStop = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Node Stop");
            m_bIsTimerReset = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Timer Reset");
            m_bIsTrigger = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Trigger");
            m_bIsTrqLim = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Torque Limiter");

            // The fourth argument supplies the display name used for this field.
            m_opMode = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "Mode", "Operating Mode");

            (_, DistIntoSwitch) =
                paramVmFactory.TryCreate(node, ParameterKeys.DistanceIntoSwitch, ParamNameFormat.DisplayLong);

            // Shaft-homing actions are exposed as commands so the view can bind buttons to them.
            SetShaftHomePositionCommand = new RelayCommandWrapper(SetShaftHomePosition);
            EnableShaftHomingCommand = new RelayCommandWrapper(TurnOnShaftHoming);
            DisableShaftHomingCommand = new RelayCommandWrapper(TurnOffShaftHoming);
            
            // HomingType is subscribed several times because it drives sensor deselection, the
            // offset warning and both input warnings.
            HomingType.ValueChanged.AddHandler(HomingType_ValueChanged);
            XpsInputA.ValueChanged.AddHandler(XpsInputA_ValueChanged);
            XpsInputANot.ValueChanged.AddHandler(XpsInputANot_ValueChanged);
            XpsInputB.ValueChanged.AddHandler(XpsInputB_ValueChanged);
            XpsInputBNot.ValueChanged.AddHandler(XpsInputBNot_ValueChanged);
            // The disable field feeds three derived values: the enabled state, the allowed state
            // (through write access) and the status string.
            m_disablePrecisionHoming.ValueChanged.AddHandler(PrecisionHomingEnabled_ValueChanged);
            m_disablePrecisionHoming.WriteAccessChanged.AddHandler(PrecisionHomingAllowed_ValueChanged);
            m_disablePrecisionHoming.ValueChanged.AddHandler(PrecisionString_ValueChanged);
            HomingExtended.ValueChanged.AddHandler(PrecisionHomingEnabled_ValueChanged);
            HomingExtended.ValueChanged.AddHandler(PrecisionHomingAllowed_ValueChanged);
            m_isHoming.ValueChanged.AddHandler(UpdateEnabledState);
            m_invalidateHoming.ValueChanged.AddHandler(PrecisionHomeTarget_ValueChanged);
            m_invalidateHoming.ValueChanged.AddHandler(PrecisionString_ValueChanged);
            
            // Only hooked when the parameter exists; Dispose uses the same ?. guard.
            m_precisionHomeTarget?.ValueChanged.AddHandler(PrecisionHomeTarget_ValueChanged);
            m_precisionHomeTarget?.ValueChanged.AddHandler(PrecisionString_ValueChanged);

            // UseShaftWarning can only be true on firmware major 2 or higher, so its handlers are
            // attached only there; Dispose repeats the same check so removal matches.
            if (FirmwareVersion2OrHigher)
            {
                HomingExtended.ValueChanged.AddHandler(UseShaftWarning_ValueChanged);
                m_indexCount.ValueChanged.AddHandler(UseShaftWarning_ValueChanged);
                ShaftHomeTarget.ValueChanged.AddHandler(UseShaftWarning_ValueChanged);
            }

            HomingExtended.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            HomingExtended.ValueChanged.AddHandler(PrecisionString_ValueChanged);
            m_indexCount.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            ShaftHomeTarget.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            HomingOffset.ValueChanged.AddHandler(OffsetWarning_ValueChanged);
            HomingType.ValueChanged.AddHandler(OffsetWarning_ValueChanged);
            m_stepResActive?.ValueChanged.AddHandler(OffsetWarning_ValueChanged);
            HomingExtended.ValueChanged.AddHandler(OffsetWarning_ValueChanged);
            // Each input-A role bit re-raises InputAWarning, because any of them can turn the
            // conflict on or off.
            HomingType.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsHomeSensor.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsAttn.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsEnable.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsLimit.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsNodeStop.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsTimerReset.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsTrigger.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            m_aIsTrqLim.ValueChanged.AddHandler(InputAWarning_ValueChanged);
            HomingType.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsHomeSensor.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsAttn.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsEnable.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsLimit.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsNodeStop.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsTimerReset.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsTrigger.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_bIsTrqLim.ValueChanged.AddHandler(InputBWarning_ValueChanged);
            m_opMode.ValueChanged.AddHandler(OpMode_ValueChanged);
            // Seeds the shaft-angle memory from the current node state, so turning shaft homing
            // off right after opening still restores m_xpsOutAtHome.
            m_fromShaftAngle = HomingExtended.ValueBool;

            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);

            // Initial passes that fill values no event has produced yet: format strings, the
            // precision status string (non-null afterwards), and the operating-mode flags.
            StyleSetup();
            PrecisionString_ValueChanged(new object(), System.EventArgs.Empty);
            // Can write HomingType to true when the node is not in the software-control mode and
            // neither homing type is chosen; the HomingType handlers are already attached at this
            // point.
            OpMode_ValueChanged(new object(), System.EventArgs.Empty);
        }
        
        /// <summary>
        /// Node kinds this view can rebind to; a new list is built on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_CS,
            cliNodeIds.NODEID_CP
        };

        #region Style

        private void StyleSelector_StyleChanged(object sender, System.EventArgs e)
        {
            StyleSetup();
        }

        #endregion Style

        #region Event Handlers

        /// <summary>
        /// Selecting the hard-stop type (HomingType true) clears all sensor choices. The
        /// termination bit is written every time, whichever way the type changed.
        /// </summary>
        private void HomingType_ValueChanged(object sender, System.EventArgs e)
        {
            if (HomingType.ValueBool)
            {
                DeselectHomingInputs();
            }
            
            // For example, with HomingType false the bit becomes true, and with HomingType true it
            // becomes false.
            m_xpsOutAtHome.ValueBool = !HomingType.ValueBool;
        }

        /// <summary>
        /// Clears the sensor polarity bits only; the input-role bits m_aIsHomeSensor and
        /// m_bIsHomeSensor are left as they are here.
        /// </summary>
        private void DeselectHomingInputs()
        {
            XpsInputA.ValueBool = false;
            XpsInputANot.ValueBool = false;
            XpsInputB.ValueBool = false;
            XpsInputBNot.ValueBool = false;   
        }

        /// <summary>
        /// Compares the access-level enum values as integers, so any level at or above Tuning
        /// qualifies, provided no homing move is running.
        /// </summary>
        public bool Enabled => (int)m_accessLevel.Current >= (int)cliNodeAccessLevel.TUNE && !m_isHoming.ValueBool;
        /// <summary>
        /// Compares the raw Mode field against fixed codes; these three flags are re-raised
        /// together by OpMode_ValueChanged.
        /// </summary>
        public bool SoftwareControlMode => m_opMode.ValueUInt == 20u;
        public bool InStepAndDirMode => m_opMode.ValueUInt == 11u;
        public bool InQuadMode => m_opMode.ValueUInt == 13u;

        private void OpMode_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(SoftwareControlMode));
            OnPropertyChanged(nameof(InStepAndDirMode));
            OnPropertyChanged(nameof(InQuadMode));
            // Outside the software-control mode a homing type must be chosen, so hard-stop is
            // forced on when neither HomingType nor HomingExtended is set.
            if (!SoftwareControlMode && !HomingType.ValueBool && !HomingExtended.ValueBool)
            {
                HomingType.ValueBool = true;    
            }
        }

        public IParameterVM HomingVelocity { get; }
        public IParameterVM HomingAcceleration { get; }
        public IParameterVM HomingTorque { get; }
        public IParameterVM HomingOffset { get; }
        public IParameterVM ShaftHomeTarget { get; }
        
        public IFieldVM HomingDirection { get; }
        public IFieldVM HomingOffsetDirection { get; }
        public IFieldVM HomingType { get; }
        public IFieldVM XpsInputA { get; }
        public IFieldVM XpsInputANot { get; }
        public IParameterVM DistIntoSwitch { get; }

        private void InputAWarning_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(InputAWarning));
        }
        
        /// <summary>
        /// Flags input A as conflicting only when a sensor is used (not hard-stop), input A is the
        /// home sensor, and at least one other role bit is also set for input A. Example: home
        /// sensor plus Enable gives true; home sensor alone gives false.
        /// </summary>
        public bool InputAWarning =>
            !HomingType.ValueBool && m_aIsHomeSensor.ValueBool &&
            (m_aIsAttn.ValueBool || m_aIsEnable.ValueBool || m_aIsLimit.ValueBool || m_aIsNodeStop.ValueBool ||
             m_aIsTimerReset.ValueBool || m_aIsTrigger.ValueBool || m_aIsTrqLim.ValueBool);

        public IFieldVM XpsInputB { get; }
        public IFieldVM XpsInputBNot { get; }

        private void InputBWarning_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(InputBWarning));
        }
        
        /// <summary>
        /// Same rule as InputAWarning, applied to the input-B role bits.
        /// </summary>
        public bool InputBWarning => !HomingType.ValueBool && m_bIsHomeSensor.ValueBool &&
                                     (m_bIsAttn.ValueBool || m_bIsEnable.ValueBool || m_bIsLimit.ValueBool ||
                                      m_bIsNodeStop.ValueBool ||
                                      m_bIsTimerReset.ValueBool || m_bIsTrigger.ValueBool || m_bIsTrqLim.ValueBool);
        
        /// <summary>
        /// Holds one of "Off", "Pending" or "Calibrated"; it is set only by
        /// PrecisionString_ValueChanged, which raises the change itself.
        /// </summary>
        public string PrecisionHomingString { get; set; }
        public IFieldVM HomingExtended { get; }
        
        public IRelayCommand SetShaftHomePositionCommand { get; }
        public IRelayCommand EnableShaftHomingCommand { get; }
        public IRelayCommand DisableShaftHomingCommand { get; }

        /// <summary>
        /// Requires a stored encoder-index target above zero and no invalid-homing flag; a missing
        /// parameter or field gives false. Example: target 0 means not calibrated even when the
        /// flag is clear.
        /// </summary>
        public bool PrecisionHomingCalibrated =>
            m_precisionHomeTarget != null && m_invalidateHoming != null &&
            m_precisionHomeTarget.Value > 0 && !m_invalidateHoming.ValueBool;

        #endregion END Event Handlers

        #region Methods

        /// <summary>
        /// Looks up the decimal-place format for the current unit style in the shared tables; also
        /// called when the selector's style changes.
        /// </summary>
        private void StyleSetup()
        {
            UnitStyle selectedStyle = m_styleSelector.CurrentStyle;
            HomingAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[selectedStyle];
            HomingVelocity.FormatString = UnitFormatting.VelocityDecimalPlaces[selectedStyle];
        }

        /// <summary>
        /// PrecisionHomingCalibrated reads the target, so a target change re-raises it; the status
        /// string is refreshed by a separate handler.
        /// </summary>
        private void PrecisionHomeTarget_ValueChanged(object sender, System.EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(PrecisionHomingCalibrated));
        }

        /// <summary>
        /// The handler ignores the new value, so checking or unchecking either polarity of input A
        /// moves the home-sensor role to input A.
        /// </summary>
        private void XpsInputA_ValueChanged(object sender, System.EventArgs e)
        {
            HomeSensorAOnBOff();
        }

        private void XpsInputANot_ValueChanged(object sender, System.EventArgs e)
        {
            HomeSensorAOnBOff();
        }

        private void XpsInputB_ValueChanged(object sender, System.EventArgs e)
        {
            HomeSensorBOnAOff();
        }

        private void XpsInputBNot_ValueChanged(object sender, System.EventArgs e)
        {
            HomeSensorBOnAOff();
        }

        private void PrecisionHomingEnabled_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(PrecisionHomingEnabled));
        }

        private void PrecisionHomingAllowed_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(PrecisionHomingAllowed));
        }

        /// <summary>
        /// The attribute records that every branch assigns PrecisionHomingString; the constructor
        /// call ensures it is non-null from then on.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(PrecisionHomingString))]
        private void PrecisionString_ValueChanged(object sender, System.EventArgs eventArgs)
        {
            // "Off" whenever precision homing is unavailable, disabled or replaced by shaft
            // homing. Otherwise the calibration state picks "Calibrated" or "Pending".
            if (PrecisionHomingEnabled)
            {
                if (PrecisionHomingCalibrated)
                {
                    PrecisionHomingString = "Calibrated";
                }
                else
                {
                    PrecisionHomingString = "Pending";
                }
            }
            else
            {
                PrecisionHomingString = "Off";
            }

            OnPropertyChanged(nameof(PrecisionHomingString));
        }

        /// <summary>
        /// Shared by the access-level and homing-status events, because Enabled reads both.
        /// </summary>
        private void UpdateEnabledState(object s, System.EventArgs e)
        {
            OnPropertyChanged(nameof(Enabled));
        }

        private void UseShaftWarning_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(UseShaftWarning));
        }

        public bool UseShaftWarning
        {
            get
            {
                // True when shaft homing is on and the target is unparseable or negative. Example:
                // "-1" from SetShaftHomePosition with too few index pulses parses to -1 and raises
                // the warning.
                return FirmwareVersion2OrHigher && HomingExtended.ValueBool &&
                       (!double.TryParse(ShaftHomeTarget.Value, out double targetPos) || targetPos < 0);
            }
        }

        /// <summary>
        /// Both properties depend on the same inputs (HomingExtended, index count and shaft
        /// target), so one handler raises both.
        /// </summary>
        private void SetHomeShaftWarning_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(SetHomeShaftWarning));
            OnPropertyChanged(nameof(SetHomeAngleEnabled));
        }

        public bool SetHomeShaftWarning
        {
            get
            {
                if (HomingExtended.ValueBool)
                {
                    // When the count reads "N/A", TryParse fails and leaves indexCount at 0, so
                    // the warning is shown. An unparseable value other than "N/A" returns false
                    // instead.
                    if (double.TryParse(m_indexCount.Value, out var indexCount) ||
                        m_indexCount.Value.Equals("N/A", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: a count of 1 gives true, and a count of 4 gives false.
                        return indexCount <= 1;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Setting the angle needs more than one index pulse and a writable target; example: a
        /// count of 2 enables it, while 1 or "N/A" does not.
        /// </summary>
        public bool SetHomeAngleEnabled =>
            HomingExtended.ValueBool && ShaftHomeTarget.CanModify &&
            double.TryParse(m_indexCount.Value, out double indexCount) && indexCount > 1;

        private void OffsetWarning_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(OffsetWarning));
        }

        /// <summary>
        /// Only for hard-stop homing on firmware below 2 with shaft homing off.
        /// m_stepResActive.Value / 4 is integer division, so with 800 it is 200: an offset of 150
        /// warns, and 200 does not.
        /// </summary>
        public bool OffsetWarning =>
            HomingType.ValueBool && double.TryParse(HomingOffset.Value, out double offsetPos) &&
            m_stepResActive != null && offsetPos < m_stepResActive.Value / 4 && !HomingExtended.ValueBool &&
            !FirmwareVersion2OrHigher;

        /// <summary>
        /// Makes input A the only home sensor and re-derives the termination bit from the homing
        /// type, so A and B are never both the sensor after this call.
        /// </summary>
        private void HomeSensorAOnBOff()
        {
            m_xpsOutAtHome.ValueBool = !HomingType.ValueBool;
            m_aIsHomeSensor.ValueBool = true;
            m_bIsHomeSensor.ValueBool = false;
        }

        private void HomeSensorBOnAOff()
        {
            m_xpsOutAtHome.ValueBool = !HomingType.ValueBool;
            m_aIsHomeSensor.ValueBool = false;
            m_bIsHomeSensor.ValueBool = true;
        }

        /// <summary>
        /// Stores the current mechanical position as the shaft home target only when the index
        /// count parses as an integer above 1. Otherwise it stores "-1", which UseShaftWarning
        /// reports as unset.
        /// </summary>
        private void SetShaftHomePosition()
        {
            if (int.TryParse(m_indexCount.Value, out var indexCount) && indexCount > 1)
            {
                ShaftHomeTarget.Value = m_mechanicalPosition.Value;
            }
            else
            {
                ShaftHomeTarget.Value = "-1";
            }
        }

        /// <summary>
        /// Entering shaft homing clears the termination bit and every sensor selection;
        /// HomingExtended itself is not written here.
        /// </summary>
        private void TurnOnShaftHoming()
        {
            m_xpsOutAtHome.ValueBool = false;
            m_fromShaftAngle = true;
            DeselectHomingInputs();
        }

        /// <summary>
        /// The offset direction is fixed first, then the termination bit is restored if shaft
        /// homing had cleared it. HomingExtended is cleared last, so the handlers it triggers see
        /// the final state.
        /// </summary>
        private void TurnOffShaftHoming()
        {
            UpdateOffsetDirection();
            // Only restores the bit for sensor homing; with hard-stop, m_fromShaftAngle stays set
            // until a later turn-off in sensor mode.
            if (m_fromShaftAngle && !HomingType.ValueBool)
            {
                m_xpsOutAtHome.ValueBool = true;
                m_fromShaftAngle = false;
            }

            HomingExtended.ValueBool = false;
        }

        /// <summary>
        /// Example: in hard-stop with the offset-in-home-direction bit set, the bit is cleared and
        /// m_setByHardStop is set. A later call in sensor mode sets the bit again and clears the
        /// memory.
        /// </summary>
        private void UpdateOffsetDirection()
        {
            if (HomingType.ValueBool)
            {
                if (HomingOffsetDirection.ValueBool)
                {
                    HomingOffsetDirection.ValueBool = false;
                    m_setByHardStop = true;
                }
            }
            else
            {
                if (m_setByHardStop)
                {
                    HomingOffsetDirection.ValueBool = true;
                    m_setByHardStop = false;
                }
            }
        }

        public bool PrecisionHomingEnabled
        {
            // The getter also needs availability and shaft homing off, so after setting it the
            // getter can still read false.
            get { return m_precisionHomingAvailable && !m_disablePrecisionHoming.ValueBool && !HomingExtended.ValueBool; }
            set
            {
                // The disable bit equal to the requested value means the state differs from the
                // request; for example, enabling while the disable bit is true writes false. An
                // equal state leaves the node untouched.
                if (value == m_disablePrecisionHoming.ValueBool)
                {
                    m_disablePrecisionHoming.ValueBool = !value;
                    OnPropertyChanged(nameof(PrecisionHomingEnabled));
                }
            }
        }

        /// <summary>
        /// Uses the field's write access, which is why WriteAccessChanged on the disable field
        /// re-raises this property.
        /// </summary>
        public bool PrecisionHomingAllowed => m_disablePrecisionHoming.CanModify && !HomingExtended.ValueBool;

        public bool FirmwareVersion2OrHigher
        {
            get
            {
                // Any other parameter type, or a missing parameter, counts as below version 2.
                if (m_fwVersionBase is IFirmwareVersionParam firmwareVersionParam)
                {
                    return firmwareVersionParam.Major >= 2;
                }

                return false;
            }
        }

        #endregion END Methods

        #region IDisposable

        /// <summary>
        /// Mirrors the constructor: handlers come off first, then the owned view models are
        /// disposed. m_disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    HomingType.ValueChanged.RemoveHandler(HomingType_ValueChanged);
                    XpsInputA.ValueChanged.RemoveHandler(XpsInputA_ValueChanged);
                    XpsInputANot.ValueChanged.RemoveHandler(XpsInputANot_ValueChanged);
                    XpsInputB.ValueChanged.RemoveHandler(XpsInputB_ValueChanged);
                    XpsInputBNot.ValueChanged.RemoveHandler(XpsInputBNot_ValueChanged);
                    m_disablePrecisionHoming.ValueChanged.RemoveHandler(PrecisionHomingEnabled_ValueChanged);
                    m_disablePrecisionHoming.WriteAccessChanged.RemoveHandler(PrecisionHomingAllowed_ValueChanged);
                    m_disablePrecisionHoming.ValueChanged.RemoveHandler(PrecisionString_ValueChanged);
                    HomingExtended.ValueChanged.RemoveHandler(PrecisionHomingEnabled_ValueChanged);
                    HomingExtended.ValueChanged.RemoveHandler(PrecisionHomingAllowed_ValueChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(UpdateEnabledState);

                    m_precisionHomeTarget?.ValueChanged.RemoveHandler(PrecisionHomeTarget_ValueChanged);
                    m_precisionHomeTarget?.ValueChanged.RemoveHandler(PrecisionString_ValueChanged);

                    m_isHoming.ValueChanged.RemoveHandler(UpdateEnabledState);
                    m_invalidateHoming.ValueChanged.RemoveHandler(PrecisionHomeTarget_ValueChanged);
                    m_invalidateHoming.ValueChanged.RemoveHandler(PrecisionString_ValueChanged);
                    
                    // Re-evaluates the firmware check so that exactly the handlers attached under
                    // it are removed.
                    if (FirmwareVersion2OrHigher)
                    {
                        HomingExtended.ValueChanged.RemoveHandler(UseShaftWarning_ValueChanged);
                        m_indexCount.ValueChanged.RemoveHandler(UseShaftWarning_ValueChanged);
                        ShaftHomeTarget.ValueChanged.RemoveHandler(UseShaftWarning_ValueChanged);
                    }

                    HomingExtended.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    HomingExtended.ValueChanged.RemoveHandler(PrecisionString_ValueChanged);
                    m_indexCount.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    ShaftHomeTarget.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    HomingOffset.ValueChanged.RemoveHandler(OffsetWarning_ValueChanged);
                    HomingType.ValueChanged.RemoveHandler(OffsetWarning_ValueChanged);
                    m_stepResActive?.ValueChanged.RemoveHandler(OffsetWarning_ValueChanged);
                    HomingExtended.ValueChanged.RemoveHandler(OffsetWarning_ValueChanged);
                    HomingType.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsHomeSensor.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsAttn.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsEnable.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsLimit.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsNodeStop.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsTimerReset.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsTrigger.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    m_aIsTrqLim.ValueChanged.RemoveHandler(InputAWarning_ValueChanged);
                    HomingType.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsHomeSensor.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsAttn.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsEnable.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsLimit.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsNodeStop.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsTimerReset.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsTrigger.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);
                    m_bIsTrqLim.ValueChanged.RemoveHandler(InputBWarning_ValueChanged);

                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

                    m_opMode.ValueChanged.RemoveHandler(OpMode_ValueChanged);

                    
                    // The view models created by the constructor are disposed only after all
                    // handlers are detached, so no handler runs against a disposed field.
                    m_xpsOutAtHome.Dispose();
                    m_aIsHomeSensor.Dispose();
                    m_bIsHomeSensor.Dispose();
                    
                    m_aIsAttn.Dispose();
                    m_aIsEnable.Dispose();
                    m_aIsLimit.Dispose();
                    m_aIsNodeStop.Dispose();
                    m_aIsTimerReset.Dispose();
                    m_aIsTrigger.Dispose();
                    m_aIsTrqLim.Dispose();

                    m_bIsAttn.Dispose();
                    m_bIsEnable.Dispose();
                    m_bIsLimit.Dispose();
                    m_bIsNodeStop.Dispose();
                    m_bIsTimerReset.Dispose();
                    m_bIsTrigger.Dispose();
                    m_bIsTrqLim.Dispose();

                    HomingVelocity.Dispose();
                    HomingAcceleration.Dispose();
                    HomingTorque.Dispose();
                    HomingOffset.Dispose();
                    ShaftHomeTarget.Dispose();
                    m_mechanicalPosition.Dispose();
                    m_indexCount.Dispose();
                    HomingDirection.Dispose();
                    HomingOffsetDirection.Dispose();
                    HomingType.Dispose();
                    XpsInputA.Dispose();
                    XpsInputANot.Dispose();
                    DistIntoSwitch.Dispose();
                    m_disablePrecisionHoming.Dispose();
                    m_invalidateHoming.Dispose();
                    HomingExtended.Dispose();
                    XpsInputB.Dispose();
                    XpsInputBNot.Dispose();
                    m_isHoming.Dispose();
                    m_opMode.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Standard dispose entry point; finalization is suppressed because Dispose(true) has
        /// already done the cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
