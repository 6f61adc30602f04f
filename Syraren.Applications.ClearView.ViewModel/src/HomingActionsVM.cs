/*
 * Presents one node's homing settings and status to a WPF view, and turns the view's four commands
 * into register writes and node commands. The constructor chooses parameter and field view models
 * by node kind. IP nodes read a homing method parameter and their own acceleration and offset
 * keys. Other nodes rely on the homing type, extended-homing and input-selection fields.
 * Value-change handlers either recompute the cached home position or raise PropertyChanged for
 * computed properties whose getters read live field values. The commands use that cached position
 * and those getters, and Dispose removes every handler the constructor added before disposing the
 * view models and node commands.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using System;
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Each instance subscribes to the node's events in its constructor, so it must be disposed
    /// when the view is finished with it; Dispose mirrors every AddHandler made here.
    /// </summary>
    public class HomingActionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary> Associated node. </summary>
        private readonly INode                 m_node;
        /// <summary>
        /// Cached once from the node and read by HasFullAccess. Dispose unsubscribes through
        /// m_node.NodeAccessLevel, so both uses assume the node keeps the same access-level object.
        /// </summary>
        private readonly INodeAccessLevel      m_accessLevel;
        
        /// <summary>
        /// Raw parameters looked up with TryGetParam. Either one stays null when the node lacks the
        /// key, which is why HomingValid, SimulateHome and the subscriptions check them for null.
        /// </summary>
        private readonly IParameter<int>       m_measuredPosition;
        private readonly IParameter<int>       m_shaftHomeTarget;

        /// <summary>
        /// Parameter view models built by the factory. GoToHomePosition copies the homing velocity
        /// and acceleration into the velocity and acceleration limits for the length of its move.
        /// </summary>
        private readonly IParameterVM        m_homingVelocity;
        private readonly IParameterVM        m_homingAcceleration;
        private readonly IParameterVM        m_homingOffset;
        private readonly IParameterVM        m_velocityLimit;
        private readonly IParameterVM        m_accelerationLimit;
        /// <summary>
        /// Field view models expose one named field inside a parameter. Several share a parameter
        /// key and differ only in field name; for example, HomingDirection and OffsetMoveInHomeDir
        /// both come from ConfigApp.
        /// </summary>
        private readonly IFieldVM            m_homingDirection;
        private readonly IFieldVM          m_homingOffsetDirection;
        private readonly IFieldVM          m_homingRequest;
        private readonly IFieldVM          m_simulateHardStop;
        private readonly IFieldVM            m_homingType;
        /// <summary>
        /// Input selection fields. On non-IP nodes without extended homing, any one of them being
        /// set makes HomingValid true even when the homing type is zero.
        /// </summary>
        private readonly IFieldVM            m_xpsInputA;
        private readonly IFieldVM            m_xpsInputANot;
        private readonly IFieldVM            m_xpsInputB;
        private readonly IFieldVM            m_xpsInputBNot;
        /// <summary>
        /// The InB field, which together with a home-sensor homing method decides AtHomeTarget.
        /// </summary>
        private readonly IFieldVM            m_inBViewModel;

        /// <summary>
        /// Assigned only on IP nodes. It stays null elsewhere, so GetHomingMethod returns the
        /// enum's default value there.
        /// </summary>
        private readonly IParameterBase      m_homingMethod;

        /// <summary>
        /// Created only on IP nodes, where SimulateHome writes 1 to it instead of running the
        /// position-shift sequence.
        /// </summary>
        private readonly IFieldVM            m_simulateHomeTarget;


        /// <summary>
        /// TryGetCommand may leave any of these null, and every use checks for null before calling
        /// CanExecute or Execute.
        /// </summary>
        private readonly INodeCommand<NodeStopType>  m_nodeStop;
        private readonly INodeCommand<double>        m_addToPosition;
        private readonly INodeCommand<int>           m_absolutePosition;

        /// <summary>
        /// Signed offset computed by EvaluateHomePosition from the offset value and the two
        /// direction flags. SimulateHome subtracts it when shifting the measured position.
        /// </summary>
        private double  m_homePosition;

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Builds a new list on every read, so one caller cannot change the set another caller
        /// sees.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> 
        { 
            cliNodeIds.NODEID_CS,
            cliNodeIds.NODEID_CP,
            cliNodeIds.NODEID_IP
        };

        /// <summary> Create HomingActionsVM for <see cref="ClearView.Instance"/>'s <see cref="INetworkTree.ActiveNode"/>. </summary>
        public HomingActionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

        /// <summary>
        /// Create new HomingActionsVM based on the specified <paramref name="node"/> with an <see cref="IParameterVM"/>
        /// factory.  The VM's properties will be initialized from the current values on the node and events subscribed
        /// to handle updates.
        /// </summary>
        /// <param name="node"> 
        /// The node that will be connected to this VM.  Ensure the node is connected to the
        /// device before calling this constructor.
        /// </param>
        /// <param name="paramVmFactory"> Used to look up parameters from templates and create them. </param>
        /// <param name="fieldVmFactory"> Used to create fields from parameters. </param>
        public HomingActionsVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // Only node is checked; both factories are used without a null check.
            if (node == null) throw new ArgumentNullException(nameof(node));

            m_node = node;
            
            // Both the access-level field and the subscription come from the node before anything
            // else, so HasFullAccess can be raised as soon as the level changes.
            m_accessLevel = m_node.NodeAccessLevel;
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            #region Parameter VM's

            (_, m_homingVelocity)         = paramVmFactory.TryCreate(node, ParameterKeys.AbsolutePositionHomingVelocity, ParamNameFormat.DisplayLong);
            (_, m_velocityLimit)          = paramVmFactory.TryCreate(node, ParameterKeys.VelocityLimit, ParamNameFormat.DisplayLong);
            (_, m_accelerationLimit)      = paramVmFactory.TryCreate(node, ParameterKeys.AccelLimit, ParamNameFormat.DisplayLong);

            m_node.TryGetParam(ParameterKeys.PositionMeas,  out m_measuredPosition);
            m_node.TryGetParam(ParameterKeys.ShaftHomeTarget,out m_shaftHomeTarget);

            // IP nodes take acceleration and offset from different parameter keys than other
            // nodes, and also get the homing method parameter and the simulate-home field.
            // IsIpNode records this choice for the getters and commands.
            if(node.NodeID == cliNodeIds.NODEID_IP)
            {
                IsIpNode      = true;

                m_simulateHomeTarget = fieldVmFactory.Create(m_node, ParameterKeys.SetFlags, "Simulate Home Target");

                m_node.TryGetParamBase(ParameterKeys.iHomingMethod, out m_homingMethod);

                (_, m_homingAcceleration) = paramVmFactory.TryCreate(node, ParameterKeys.HomingAccel, ParamNameFormat.DisplayLong);
                (_, m_homingOffset)       = paramVmFactory.TryCreate(node, ParameterKeys.HomingOffset, ParamNameFormat.DisplayLong);
            }
            else 
            {
                IsIpNode = false;

                (_, m_homingAcceleration) = paramVmFactory.TryCreate(node, ParameterKeys.HomingAccel, ParamNameFormat.DisplayLong);
                (_, m_homingOffset)       = paramVmFactory.TryCreate(node, ParameterKeys.HomingOffset, ParamNameFormat.DisplayLong);

            }

            #endregion Parameter VM's

            #region Field VM's
            // Set up field viewmodels, they handle the actual flag checks and values and handle state changes 
            m_homingDirection             = fieldVmFactory.Create(node, ParameterKeys.ConfigApp,             "HomingDirection");
            // Same parameter as the homing direction but a different field; EvaluateHomePosition
            // uses it to flip the offset sign a second time for non-hard-stop homing.
            m_homingOffsetDirection       = fieldVmFactory.Create(node, ParameterKeys.ConfigApp,             "OffsetMoveInHomeDir");
            m_homingRequest               = fieldVmFactory.Create(node, ParameterKeys.SetFlags,              "Homing Request");
            // HomingComplete, m_homingRequest and m_simulateHardStop are separate named fields of
            // the SetFlags parameter. Writes to them go to the device through that parameter.
            HomingComplete                = fieldVmFactory.Create(node, ParameterKeys.SetFlags,              "Homing Complete");
            HomingActive                  = fieldVmFactory.Create(node, ParameterKeys.Status1Rt,              "Homing");
            WasHomed                      = fieldVmFactory.Create(node, ParameterKeys.Status1Rt,              "WasHomed"); ;
            m_homingType                  = fieldVmFactory.Create(node, ParameterKeys.ConfigHardware,        "HomingType");
            
            m_simulateHardStop            = fieldVmFactory.Create(node, ParameterKeys.SetFlags,              "Set Hard Stopped");
            MotorDisabled                 = fieldVmFactory.Create(node, ParameterKeys.Status1Rt,              "Disabled");
            MotorEStopped                 = fieldVmFactory.Create(node, ParameterKeys.AlertRegister,         "EStopped");
            AtHome                        = fieldVmFactory.Create(node, ParameterKeys.OutputRegister,        "TerminateHomeMove");
            HomingExtended                = fieldVmFactory.Create(node, ParameterKeys.ConfigHardware,        "HomingExtended");

            // The four input selections share XpsFeatAtHome; only their field names differ.
            m_xpsInputA                   = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome,        "Input A");
            m_xpsInputANot                = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome,        "Not Input A");
            m_xpsInputB                   = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome,        "Input B");
            m_xpsInputBNot                = fieldVmFactory.Create(node, ParameterKeys.XpsFeatAtHome,        "Not Input B");

            MoveBufAvail                  = fieldVmFactory.Create(node, ParameterKeys.Status1Rt,              "MoveBufAvail");
            MoveCmdComplete               = fieldVmFactory.Create(node, ParameterKeys.Status1Rt,              "MoveCmdComplete");
            m_inBViewModel                = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt,            "InB");

            #endregion Field VM's

            #region Relay Commands

            // Each view command calls a private method with no parameter and no can-execute check.
            // The guards live inside the methods themselves, so a click that fails a guard does
            // nothing.
            StartHomingCommand            = new RelayCommandWrapper(StartHoming);
            GoToHomeCommand               = new RelayCommandWrapper(GoToHomePosition);
            SimulateHomeCommand           = new RelayCommandWrapper(SimulateHome);
            CancelHomingCommand           = new RelayCommandWrapper(CancelHoming);

            #endregion Relay Commands

            #region Node Commands

            // Looked up after the field view models. Nothing in the constructor executes these
            // commands, so their order relative to the subscriptions below does not matter.
            m_nodeStop                    = m_node.CommandFactory.TryGetCommand<NodeStopType>(CommandKey.NodeStop);
            m_addToPosition               = m_node.CommandFactory.TryGetCommand<double>(CommandKey.AddToPosition);
            m_absolutePosition            = m_node.CommandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove);

            #endregion Node Commands
            
            #region Value Changed
            // Any change to offset, direction or homing type recomputes m_homePosition, so
            // SimulateHome always works with the current offset.
            m_homingOffset.ValueChanged            .AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingDirection.ValueChanged         .AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingOffsetDirection.ValueChanged   .AddHandler(ValueChanged_EvaluateHomePosition);
            m_homingType.ValueChanged              .AddHandler(ValueChanged_EvaluateHomePosition);

            // HomingValid has no stored value. These handlers only tell the view to read its
            // getter again whenever an input to that getter changes.
            m_homingType.ValueChanged              .AddHandler(ValueChanged_InvokeHomingValid);
            HomingExtended.ValueChanged            .AddHandler(ValueChanged_InvokeHomingValid);

            m_xpsInputA.ValueChanged               .AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputANot.ValueChanged            .AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputB.ValueChanged               .AddHandler(ValueChanged_InvokeHomingValid);
            m_xpsInputBNot.ValueChanged            .AddHandler(ValueChanged_InvokeHomingValid);

            // The null-conditional skips the subscription on nodes without a shaft home target
            // parameter.
            m_shaftHomeTarget?.ValueChanged        .AddHandler(ShaftTarget_ValueChanged);

            m_inBViewModel.ValueChanged            .AddHandler(IoB_ValueChanged);
            #endregion Value Changed

            #region Homing Specifics
            // IP-specific subscriptions. The null-conditional operators make them no-ops on nodes
            // without a homing method parameter.
            m_homingMethod?.ValueChanged        .AddHandler(HomingValid_ValueChanged);
            m_homingMethod?.ValueChanged        .AddHandler(HomingMethod_ValueChanged);
            m_shaftHomeTarget?.ValueChanged     .AddHandler(HomingValid_ValueChanged);
            // AtHomeTarget is refreshed both from this input field and from the InB field
            // subscribed above.
            m_xpsInputB.ValueChanged            .AddHandler(AtHomeTarget_ValueChanged);
            #endregion Homing Specifics


            // Run initial evaluation
            EvaluateHomePosition();
        }

        /// <summary>
        /// Recomputes the cached home position from the latest values.
        /// </summary>
        private void ValueChanged_EvaluateHomePosition(object sender, EventArgs e)
        {
            EvaluateHomePosition();
        }

        private void ValueChanged_InvokeHomingValid(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Only the notification is raised; HasFullAccess reads the current level when the view
        /// asks.
        /// </summary>
        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        private void ShaftTarget_ValueChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Raised whenever the InB field changes, so the view's at-home indicator follows the
        /// sensor.
        /// </summary>
        private void IoB_ValueChanged(object sender, System.EventArgs args)
        {
            OnPropertyChanged(nameof(AtHomeTarget));
        }

        #region IRebindToActiveNode

        /// <summary> Motor disabled state (true if disabled). </summary>
        public IFieldVM MotorDisabled { get; }

        /// <summary> Motor E-Stop state (true if E-Stopped). </summary>
        public IFieldVM MotorEStopped { get; }

        /// <summary> Homing Complete State (true if completed). </summary>
        public IFieldVM HomingComplete { get; }
        
        /// <summary> Homing active state (true if actively homing). </summary>
        public IFieldVM HomingActive { get; }
        
        /// <summary> Homed state (true if home). </summary>
        public IFieldVM WasHomed { get; }

        /// <summary> At home state (true if node is at home). </summary>
        public IFieldVM AtHome { get; }

        /// <summary>
        /// Field of HOMING_0 shown to the view as-is; this class reads no value from it.
        /// </summary>
        public IFieldVM MoveBufAvail { get; }

        public IFieldVM MoveCmdComplete { get; }

        /// <summary>
        /// When set, HomingValid on non-IP nodes depends only on the shaft home target, and
        /// SimulateHome returns without acting.
        /// </summary>
        public IFieldVM HomingExtended { get; }

        #endregion IRebindToActiveNode

        #region Relay Commands

        /// <summary> Start Homing Command. </summary>
        public IRelayCommand StartHomingCommand { get; }

        /// <summary> Go to home position option. </summary>
        public IRelayCommand GoToHomeCommand { get; }

        /// <summary>
        /// Runs SimulateHome, which does a different thing per node kind and homing type.
        /// </summary>
        public IRelayCommand SimulateHomeCommand { get; }

        /// <summary> Cancel homing command. </summary>
        public IRelayCommand CancelHomingCommand { get; }

        #endregion Relay Commands
        /// <summary>
        /// Fixed at construction from the node ID; every IP-specific branch in the getters and
        /// commands depends on it.
        /// </summary>
        public bool IsIpNode { get; }
        /// <summary>
        /// Compares access levels as integers, so any level numerically at or above Privileged
        /// counts as full access. A null access level yields false.
        /// </summary>
        public bool HasFullAccess => m_accessLevel != null && (int)m_accessLevel.Current >= (int)cliNodeAccessLevel.FULL;

        private void HomingValid_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Computed on every read; the view learns of changes only through the handlers subscribed
        /// in the constructor.
        /// </summary>
        public bool HomingValid
        {
            get
            {
                // On non-IP nodes, extended homing needs a non-negative shaft home target: -1
                // fails and 0 passes. Otherwise, a non-zero homing type or any selected input A/B
                // polarity makes homing valid.
                if(IsIpNode == false)
                {
                    if (HomingExtended.ValueBool)
                    {
                        return (m_shaftHomeTarget != null && m_shaftHomeTarget.Value >= 0);
                    }
                    else
                    {
                        return m_homingType.ValueUInt != 0
                            || m_xpsInputA.ValueBool || m_xpsInputANot.ValueBool
                            || m_xpsInputB.ValueBool || m_xpsInputBNot.ValueBool;
                    }
                }

                // On IP nodes, the two limit-switch methods are always invalid. The shaft-angle
                // methods only need the shaft target parameter to exist; its value is not checked
                // here. Every other method, including unlisted values, is valid.
                var homingMethod = GetHomingMethod();

                if((homingMethod == SupportedEcHomingMethods.NegLimitSwitch) || (homingMethod == SupportedEcHomingMethods.PosLimitSwitch))
                {
                    return false;
                }
                else if((homingMethod == SupportedEcHomingMethods.PosShaftAngle)  || (homingMethod == SupportedEcHomingMethods.NegShaftAngle))
                {
                    return m_shaftHomeTarget != null;
                }
                
                return true;
            }
        }

        /// <summary>
        /// Reads the method whether the parameter is typed int or double. A double is truncated
        /// through int, so 6.9 becomes 6. A null parameter or any other type yields the enum's
        /// default value.
        /// </summary>
        private SupportedEcHomingMethods GetHomingMethod()
        {
            if (m_homingMethod is IParameter<int> p) return (SupportedEcHomingMethods)p.Value;
            if (m_homingMethod is IParameter<double> d) return (SupportedEcHomingMethods)(int)d.Value;
            return default(SupportedEcHomingMethods);
        }

        /// <summary>
        /// Groups raw method values into coarse categories for the view. Any value without a case
        /// maps to Unknown.
        /// </summary>
        public EcHomingMethod HomingMethod
        {
            get
            {
                var method = GetHomingMethod();

                switch (method)
                {
                    case SupportedEcHomingMethods.PosHardStop:
                    case SupportedEcHomingMethods.NegHardStop:
                        return EcHomingMethod.HardStop;

                    case SupportedEcHomingMethods.LimitSwitch:
                    case SupportedEcHomingMethods.HomeSensorAndLimit_2:
                    case SupportedEcHomingMethods.HomeSensorAndLimit_4:
                    case SupportedEcHomingMethods.HomeSensorAndLimit_6:
                        return EcHomingMethod.HomeSensor;

                    case SupportedEcHomingMethods.PosShaftAngle:
                    case SupportedEcHomingMethods.NegShaftAngle:
                        return EcHomingMethod.ShaftAngle;

                    case SupportedEcHomingMethods.CurrentPosition:
                        return EcHomingMethod.CurrentPosition;

                    default:
                        return EcHomingMethod.Unknown;
                }
            }
        }

        /// <summary>
        /// Depends on HomingMethod, so HomingMethod_ValueChanged raises both notifications
        /// together.
        /// </summary>
        public bool ShaftAngleHomingActive => HomingMethod == EcHomingMethod.ShaftAngle;

        /// <summary>
        /// Both notifications are needed because ShaftAngleHomingActive has no change source of its
        /// own.
        /// </summary>
        private void HomingMethod_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(HomingMethod));
            OnPropertyChanged(nameof(ShaftAngleHomingActive));
            OnPropertyChanged(nameof(AtHomeTarget));
        }

        private void AtHomeTarget_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(AtHomeTarget));
        }

        /// <summary>
        /// True only when the method is one of the home-sensor methods and the InB field is set at
        /// the same time.
        /// </summary>
        public bool AtHomeTarget
        {
            get
            {
                var homingMethod = GetHomingMethod();
                return (homingMethod == SupportedEcHomingMethods.LimitSwitch || 
                        homingMethod == SupportedEcHomingMethods.HomeSensorAndLimit_2 || 
                        homingMethod == SupportedEcHomingMethods.HomeSensorAndLimit_4 || 
                        homingMethod == SupportedEcHomingMethods.HomeSensorAndLimit_6) && m_inBViewModel.ValueBool;
            }
        }

        #region Command Responses 
        /// <summary>
        /// Set registers to perform homing, store stats
        /// </summary>
        private void StartHoming()
        {
            // Starting requires privileged access, a valid homing setup and no homing already in
            // progress. If any of these fails, the command does nothing and shows nothing.
            if (HasFullAccess && HomingValid && !HomingActive.ValueBool)
            {
                if(IsIpNode == true && (int)GetHomingMethod() >= 19 && (int)GetHomingMethod() <= 22) // 19-22: ec modbus home sensor (I/O Hub) homing modes
                {
                    // The dialog defaults to Cancel, and only a Cancel result stops the request.
                    // Any other result falls through to the request write.
                    MessageBoxResult dr = App.ShowMessageBox(new MessageBoxParamGroup("Warning: The selected homing mode requires the motor to be connected to an I/O Hub configured with a Home Sensor.\n\nClick OK to continue Homing.\nClick Cancel to cancel Homing.",
                                                                            "Warning: Configure Home Sensor",
                                                                            MessageBoxButton.OKCancel,
                                                                            MessageBoxImage.Warning,
                                                                            MessageBoxResult.Cancel));
                    if(dr == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    
                }
                try // I assume these can throw exceptions, using the logger out of caution
                {
                    // Writing 1 to the Homing Request field is the only step that starts homing.
                    // Failures are logged and swallowed, so the user sees no error.
                    m_homingRequest.ValueUInt = 1;
                }
                catch (sFndCLIWrapper.cnException ex) { TekLogger.LogWarn($"There was an issue when attempting to start homing. Most likely a command is already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}"); }
                catch (Exception ex) { TekLogger.LogWarn($"There was an issue when attempting to start homing. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}"); }
            }
        }

        /// <summary>
        /// Set settings for going back to home position and then execute move
        /// to return node to its homing position
        /// </summary>
        private void GoToHomePosition()
        {
            // The move is attempted only when the absolute-position command exists and reports
            // that it can run to position 0; otherwise, the limits are left untouched.
            if(m_absolutePosition != null && m_absolutePosition.CanExecute(0) == true)
            {
                // Store the old limits so we can set specific homing profile limits back to what they were
                var accelLimit = m_accelerationLimit.Value;
                var velLimit   = m_velocityLimit.Value;

                // Use homing profile limits while homing
                m_accelerationLimit.Value = m_homingAcceleration.Value;
                m_velocityLimit.Value     = m_homingVelocity.Value;

                try // I assume these can throw exceptions, using the logger out of caution
                {
                    // Home is taken as absolute position 0. The catch blocks log every exception,
                    // so the limit restore below still runs after a failed move.
                    m_absolutePosition.Execute(0);
                }
                catch (sFndCLIWrapper.cnException ex) { TekLogger.LogWarn($"There was an issue when attempting to go to home position. Most likely a command is already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}"); }
                catch (Exception ex) { TekLogger.LogWarn($"There was an issue when attempting to go to home position. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}"); }

                // Return limits back to what they were
                m_accelerationLimit.Value = accelLimit;
                // Restored as soon as Execute returns; this code does not wait for the move to
                // finish.
                m_velocityLimit.Value     = velLimit;
            }
        }

        private void SimulateHome()
        {
            // All three must exist even on IP nodes, whose branch below uses none of them.
            if (m_addToPosition == null
                || m_nodeStop == null
                || m_measuredPosition == null)
                return;
            
            try
            {
                // On IP nodes, shaft-angle methods skip simulation. Any other method writes 1 to
                // Simulate Home Target and returns without the non-IP sequence.
                if(IsIpNode == true && m_simulateHomeTarget != null)
                {
                    var homingMethod = GetHomingMethod();
                    // dont simulate for shaft angle
                    if(homingMethod == SupportedEcHomingMethods.PosShaftAngle ||
                        homingMethod == SupportedEcHomingMethods.NegShaftAngle)
                    {
                        return;
                    }

                    m_simulateHomeTarget.ValueUInt = 1;
                    return;
                }
                // Extended homing used values manually set in registers and
                // doesn't need the simulation command, as it knows when the
                // switch is 'hit' before homing is complete
                if (HomingExtended.ValueBool)
                    return;

                // Hard Stop
                if (m_homingType.ValueUInt == 0)
                {
                    // Worked example: a measured position of 500 and a home position of -100 give
                    // -500 - (-100) = -400 for the add-to-position command.
                    var updatePosition = -m_measuredPosition.Value - m_homePosition;
                    if (m_addToPosition.CanExecute(updatePosition))
                        m_addToPosition.Execute(updatePosition);

                    // The order is fixed: shift the position, hard-stop the node, move to absolute
                    // 0 with the homing limits, then mark homing complete.
                    if (m_nodeStop.CanExecute(NodeStopType.Abrupt))
                        m_nodeStop.Execute(NodeStopType.Abrupt);

                    GoToHomePosition();

                    // HomingComplete is written from this side after the move request; it is not
                    // read back from the device.
                    HomingComplete.ValueBool = true;
                }
                // Switch homing type
                else if (m_homingType.ValueUInt == 1)
                    m_simulateHardStop.ValueBool = true;
            }
            catch (sFndCLIWrapper.cnException ex) { TekLogger.LogWarn($"There was an issue when attempting to simulate home. Most likely a command is already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}"); }
            catch (Exception ex) { TekLogger.LogWarn($"There was an issue when attempting to simulate home. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}"); }
        }

        /// <summary>
        /// Set node stops to homing cancel if possible
        /// </summary>
        private void CancelHoming()
        {
            // Does nothing when the command is missing or the node reports that a homing cancel
            // cannot run now.
            if(m_nodeStop != null  && m_nodeStop.CanExecute(NodeStopType.Ramp))
            {
                try // I assume these can throw exceptions, using the logger out of caution
                {
                    m_nodeStop.Execute(NodeStopType.Ramp);
                }
                catch (sFndCLIWrapper.cnException ex) { TekLogger.LogWarn($"There was an issue when attempting to stop homing. Most likely a command is already active. ErrCode: {ex.ErrorCode} / Message: {ex.Message}"); }
                catch (Exception ex) { TekLogger.LogWarn($"There was an issue when attempting to stop homing. Most likely a command is already active. ErrCode: Generic Message: {ex.Message}"); }
            }
        }

        /// <summary>
        /// Find the node's home position based on specific command
        /// </summary>
        private void EvaluateHomePosition()
        {
            // Parses the offset text with the current culture, so "1,5" reads as 1.5 under a
            // comma-decimal culture. Text that is not a number makes double.Parse throw out of
            // this method, including during construction.
            m_homePosition = double.Parse(m_homingOffset.Value, CultureInfo.CurrentCulture);
            // Worked example: offset "100" with HomingDirection false gives -100. If the homing
            // type field reads false and OffsetMoveInHomeDir is true, the line below flips it back
            // to 100.
            m_homePosition = m_homingDirection.ValueBool ? m_homePosition : -m_homePosition;

            // Hard Stop has existing check for homed plus offset, Switch deadzone does not
            if (!m_homingType.ValueBool)
            {
                m_homePosition = m_homingOffsetDirection.ValueBool ? -m_homePosition : m_homePosition;
            }
        }
        #endregion Command Responses

        #region IDisposable
        /// <summary>
        /// Removals must match the constructor's AddHandler calls one for one, or handlers would
        /// still call into a disposed instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Remove event subscriptions
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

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

                    m_shaftHomeTarget?.ValueChanged.RemoveHandler(ShaftTarget_ValueChanged);

                    m_homingMethod?.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_homingMethod?.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
                    m_shaftHomeTarget?.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_xpsInputB.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);

                    m_inBViewModel.ValueChanged.RemoveHandler(IoB_ValueChanged);

                    // Dispose field and parameter VM's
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
                    m_inBViewModel.Dispose();
                    MoveBufAvail.Dispose();
                    MoveCmdComplete.Dispose();

                    // Dispose command objects
                    m_nodeStop?.Dispose();
                    m_addToPosition?.Dispose();
                    m_absolutePosition?.Dispose();

                    m_simulateHomeTarget?.Dispose();
                }

                // Set whether or not disposing is true, so later calls skip all cleanup.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer of its own, so this call only matters for a derived
            // class that adds one.
            GC.SuppressFinalize(this);
        }
        #endregion IDispose
    }
}
