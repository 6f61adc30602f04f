/*
 * Drives homing of one drive node. The constructor resolves the homing parameters and control-word
 * fields from either an IEcNode or an IIpNativeNode, and builds field VMs for the inputs and
 * status bits. Value-changed handlers only raise PropertyChanged for computed properties, which
 * re-read live values on every get. Five relay commands act on the drive: start and cancel pulse
 * control-word bits, go-to-home swaps the motion limits around an absolute move, and set-as-home
 * runs two node commands. StartHoming and the HomingActive handler share m_ogOpMode so the earlier
 * operating mode can be restored. Dispose detaches every handler the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// View Model for Ethernet homing actions.
    /// </summary>
    public class EtherHomingActionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Fields

        /// <summary>
        /// The node as matched by the type checks in the constructor; every later lookup,
        /// subscription and command goes through it.
        /// </summary>
        private readonly INode m_node;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Kept as the untyped base because the value may be an int or a double parameter;
        /// GetHomingMethod reads either one.
        /// </summary>
        private readonly IParameterBase m_homingMethod;
        /// <summary>
        /// Same int-or-double rule as the homing method; read through GetHomingOffset.
        /// </summary>
        private readonly IParameterBase m_homingOffset;
        /// <summary>
        /// Control-word bit pulsed 0, 1, 0 by StartHoming.
        /// </summary>
        private readonly IParamField m_homeBit;
        /// <summary>
        /// Control-word bit pulsed 0, 1, 0 by CancelHoming.
        /// </summary>
        private readonly IParamField m_halt;
        /// <summary>
        /// Read to capture m_ogOpMode and to compute HomingError, and written to switch the drive
        /// into homing mode and back.
        /// </summary>
        private readonly IParameter<uint> m_opMode;
        /// <summary>
        /// HomingError counts as set only when this field reads exactly 1.
        /// </summary>
        private readonly IParamField m_homingError;
        /// <summary>
        /// Source selectors and their inversion flags for the limit switches; AtHomeTarget picks
        /// which input to read from them.
        /// </summary>
        private readonly IFieldVM m_negLimSwitch;
        private readonly IFieldVM m_negLimSwitchInverted;
        private readonly IFieldVM m_posLimSwitch;
        private readonly IFieldVM m_posLimSwitchInverted;
        /// <summary>
        /// Source selector for the home sensor; HomingValid only checks that it is nonzero.
        /// </summary>
        private readonly IFieldVM m_homeSensor;
        /// <summary>
        /// Live state of the two inputs and of their inverted forms, read by AtHomeTarget.
        /// </summary>
        private readonly IFieldVM m_inA;
        private readonly IFieldVM m_inB;
        private readonly IFieldVM m_invInA;
        private readonly IFieldVM m_invInB;
        /// <summary>
        /// Stays null when the node lacks the parameter, because the constructor ignores the
        /// TryGetParam result.
        /// </summary>
        private readonly IParameter<int> m_shaftHomeTarget;
        /// <summary>
        /// Written true by SimulateHome.
        /// </summary>
        private readonly IFieldVM m_simulateHomeTarget;
        /// <summary>
        /// These three commands may be null when the factory has no such command; every use checks
        /// for null first.
        /// </summary>
        private readonly INodeCommand m_setAsHome;
        private readonly INodeCommand<double> m_addToPosition;
        private readonly INodeCommand<int> m_absolutePosition;
        private readonly IParameter<double> m_velCmd;
        /// <summary>
        /// Homing velocity and acceleration, used as temporary limits while GoToHomePosition starts
        /// its move.
        /// </summary>
        private readonly IParameter<double> m_homingVel;
        private readonly IParameter<double> m_homingAccel;
        /// <summary>
        /// May be null; GoToHomePosition then does nothing.
        /// </summary>
        private readonly IParameter<double> m_velLimit;
        private readonly IParameter<double> m_accelLimit;
        /// <summary>
        /// Set once so a second Dispose call does nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Operating mode to restore after homing ends; captured at construction and again on each
        /// StartHoming.
        /// </summary>
        private EcOperatingMode m_ogOpMode;

        #endregion

        #region Constructors

        /// <summary>
        /// Binds to the network tree's active node and the shared field VM factory, for code that
        /// creates the VM with no arguments.
        /// </summary>
        public EtherHomingActionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Constructs a new Ethernet homing action VM with the given node and field VM factory.
        /// </summary>
        public EtherHomingActionsVM(INode node, IFieldVMFactory fieldVmFactory)
        {
            // Declared before the branches because each branch fills them through out parameters,
            // and the shared code after the branches copies them into fields. Each branch throws
            // unless every lookup succeeded, so all of them are definitely assigned by then.
            IParameterBase homingMethod;
            IParameterBase homingOffset;
            IParameter<double> homingVel;
            IParameter<double> homingAccel;
            IParamField homingError;
            IParameter<uint> opMode;
            IParamField homeBit;
            IParamField halt;
            IParameter<double> velCmd;

            // The && chain stops at the first failed lookup and then throws, so a node missing any
            // one of these items cannot get a view model, and no half-built instance exists.
            if (node is IEcNode ecNode)
            {
                // confirm all parameters exist
                if(!(ecNode.TryGetParamBase(0x6098u, 0u, out homingMethod) &&
                     ecNode.TryGetParamBase(0x607Cu, 0u, out homingOffset) &&
                     ecNode.TryGetParam<double>(0x6099u, 2u, out homingVel) &&
                     ecNode.TryGetParam<double>(0x609Au, 0u, out homingAccel) &&
                     ecNode.TryGetField(0x6041u, 0u, "Operating Mode Specific Bit 13", out homingError) &&
                     ecNode.TryGetField(ParameterKeys.kEcControlWord, "operating mode specific bit 4", out homeBit) &&
                     ecNode.TryGetField(ParameterKeys.kEcControlWord, "halt", out halt) &&
                     ecNode.TryGetParam(ParameterKeys.peCurrentOpMode, out opMode) &&
                     ecNode.TryGetParam<double>(ParameterKeys.VelocityCmd, out velCmd)))
                {
                    // Thrown before any handler is attached, so a failed construction leaves no
                    // subscriptions on the node.
                    throw new InvalidOperationException("Required parameters are not present");
                }

                m_node = ecNode;
            }
            else if (node is IIpNativeNode motionNode)
            {
                // confirm all parameters exist
                if(!(motionNode.TryGetParamBase(ParameterKeys.iHomingMethod, out homingMethod) &&
                     motionNode.TryGetParamBase(ParameterKeys.AMCI_MOTION_HOME_OFFSET_V2, out homingOffset) &&
                     motionNode.TryGetParam<double>(ParameterKeys.AMCI_MOTION_HOMING_HSPEED_V2, out homingVel) &&
                     motionNode.TryGetParam<double>(ParameterKeys.HomingAccel, out homingAccel) &&
                     motionNode.TryGetField(ParameterKeys.AlertRegister, "HomingError", out homingError) &&
                     motionNode.TryGetParam(ParameterKeys.peCurrentOpMode, out opMode) &&
                     motionNode.TryGetParam<double>(ParameterKeys.VelocityCmd, out velCmd) &&
                     motionNode.TryGetField(ParameterKeys.PNID_IP_CONTROLWORD, "Start Homing", out homeBit) &&
                     motionNode.TryGetField(ParameterKeys.PNID_IP_CONTROLWORD, "Halt Request", out halt)))
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                // Same fields as the IEcNode branch, looked up through the motion parameter keys
                // instead of the index/subindex pairs.
                m_node = motionNode;
            }
            else
            {
                // With a null node, node?.NodeID is null and does not equal NODEID_IP, so it
                // reaches ArgumentNullException. Any other non-null node whose type matched
                // neither branch also ends there, unless its ID is NODEID_IP, which throws the
                // quiet exception instead.
                if (node?.NodeID == cliNodeIds.NODEID_IP)
                {
                    throw new QuietLogException($"Motor is an IP node and is ignored by {nameof(EtherHomingActionsVM)}.");
                }

                throw new ArgumentNullException(nameof(node));
            }

            // Cached so HasFullAccess reads this instance rather than fetching the node's access
            // level on every get.
            m_accessLevel = m_node.NodeAccessLevel;
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            m_homingMethod = homingMethod;
            m_homingOffset = homingOffset;
            m_homingVel = homingVel;
            m_homingAccel = homingAccel;
            m_homeBit = homeBit;
            m_halt = halt;
            m_opMode = opMode;
            m_velCmd = velCmd;
            m_homingError = homingError;
            // Initial snapshot of the mode, so m_ogOpMode holds a real value even if StartHoming
            // never runs.
            m_ogOpMode = (EcOperatingMode)m_opMode.Value;

            // Capture-source fields are created from the node argument and the input fields from
            // m_node; after the type checks, both refer to the same object.
            m_homeSensor = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "HomeSensorSrc");
            m_negLimSwitch = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "NegLimSwitchSrc");
            m_negLimSwitchInverted = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "NegLimSwitchSrcIsInverted");
            m_posLimSwitch = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "PosLimSwitchSrc");
            m_posLimSwitchInverted = fieldVmFactory.Create(node, ParameterKeys.InputMapReg, "PosLimSwitchSrcIsInverted");
            m_inA = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InA");
            m_inB = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InB");
            m_invInA = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InvInA");
            m_invInB = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InvInB");
            m_simulateHomeTarget = fieldVmFactory.Create(m_node, ParameterKeys.SetFlags, "Simulate Home Target");
            // The boolean result is ignored on purpose of the null handling below: a missing
            // target leaves the field null, which the ?. subscriptions and HomingValid account
            // for.
            m_node.TryGetParam(ParameterKeys.ShaftHomeTarget, out m_shaftHomeTarget);
            // A missing limit leaves the field null, and GoToHomePosition returns early in that
            // case.
            node.TryGetParam(ParameterKeys.VelocityLimit, out m_velLimit);
            node.TryGetParam(ParameterKeys.AccelLimit, out m_accelLimit);

            // Public field VMs exposed for binding; only HomingActive and HomingComplete are also
            // used by the commands here.
            MotorDisabled = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "Disabled");
            MotorEStopped = fieldVmFactory.Create(node, ParameterKeys.AlertRegister, "EStopped");
            MoveBufAvail = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "MoveBufAvail");
            MoveCmdComplete = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "MoveCmdComplete");
            HomingComplete = fieldVmFactory.Create(node, ParameterKeys.SetFlags, "Homing Complete");
            WasHomed = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "WasHomed");
            HomingActive = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "Homing");

            // Each source is wired to the handlers of every computed property that reads it. The
            // homing method feeds three handlers because HomingMethod, HomingValid and
            // AtHomeTarget all switch on it. The inversion flags and raw inputs feed only
            // AtHomeTarget, since HomingValid looks at the source selectors alone.
            m_velCmd.ValueChanged.AddHandler(VelCmd_ValueChanged);
            m_homingMethod.ValueChanged.AddHandler(HomingMethod_ValueChanged);
            m_homingMethod.ValueChanged.AddHandler(HomingValid_ValueChanged);
            m_homeSensor.ValueChanged.AddHandler(HomingValid_ValueChanged);
            m_negLimSwitch.ValueChanged.AddHandler(HomingValid_ValueChanged);
            m_posLimSwitch.ValueChanged.AddHandler(HomingValid_ValueChanged);
            // Null-conditional because the shaft target may be absent; Dispose mirrors this.
            m_shaftHomeTarget?.ValueChanged.AddHandler(HomingValid_ValueChanged);
            m_homingMethod.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_homeSensor.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_posLimSwitch.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_posLimSwitchInverted.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_negLimSwitch.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_negLimSwitchInverted.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_inA.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_inB.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_invInA.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_invInB.ValueChanged.AddHandler(AtHomeTarget_ValueChanged);
            m_homingError.ValueChanged.AddHandler(HomingError_ValueChanged);
            // The operating mode also feeds HomingError, since that flag requires homing mode as
            // well as the error bit.
            m_opMode.ValueChanged.AddHandler(HomingError_ValueChanged);

            // Each command wraps a private method that checks its own preconditions and returns
            // silently when they fail.
            StartHomingCommand = new RelayCommandWrapper(StartHoming);
            GoToHomeCommand = new RelayCommandWrapper(GoToHomePosition);
            SimulateHomeCommand = new RelayCommandWrapper(SimulateHome);
            SetThisAsHomeCommand = new RelayCommandWrapper(SetThisAsHome);
            CancelHomingCommand = new RelayCommandWrapper(CancelHoming);

            // Looked up after the field VMs and handlers; any of these may come back null and is
            // checked again at the point of use.
            m_setAsHome = m_node.CommandFactory.TryGetCommand(CommandKey.SetAsHome);
            m_addToPosition = m_node.CommandFactory.TryGetCommand<double>(CommandKey.QUEUE_CLEARING_MOUVEMENT);
            m_absolutePosition = m_node.CommandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove);
        }
        
        #endregion
        
        /// <summary>
        /// A list of the nodes that the view can be bound to.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE };

        /// <summary>
        /// Event handler for the node access changed (so we can update our access UI).
        /// </summary>
        private void Node_AccessLevelChanged(object s, EventArgs e) { OnPropertyChanged(nameof(HasFullAccess)); }
        
        #region Fields and UI elements
        
        /// <summary>
        /// true if the UI has full access to manipulate the individual node parameters
        /// </summary>
        public bool HasFullAccess => m_accessLevel?.Current >= cliNodeAccessLevel.FULL;

        /// <summary>
        /// Event handler for the homing method changed (so we can update our homing valid property).
        /// </summary>
        private void HomingMethod_ValueChanged(object sender, EventArgs args)
        {
            // HomingValid and AtHomeTarget are raised by their own handlers on the same event.
            OnPropertyChanged(nameof(HomingMethod));
        }

        /// <summary>
        /// Checks for an int parameter first, then a double. The double is truncated toward zero,
        /// so 12.9 gives 12 and -3.7 gives -3. Any other parameter type gives 0. The result is both
        /// the absolute target in GoToHomePosition and the amount added in SetThisAsHome.
        /// </summary>
        private int GetHomingOffset()
        {
            if (m_homingOffset is IParameter<int> homeOffset)
            {
                return homeOffset.Value;
            }

            if (m_homingOffset is IParameter<double> dHomeOffset)
            {
                return (int)dHomeOffset.Value;
            }

            return 0;
        }

        /// <summary>
        /// Same int-or-double reading as the offset. A double is truncated to an integer before the
        /// cast to the enum, so 3.0 and 3.9 map to the same member. Any other parameter type gives
        /// Unknown. Numbers that are not enum members still cast and reach the default branch of
        /// each switch.
        /// </summary>
        private SupportedEcHomingMethods GetHomingMethod()
        {
            if (m_homingMethod is IParameter<int> homeMethod)
            {
                return (SupportedEcHomingMethods)homeMethod.Value;
            }

            if (m_homingMethod is IParameter<double> dHomeMethod)
            {
                return (SupportedEcHomingMethods)dHomeMethod.Value;
            }

            return SupportedEcHomingMethods.NoMethod;
        }

        /// <summary>
        /// The current homing method (as mapped from the parameter).
        /// </summary>
        public EcHomingMethod HomingMethod
        {
            get
            {
                // Collapses the direction and with-home variants into one category per kind of
                // home signal.
                switch (GetHomingMethod())
                {
                    case SupportedEcHomingMethods.PosHardStop:
                    case SupportedEcHomingMethods.NegHardStop:
                        return EcHomingMethod.HardStop;

                    case SupportedEcHomingMethods.NegLimitSwitch:
                    case SupportedEcHomingMethods.PosLimitSwitch:
                        return EcHomingMethod.LimitSwitch;

                    case SupportedEcHomingMethods.NegHighHomeSensor:
                    case SupportedEcHomingMethods.NegLowHomeSensor:
                    case SupportedEcHomingMethods.PosHighHomeSensor:
                    case SupportedEcHomingMethods.PosLowHomeSensor:
                        return EcHomingMethod.HomeSensor;

                    case SupportedEcHomingMethods.NegShaftAngle:
                    case SupportedEcHomingMethods.PosShaftAngle:
                        return EcHomingMethod.ShaftAngle;

                    case SupportedEcHomingMethods.CurrentPosition:
                        return EcHomingMethod.CurrentPosition;

                    // Covers Unknown and any raw value not listed above.
                    default:
                        return EcHomingMethod.Unknown;
                }
            }
        }

        /// <summary>
        /// Signal that the validity of homing has changed.
        /// </summary>
        private void HomingValid_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HomingValid));
        }

        /// <summary>
        /// Flag for if the setup for the specified method is valid.
        /// </summary>
        public bool HomingValid
        {
            get
            {
                // Hard stop and current-position methods need no input set up, so they are always
                // valid. Sensor and limit-switch methods are valid only when their source selector
                // is nonzero.
                switch (GetHomingMethod())
                {
                    case SupportedEcHomingMethods.NegHardStop:
                    case SupportedEcHomingMethods.PosHardStop:
                    case SupportedEcHomingMethods.CurrentPosition:
                        return true;

                    case SupportedEcHomingMethods.PosHighHomeSensor:
                    case SupportedEcHomingMethods.NegHighHomeSensor:
                    case SupportedEcHomingMethods.PosLowHomeSensor:
                    case SupportedEcHomingMethods.NegLowHomeSensor:
                        // All four home-sensor variants share the single home-sensor source
                        // selector.
                        return m_homeSensor.ValueUInt != 0;

                    case SupportedEcHomingMethods.PosLimitSwitch:
                        return m_posLimSwitch.ValueUInt != 0;

                    case SupportedEcHomingMethods.NegLimitSwitch:
                        return m_negLimSwitch.ValueUInt != 0;

                    case SupportedEcHomingMethods.NegShaftAngle:
                    case SupportedEcHomingMethods.PosShaftAngle:
                        // m_shaftHomeTarget is readonly and set once in the constructor, so this
                        // result is fixed for the life of the VM even though its handler still
                        // fires.
                        return m_shaftHomeTarget != null;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Signal that the home target state has changed.
        /// </summary>
        private void AtHomeTarget_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(AtHomeTarget));
        }

        /// <summary>
        /// Flag for if we are currently at the home target for the specified method.
        /// </summary>
        public bool AtHomeTarget
        {
            get
            {
                // Reads the live input picked by the method's source selector. Home-sensor methods
                // use the plain input for positive directions and the inverted input for negative
                // directions, whatever the switch inversion flags say. Limit-switch methods choose
                // plain or inverted by their own inversion flag.
                switch (GetHomingMethod())
                {
                    case SupportedEcHomingMethods.PosHighHomeSensor:
                    case SupportedEcHomingMethods.PosLowHomeSensor:
                        // A source value other than InputA or InputB matches no case and breaks
                        // out to the final false.
                        switch ((InputMapRegSrc)m_homeSensor.ValueUInt)
                        {
                            case InputMapRegSrc.InputA:
                                return m_inA.ValueBool;
                            case InputMapRegSrc.InputB:
                                return m_inB.ValueBool;
                        }
                        // Leaves the outer switch and falls through to the return false at the
                        // end.
                        break;

                    case SupportedEcHomingMethods.NegHighHomeSensor:
                    case SupportedEcHomingMethods.NegLowHomeSensor:
                        switch ((InputMapRegSrc)m_homeSensor.ValueUInt)
                        {
                            case InputMapRegSrc.InputA:
                                return m_invInA.ValueBool;
                            case InputMapRegSrc.InputB:
                                return m_invInB.ValueBool;
                        }
                        break;

                    case SupportedEcHomingMethods.PosLimitSwitch:
                        switch ((InputMapRegSrc)m_posLimSwitch.ValueUInt)
                        {
                            case InputMapRegSrc.InputA:
                                // Example: positive limit switch on InputA with its inverted flag
                                // true returns m_invInA.ValueBool; with the flag false it returns
                                // m_inA.ValueBool.
                                return m_posLimSwitchInverted.ValueBool ? m_invInA.ValueBool : m_inA.ValueBool;
                            case InputMapRegSrc.InputB:
                                return m_posLimSwitchInverted.ValueBool ? m_invInB.ValueBool : m_inB.ValueBool;
                        }
                        break;

                    case SupportedEcHomingMethods.NegLimitSwitch:
                        switch ((InputMapRegSrc)m_negLimSwitch.ValueUInt)
                        {
                            case InputMapRegSrc.InputA:
                                // Same selection as the positive switch, driven by the negative
                                // switch's own source and inversion flag.
                                return m_negLimSwitchInverted.ValueBool ? m_invInA.ValueBool : m_inA.ValueBool;
                            case InputMapRegSrc.InputB:
                                return m_negLimSwitchInverted.ValueBool ? m_invInB.ValueBool : m_inB.ValueBool;
                        }
                        break;

                    default:
                        // Hard stop, shaft angle, current position and unknown methods have no
                        // sensed input, so they never report being at the target.
                        return false;
                }

                // out of bounds / unknown input 
                return false;
            }
        }

        /// <summary>
        /// Event handler for when the homing error has changed value.
        /// </summary>
        private void HomingError_ValueChanged(object sender, EventArgs e)
        {
            // Raised for both the error field and the operating mode, since HomingError is true
            // only when the field reads 1 and the mode is homing mode.
            OnPropertyChanged(nameof(HomingError));
        }

        /// <summary>
        /// Flag for if the homing has auto-canceled due to encoder feedback error.
        /// </summary>
        public bool HomingError => (m_homingError.Value == 1) && (m_opMode.Value == (byte)EcOperatingMode.Homing);

        /// <summary>
        /// Field VM for if the drive is disabled.
        /// </summary>
        public IFieldVM MotorDisabled { get; }

        /// <summary>
        /// Field VM for if the drive is in an estopped state.
        /// </summary>
        public IFieldVM MotorEStopped { get; }

        /// <summary>
        /// Field VM for homing complete.
        /// </summary>
        public IFieldVM HomingComplete { get; }

        /// <summary>
        /// Field VM for homing active.
        /// </summary>
        public IFieldVM HomingActive { get; }

        /// <summary>
        /// Field VM for was homed.
        /// </summary>
        public IFieldVM WasHomed { get; }

        /// <summary>
        /// Field VM for move buffer available.
        /// </summary>
        public IFieldVM MoveBufAvail { get; }

        /// <summary>
        /// Field VM for move command complete.
        /// </summary>
        public IFieldVM MoveCmdComplete { get; }

        /// <summary>
        /// Event handler for the velocity command value to trigger an update of VelocityCommand
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="eventArgs">The value change event</param>
        private void VelCmd_ValueChanged(object sender, EventArgs eventArgs)
        {
            // VelocityCommanded is true for any nonzero commanded velocity, including negative
            // values.
            OnPropertyChanged(nameof(VelocityCommanded));
        }

        /// <summary>
        /// Check state machine status for vel cmd !=0
        /// </summary>
        public bool VelocityCommanded => m_velCmd.Value != 0;

        #endregion

        #region StartHoming

        /// <summary>
        /// Command to begin homing (if possible).
        /// </summary>
        public IRelayCommand StartHomingCommand { get; }

        /// <summary>
        /// Perform home start, if can.
        /// </summary>
        private void StartHoming()
        {
            // Does nothing without full access, with an invalid setup, or while a homing run is
            // already active, so a second press cannot restart a run in progress.
            if (HasFullAccess && HomingValid && !HomingActive.ValueBool)
            {
                try
                {
                    // Captured right before the switch, so the restore returns to the mode active
                    // at this start rather than the one seen at construction.
                    m_ogOpMode = (EcOperatingMode)m_opMode.Value;
                    // Attached before any write, so the end of this run is observed; the handler
                    // removes itself once HomingActive reads false.
                    HomingActive.ValueChanged.RemoveHandler(HomingActive_ValueChanged);
                    HomingActive.ValueChanged.AddHandler(HomingActive_ValueChanged);
                    // The mode is written before the bit pulse, so the drive is already in homing
                    // mode when the rising edge arrives.
                    m_opMode.ValueSetRequest((uint)EcOperatingMode.Homing);
                    // Writing 0 first guarantees a 0-to-1 edge even if the bit was left at 1.
                    // Returning it to 0 afterwards lets the next start make a new edge.
                    m_homeBit.ValueSetRequest((uint)0);
                    m_homeBit.ValueSetRequest((uint)1); // start homing with rising edge
                    m_homeBit.ValueSetRequest((uint)0);
                }
                catch (cnException cle)
                {
                    // Both catch blocks log and swallow, so no exception leaves the command.
                    TekLogger.LogWarn("There was an issue when attempting to start homing. Most likely a command is " +
                                      $"already active. ErrCode: {cle.ErrorCode} / Message: {cle.Message}", "StartHoming");
                }
                catch (Exception ex)
                {
                    TekLogger.LogWarn("There was an issue when attempting to start homing. Most likely a command is "
                                      + $"already active. ErrCode: Generic Message: {ex.Message}", "StartHoming");
                }
            }
        }

        /// <summary>
        /// Monitor for the HomingActive field to transition from true to false.
        /// </summary>
        private void HomingActive_ValueChanged(object sender, ValueChangedEventArgs<string> args)
        {
            // NOTE: it takes time for drive to reflect true value in reading back status word bit
            Task.Run(() =>
            {
                // Runs on the thread pool. The handler fires on every change, so it re-reads the
                // field and acts only when homing is no longer active.
                if (!HomingActive.ValueBool)
                {
                    // homing is done (or was canceled), time to restore settings when the drive saw fit to finish
                    // we have to wait for the drive to update our mode of operation (appears to take ~150ms)
                    HomingActive.ValueChanged.RemoveHandler(HomingActive_ValueChanged);
                    // The handler is already removed, so changes during this wait cannot schedule
                    // a second restore. The sleep blocks only this worker thread.
                    Thread.Sleep(250);
                    // HomingError itself requires homing mode, so after the wait this reads true
                    // only if the drive is still in homing mode with the error bit set.
                    if (!HomingError) // when homing error, we cancel on our end as well and all is stopped
                    {
                        // Returns the drive to the mode captured in StartHoming.
                        m_opMode.ValueSetRequest((uint)m_ogOpMode);
                    }
                }
            });
        }
        #endregion

        #region GoToHome

        /// <summary>
        /// Command to move to home position (if possible).
        /// </summary>
        public IRelayCommand GoToHomeCommand { get; }

        /// <summary>
        /// Perform move to home position, if can.
        /// </summary>
        private void GoToHomePosition()
        {
            // Computed before the checks because CanExecute is asked about the same target that
            // Execute will receive.
            int homingOffset = GetHomingOffset();

            // confirm all commands are still valid
            if(m_absolutePosition == null || !m_absolutePosition.CanExecute(homingOffset) ||
               m_accelLimit == null || m_velLimit == null ||
               double.IsNaN(m_homingVel.Value) || double.IsNaN(m_homingAccel.Value))
            {
                // Returns silently when the move command or a limit is missing, the command
                // rejects the target, or the homing velocity or acceleration reads NaN. In that
                // case no limits have been touched yet.
                return;
            }

            // record current limits
            var accelX = m_accelLimit.Value;
            // Both current limits are saved before they are overwritten, so they can be put back
            // after the move starts.
            var vCap = m_velLimit.Value;
            // set up for attempt
            m_accelLimit.ValueSetRequest(m_homingAccel.Value);
            // While the move starts, it is capped by the homing velocity and acceleration instead
            // of the normal limits.
            m_velLimit.ValueSetRequest(m_homingVel.Value);

            try
            {
                // Go to home position takes into account offset!
                m_absolutePosition.Execute(homingOffset);
            }
            catch (cnException cle)
            {
                // Both catch blocks swallow the failure, so control always reaches the limit
                // restore below.
                TekLogger.LogWarn("There was an issue when attempting to go to home position. Most likely a " +
                                  $"command is already active. ErrCode: {cle.ErrorCode} / Message: {cle.Message}", "GoToHomePosition");
            }
            catch (Exception ex)
            {
                TekLogger.LogWarn("There was an issue when attempting to go to home position. Most likely a command is "
                                  + $"already active. ErrCode: Generic Message: {ex.Message}", "GoToHomePosition");
            }

            // re-store after the move is at least begun
            m_accelLimit.ValueSetRequest(accelX);
            // Runs after a successful start and after a caught failure alike. The limits are put
            // back once the move has been issued, not once it finishes.
            m_velLimit.ValueSetRequest(vCap);
        }
        #endregion

        #region SimulateHome

        /// <summary>
        /// Command to simulate home at current position.
        /// </summary>
        public IRelayCommand SimulateHomeCommand { get; }

        /// <summary>
        /// Perform the simulation of homing, if can.
        /// </summary>
        private void SimulateHome()
        {
            // Unlike the other commands, this one has no access or state check.
            try
            {
                // Only sets the bit to true; nothing here clears it afterwards.
                m_simulateHomeTarget.ValueBool = true;
            }
            catch (cnException cle)
            {
                TekLogger.LogWarn("There was an issue when attempting to simulate home. Most likely a command is " +
                                  $"already active. ErrCode: {cle.ErrorCode} / Message: {cle.Message}", "SimulateHome");
            }
            catch (Exception ex)
            {
                TekLogger.LogWarn("There was an issue when attempting to simulate home. Most likely a command is "
                                  + $"already active. ErrCode: Generic Message: {ex.Message}", "SimulateHome");
            }
        }

        #endregion

        #region SetThisAsHome

        /// <summary>
        /// Command to set current position as home.
        /// </summary>
        public IRelayCommand SetThisAsHomeCommand { get; }

        /// <summary>
        /// Perform the setting of the home at current position, if can.
        /// </summary>
        private void SetThisAsHome()
        {
            // Read once and used for both the CanExecute check and the Execute call, so the
            // checked value is the one applied.
            int homingOffset = GetHomingOffset();
            // Both commands must exist and accept their arguments, or nothing runs; a partial
            // set-as-home cannot start from a failed check.
            if (m_setAsHome == null || !m_setAsHome.CanExecute() || m_addToPosition == null ||
                !m_addToPosition.CanExecute(homingOffset))
            {
                return;
            }

            try
            {
                // SET_AS_HOME runs first, then the homing offset is passed to the queue-clearing
                // command. The int converts to a double, so an offset of 500 is sent as 500.0.
                m_setAsHome.Execute();
                m_addToPosition.Execute(homingOffset);

                // Reached only if both commands returned without throwing; a failure above leaves
                // the field unchanged.
                HomingComplete.ValueBool = true; // true is for most accurate emulation of homing
            }
            catch (cnException cle)
            {
                // Logs and swallows, like the other commands.
                TekLogger.LogWarn("There was an issue when attempting to got set this position as home. Most "
                                  + $"likely a command is already active. ErrCode: {cle.ErrorCode} / Message:" +
                                  $" {cle.Message}", "SetThisAsHome");
            }
            catch (Exception ex)
            {
                TekLogger.LogWarn("There was an issue when attempting to got set this position as home. Most likely a command is "
                                  + $"already active. ErrCode: Generic Message: {ex.Message}", "SetThisAsHome");
            }
        }
        #endregion

        #region CancelHoming

        /// <summary>
        /// Command to cancel in progress homing, if any.
        /// </summary>
        public IRelayCommand CancelHomingCommand { get; }

        /// <summary>
        /// Perform the cancelling of any in progress homing.
        /// </summary>
        private void CancelHoming()
        {
            // Ignored without full access or when no homing run is active.
            if (HasFullAccess && HomingActive.ValueBool)
            {
                try
                {
                    // Same 0, 1, 0 edge pattern as the start bit. When HomingActive later drops,
                    // the handler attached in StartHoming restores the earlier mode, unless a
                    // homing error is set.
                    m_halt.ValueSetRequest((uint)0);
                    m_halt.ValueSetRequest((uint)1);
                    m_halt.ValueSetRequest((uint)0);
                }
                catch (cnException cle)
                {
                    TekLogger.LogWarn("There was an issue when attempting to stop homing. Most likely a command is " +
                                      $"already active. ErrCode: {cle.ErrorCode} / Message: {cle.Message}", "CancelHoming");
                }
                catch (Exception ex)
                {
                    TekLogger.LogWarn("There was an issue when attempting to stop homing. Most likely a command is "
                                      + $"already active. ErrCode: Generic Message: {ex.Message}", "CancelHoming");
                }
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Makes a repeated Dispose a no-op.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes exactly the handlers the constructor added, in the same pairing; the
                    // shaft target again uses ?. because it may be null.
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_velCmd.ValueChanged.RemoveHandler(VelCmd_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_homeSensor.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_negLimSwitch.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_posLimSwitch.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_shaftHomeTarget?.ValueChanged.RemoveHandler(HomingValid_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_homeSensor.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_posLimSwitch.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_posLimSwitchInverted.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_negLimSwitch.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_negLimSwitchInverted.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_inA.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_inB.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_invInA.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_invInB.ValueChanged.RemoveHandler(AtHomeTarget_ValueChanged);
                    m_homingError.ValueChanged.RemoveHandler(HomingError_ValueChanged);
                    m_opMode.ValueChanged.RemoveHandler(HomingError_ValueChanged);
                    // Disposes the field VMs created by the factory. The commands use ?. because
                    // their lookups may have returned null.
                    m_homeSensor.Dispose();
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
                    HomingActive.ValueChanged.RemoveHandler(HomingActive_ValueChanged);
                    HomingActive.Dispose();
                    m_setAsHome?.Dispose();
                    m_addToPosition?.Dispose();
                    m_absolutePosition?.Dispose();
                }

                // Set whether or not managed cleanup ran, so the guard holds for both paths.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Standard dispose pattern: managed cleanup runs through Dispose(true), then
            // finalization is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
