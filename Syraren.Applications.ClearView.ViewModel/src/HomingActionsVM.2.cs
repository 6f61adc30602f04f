/*
 * Backs a homing panel for one motor node by wrapping the node's homing parameters and status bits
 * as bindable parameter and field view models, and by exposing commands that start, cancel and
 * simulate homing, set the current position as home and move to home. The constructor builds every
 * wrapper from the node, subscribes to their change events and computes the signed offset held in
 * m_homePosition, which SimulateHome reads. Change events either re-derive that offset or raise
 * PropertyChanged for HomingValid and HasFullAccess. Command handlers call node commands or write
 * fields, and they log any exception as a warning rather than rethrowing it. Dispose removes every
 * subscription and disposes the wrappers the constructor created.
 */
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class HomingActionsVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Homing profile values and the general motion limits; GoToHomePosition copies the first
        /// two into the last two for the length of one move.
        /// </summary>
        private readonly IParameterVM m_homingVelocity;
        private readonly IParameterVM m_homingAcceleration;
        private readonly IParameterVM m_homingOffset;
        private readonly IParameterVM m_velocityLimit;
        private readonly IParameterVM m_accelerationLimit;
        /// <summary>
        /// Named bit fields of node parameters, several sharing one parameter; for example, the
        /// homing request and simulated hard stop fields both come from kHomingRequest.
        /// </summary>
        private readonly IFieldVM m_homingDirection;
        private readonly IFieldVM m_homingOffsetDirection;
        private readonly IFieldVM m_homingRequest;
        private readonly IFieldVM m_simulateHardStop;
        private readonly IFieldVM m_homingType;
        /// <summary>
        /// XPS input selections; when homing is not extended, any one of the four being set makes
        /// HomingValid true.
        /// </summary>
        private readonly IFieldVM m_xpsInputA;
        private readonly IFieldVM m_xpsInputANot;
        private readonly IFieldVM m_xpsInputB;
        private readonly IFieldVM m_xpsInputBNot;
        private readonly INode m_node;
        /// <summary>
        /// Captured once, so HasFullAccess reads the level without going back through m_node.
        /// </summary>
        private readonly INodeAccessLevel m_nodeAccessLevel;
        /// <summary>
        /// Raw node parameters fetched with TryGetParam, so either may stay null; SimulateHome
        /// checks m_measuredPosition and HomingValid checks m_shaftHomeTarget.
        /// </summary>
        private readonly IParameter<int> m_measuredPosition;
        private readonly IParameter<int> m_shaftHomeTarget;
        /// <summary>
        /// Node commands fetched with TryGetCommandAsRelay; each may be null, so every use checks
        /// first and Dispose uses a null-conditional call.
        /// </summary>
        private readonly IRelayCommand<NodeStopTypeEnum> m_nodeStop;
        private readonly IRelayCommand m_setAsHome;
        private readonly IRelayCommand<double> m_addToPosition;
        private readonly IRelayCommand<int> m_absolutePosition;
        private readonly ILogger<HomingActionsVM> m_logger = LoggerFactorySingleton.Instance.CreateLogger<HomingActionsVM>();
        /// <summary>
        /// Signed home offset parsed from the homing offset text by EvaluateHomePosition;
        /// SimulateHome subtracts it from the negated measured position.
        /// </summary>
        private double m_homePosition;


        /// <summary>
        /// Binds to the network tree's active node using the shared factories; the other
        /// constructor throws when there is no usable node.
        /// </summary>
        public HomingActionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }


        public HomingActionsVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            // A node whose hardware platform is eHwNONE is rejected with the same
            // ArgumentNullException as a null node.
            if (node == null || node.HardwarePlatform == cliMNOptionReg._hwPlatforms.eHwNONE)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = node;
            m_nodeAccessLevel = m_node.NodeAccessLevel;
            // Removed again in Dispose.
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            //Setup VM parameters
            (_, m_homingVelocity) = paramViewModelFactory.TryCreate(node, ParameterKeys.kHomingVel, ParamNameFormatEnum.Long);
            (_, m_homingAcceleration) = paramViewModelFactory.TryCreate(node, ParameterKeys.kHomingAccelLim, ParamNameFormatEnum.Long);
            (_, m_homingOffset) = paramViewModelFactory.TryCreate(node, ParameterKeys.kHomingOffset, ParamNameFormatEnum.Long);
            (_, m_velocityLimit) = paramViewModelFactory.TryCreate(node, ParameterKeys.kVelLimit, ParamNameFormatEnum.Long);
            (_, m_accelerationLimit) = paramViewModelFactory.TryCreate(node, ParameterKeys.kAccLimit, ParamNameFormatEnum.Long);
            // Kept as the node parameter itself, because SimulateHome needs its integer Value.
            m_node.TryGetParam(ParameterKeys.kPosnMeasured, out m_measuredPosition);

            // Used to update the homing aborted colorization when Xps homing hardware type is toggled.
            m_node.TryGetParam(ParameterKeys.ExtShaftHomeTarget, out m_shaftHomeTarget);

            //Setup VM Fields

            m_homingDirection = fieldViewModelFactory.Create(node, ParameterKeys.kStepsPerRev, "HomingDirection");
            // Reads a different bit of the same steps-per-revolution parameter that
            // m_homingDirection uses.
            m_homingOffsetDirection = fieldViewModelFactory.Create(node, ParameterKeys.kStepsPerRev, "OffsetMoveInHomeDir");
            m_homingRequest = fieldViewModelFactory.Create(node, ParameterKeys.kHomingRequest, "Homing Request");
            // A field of the homing request parameter; SimulateHome and SetThisAsHome set it to
            // true directly.
            HomingComplete = fieldViewModelFactory.Create(node, ParameterKeys.kHomingRequest, "Homing Complete");
            HomingActive = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState, "Homing");
            WasHomed = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState, "WasHomed");
            m_homingType = fieldViewModelFactory.Create(node, ParameterKeys.kHomingType, "HomingType");
            m_simulateHardStop = fieldViewModelFactory.Create(node, ParameterKeys.kHomingRequest, "Set Hard Stopped");
            MotorDisabled = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState, "Disabled");
            MotorEStopped = fieldViewModelFactory.Create(node, ParameterKeys.kStatusAccum, "EStopped");
            AtHome = fieldViewModelFactory.Create(node, ParameterKeys.kStopType, "TerminateHomeMove");
            HomingExtended = fieldViewModelFactory.Create(node, ParameterKeys.kHomingType, "HomingExtended");
            m_xpsInputA = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState2, "Input A");
            m_xpsInputANot = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState2, "Not Input A");
            m_xpsInputB = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState2, "Input B");
            m_xpsInputBNot = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState2, "Not Input B");
            MoveBufAvail = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState, "MoveBufAvail");
            MoveCmdComplete = fieldViewModelFactory.Create(node, ParameterKeys.kHomingState, "MoveCmdComplete");


            //Setup commands
            StartHomingCommand = new RelayCommand(StartHoming);
            GoToHomeCommand = new RelayCommand(GoToHomePosition);
            SimulateHomeCommand = new RelayCommand(SimulateHome);
            SetThisAsHomeCommand = new RelayCommand(SetThisAsHome);
            CancelHomingCommand = new RelayCommand(CancelHoming);

            // Null when the node offers no such command, which turns the matching action into a
            // no-op.
            m_nodeStop = m_node.CommandShepherd.TryGetCommandAsRelay<NodeStopTypeEnum>(CommandKeysEnum.kNodeStop);
            m_setAsHome = m_node.CommandShepherd.TryGetCommandAsRelay(CommandKeysEnum.kSetAsHome);
            m_addToPosition = m_node.CommandShepherd.TryGetCommandAsRelay<double>(CommandKeysEnum.kCommandAddToPosition);
            m_absolutePosition = m_node.CommandShepherd.TryGetCommandAsRelay<int>(CommandKeysEnum.kCommandAbsolutePosition);



            // Each input to the home offset formula re-runs EvaluateHomePosition, so
            // m_homePosition follows changes to these four values.
            m_homingOffset.ValueChanged.AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingDirection.ValueChanged.AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingOffsetDirection.ValueChanged.AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingType.ValueChanged.AddHandler(ValueChanged_EvaluateHomePosition);

            // Update homing directional buttons enabled/disabled state on input type change.
            m_homingType.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);

            // Colorize Xps homing inputs on extended homing type change.
            HomingExtended.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputA.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputANot.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputB.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputBNot.ValueChanged.AddHandler(ValueChanged_InvokeHomingValid);

            // Subscribed only when the node has the shaft home target parameter.
            m_shaftHomeTarget?.ValueChanged.AddHandler(UpdateShaft);

            // Runs once here so m_homePosition has a value before any change event; a homing
            // offset that double.Parse cannot read makes the constructor throw.
            EvaluateHomePosition();
        }


        private void ValueChanged_EvaluateHomePosition(object sender, EventArgs e)
        {
            EvaluateHomePosition();
        }


        /// <summary>
        /// Only notifies the view; HomingValid recomputes from the current field values each time
        /// it is read.
        /// </summary>
        private void ValueChanged_InvokeHomingValid(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Re-raises as a change of HasFullAccess so the view can update access-dependent controls.
        /// </summary>
        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        /// <summary>
        /// The shaft home target only affects HomingValid when extended homing is on.
        /// </summary>
        private void UpdateShaft(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        #region Bindable Fields

        public IFieldVM MotorDisabled { get; }
        public IFieldVM MotorEStopped { get; }
        public IFieldVM HomingComplete { get; }
        public IFieldVM HomingActive { get; }
        public IFieldVM WasHomed { get; }
        public IFieldVM AtHome { get; }
        public IFieldVM MoveBufAvail { get; }
        public IFieldVM MoveCmdComplete { get; }
        public IFieldVM HomingExtended { get; }
        #endregion

        public IRelayCommand StartHomingCommand { get; }

        public IRelayCommand GoToHomeCommand { get; }

        public IRelayCommand SimulateHomeCommand { get; }

        public IRelayCommand SetThisAsHomeCommand { get; }

        public IRelayCommand CancelHomingCommand { get; }

        /// <summary>
        /// False when there is no access level object; otherwise true when Current compares greater
        /// than or equal to FullNodeAccess.
        /// </summary>
        public bool HasFullAccess
        {
            get
            {
                INodeAccessLevel lAccessLevel = m_nodeAccessLevel;
                if (lAccessLevel == null)
                {
                    return false;
                }

                return (lAccessLevel.Current >= AccessLevelEnum.FullNodeAccess);
            }
        }

        

        /// <summary>
        /// With extended homing, the result needs a shaft home target parameter whose value is zero
        /// or more, so -1 gives false. Without it, a nonzero homing type or any one of the four XPS
        /// input bits is enough.
        /// </summary>
        public bool HomingValid
        {
            get
            {
                if (HomingExtended.ValueBool)
                {
                    if (m_shaftHomeTarget == null || m_shaftHomeTarget.Value < 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return m_homingType.ValueUInt != 0u || (m_xpsInputA.ValueBool || m_xpsInputANot.ValueBool || m_xpsInputB.ValueBool || m_xpsInputBNot.ValueBool);
                }
            }
        }

        /// <summary>
        /// Does nothing without full node access; otherwise it requests homing by writing 1 to the
        /// homing request field.
        /// </summary>
        private void StartHoming()
        {
            if (HasFullAccess)
            {
                // Failures are logged as warnings and not rethrown, so the caller sees no error; a
                // cnException also contributes its error code.
                try
                {
                    m_homingRequest.ValueUInt = 1;
                }
                catch (cnException ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to start homing. Most likely a command is " +
                        $"already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}");
                }
                catch(Exception ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to start homing. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}");
                }
                
            }
        }

        /// <summary>
        /// Moves to absolute position 0 under the homing velocity and acceleration by copying them
        /// into the general limits around the move.
        /// </summary>
        private void GoToHomePosition()
        {
            // Skips the whole sequence, limits included, when the command is missing or cannot
            // execute for target 0.
            if (m_absolutePosition == null || !m_absolutePosition.CanExecute(0))
            {
                return;
            }

            // Holding previous profile to put it back to the old v/a
            string lastAccel = m_accelerationLimit.Value;
            string lastVel = m_velocityLimit.Value;

            m_accelerationLimit.Value = m_homingAcceleration.Value;
            m_velocityLimit.Value = m_homingVelocity.Value;

            // Exceptions are caught here so the restore below still runs after a failed move.
            try
            {
                m_absolutePosition.Execute(0);
            }
            catch (cnException ex)
            {
                m_logger.LogWarning($"There was an issue when attempting to go to home position. Most likely a " +
                    $"command is already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}");
            }
            catch (Exception ex)
            {
                m_logger.LogWarning($"There was an issue when attempting to go to home position. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}");
            }
            

            // Returning previous v/a
            m_accelerationLimit.Value = lastAccel;
            m_velocityLimit.Value = lastVel;
        }

        /// <summary>
        /// Fakes a completed homing without running the real homing sequence; it needs the
        /// add-to-position and node stop commands and the measured position, and it silently
        /// returns if any is missing.
        /// </summary>
        private void SimulateHome()
        {
            if (m_addToPosition == null || m_nodeStop == null || m_measuredPosition == null)
            {
                return;
            }
            try
            {
                // No simulation exists for extended homing, so it returns without changing
                // anything.
                if (HomingExtended.ValueBool)
                {
                    return;
                }
                if (m_homingType.ValueUInt == (uint)HomingTypeEnum.PositiveSoftPositionLimit) // Soft Move
                {
                    // Example: a measured position of 1000 and an m_homePosition of 200 give lVal
                    // -1200, passed as a double to the add-to-position command.
                    var lVal = -m_measuredPosition.Value - m_homePosition;
                    if (m_addToPosition.CanExecute(lVal))
                    {
                        m_addToPosition.Execute(lVal);
                    }
                    // After the position shift comes an abrupt stop with home reset, then a move
                    // to position 0 through GoToHomePosition.
                    if (m_nodeStop.CanExecute(NodeStopTypeEnum.kAbruptStopWithHomeReset))
                    {
                        m_nodeStop.Execute(NodeStopTypeEnum.kAbruptStopWithHomeReset);
                    }
                    GoToHomePosition();
                    // Set even when GoToHomePosition skipped or logged a failure, because that
                    // method swallows its own errors.
                    HomingComplete.ValueBool = true;
                }
                else if (m_homingType.ValueUInt == (uint)HomingTypeEnum.HardStopToHome) // Hard Move
                {
                    // A hard-stop homing type is simulated only by setting this field; any other
                    // homing type falls through and does nothing.
                    m_simulateHardStop.ValueBool = true;
                }
            }
            catch (cnException ex)
            {
                m_logger.LogWarning($"There was an issue when attempting to simulate home. Most likely a command is " +
                    $"already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}");
            }
            catch (Exception ex)
            {
                m_logger.LogWarning($"There was an issue when attempting to simulate home. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}");
            }
            
        }

        /// <summary>
        /// Makes the current position home through the node's set-as-home command, which takes no
        /// argument, so null is passed to both CanExecute and Execute.
        /// </summary>
        private void SetThisAsHome()
        {
            if (m_setAsHome == null)
            {
                return;
            }
            if (m_setAsHome.CanExecute(null))
            {
                try
                {
                    m_setAsHome.Execute(null);
                    // Reached only when Execute returned without throwing, so a failed command
                    // leaves HomingComplete untouched.
                    HomingComplete.ValueBool = true;
                }
                catch (cnException ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to got set this position as home. Most " +
                        $"likely a command is already active. ErrCode: {ex.ErrorCode} / Message:" +
                        $" {ex.Message}");
                }
                catch (Exception ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to got set this position as home. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}");
                }
                
            }
        }

        /// <summary>
        /// Sends a node stop of kStopHoming when the command exists and reports it can execute;
        /// otherwise does nothing.
        /// </summary>
        private void CancelHoming()
        {
            if (m_nodeStop == null)
            {
                return;
            }
            if (m_nodeStop.CanExecute(NodeStopTypeEnum.kStopHoming))
            {
                try
                {
                    m_nodeStop.Execute(NodeStopTypeEnum.kStopHoming);
                }
                catch (cnException ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to stop homing. Most likely a command is " +
                        $"already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}");
                }
                catch (Exception ex)
                {
                    m_logger.LogWarning($"There was an issue when attempting to stop homing. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}");
                }
                
            }
        }

        /// <summary>
        /// Commas are stripped before parsing, so "1,250" becomes 1250.
        /// </summary>
        private void EvaluateHomePosition()
        {
            m_homePosition = double.Parse(m_homingOffset.Value.Replace(",", string.Empty));
            // A false homing direction negates the value, so 1250 becomes -1250.
            m_homePosition = m_homingDirection.ValueBool ? m_homePosition : -m_homePosition;

            // When m_homingType.ValueBool is false, a true offset direction flips the sign again;
            // for example, a direction of true and an offset direction of true turn 1250 into
            // -1250.
            if (!m_homingType.ValueBool)
            {
                m_homePosition = m_homingOffsetDirection.ValueBool ? -m_homePosition : m_homePosition;
            }
        }

        /// <summary>
        /// The IsDisposed guard makes a repeat call do nothing; managed cleanup runs only when
        /// disposing is true, after the base class has been disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Each RemoveHandler below mirrors an AddHandler from the constructor, so the
                    // wrappers and the node stop calling into this object.
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

                    m_homingOffset.ValueChanged.RemoveHandler(ValueChanged_EvaluateHomePosition);
                    m_homingDirection.ValueChanged.RemoveHandler(ValueChanged_EvaluateHomePosition);
                    m_homingOffsetDirection.ValueChanged.RemoveHandler(ValueChanged_EvaluateHomePosition);
                    m_homingType.ValueChanged.RemoveHandler(ValueChanged_EvaluateHomePosition);

                    m_homingType.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);

                    HomingExtended.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);
                    m_xpsInputA.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);
                    m_xpsInputANot.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);
                    m_xpsInputB.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);
                    m_xpsInputBNot.ValueChanged.RemoveHandler(ValueChanged_InvokeHomingValid);

                    // Null-conditional, matching the conditional subscription in the constructor.
                    m_shaftHomeTarget?.ValueChanged.RemoveHandler(UpdateShaft);

                    m_homingVelocity.Dispose();
                    m_homingAcceleration.Dispose();
                    m_homingOffset.Dispose();
                    m_velocityLimit.Dispose();
                    m_accelerationLimit.Dispose();
                    MotorDisabled.Dispose();
                    MotorEStopped.Dispose();

                    m_homingDirection.Dispose();
                    m_homingOffsetDirection.Dispose();
                    m_homingRequest.Dispose();
                    HomingComplete.Dispose();
                    HomingActive.Dispose();
                    WasHomed.Dispose();
                    m_simulateHardStop.Dispose();
                    m_homingType.Dispose();
                    AtHome.Dispose();
                    HomingExtended.Dispose();
                    m_xpsInputA.Dispose();
                    m_xpsInputANot.Dispose();
                    m_xpsInputB.Dispose();
                    m_xpsInputBNot.Dispose();
                    MoveBufAvail.Dispose();
                    MoveCmdComplete.Dispose();

                    StartHomingCommand.Dispose();
                    GoToHomeCommand.Dispose();
                    SimulateHomeCommand.Dispose();
                    SetThisAsHomeCommand.Dispose();
                    CancelHomingCommand.Dispose();
                    // These node commands may be null; m_measuredPosition and m_shaftHomeTarget
                    // came from the node and are not disposed here.
                    m_nodeStop?.Dispose();
                    m_setAsHome?.Dispose();
                    m_addToPosition?.Dispose();
                    m_absolutePosition?.Dispose();
                }
            }
        }
    }
}
