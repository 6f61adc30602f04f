/*
 * Runs EtherCAT homing for one node from the UI. The constructor fetches the homing objects, the
 * switch-source fields and the motor-state fields from the node, and fails if any required
 * parameter is missing. It then subscribes to their change events so that the derived flags
 * HomingValid, AtHomeTarget, HomingError, VelocityCommanded and InShaftAngle raise
 * property-changed notices. Five relay commands start or cancel homing, move to the homing offset,
 * simulate reaching the home target, or make the current position home. Starting homing saves the
 * active operating mode and switches to homing mode; a watcher on HomingActive writes the saved
 * mode back when homing ends without error. Dispose removes the handlers the constructor added and
 * disposes the field view models and commands.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Extensions;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Cleanup goes through the Dispose(bool) override below. The node's parameter events hold
    /// delegates to this instance's handlers, so the instance must be disposed to detach from them.
    /// </summary>
    public class EcHomingActionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INode m_node;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly ILogger<EcHomingActionsVM> m_logger = LoggerFactorySingleton.Instance.CreateLogger<EcHomingActionsVM>();

        /// <summary>
        /// These are filled from the required-parameter block in the constructor, and construction
        /// throws if any of them is missing.
        /// </summary>
        private readonly IEcParameter<double> m_homingMethod;
        private readonly IEcParameter<double> m_homingOffset;
        private readonly IParamField m_homeBit;
        private readonly IParamField m_halt;
        private readonly IBitFieldParam m_controlword;
        private readonly IParameter<uint> m_opMode;
        private readonly IEcParameter<double> m_statusWord;

        /// <summary>
        /// These are view models for the home and limit switch source selections and their
        /// inversion flags. HomingValid treats a source value of zero as no switch assigned.
        /// </summary>
        private readonly IFieldVM m_negLimSwitch;
        private readonly IFieldVM m_negLimSwitchInverted;
        private readonly IFieldVM m_posLimSwitch;
        private readonly IFieldVM m_posLimSwitchInverted;
        private readonly IFieldVM m_homeSwitch;

        /// <summary>
        /// These are the raw and inverted states of inputs A and B. AtHomeTarget chooses among them
        /// by switch source and polarity.
        /// </summary>
        private readonly IFieldVM m_inA;
        private readonly IFieldVM m_inB;
        private readonly IFieldVM m_invInA;
        private readonly IFieldVM m_invInB;

        /// <summary>
        /// This is optional: its lookup result is ignored, so it stays null when the node lacks the
        /// home-target parameter. HomingValid uses null to reject the in-shaft-angle methods, and
        /// every other use is null-guarded.
        /// </summary>
        private readonly IParameter<int> m_shaftHomeTarget;
        private readonly IFieldVM m_simulateHomeTarget;

        /// <summary>
        /// These are node commands obtained through the command shepherd and may be null. The
        /// command methods test them for null before use, and Dispose uses null-conditional calls.
        /// </summary>
        private readonly IRelayCommand m_setAsHome;
        private readonly IRelayCommand<double> m_addToPosition;
        private readonly IRelayCommand<int> m_absolutePosition;

        /// <summary>
        /// The velocity command is required, while the velocity and acceleration limits are
        /// optional lookups. GoToHomePosition returns early when either limit is null.
        /// </summary>
        private readonly IParameter<double> m_velCmd;
        private readonly IEcParameter<double> m_homingVel;
        private readonly IEcParameter<double> m_homingAccel;
        private readonly IParameter<double> m_velLimit;
        private readonly IParameter<double> m_accelLimit;

        /// <summary>
        /// This is the operating mode to return to after homing. It is captured at construction and
        /// again each time StartHoming runs, and HomingFinished writes it back.
        /// </summary>
        private EcOperatingModes m_ogOpMode;

        /// <summary>
        /// Binds to the application's active node and the shared factory. It throws just like the
        /// main constructor when the active node is not EtherCAT.
        /// </summary>
        public EcHomingActionsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
            // Required for use in the designer
        }

        /// <summary>
        /// Throws ArgumentNullException both when node is null and when its platform is not
        /// EtherCAT, because the null-conditional comparison is unequal in either case.
        /// </summary>
        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter", Justification = "Using the interface would only reduce the accuracy of the exception message")]
        public EcHomingActionsVM(INode? node, IFieldVMFactory fieldViewModelFactory)
        {
            if (node?.HardwarePlatform != sFoundation.Nodes.EtherCAT)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = node;
            m_nodeAccessLevel = m_node.NodeAccessLevel;
            // Access-level changes only re-raise HasFullAccess, which gates StartHoming and
            // CancelHoming.
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            # region Required Parameters
            // The lookups short-circuit, so the first one that fails aborts with a generic
            // exception and the later ones are never queried.
            if (!node.TryGetParam<double>(0x6098u, 0u, out var homingMethod) ||
                !node.TryGetParam<double>(0x607Cu, 0u, out var homingOffset) ||
                !node.TryGetParam<double>(0x6099u, 2u, out var homingVel) ||
                !node.TryGetParam<double>(0x609Au, 0u, out var homingAccel) ||
                !node.TryGetParam<double>(0x6041u, 0u, out var statusWord) ||
                !node.TryGetField(sFndCLIWrapper.ParameterKeys.MN_OP_EC_MODE_SPECIFIC, "operating mode specific bit 4", out var homeBit) ||
                !node.TryGetField(sFndCLIWrapper.ParameterKeys.MN_OP_EC_MODE_SPECIFIC, "halt", out var halt) ||
                !node.TryGetParam<uint>(sFndCLIWrapper.ParameterKeys.MN_OP_EC_ACTIVE_OPERATING_MODE, out var opMode) ||
                !node.TryGetParam<double>(sFndCLIWrapper.ParameterKeys.PID_CMD_VELOCITY, out var velCmd) ||
                !node.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.MN_OP_EC_MODE_SPECIFIC, out var controlword))
            {
                throw new Exception("Required parameters are not present");
            }
            m_homingMethod = homingMethod;
            m_homingOffset = homingOffset;
            m_homingVel = homingVel;
            m_homingAccel = homingAccel;
            m_homeBit = homeBit;
            m_halt = halt;
            m_controlword = controlword;
            m_opMode = opMode;
            m_velCmd = velCmd;
            m_statusWord = statusWord;
            // This is only an initial value; StartHoming overwrites it before it changes the mode.
            m_ogOpMode = (EcOperatingModes)m_opMode.Value;
            # endregion

            # region Home Switch Selections
            // The factory wraps each named sub-field of the EtherCAT comm config in its own view
            // model.
            m_homeSwitch = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_COMM_CFG, "HomeSwitchSrc");
            m_negLimSwitch = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_COMM_CFG, "NegLimSwitchSrc");
            m_negLimSwitchInverted = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_COMM_CFG, "NegLimSwitchSrcIsInverted");
            m_posLimSwitch = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_COMM_CFG, "PosLimSwitchSrc");
            m_posLimSwitchInverted = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_COMM_CFG, "PosLimSwitchSrcIsInverted");
            # endregion

            # region Position Dependent Homing Parameters
            m_inA = fieldViewModelFactory.Create(m_node, ParameterKeys.MN_OP_MMCFG, "InA");
            m_inB = fieldViewModelFactory.Create(m_node, ParameterKeys.MN_OP_MMCFG, "InB");

            m_invInA = fieldViewModelFactory.Create(m_node, ParameterKeys.MN_OP_MMCFG, "InvInA");
            m_invInB = fieldViewModelFactory.Create(m_node, ParameterKeys.MN_OP_MMCFG, "InvInB");
            m_simulateHomeTarget = fieldViewModelFactory.Create(m_node, ParameterKeys.MN_OP_EC_STATUS, "Simulate Home Target");
            // The result is ignored, so m_shaftHomeTarget stays null when this parameter is
            // absent.
            m_node.TryGetParam<int>(ParameterKeys.MN_OP_EC_HOME_TARGET_POSITION, out m_shaftHomeTarget);

            // These two lookups also ignore their results; GoToHomePosition checks both fields for
            // null.
            node.TryGetParam<double>(ParameterKeys.PID_VELOCITY_LIMIT, out m_velLimit);
            node.TryGetParam<double>(ParameterKeys.PID_ACCEL_LIMIT, out m_accelLimit);
            # endregion

            
            # region Motor State View Model
            // Motor and Position states
            MotorDisabled = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMCFG, "Disabled");
            // These state fields are exposed only for binding and are disposed with this view
            // model.
            MotorEStopped = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMSUPPORT, "EStopped");
            MoveBufAvail = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMCFG, "MoveBufAvail");
            MoveCmdComplete = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMCFG, "MoveCmdComplete");

            
            // Homing State
            HomingComplete = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_EC_STATUS, "Homing Complete");
            WasHomed = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMCFG, "WasHomed");
            // HomingActive also serves as the guard for StartHoming and CancelHoming and as the
            // trigger watched by HomingFinished.
            HomingActive = fieldViewModelFactory.Create(node, ParameterKeys.MN_OP_MMCFG, "Homing");
            
            #endregion

            # region Valid homing conditions event

            m_velCmd.ValueChanged.AddHandler(UpdateVelCmd);

            // HomingValid reads the method and the three source selections, so a change in any of
            // them re-raises it. The inversion flags are not hooked here because HomingValid never
            // reads them.
            m_homingMethod.ValueChanged.AddHandler(UpdateHomingValid);
            m_homeSwitch.ValueChanged.AddHandler(UpdateHomingValid);
            m_negLimSwitch.ValueChanged.AddHandler(UpdateHomingValid);
            m_posLimSwitch.ValueChanged.AddHandler(UpdateHomingValid);
            
            // Null-guarded because the home-target parameter is optional.
            m_shaftHomeTarget?.ValueChanged.AddHandler(UpdateHomingValid);

            // AtHomeTarget also depends on the inversion flags and on the live input states, so
            // all of these re-raise it.
            m_homingMethod.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_homeSwitch.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_posLimSwitch.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_posLimSwitchInverted.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_negLimSwitch.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_negLimSwitchInverted.ValueChanged.AddHandler(UpdateAtHomeTarget);
            
            m_inA.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_inB.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_invInA.ValueChanged.AddHandler(UpdateAtHomeTarget);
            m_invInB.ValueChanged.AddHandler(UpdateAtHomeTarget);

            // HomingError combines the status word and the active mode, so either one changing
            // re-raises it.
            m_statusWord.ValueChanged.AddHandler(UpdateHomingError);
            m_opMode.ValueChanged.AddHandler(UpdateHomingError);

            m_homingMethod.ValueChanged.AddHandler(UpdateHomingMethod);
            # endregion

            // Each command is built from its action alone. Each method checks its own
            // preconditions and returns without effect when they are unmet.
            StartHomingCommand = new RelayCommand(StartHoming);
            GoToHomeCommand = new RelayCommand(GoToHomePosition);
            SimulateHomeCommand = new RelayCommand(SimulateHome);
            SetThisAsHomeCommand = new RelayCommand(SetThisAsHome);
            CancelHomingCommand = new RelayCommand(CancelHoming);

            // These commands come from TryGet calls and may be null, which is what the null checks
            // in the command methods and in Dispose allow for.
            m_setAsHome = node.CommandShepherd.TryGetCommandAsRelay(CommandKeysEnum.SHAFT_EC_MODE_HOME_SET_POINT);
            m_addToPosition = node.CommandShepherd.TryGetCommandAsRelay<double>(CommandKeysEnum.MOVE_ADD_TO_POSITION);
            m_absolutePosition = node.CommandShepherd.TryGetCommandAsRelay<int>(CommandKeysEnum.MOVE_TO_ABSOLUTE_POSITION);
        }

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }
        
        /// <summary>
        /// This is a lifted comparison: when the access-level object is null the result is false
        /// rather than an exception.
        /// </summary>
        public bool HasFullAccess =>
            m_nodeAccessLevel?.Current >= AccessLevelType.FullAccess;

        #region Homing Dependant States

        private void UpdateHomingValid(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Casts the homing-method value to the enum. Switch-based methods are valid only when a
        /// source is selected (nonzero), and in-shaft methods only when the home-target parameter
        /// exists. Hard-stop and current-position methods are always valid. Example: NegLimitSwitch
        /// with NegLimSwitchSrc at 0 gives false, and any value outside the listed cases also gives
        /// false.
        /// </summary>
        public bool HomingValid
        {
            get
            {
                var homingMethod = (SupportedEcHomingMethods)m_homingMethod.Value;
                switch (homingMethod)
                {
                    case SupportedEcHomingMethods.NegHardStop:
                    case SupportedEcHomingMethods.PosHardStop:
                        return true;
                    case SupportedEcHomingMethods.NegLimitSwitch:
                        return m_negLimSwitch.ValueUInt != 0;
                    case SupportedEcHomingMethods.PosLimitSwitch:
                        return m_posLimSwitch.ValueUInt != 0;
                    case SupportedEcHomingMethods.NegHighHomeSensor:
                    case SupportedEcHomingMethods.NegLowHomeSensor:
                    case SupportedEcHomingMethods.PosLowHomeSensor:
                    case SupportedEcHomingMethods.PosHighHomeSensor:
                        return m_homeSwitch.ValueUInt != 0;
                    case SupportedEcHomingMethods.InShaftAngleHighHomeSensor:
                    case SupportedEcHomingMethods.InShaftAngleLowHomeSensor:
                        return m_shaftHomeTarget != null;
                    case SupportedEcHomingMethods.CurrentPosition:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private void UpdateAtHomeTarget(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(AtHomeTarget));
        }

        /// <summary>
        /// Reports whether the input used by the current method is at its active level. High-sensor
        /// methods read the raw input and low-sensor methods read the inverted input, while
        /// limit-switch methods choose by the switch's inversion flag.
        /// </summary>
        public bool AtHomeTarget
        {
            get
            {
                var homingMethod = (SupportedEcHomingMethods)m_homingMethod.Value;
                switch (homingMethod)
                {
                    case SupportedEcHomingMethods.NegHighHomeSensor:
                    case SupportedEcHomingMethods.PosHighHomeSensor:
                        // Only InputA and InputB are handled; any other source breaks out and
                        // reaches the final false.
                        switch ((InputMapRegSrcEnum)m_homeSwitch.ValueUInt)
                        {
                            case InputMapRegSrcEnum.InputA:
                                return m_inA.ValueBool;
                            case InputMapRegSrcEnum.InputB:
                                return m_inB.ValueBool;
                        }
                        break;
                    case SupportedEcHomingMethods.NegLowHomeSensor:
                    case SupportedEcHomingMethods.PosLowHomeSensor:
                        switch ((InputMapRegSrcEnum)m_homeSwitch.ValueUInt)
                        {
                            case InputMapRegSrcEnum.InputA:
                                return m_invInA.ValueBool;
                            case InputMapRegSrcEnum.InputB:
                                return m_invInB.ValueBool;
                        }
                        break;
                    // Example: PosLimitSwitch on InputB with PosLimSwitchSrcIsInverted set returns
                    // InvInB, and with the flag clear it returns InB.
                    case SupportedEcHomingMethods.PosLimitSwitch:
                        switch ((InputMapRegSrcEnum)m_posLimSwitch.ValueUInt)
                        {
                            case InputMapRegSrcEnum.InputA:
                                if (m_posLimSwitchInverted.ValueBool)
                                {
                                    return m_invInA.ValueBool;

                                }
                                return m_inA.ValueBool;
                            case InputMapRegSrcEnum.InputB:
                                if (m_posLimSwitchInverted.ValueBool)
                                {
                                    return m_invInB.ValueBool;
                                }
                                return m_inB.ValueBool;
                        }
                        break;
                    case SupportedEcHomingMethods.NegLimitSwitch:
                        switch ((InputMapRegSrcEnum)m_negLimSwitch.ValueUInt)
                        {
                            case InputMapRegSrcEnum.InputA:
                                if (m_negLimSwitchInverted.ValueBool)
                                {
                                    return m_invInA.ValueBool;
                                }
                                return m_inA.ValueBool;
                            case InputMapRegSrcEnum.InputB:
                                if (m_negLimSwitchInverted.ValueBool)
                                {
                                    return m_invInB.ValueBool;
                                }

                                return m_inB.ValueBool;
                        }
                        break;
                }

                // Hard-stop, current-position and in-shaft methods, as well as unhandled sources,
                // all end here as false.
                return false;
            }
        }

        private void UpdateHomingError(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingError));
        }

        /// <summary>
        /// True only when bit 0x20 of the status word's second raw byte is set and the active mode
        /// is homing, so that bit in any other mode does not count. Reading index 1 assumes the raw
        /// value holds at least two bytes.
        /// </summary>
        public bool HomingError => (m_statusWord.ValueRaw[1] & 0x20) == 0x20
                                   && m_opMode.Value == (UInt32)EcOperatingModes.Homing;

        public IFieldVM MotorDisabled { get; }

        public IFieldVM MotorEStopped { get; }

        public IFieldVM HomingComplete { get; }

        public IFieldVM HomingActive { get; }

        public IFieldVM WasHomed { get; }

        public IFieldVM MoveBufAvail { get;  }

        public IFieldVM MoveCmdComplete { get; }

        private void UpdateVelCmd(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(VelocityCommanded));
        }

        /// <summary>
        /// The comparison is exact, so any nonzero commanded velocity, however small, counts as
        /// commanded.
        /// </summary>
        public bool VelocityCommanded => m_velCmd.Value != 0;

        private void UpdateHomingMethod(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(InShaftAngle));
        }

        /// <summary>
        /// Both sides are compared as int, so a fractional method value is truncated before the
        /// comparison.
        /// </summary>
        public bool InShaftAngle =>
        (int) m_homingMethod.Value == (int) SupportedEcHomingMethods.InShaftAngleHighHomeSensor
        || (int) m_homingMethod.Value == (int) SupportedEcHomingMethods.InShaftAngleLowHomeSensor;

        #endregion

        # region Homing Command
        public IRelayCommand StartHomingCommand { get; }

        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
        private void StartHoming()
        {
            if (HasFullAccess && HomingValid && !HomingActive.ValueBool)
            {
                try
                {
                    m_ogOpMode = (EcOperatingModes)m_opMode.Value;
                    HomingActive.ValueChanged.RemoveHandler(HomingFinished);
                    HomingActive.ValueChanged.AddHandler(HomingFinished);
                    m_controlword.ValueSetRequest("0x0");
                    m_opMode.ValueSetRequest((uint)EcOperatingModes.Homing);
                    m_homeBit.ValueSetRequest(1);
                    m_homeBit.ValueSetRequest(0);
                }
                catch (cnException exception)
                {
                    m_logger.LogWarning("There was an issue when attempting to start homing. Most likely a command is " +
                                        $"already active. ErrCode: {exception.ErrorCode} / Message: {exception.Message}");
                }
                catch (Exception exception)
                {
                    m_logger.LogWarning(
                        $"There was an issue when attempting to start homing. Most likely a command is already active. ErrCode: Generic " +
                        $"Message: {exception.Message}");
                }
            }
        }

        [SuppressMessage("ReSharper", "BitwiseOperatorOnEnumWithoutFlags")]
        private void HomingFinished(object sender, Model.Events.ValueChangedEventArgs<string> args)
        {
            Task.Run(() =>
            {
                if (!HomingActive.ValueBool)
                {
                    HomingActive.ValueChanged.RemoveHandler(HomingFinished);
                    Task.Delay(250).Wait();
                    if (HomingError)
                        return;

                    m_opMode.ValueSetRequest((UInt32) m_ogOpMode);
                }
            });
        }
        # endregion

        # region GoToHome Command
        public IRelayCommand GoToHomeCommand { get; }

        /// <summary>
        /// Returns silently when the absolute-move command is missing or cannot execute, when
        /// either limit parameter is missing, or when the homing velocity or acceleration is NaN.
        /// </summary>
        private void GoToHomePosition()
        {
            if (m_absolutePosition == null || !m_absolutePosition.CanExecute(0)
                                           || m_accelLimit == null
                                           || m_velLimit == null
                                           || double.IsNaN(m_homingVel.Value)
                                           || double.IsNaN(m_homingAccel.Value))
                return;

            // The current limits are saved, the homing acceleration and velocity are applied as
            // temporary limits for the move, and the saved values are written back after it. Every
            // exception from the move is caught, so the restore still runs.
            var ogAccel = m_accelLimit.Value;
            var ogVel = m_velLimit.Value;
            m_accelLimit.ValueSetRequest(m_homingAccel.Value);
            m_velLimit.ValueSetRequest(m_homingVel.Value);
            try
            {
                // The offset is truncated to int for the absolute move; for example, 1000.7
                // becomes a move to 1000.
                m_absolutePosition.Execute((int)m_homingOffset.Value);
            }
            catch (cnException exception)
            {
                m_logger.LogWarning("There was an issue when attempting to go to home position. Most likely a " +
                                    $"command is already active. ErrCode: {exception.ErrorCode} / Message: {exception.Message}");
            }
            catch (Exception exception)
            {
                m_logger.LogWarning(
                    $"There was an issue when attempting to go to home position. Most likely a command is already active. ErrCode: Generic " +
                    $"Message: {exception.Message}");
            }
            m_accelLimit.ValueSetRequest(ogAccel);
            m_velLimit.ValueSetRequest(ogVel);
        }

        #endregion

        # region Simulate Home Command
        public IRelayCommand SimulateHomeCommand { get; }

        private void SimulateHome()
        {
            try
            {
                // Writing true to the simulate field is the whole action; failures are only
                // logged.
                m_simulateHomeTarget.ValueBool = true;
            }
            catch (cnException exception)
            {
                m_logger.LogWarning(
                    "There was an issue when attempting to simulate home. Most likely a command is " +
                    $"already active. ErrCode: {exception.ErrorCode} / Message: {exception.Message}");
            }
            catch (Exception exception)
            {
                m_logger.LogWarning(
                    $"There was an issue when attempting to simulate home. Most likely a command is already active. ErrCode: Generic " +
                    $"Message: {exception.Message}");
            }
        }
        # endregion

        # region Set as home Command

        public IRelayCommand SetThisAsHomeCommand { get; }

        private void SetThisAsHome()
        {
            // Returns without effect if the offset is NaN or if either command is missing or
            // cannot execute. The add command is checked with the actual offset it will receive.
            if (double.IsNaN(m_homingOffset.Value)
                || m_setAsHome == null || !m_setAsHome.CanExecute(null)
                || m_addToPosition == null || !m_addToPosition.CanExecute(m_homingOffset.Value))
                return;

            try
            {

                // The set-home command runs first and the offset is then added to the new
                // position, so the result is home shifted by the homing offset. HomingComplete is
                // set locally only after both commands return without throwing.
                m_setAsHome.Execute(null);
                m_addToPosition.Execute(m_homingOffset.Value);
                HomingComplete.ValueBool = true;
            }
            catch (cnException exception)
            {
                m_logger.LogWarning($"There was an issue when attempting to got set this position as home. Most " +
                                    $"likely a command is already active. ErrCode: {exception.ErrorCode} / Message:" +
                                    $" {exception.Message}");
            }
            catch (Exception exception)
            {
                m_logger.LogWarning(
                    $"There was an issue when attempting to got set this position as home. Most likely a command is already active. ErrCode: Generic " +
                    $"Message: {exception.Message}");
            }
        }
        # endregion

        # region Cancel Homing Command

        public IRelayCommand CancelHomingCommand { get; }

        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
        private void CancelHoming()
        {
            // Acts only with full access while homing is active: it clears the control word and
            // then sets halt to 1 and back to 0. It does not restore the saved mode itself;
            // HomingFinished does that when HomingActive drops, unless HomingError is set.
            if (HasFullAccess && HomingActive.ValueBool)
            {
                try
                {
                    m_controlword.ValueSetRequest("0x0");
                    m_halt.ValueSetRequest(1);
                    m_halt.ValueSetRequest(0);
                }
                catch (cnException exception)
                {
                    m_logger.LogWarning("There was an issue when attempting to stop homing. Most likely a command is " +
                                        $"already active. ErrCode: {exception.ErrorCode} / Message: {exception.Message}");
                }
                catch (Exception exception)
                {
                    m_logger.LogWarning(
                        $"There was an issue when attempting to stop homing. Most likely a command is already active. ErrCode: Generic " +
                        $"Message: {exception.Message}");
                }

            }
        }

        # endregion
        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at this IsDisposed check.
            if (IsDisposed)
                return;

            // The base runs first. Handlers, commands and field view models are then released only
            // on explicit disposal.
            base.Dispose(disposing);

            if (disposing)
            {
                // This removes exactly the subscriptions made in the constructor, in the same
                // groups.
                m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                # region Valid homing conditions event

                m_velCmd.ValueChanged.RemoveHandler(UpdateVelCmd);

                m_homingMethod.ValueChanged.RemoveHandler(UpdateHomingValid);
                m_homeSwitch.ValueChanged.RemoveHandler(UpdateHomingValid);
                m_negLimSwitch.ValueChanged.RemoveHandler(UpdateHomingValid);
                m_posLimSwitch.ValueChanged.RemoveHandler(UpdateHomingValid);
                
                m_shaftHomeTarget?.ValueChanged.RemoveHandler(UpdateHomingValid);

                m_homingMethod.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_homeSwitch.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_posLimSwitch.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_posLimSwitchInverted.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_negLimSwitch.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_negLimSwitchInverted.ValueChanged.RemoveHandler(UpdateAtHomeTarget);

                m_inA.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_inB.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_invInA.ValueChanged.RemoveHandler(UpdateAtHomeTarget);
                m_invInB.ValueChanged.RemoveHandler(UpdateAtHomeTarget);

                m_statusWord.ValueChanged.RemoveHandler(UpdateHomingError);
                m_opMode.ValueChanged.RemoveHandler(UpdateHomingError);

                m_homingMethod.ValueChanged.RemoveHandler(UpdateHomingMethod);
                # endregion
                StartHomingCommand.Dispose();
                GoToHomeCommand.Dispose();
                SimulateHomeCommand.Dispose();
                SetThisAsHomeCommand.Dispose();
                CancelHomingCommand.Dispose();

                // Null-conditional calls are needed because the node commands may be absent.
                m_setAsHome?.Dispose();
                m_addToPosition?.Dispose();
                m_absolutePosition?.Dispose();

                // Only the field view models created by the factory here are disposed; parameters
                // fetched from the node are unsubscribed but left undisposed.
                m_homeSwitch.Dispose();
                m_negLimSwitch.Dispose();
                m_negLimSwitchInverted.Dispose();
                m_posLimSwitch.Dispose();
                m_posLimSwitchInverted.Dispose();

                m_inA.Dispose();
                m_inB.Dispose();
                m_invInA.Dispose();
                m_invInB.Dispose();

                m_simulateHomeTarget.Dispose();

                MotorDisabled.Dispose();
                MotorEStopped.Dispose();
                MoveBufAvail.Dispose();
                MoveCmdComplete.Dispose();
                HomingComplete.Dispose();
                WasHomed.Dispose();
                // HomingFinished is detached before HomingActive is disposed, which covers a
                // homing run that is still in progress.
                HomingActive.ValueChanged.RemoveHandler(HomingFinished);
                HomingActive.Dispose();
            }
        }
    }
}
