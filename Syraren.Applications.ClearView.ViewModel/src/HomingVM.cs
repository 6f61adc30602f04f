/*
 * Exposes a drive node's homing settings to a view as bindable parameter and field view models,
 * and keeps derived flags and warnings in step with them. The constructor builds parameter view
 * models for velocity, acceleration, torque, offset and shaft target, and field view models for
 * named fields inside shared node parameters, then hooks handlers to their ValueChanged events.
 * Each handler either raises PropertyChanged for a computed property so the view re-reads it, or
 * writes linked fields, such as choosing the home sensor when an input is picked. Three commands
 * set the shaft home position and turn shaft homing on or off, sharing the m_fromShaftAngle and
 * m_setByHardStop flags. Dispose unhooks the handlers and disposes the view models the constructor
 * built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;
using Syraren.Utilities.MvvmToolKit;
using Field = Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class HomingVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Parameterless constructor for view creation: binds to the network tree's active node and
        /// the shared factory and style-selector instances, then runs the full constructor.
        /// </summary>
        public HomingVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, Field.FieldVMFactory.Instance, UnitDisplayStyleDefault.Selector)
        { }

        /// <summary>
        /// Builds every view model from the given node and wires the change handlers. Handlers are
        /// added only after all fields exist, because several handlers read more than one field and
        /// could otherwise run against unset members.
        /// </summary>
        public HomingVM(Syraren.Applications.ClearView.Model.Nodes.INode node, IParamVMFactory paramViewModelFactory, Field.IFieldVMFactory fieldViewModelFactory, IUnitDisplayStyleSelector styleSelector)
        {
            // Rejects a null node and also a node whose HardwarePlatform equals
            // cliMNOptionReg._hwPlatforms.xHPB; both cases throw ArgumentNullException naming the
            // node argument.
            if (node is null || node.HardwarePlatform == cliMNOptionReg._hwPlatforms.xHPB)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The access level is kept so Enabled can read it later and Dispose can remove the
            // handler added on the next line.
            m_nodeAccessLevel = node.NodeAccessLevel;
            node.NodeAccessLevel.AccessLevelChanged.AddHandler(UpdateEnabledState);

            //homing velocity, acceleration, torque
            (_, var homingVelocityVm) = paramViewModelFactory.TryCreate(node, ParameterKeys.accDEC_HOMING_VELOCITY_HZ, ParamNameFormatEnum.Long, null, "Max Velocity During Home Moves");
            // Each TryCreate returns a success flag and a view model; the flag is dropped and the
            // view model is taken as non-null with the null-forgiving operator.
            HomingVelocity = homingVelocityVm!;
            (_, var homingAccelVm) = paramViewModelFactory.TryCreate(node, ParameterKeys.accHOMING_ACCEL_MAX, ParamNameFormatEnum.Long, null, "Max Accel. During Home Moves");
            HomingAcceleration = homingAccelVm!;
            (_, var homingTorqueVm) = paramViewModelFactory.TryCreate(node, ParameterKeys.lHOMING_TRQ_MAX, ParamNameFormatEnum.Long);
            HomingTorque = homingTorqueVm!;
            (_, var homingOffsetVM) = paramViewModelFactory.TryCreate(node, ParameterKeys.lHOMING_OFFSET, ParamNameFormatEnum.Long);
            HomingOffset = homingOffsetVM!;

            // Raw model parameters, not view models; they stay null when the node has no such
            // parameter, and every later use of m_stepResActive and m_precisionHomeTarget checks
            // for null first.
            node.TryGetParam(ParameterKeys.lStepResActive, out m_stepResActive);

            // Kept as a base parameter so FirmwareVersion2OrHigher can test at read time whether
            // it carries a major version.
            node.TryGetParamBase(ParameterKeys.iMEAS_FIRMWARE_VERSION, out m_fwVersionBase);

            (_, var shaftHomingTargetVM) = paramViewModelFactory.TryCreate(node, ParameterKeys.iHOMING_AT_SHAFT_POS, ParamNameFormatEnum.Long);
            ShaftHomeTarget = shaftHomingTargetVM!;
            (_, var mechanicalPositionVM) = paramViewModelFactory.TryCreate(node, ParameterKeys.iAXIS_SW_POS, ParamNameFormatEnum.Long);
            m_mechanicalPosition = mechanicalPositionVM!;
            (_, var indexCountVM) = paramViewModelFactory.TryCreate(node, ParameterKeys.iMOTOR_CNTS_PER_REV, ParamNameFormatEnum.Long);
            m_indexCount = indexCountVM!;

            node.TryGetParam(ParameterKeys.lPrecisionHomeTarget, out m_precisionHomeTarget);

            // Several field view models wrap the same node parameter, such as lHOMING_WITH_ENCODER
            // or lIn0States; each picks out a different named field within it, so writing one can
            // change the parameter the others read.
            HomingDirection = fieldViewModelFactory.Create(node, ParameterKeys.lHOMING_WITH_ENCODER, "HomingDirection");
            HomingOffsetDirection = fieldViewModelFactory.Create(node, ParameterKeys.lHOMING_WITH_ENCODER, "OffsetMoveInHomeDir");
            HomingType = fieldViewModelFactory.Create(node, ParameterKeys.lHOMING, "HomingType");
            // The A and B home-sensor fields are written together by HomeSensorAOnBOff and
            // HomeSensorBOnAOff so at most one of them is set by those paths.
            m_aIsHomeSensor = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Home Sensor");
            m_bIsHomeSensor = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Home Sensor");
            XpsInputA = fieldViewModelFactory.Create(node, ParameterKeys.lXpsInputStateReport, "Input A");
            XpsInputANot = fieldViewModelFactory.Create(node, ParameterKeys.lXpsInputStateReport, "Not Input A");
            XpsInputB = fieldViewModelFactory.Create(node, ParameterKeys.lXpsInputStateReport, "Input B");
            XpsInputBNot = fieldViewModelFactory.Create(node, ParameterKeys.lXpsInputStateReport, "Not Input B");
            m_xpsOutAtHome = fieldViewModelFactory.Create(node, ParameterKeys.lXpsOutControl, "TerminateHomeMove");
            m_invalidateHoming = fieldViewModelFactory.Create(node, ParameterKeys.lInvalidateHoming, "Homing Invalid");
            (m_precisionHomingAvailable, m_disablePrecisionHoming) = fieldViewModelFactory.TryCreate(node, ParameterKeys.lHOMING_WITH_ENCODER, "DisablePrecisionHoming");
            HomingExtended = fieldViewModelFactory.Create(node, ParameterKeys.lHOMING, "HomingExtended");
            m_isHoming = fieldViewModelFactory.Create(node, ParameterKeys.lDetailedStatus, "Homing");
            // The remaining A and B input-function fields feed InputAWarning and InputBWarning,
            // which flag an input chosen as home sensor while it also has another function.
            m_aIsAttn = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Attention");
            m_aIsEnable = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Enable");
            m_aIsLimit = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Limit Sensor");
            m_aIsNodeStop = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Node Stop");
            m_aIsTimerReset = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Timer Reset");
            m_aIsTrigger = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Trigger");
            m_aIsTrqLim = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input A as Torque Limiter");
            m_bIsAttn = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Attention");
            m_bIsEnable = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Enable");
            m_bIsLimit = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Limit Sensor");
            m_bIsNodeStop = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Node Stop");
            m_bIsTimerReset = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Timer Reset");
            m_bIsTrigger = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Trigger");
            m_bIsTrqLim = fieldViewModelFactory.Create(node, ParameterKeys.lIn0States, "Input B as Torque Limiter");
            m_opMode = fieldViewModelFactory.Create(node, ParameterKeys.lHOMING_WITH_ENCODER, "Mode", friendlyName: "Operating Mode");

            //Distance into the switch
            (_, var distIntoSwitchVM) = paramViewModelFactory.TryCreate(node, ParameterKeys.ATHOME_DIST_INTO_SWITCH, ParamNameFormatEnum.Long);
            DistIntoSwitch = distIntoSwitchVM!;
            // Commands for the view; each wraps one private method below.
            SetShaftHomePositionCommand = new RelayCommand(SetShaftHomePosition);
            EnableShaftHomingCommand = new RelayCommand(TurnOnShaftHoming);
            DisableShaftHomingCommand = new RelayCommand(TurnOffShaftHoming);

            // Linked-value handlers: a homing type change clears input selections and sets the
            // home-move output, and any XPS input change picks which input is the home sensor.
            HomingType.ValueChanged.AddHandler(HomingType_ValueChanged);
            XpsInputA.ValueChanged.AddHandler(XpsInputA_ValueChanged);
            XpsInputANot.ValueChanged.AddHandler(XpsInputANot_ValueChanged);
            XpsInputB.ValueChanged.AddHandler(XpsInputB_ValueChanged);
            XpsInputBNot.ValueChanged.AddHandler(XpsInputBNot_ValueChanged);
            // The disable-precision field drives both the enabled flag and the status text; its
            // write access drives PrecisionHomingAllowed, so the view can lock the control when
            // the field becomes read-only.
            m_disablePrecisionHoming.ValueChanged.AddHandler(UpdatePrecisionHomingEnabled);
            m_disablePrecisionHoming.WriteAccessChanged.AddHandler(UpdatePrecisionHomingAllowed);
            m_disablePrecisionHoming.ValueChanged.AddHandler(UpdatePrecisionString);
            HomingExtended.ValueChanged.AddHandler(UpdatePrecisionHomingEnabled);
            HomingExtended.ValueChanged.AddHandler(UpdatePrecisionHomingAllowed);


            // Enabled depends on both the access level and the homing status, so both sources
            // raise the same notification.
            m_isHoming.ValueChanged.AddHandler(UpdateEnabledState);
            m_invalidateHoming.ValueChanged.AddHandler(UpdatePrecisionHomingCalibrated);
            m_invalidateHoming.ValueChanged.AddHandler(UpdatePrecisionString);
            if (m_precisionHomeTarget != null)
            {
                m_precisionHomeTarget.ValueChanged.AddHandler(UpdatePrecisionHomingCalibrated);
                m_precisionHomeTarget.ValueChanged.AddHandler(UpdatePrecisionString);
            }

            // The shaft warning is only wired for firmware major version 2 or higher, matching
            // UseShaftWarning, which is always false otherwise; Dispose repeats this test to
            // remove the same handlers.
            if (FirmwareVersion2OrHigher)
            {
                HomingExtended.ValueChanged.AddHandler(UpdateUseShaftWarning);
                m_indexCount.ValueChanged.AddHandler(UpdateUseShaftWarning);
                ShaftHomeTarget.ValueChanged.AddHandler(UpdateUseShaftWarning);
            }

            HomingExtended.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);
            HomingExtended.ValueChanged.AddHandler(UpdatePrecisionString);
            m_indexCount.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);
            ShaftHomeTarget.ValueChanged.AddHandler(UpdateSetHomeShaftWarning);

            // OffsetWarning depends on offset, homing type, step resolution and extended homing,
            // so each raises the notification.
            HomingOffset.ValueChanged.AddHandler(UpdateOffsetWarning);
            HomingType.ValueChanged.AddHandler(UpdateOffsetWarning);
            if (m_stepResActive != null) m_stepResActive.ValueChanged.AddHandler(UpdateOffsetWarning);
            HomingExtended.ValueChanged.AddHandler(UpdateOffsetWarning);

            HomingType.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsHomeSensor.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsAttn.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsEnable.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsLimit.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsNodeStop.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsTimerReset.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsTrigger.ValueChanged.AddHandler(UpdateInputAWarning);
            m_aIsTrqLim.ValueChanged.AddHandler(UpdateInputAWarning);

            HomingType.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsHomeSensor.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsAttn.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsEnable.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsLimit.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsNodeStop.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsTimerReset.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsTrigger.ValueChanged.AddHandler(UpdateInputBWarning);
            m_bIsTrqLim.ValueChanged.AddHandler(UpdateInputBWarning);

            m_opMode.ValueChanged.AddHandler(UpdateOpMode);
            // Seeds the shaft-angle flag from the node's current extended homing state so
            // TurnOffShaftHoming restores the output even when shaft homing was on before this
            // view model existed.
            m_fromShaftAngle = HomingExtended.ValueBool;
            // Must be set before StyleSetup, which reads m_styleSelector.CurrentStyle.
            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
            StyleSetup();
            // Called directly so PrecisionHomingString is set before the constructor ends, which
            // the MemberNotNull attribute on UpdatePrecisionString relies on; UpdateOpMode is also
            // run once so its forced homing type applies from the start.
            UpdatePrecisionString(new object(), EventArgs.Empty);
            UpdateOpMode(new object(), EventArgs.Empty);
        }

        private void StyleSelector_StyleChanged(object? sender, EventArgs e)
        {
            StyleSetup();
        }

        /// <summary>
        /// Turning hard-stop homing on clears all four XPS input selections, since a hard-stop home
        /// uses no sensor input. The terminate-home-move output is always set to the inverse of the
        /// homing type: off for hard stop, on otherwise.
        /// </summary>
        private void HomingType_ValueChanged(object? sender, EventArgs e)
        {
            if (HomingType.ValueBool )
            {
                DeselectHomingInputs();
            }
            m_xpsOutAtHome.ValueBool = !HomingType.ValueBool;
        }

        /// <summary>
        /// Clears A, Not A, B and Not B. Writing these fields can in turn reach the XPS input
        /// handlers below, which reassign the home-sensor fields.
        /// </summary>
        private void DeselectHomingInputs()
        {
            XpsInputA.ValueBool = false;
            XpsInputANot.ValueBool = false;
            XpsInputB.ValueBool = false;
            XpsInputBNot.ValueBool = false;
        }
        

        /// <summary>
        /// True only when the user's access level is at least Normal and the drive is not currently
        /// homing, so the view can lock the homing controls during a home move.
        /// </summary>
        public bool Enabled => m_nodeAccessLevel.Current >= AccessLevels.Normal && !m_isHoming.ValueBool;

        /// <summary>
        /// Each mode flag compares the operating mode field with one OperatingModes value, so at
        /// most one of the three is true.
        /// </summary>
        public bool SoftwareControlMode => m_opMode.ValueUInt == (uint)OperatingModes.SoftwareControl;
        
        public bool InStepAndDirMode => m_opMode.ValueUInt == (uint)OperatingModes.StepAndDirection;

        public bool InQuadMode => m_opMode.ValueUInt == (uint)OperatingModes.QuadratureBInput;

        /// <summary>
        /// Raises all three mode flags, then enforces a rule: outside software control mode, if
        /// neither hard-stop nor extended homing is on, homing type is forced to hard stop. For
        /// example, switching to step and direction with sensor homing selected and shaft homing
        /// off sets HomingType to true.
        /// </summary>
        private void UpdateOpMode(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SoftwareControlMode));
            OnPropertyChanged(nameof(InStepAndDirMode));
            OnPropertyChanged(nameof(InQuadMode));

            if (!SoftwareControlMode && !HomingType.ValueBool && !HomingExtended.ValueBool)
            {
                HomingType.ValueBool = true;
            }
        }
        public IParameterVM HomingVelocity { get; }
        public IParameterVM HomingAcceleration { get; }
        public IParameterVM HomingTorque { get; }
        public IParameterVM HomingOffset { get; }
        /// <summary>
        /// Shaft Home Target
        /// </summary>
        public IParameterVM ShaftHomeTarget { get; }

        public Field.IFieldVM HomingDirection { get; }
        public Field.IFieldVM HomingOffsetDirection { get; }

        /// <summary>
        /// true if homing to hard stop
        /// </summary>
        public Field.IFieldVM HomingType { get; }
        public Field.IFieldVM XpsInputA { get; }
        public Field.IFieldVM XpsInputANot { get; }
        /// <summary>
        /// Distance into the switch
        /// </summary>
        public IParameterVM DistIntoSwitch { get; }

        private void UpdateInputAWarning(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(InputAWarning));
        }
        
        /// <summary>
        /// Worked case: with sensor homing, A chosen as home sensor and A also set as Limit Sensor,
        /// this is true; choosing hard stop or clearing every other A function makes it false.
        /// </summary>
        public bool InputAWarning => !HomingType.ValueBool && m_aIsHomeSensor.ValueBool && (m_aIsAttn.ValueBool || m_aIsEnable.ValueBool || m_aIsLimit.ValueBool || m_aIsNodeStop.ValueBool || m_aIsTimerReset.ValueBool || m_aIsTrigger.ValueBool || m_aIsTrqLim.ValueBool);

        public Field.IFieldVM XpsInputB { get; }
        public Field.IFieldVM XpsInputBNot { get; }
        private void UpdateInputBWarning(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(InputBWarning));
        }

        public bool InputBWarning => !HomingType.ValueBool && m_bIsHomeSensor.ValueBool && (m_bIsAttn.ValueBool || m_bIsEnable.ValueBool || m_bIsLimit.ValueBool || m_bIsNodeStop.ValueBool || m_bIsTimerReset.ValueBool || m_bIsTrigger.ValueBool || m_bIsTrqLim.ValueBool);

        /// <summary>
        /// Always one of "Calibrated", "Pending" or "Off", set only by UpdatePrecisionString.
        /// </summary>
        public string PrecisionHomingString { get; set; }
        public Field.IFieldVM HomingExtended { get; }
        public IRelayCommand SetShaftHomePositionCommand { get; }
        public IRelayCommand EnableShaftHomingCommand { get; }
        public IRelayCommand DisableShaftHomingCommand { get; }

        /// <summary>
        /// Reads the stored precision home target: a missing parameter, missing field or negative
        /// value gives false, zero also gives false, and a positive value gives true only while the
        /// homing-invalid flag is clear. For example, 1200 with the flag clear gives true; 1200
        /// with the flag set gives false.
        /// </summary>
        public bool PrecisionHomingCalibrated
        {
            get
            {
                if (m_precisionHomeTarget is null || m_invalidateHoming is null || m_precisionHomeTarget.Value < 0)
                    return false;

                // Must be greater than 0 for it to be calibrated and the homing has to valid
                return m_precisionHomeTarget.Value > 0 && !m_invalidateHoming.ValueBool;
            }
        }

        /// <summary>
        /// Applies the decimal places for the current unit display style to the velocity and
        /// acceleration view models, by looking the style up in the UnitFormatting tables; rerun
        /// whenever the selector reports a style change.
        /// </summary>
        private void StyleSetup()
        {
            StyleEnum style = m_styleSelector.CurrentStyle;
            HomingAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
            HomingVelocity.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
        }

        private void UpdatePrecisionHomingCalibrated(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(PrecisionHomingCalibrated));
        }

        /// <summary>
        /// A change to either A or Not A, whichever way it goes, makes A the home sensor and clears
        /// B; the B handlers do the reverse.
        /// </summary>
        private void XpsInputA_ValueChanged(object? sender, EventArgs e)
        {
            HomeSensorAOnBOff();
        }

        private void XpsInputANot_ValueChanged(object? sender, EventArgs e)
        {
            HomeSensorAOnBOff();
        }

        private void XpsInputB_ValueChanged(object? sender, EventArgs e)
        {
            HomeSensorBOnAOff();
        }

        private void XpsInputBNot_ValueChanged(object? sender, EventArgs e)
        {
            HomeSensorBOnAOff();
        }

        private void UpdatePrecisionHomingEnabled(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(PrecisionHomingEnabled));
        }

        private void UpdatePrecisionHomingAllowed(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(PrecisionHomingAllowed));
        }

        /// <summary>
        /// Derives the status text in order: precision homing off gives "Off", else a calibrated
        /// target gives "Calibrated", else "Pending". For example, precision enabled with a target
        /// of 0 gives "Pending".
        /// </summary>
        [MemberNotNull(nameof(PrecisionHomingString))]
        private void UpdatePrecisionString(object sender, EventArgs eventArgs)
        {
            if (PrecisionHomingEnabled)
            {
                if (PrecisionHomingCalibrated)
                    PrecisionHomingString = "Calibrated";
                else
                    PrecisionHomingString = "Pending";
            }
            else
                PrecisionHomingString = "Off";

            OnPropertyChanged(nameof(PrecisionHomingString));
        }


        private void UpdateEnabledState(object? s, EventArgs e)
        {
            OnPropertyChanged(nameof(Enabled));
        }

        private void UpdateUseShaftWarning(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(UseShaftWarning));
        }

        /// <summary>
        /// Warns, on firmware 2 or higher with extended homing on, when the shaft home target is
        /// not a number or is negative, such as the "-1" that SetShaftHomePosition writes when the
        /// index count is too small.
        /// </summary>
        public bool UseShaftWarning => FirmwareVersion2OrHigher && HomingExtended.ValueBool && (!double.TryParse(ShaftHomeTarget.Value, out double result) || result < 0);

        /// <summary>
        /// Both properties read extended homing, the index count and the shaft target, so they are
        /// raised together.
        /// </summary>
        private void UpdateSetHomeShaftWarning(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SetHomeShaftWarning));
            OnPropertyChanged(nameof(SetHomeAngleEnabled));
        }

        /// <summary>
        /// With extended homing on, warns when the index count is at most 1. A count of "N/A" fails
        /// to parse, leaves result at 0 and so also warns; a count of 4000 does not. Any other text
        /// that fails to parse gives false.
        /// </summary>
        public bool SetHomeShaftWarning
        {
            get
            {
                if (HomingExtended.ValueBool)
                {
                    if (double.TryParse(m_indexCount.Value, out var result) ||
                        m_indexCount.Value.Equals("N/A", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return result <= 1;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Setting the home angle needs extended homing on, a writable shaft target and an index
        /// count that parses above 1; for example, a count of 1 or "N/A" keeps it disabled.
        /// </summary>
        public bool SetHomeAngleEnabled => HomingExtended.ValueBool && ShaftHomeTarget.CanModify && double.TryParse(m_indexCount.Value, out var result) && result > 1;

        private void UpdateOffsetWarning(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(OffsetWarning));
        }

        /// <summary>
        /// With hard-stop homing, no extended homing and firmware below version 2, warns when the
        /// offset is under a quarter of the active step resolution. For example, a resolution of
        /// 800 gives a limit of 200, so an offset of 150 warns and 250 does not. A missing step
        /// resolution or an offset that is not a number gives false.
        /// </summary>
        public bool OffsetWarning =>
            HomingType.ValueBool &&
            double.TryParse(HomingOffset.Value, out var result) &&
            m_stepResActive != null &&
            result < m_stepResActive.Value/4 &&
            !HomingExtended.ValueBool &&
            !FirmwareVersion2OrHigher;
        

        /// <summary>
        /// Sets the terminate-home-move output the same way HomingType_ValueChanged does, then
        /// makes A the only home sensor.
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
        /// Copies the current mechanical shaft position into the shaft home target when the index
        /// count parses as an integer above 1; otherwise writes "-1". For example, a count of 4000
        /// copies the position, while 1 or "N/A" writes "-1".
        /// </summary>
        private void SetShaftHomePosition()
        {
            if (int.TryParse(m_indexCount.Value, out var result) && result > 1)
            {
                ShaftHomeTarget.Value = m_mechanicalPosition.Value;
            }
            else
            {
                ShaftHomeTarget.Value = "-1";
            }
        }

        /// <summary>
        /// Clears the terminate-home-move output and all XPS input selections, and records that
        /// shaft homing was turned on so TurnOffShaftHoming knows to restore the output.
        /// </summary>
        private void TurnOnShaftHoming()
        {
            m_xpsOutAtHome.ValueBool = false;
            m_fromShaftAngle = true;
            DeselectHomingInputs();
        }

        /// <summary>
        /// Adjusts the offset direction first, restores the terminate-home-move output only if
        /// shaft homing had been on and hard-stop homing is off, then clears extended homing. The
        /// output is restored once, because the flag is reset when it is used.
        /// </summary>
        private void TurnOffShaftHoming()
        {
            UpdateOffsetDirection();
            if (m_fromShaftAngle && !HomingType.ValueBool)
            {
                m_xpsOutAtHome.ValueBool = true;
                m_fromShaftAngle = false;
            }
            HomingExtended.ValueBool = false;
        }

        /// <summary>
        /// Keeps the offset-in-home-direction flag consistent with hard-stop homing across toggles.
        /// With hard stop on and the flag set, it clears the flag and remembers doing so; once hard
        /// stop is off, it sets the flag back and forgets. If the flag was already clear under hard
        /// stop, nothing is restored later.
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

        /// <summary>
        /// Reads as on only when the field was created, is not disabled and extended homing is off.
        /// The setter writes the inverted disable field only when it disagrees with the request:
        /// asking for true while disabled writes false to it, and asking for true while already
        /// enabled writes nothing.
        /// </summary>
        public bool PrecisionHomingEnabled
        {
            get => m_precisionHomingAvailable && !m_disablePrecisionHoming.ValueBool && !HomingExtended.ValueBool;
            set
            {
                if (value == m_disablePrecisionHoming.ValueBool)
                {
                    m_disablePrecisionHoming.ValueBool = !value;
                    OnPropertyChanged(nameof(PrecisionHomingEnabled));
                }
            }
        }

        /// <summary>
        /// Allowed when the disable-precision field is writable and extended homing is off;
        /// extended homing blocks precision homing both here and in PrecisionHomingEnabled.
        /// </summary>
        public bool PrecisionHomingAllowed => m_disablePrecisionHoming.CanModify && !HomingExtended.ValueBool;

        /// <summary>
        /// Reads the major version at each call when the stored base parameter is a firmware
        /// version parameter; a missing or other parameter counts as below version 2.
        /// </summary>
        public bool FirmwareVersion2OrHigher
        {
            get
            {
                if (m_fwVersionBase is IFirmwareVersionParam fwVersParam)
                    return fwVersParam.Major >= 2;
                return false;
            }
        }
        
        /// <summary>
        ///     Disposes resources used by this class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Runs the teardown once; the managed part removes the handlers the constructor added,
            // in matching groups, then disposes the view models built here and the three commands.
            if (!IsDisposed)
            {
                // Call base class implementation.
                base.Dispose(disposing);
                if (disposing)
                {
                    HomingType.ValueChanged.RemoveHandler(HomingType_ValueChanged);
                    XpsInputA.ValueChanged.RemoveHandler(XpsInputA_ValueChanged);
                    XpsInputANot.ValueChanged.RemoveHandler(XpsInputANot_ValueChanged);
                    XpsInputB.ValueChanged.RemoveHandler(XpsInputB_ValueChanged);
                    XpsInputBNot.ValueChanged.RemoveHandler(XpsInputBNot_ValueChanged);

                    m_disablePrecisionHoming.ValueChanged.RemoveHandler(UpdatePrecisionHomingEnabled);
                    m_disablePrecisionHoming.WriteAccessChanged.RemoveHandler(UpdatePrecisionHomingAllowed);
                    m_disablePrecisionHoming.ValueChanged.RemoveHandler(UpdatePrecisionString);
                    HomingExtended.ValueChanged.RemoveHandler(UpdatePrecisionHomingEnabled);
                    HomingExtended.ValueChanged.RemoveHandler(UpdatePrecisionHomingAllowed);

                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(UpdateEnabledState);
                    if (m_precisionHomeTarget != null)
                    {
                        m_precisionHomeTarget.ValueChanged.RemoveHandler(UpdatePrecisionHomingCalibrated);
                        m_precisionHomeTarget.ValueChanged.RemoveHandler(UpdatePrecisionString);
                    }

                    m_isHoming.ValueChanged.RemoveHandler(UpdateEnabledState);
                    m_invalidateHoming.ValueChanged.RemoveHandler(UpdatePrecisionHomingCalibrated);
                    m_invalidateHoming.ValueChanged.RemoveHandler(UpdatePrecisionString);

                    // Uses the same firmware test as the constructor, so the shaft-warning
                    // handlers registered there are removed here.
                    if (FirmwareVersion2OrHigher)
                    {
                        HomingExtended.ValueChanged.RemoveHandler(UpdateUseShaftWarning);
                        m_indexCount.ValueChanged.RemoveHandler(UpdateUseShaftWarning);
                        ShaftHomeTarget.ValueChanged.RemoveHandler(UpdateUseShaftWarning);
                    }
                    HomingExtended.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);
                    HomingExtended.ValueChanged.RemoveHandler(UpdatePrecisionString);
                    m_indexCount.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);
                    ShaftHomeTarget.ValueChanged.RemoveHandler(UpdateSetHomeShaftWarning);

                    HomingOffset.ValueChanged.RemoveHandler(UpdateOffsetWarning);
                    HomingType.ValueChanged.RemoveHandler(UpdateOffsetWarning);
                    if (m_stepResActive != null) m_stepResActive.ValueChanged.RemoveHandler(UpdateOffsetWarning);
                    HomingExtended.ValueChanged.RemoveHandler(UpdateOffsetWarning);

                    HomingType.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsHomeSensor.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsAttn.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsEnable.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsLimit.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsNodeStop.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsTimerReset.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsTrigger.ValueChanged.RemoveHandler(UpdateInputAWarning);
                    m_aIsTrqLim.ValueChanged.RemoveHandler(UpdateInputAWarning);

                    HomingType.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsHomeSensor.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsAttn.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsEnable.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsLimit.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsNodeStop.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsTimerReset.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsTrigger.ValueChanged.RemoveHandler(UpdateInputBWarning);
                    m_bIsTrqLim.ValueChanged.RemoveHandler(UpdateInputBWarning);

                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);
                    m_opMode.ValueChanged.RemoveHandler(UpdateOpMode);
                    // Only view models created by this class are disposed here; the raw model
                    // parameters m_precisionHomeTarget, m_stepResActive and m_fwVersionBase come
                    // from the node and are left alone.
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
                    XpsInputB.Dispose();
                    XpsInputBNot.Dispose();
                    m_isHoming.Dispose();
                    m_opMode.Dispose();
                    HomingExtended.Dispose();
                    ((IDisposable)SetShaftHomePositionCommand).Dispose();
                    ((IDisposable)EnableShaftHomingCommand).Dispose();
                    ((IDisposable)DisableShaftHomingCommand).Dispose();
                }
            }
        }

        private readonly Field.IFieldVM m_xpsOutAtHome;
        private readonly Field.IFieldVM m_aIsHomeSensor;
        private readonly Field.IFieldVM m_bIsHomeSensor;
        /// <summary>
        /// Success flag from creating the disable-precision field; when false,
        /// PrecisionHomingEnabled always reads false.
        /// </summary>
        private readonly bool m_precisionHomingAvailable;
        private readonly IParameter<int>? m_precisionHomeTarget;
        private readonly IParameterBase? m_fwVersionBase;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly IParameter<int>? m_stepResActive;
        private readonly Field.IFieldVM m_aIsAttn;
        private readonly Field.IFieldVM m_aIsEnable;
        private readonly Field.IFieldVM m_aIsLimit;
        private readonly Field.IFieldVM m_aIsNodeStop;
        private readonly Field.IFieldVM m_aIsTimerReset;
        private readonly Field.IFieldVM m_aIsTrigger;
        private readonly Field.IFieldVM m_aIsTrqLim;
        private readonly Field.IFieldVM m_bIsAttn;
        private readonly Field.IFieldVM m_bIsEnable;
        private readonly Field.IFieldVM m_bIsLimit;
        private readonly Field.IFieldVM m_bIsNodeStop;
        private readonly Field.IFieldVM m_bIsTimerReset;
        private readonly Field.IFieldVM m_bIsTrigger;
        private readonly Field.IFieldVM m_bIsTrqLim;
        private readonly Field.IFieldVM m_disablePrecisionHoming;
        private readonly Field.IFieldVM m_invalidateHoming;
        private readonly Field.IFieldVM m_isHoming;
        private readonly Field.IFieldVM m_opMode;
        /// <summary>
        /// Set when UpdateOffsetDirection cleared the offset-in-home-direction flag because of
        /// hard-stop homing, so it can set that flag again when hard stop is turned off.
        /// </summary>
        private bool m_setByHardStop;
        /// <summary>
        /// True while shaft homing was turned on through the command or was already on at
        /// construction; TurnOffShaftHoming reads and resets it to decide whether to turn the
        /// terminate-home-move output back on.
        /// </summary>
        private bool m_fromShaftAngle;
        private readonly IUnitDisplayStyleSelector m_styleSelector;
        /// <summary>
        /// Current mechanical shaft position, read only by SetShaftHomePosition as the value to
        /// store as the shaft home target.
        /// </summary>
        private readonly IParameterVM m_mechanicalPosition;
        /// <summary>
        /// Motor counts per revolution as text; parsed as a double for the warnings and as an
        /// integer in SetShaftHomePosition, with "N/A" handled only by SetHomeShaftWarning.
        /// </summary>
        private readonly IParameterVM m_indexCount;
    }
}
