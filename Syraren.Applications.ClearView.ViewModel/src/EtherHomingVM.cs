/*
 * Presents a drive's homing settings for editing and turns them into warning flags. The
 * constructor chooses one of three parameter sets by node type, wraps the speeds, acceleration,
 * offset, torque and clearance in parameter view models, and subscribes handlers to every
 * underlying value. Changes flow both ways. A method or direction picked in the view is folded
 * into one combined code and written to the drive, and a new code from the drive is split back
 * into method and direction. Warning properties are either computed on read or stored by a
 * handler, and each handler raises PropertyChanged. Dispose detaches all of these handlers and
 * releases the child view models and the timer.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The node passed to the constructor fixes every parameter and field this instance uses.
    /// Nothing in the class replaces them afterwards.
    /// </summary>
    public class EtherHomingVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        // EtherCAT object dictionary indices
        private const uint EcHomingMethodIndex = 0x6098;
        private const uint EcOpModeDisplayIndex = 0x6061;
        /// <summary>
        /// This index is read at subindex 1 for the fast speed and subindex 2 for the slow speed.
        /// The other indices are read at subindex 0.
        /// </summary>
        private const uint EcHomingSpeedsIndex = 0x6099;
        private const uint EcHomingAccelIndex = 0x609A;
        private const uint EcHomeOffsetIndex = 0x607C;
        private const uint EcMaxTorqueIndex = 0x6072;
        private const uint EcPositiveTorqueLimitIndex = 0x60E0;
        private const uint EcNegativeTorqueLimitIndex = 0x60E1;

        // Node parameter keys
        private const ParameterKeys HomingMethodKey = (ParameterKeys) 539;
        private const ParameterKeys NativeOpModeDisplayKey = (ParameterKeys) 543;
        private const ParameterKeys NativeHomingSpeedKey = (ParameterKeys) 246;
        private const ParameterKeys HomingSpeedKey = (ParameterKeys) 657;
        private const ParameterKeys HomingSpeedTwoKey = (ParameterKeys) 540;
        private const ParameterKeys NativeHomingAccDecKey = (ParameterKeys) 344;
        private const ParameterKeys HomingAccDecKey = (ParameterKeys) 656;
        private const ParameterKeys HomingOffsetKey = (ParameterKeys) 557;
        /// <summary>
        /// These three limits feed TorqueWarning. On non-IsScIp nodes their values are divided by
        /// 10 before the comparison.
        /// </summary>
        private const ParameterKeys TorqueLimitKey = (ParameterKeys) 13;
        private const ParameterKeys PositiveTorqueLimitKey = (ParameterKeys) 545;
        private const ParameterKeys NegativeTorqueLimitKey = (ParameterKeys) 546;
        private const ParameterKeys HomeSensorInvertedKey = (ParameterKeys) 528;
        private const ParameterKeys HomingTorqueKey = (ParameterKeys) 366;
        private const ParameterKeys InputSourcesKey = (ParameterKeys) 519;
        private const ParameterKeys HomingStatusKey = (ParameterKeys) 181;
        /// <summary>
        /// Only EtherCAT nodes read EcHomeClearanceKey. The other node families read
        /// HomeClearanceKey, and the constructor's hasHomingClearance flag makes the choice.
        /// </summary>
        private const ParameterKeys EcHomeClearanceKey = (ParameterKeys) 258;
        private const ParameterKeys HomeClearanceKey = (ParameterKeys) 510;
        /// <summary>
        /// These keys are read with plain TryGetParam outside the required set. The matching fields
        /// stay null on nodes without them, and every reader checks for null.
        /// </summary>
        private const ParameterKeys ShaftHomeTargetKey = (ParameterKeys) 508;
        private const ParameterKeys ResolutionActiveKey = (ParameterKeys) 267;
        private const ParameterKeys MechanicalPositionKey = (ParameterKeys) 364;
        private const ParameterKeys IndexCountKey = (ParameterKeys) 368;
        private const ParameterKeys DistanceIntoSwitchKey = (ParameterKeys) 347;
        private const ParameterKeys ReturnAndSearchDelayKey = (ParameterKeys) 212;

        // Supported node types
        private const cliNodeIds EcNodeId = (cliNodeIds) 15;
        private const cliNodeIds Ec1GNodeId = (cliNodeIds) 18;
        private const cliNodeIds ScIntegratedNodeId = (cliNodeIds) 16;

        /// <summary>
        /// Binds to whichever node is active in the network tree when the instance is created. It
        /// uses the shared factory instances and the default unit style selector.
        /// </summary>
        public EtherHomingVM() : this(ClearView.Instance.NetworkTree.ActiveNode, (IParamVMFactory) ParamVMFactory.Instance,
            Field.FieldVMFactory.Instance, UnitDisplayStyleDefault.Selector)
        {
        }

        /// <summary>
        /// This is an instance field rather than shared, because the IIpNode path removes entries
        /// from it. A shared table would lose those entries for every other instance as well.
        /// </summary>
        private readonly IDictionary<SupportedEcHomingMethods, string> m_homingMethodToNameDict =
            new Dictionary<SupportedEcHomingMethods, string>
            {
                { SupportedEcHomingMethods.PosHardStop, "Hard Stop, CW(-)" },
                { SupportedEcHomingMethods.NegHardStop, "Hard Stop, CCW(+)" },
                { SupportedEcHomingMethods.NoMethod, "No Method" },
                { SupportedEcHomingMethods.PosLimitSwitch, "Limit Switch, CCW(+)" },
                { SupportedEcHomingMethods.NegLimitSwitch, "Limit Switch, CW(-)" },
                { SupportedEcHomingMethods.PosHighHomeSensor, "Home Sensor (Turns On), CCW(+)" },
                { SupportedEcHomingMethods.NegHighHomeSensor, "Home Sensor (Turns On), CW(-)" },
                { SupportedEcHomingMethods.PosLowHomeSensor, "Home Sensor (Turns Off), CCW(+)" },
                { SupportedEcHomingMethods.NegLowHomeSensor, "Home Sensor (Turns Off), CW(-)" },
                { SupportedEcHomingMethods.NegShaftAngle, "Shaft Angle, CW(-)" },
                { SupportedEcHomingMethods.PosShaftAngle, "Shaft Angle, CCW(+)" },
                { SupportedEcHomingMethods.CurrentPosition, "Current Position" }
            };

        /// <summary>
        /// Maps the inversion flag to text for the view: false reads "Turns On" and true reads
        /// "Turns Off".
        /// </summary>
        public IReadOnlyDictionary<bool, string> InputCapturePolarityDictionary { get; } =
            new Dictionary<bool, string>
            {
                {false, "Turns On"},
                {true, "Turns Off"}
            };

        /// <summary>
        /// A node matching none of the three node interfaces, null included, throws
        /// ArgumentNullException. A missing required parameter throws InvalidOperationException.
        /// The optional parameters may be absent without error.
        /// </summary>
        public EtherHomingVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory,
            IUnitDisplayStyleSelector styleSelector)
        {
            ShaftAngleWasSet = false;
            // Starts a 5000 ms window during which ShaftAngleWasSet stays true after a capture.
            // The Elapsed handler then clears it.
            m_shaftAngleTimer = new System.Timers.Timer(5000);
            m_shaftAngleTimer.Elapsed += ShaftAngleTimer_Elapsed;
            IsScIp = false;

            IParameterBase homingMethod;
            // Stays null on the IIpNode path, which reads no operating-mode display. OpMode then
            // always returns its error text.
            IParameterBase opModeDisplay = null;
            IParameter<double> fastHomingVel,
                slowHomingVel,
                trqLim = null,
                posTrqLim = null,
                negTrqLim = null;
            IParameter<uint> homeSensorInverted;

            bool hasHomingClearance;
            // The lookups are chained with ||, so the first one that fails skips the rest and
            // throws. Past this if, every out value is therefore set.
            if (node is IEcNode ecNode)
            {
                // Get parameters appropriate for an EtherCAT node
                if (!ecNode.TryGetParamBase(EcHomingMethodIndex, 0u, out homingMethod) ||
                    !ecNode.TryGetParamBase(EcOpModeDisplayIndex, 0u, out opModeDisplay) ||
                    !ecNode.TryGetParam(EcHomingSpeedsIndex, 1u, out fastHomingVel) ||
                    !ecNode.TryGetParam(EcHomingSpeedsIndex, 2u, out slowHomingVel) ||
                    !ecNode.TryGetParam(EcHomingAccelIndex, 0u, out IParameter<double> homingAccDec) ||
                    !ecNode.TryGetParamBase(EcHomeOffsetIndex, 0u, out IParameterBase homingOffset) ||
                    !ecNode.TryGetParam(EcMaxTorqueIndex, 0u, out trqLim) ||
                    !ecNode.TryGetParam(EcPositiveTorqueLimitIndex, 0u, out posTrqLim) ||
                    !ecNode.TryGetParam(EcNegativeTorqueLimitIndex, 0u, out negTrqLim) ||
                    !ecNode.TryGetParam(HomeSensorInvertedKey, out homeSensorInverted)
                    )
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                // EtherCAT parameters go to the factory as IEcParameterBase with no name format.
                // The other two branches pass INodeParameterBase with DisplayLong.
                HomingVelocityFast = paramVmFactory.Create(node, (IEcParameterBase) fastHomingVel,
                    "Speed During Search for Sensor");
                HomingVelocitySlow = paramVmFactory.Create(node, (IEcParameterBase) slowHomingVel,
                    "Homing Speed");
                HomingAcceleration =
                    paramVmFactory.Create(node, (IEcParameterBase) homingAccDec, "Homing Accel/Decel");
                EcHomingOffset = paramVmFactory.Create(node, (IEcParameterBase) homingOffset, "Home Offset");
                // Selects EcHomeClearanceKey when the hard-stop clearance view model is created
                // further down.
                hasHomingClearance = true;
            }
            else
            {
                // IIpNativeNode is tested before IIpNode, so a node matching both takes the native
                // branch.
                if (!(node is IIpNativeNode ipNativeNode))
                {
                    if (!(node is IIpNode slVinNode))
                    {
                        throw new ArgumentNullException(nameof(node));
                    }

                    // Unlike the other branches, this one also requires the drive homing torque,
                    // which TorqueWarning compares directly. It reads no operating-mode display.
                    if (!slVinNode.TryGetParamBase(HomingMethodKey, out homingMethod) ||
                        !slVinNode.TryGetParam(HomingSpeedKey, out fastHomingVel) ||
                        !slVinNode.TryGetParam(HomingSpeedTwoKey, out slowHomingVel) ||
                        !slVinNode.TryGetParam(HomingAccDecKey,
                            out IParameter<double> homingAccDec) ||
                        !slVinNode.TryGetParamBase(HomingOffsetKey,
                            out IParameterBase homingOffset) ||
                        !slVinNode.TryGetParam(TorqueLimitKey, out trqLim) ||
                        !slVinNode.TryGetParam(PositiveTorqueLimitKey, out posTrqLim) ||
                        !slVinNode.TryGetParam(NegativeTorqueLimitKey, out negTrqLim) ||
                        !slVinNode.TryGetParam(HomeSensorInvertedKey, out homeSensorInverted) ||
                        !slVinNode.TryGetParam(HomingTorqueKey, out m_homingTrqDrive)
                        )
                    {
                        throw new InvalidOperationException("Required parameters are not present");
                    }

                    HomingVelocityFast = paramVmFactory.Create(node, (INodeParameterBase) fastHomingVel,
                        "Speed During Search for Sensor", nameFormat: ParamNameFormat.DisplayLong);
                    HomingVelocitySlow = paramVmFactory.Create(node, (INodeParameterBase) slowHomingVel,
                        "Homing Speed", nameFormat: ParamNameFormat.DisplayLong);
                    HomingAcceleration =
                        paramVmFactory.Create(node, (INodeParameterBase) homingAccDec, "Homing Accel/Decel",
                            nameFormat: ParamNameFormat.DisplayLong);
                    EcHomingOffset = paramVmFactory.Create(node, (INodeParameterBase) homingOffset, "Home Offset",
                        nameFormat: ParamNameFormat.DisplayLong);
                    // Marks the node as IsScIp, which changes how TorqueWarning compares and
                    // leaves m_opModeDisplay null.
                    IsScIp = true;
                    // Removes both limit-switch methods from this instance's name table. On this
                    // node family HomingMethodName therefore shows those codes as Unsupported.
                    m_homingMethodToNameDict.Remove(SupportedEcHomingMethods.PosLimitSwitch);
                    m_homingMethodToNameDict.Remove(SupportedEcHomingMethods.NegLimitSwitch);
                    hasHomingClearance = false;
                }
                else
                {
                    // The fast speed and acceleration come from the native keys. The slow speed,
                    // offset, torque limits and sensor inversion use the same keys as the IIpNode
                    // branch.
                    if (!ipNativeNode.TryGetParamBase(HomingMethodKey,
                            out homingMethod) ||
                        !ipNativeNode.TryGetParamBase(NativeOpModeDisplayKey,
                            out opModeDisplay) ||
                        !ipNativeNode.TryGetParam(NativeHomingSpeedKey, out fastHomingVel) ||
                        !ipNativeNode.TryGetParam(HomingSpeedTwoKey, out slowHomingVel) ||
                        !ipNativeNode.TryGetParam(NativeHomingAccDecKey,
                            out IParameter<double> homingAccDec) ||
                        !ipNativeNode.TryGetParamBase(HomingOffsetKey,
                            out IParameterBase homingOffset) ||
                        !ipNativeNode.TryGetParam(TorqueLimitKey, out trqLim) ||
                        !ipNativeNode.TryGetParam(PositiveTorqueLimitKey,
                            out posTrqLim) ||
                        !ipNativeNode.TryGetParam(NegativeTorqueLimitKey,
                            out negTrqLim) ||
                        !ipNativeNode.TryGetParam(HomeSensorInvertedKey, out homeSensorInverted))
                    {
                        throw new InvalidOperationException("Required parameters are not present");
                    }

                    HomingVelocityFast = paramVmFactory.Create(node, (INodeParameterBase) fastHomingVel,
                        "Speed During Search for Sensor", nameFormat: ParamNameFormat.DisplayLong);
                    HomingVelocitySlow = paramVmFactory.Create(node, (INodeParameterBase) slowHomingVel,
                        "Homing Speed", nameFormat: ParamNameFormat.DisplayLong);
                    HomingAcceleration = paramVmFactory.Create(node, (INodeParameterBase) homingAccDec,
                        "Homing Accel/Decel", nameFormat: ParamNameFormat.DisplayLong);
                    EcHomingOffset = paramVmFactory.Create(node, (INodeParameterBase) homingOffset, "Home Offset",
                        nameFormat: ParamNameFormat.DisplayLong);
                    hasHomingClearance = false;
                }
            }

            m_homeSensorInverted = homeSensorInverted;

            //Unconditional parameters
            m_homingMethod = homingMethod;
            // On the IIpNode path opModeDisplay was never assigned, so the field keeps its null
            // default.
            if (!IsScIp)
            {
                m_opModeDisplay = opModeDisplay;
            }

            m_fastHomingVel = fastHomingVel;
            m_slowHomingVel = slowHomingVel;
            m_trqLim = trqLim;
            m_posTrqLim = posTrqLim;
            m_negTrqLim = negTrqLim;

            // Fields
            m_homeSensor = fieldVmFactory.Create(node, InputSourcesKey, "HomeSensorSrc");
            m_negLimSwitch = fieldVmFactory.Create(node, InputSourcesKey, "NegLimSwitchSrc");
            m_negLimSwitchInverted = fieldVmFactory.Create(node, InputSourcesKey, "NegLimSwitchSrcIsInverted");
            m_posLimSwitch = fieldVmFactory.Create(node, InputSourcesKey, "PosLimSwitchSrc");
            m_posLimSwitchInverted = fieldVmFactory.Create(node, InputSourcesKey, "PosLimSwitchSrcIsInverted");
            m_interlockSrc = fieldVmFactory.Create(node, InputSourcesKey, "InterlockSrc");
            // This is a second view model on the same HomeSensorSrc field. The private
            // m_homeSensor feeds the warning logic, and this public one is exposed for binding.
            // Each is disposed on its own.
            HomeSensor = fieldVmFactory.Create(node, InputSourcesKey, "HomeSensorSrc");
            HomingActive = fieldVmFactory.Create(node, HomingStatusKey, "Homing");

            // Required Hardstop Clearance
            var result = paramVmFactory.TryCreate(node, HomingTorqueKey, ParamNameFormat.DisplayLong);
            // Only the view model in Item2 of the TryCreate result is kept.
            HomingTorque = result.Item2;
            // EtherCAT nodes get the EtherCAT clearance key and the other families get the generic
            // one, following the flag set in the branches above.
            result = paramVmFactory.TryCreate(node, hasHomingClearance ? EcHomeClearanceKey : HomeClearanceKey,
                ParamNameFormat.DisplayLong);
            HardstopHomeClearance = result.Item2;
            // Each miss leaves its field null, and no exception is raised for these.
            node.TryGetParam(ShaftHomeTargetKey, out m_shaftHomeTarget);
            node.TryGetParam(ResolutionActiveKey, out m_stepResActive);
            node.TryGetParam(MechanicalPositionKey, out m_mechanicalPosition);
            node.TryGetParam(IndexCountKey, out m_indexCount);
            node.TryGetParam(DistanceIntoSwitchKey, out m_distIntoSwitch);
            node.TryGetParam(ReturnAndSearchDelayKey, out m_rasDelayTime);

            m_homingMethod.ValueChanged.AddHandler(HomingMethod_ValueChanged);
            // Runs once by hand so HomingMethod, HomingDirection and the derived name and number
            // match the drive's current code before the view first reads them.
            HomingMethod_ValueChanged(this, EventArgs.Empty);
            m_homingMethod.WriteAccessChanged.AddHandler(HomingMethod_WriteAccessChanged);

            // A change to either limit-switch inversion re-sends the combined method code built
            // from the current method and direction.
            m_posLimSwitchInverted.ValueChanged.AddHandler(HomingMethodPolarity_ValueChanged);
            m_negLimSwitchInverted.ValueChanged.AddHandler(HomingMethodPolarity_ValueChanged);

            // Homing warnings
            m_homingMethod.ValueChanged.AddHandler(HomeTargetWarnings_ValueChanged);
            // The home-target and input-conflict flags are stored values, not computed ones. They
            // are recalculated on any change of the method or of the four source fields, and once
            // straight after subscribing.
            m_homeSensor.ValueChanged.AddHandler(HomeTargetWarnings_ValueChanged);
            m_posLimSwitch.ValueChanged.AddHandler(HomeTargetWarnings_ValueChanged);
            m_negLimSwitch.ValueChanged.AddHandler(HomeTargetWarnings_ValueChanged);
            m_interlockSrc.ValueChanged.AddHandler(HomeTargetWarnings_ValueChanged);
            HomeTargetWarnings_ValueChanged(this, EventArgs.Empty);

            // Torque warnings
            ((IParameterBase) m_trqLim)?.ValueChanged.AddHandler(TorqueWarning_ValueChanged);
            ((IParameterBase) m_posTrqLim)?.ValueChanged.AddHandler(TorqueWarning_ValueChanged);
            ((IParameterBase) m_negTrqLim)?.ValueChanged.AddHandler(TorqueWarning_ValueChanged);
            // HomingTorque is dereferenced directly here, so TryCreate must have returned a view
            // model for the homing torque key.
            HomingTorque.ValueChanged.AddHandler(TorqueWarning_ValueChanged);

            // Homing Clearance warnings
            HardstopHomeClearance.ValueChanged.AddHandler(ClearanceWarning_ValueChanged);
            // ClearanceWarning only holds for HardStop, so a change of method announces it again
            // as well.
            m_homingMethod.ValueChanged.AddHandler(ClearanceWarning_ValueChanged);

            // Shaft Homing warnings
            m_homingMethod.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            ((IParameterBase) m_indexCount)?.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);

            ((IParameterBase) m_shaftHomeTarget)?.ValueChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            ((IParameterBase) m_shaftHomeTarget)?.WriteAccessChanged.AddHandler(SetHomeShaftWarning_ValueChanged);
            // Wraps SetShaftHomePosition for binding.
            SetShaftHomePositionCommand = new RelayCommandWrapper(SetShaftHomePosition);

            // The ?. skips this subscription on IIpNode nodes, where the display is null.
            m_opModeDisplay?.ValueChanged.AddHandler(OpMode_ValueChanged);

            // Input Capt warnings
            ((IParameterBase) m_distIntoSwitch)?.ValueChanged.AddHandler(DistIntoSwitch_ValueChanged);
            ((IParameterBase) m_rasDelayTime)?.ValueChanged.AddHandler(DistIntoSwitch_ValueChanged);
            // DistIntoSwitch reads only the distance parameter. It is still announced again when
            // the fast speed, the acceleration or the return-and-search delay change, so the view
            // rereads it then.
            HomingVelocityFast.ValueChanged.AddHandler(DistIntoSwitch_ValueChanged);
            HomingAcceleration.ValueChanged.AddHandler(DistIntoSwitch_ValueChanged);

            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
            // Runs now and again on every style change, so the decimal places of the speeds and
            // acceleration follow the selected unit style.
            StyleSetup();

            ((IParameterBase) m_fastHomingVel).ValueChanged.AddHandler(FastVelocity_ValueChanged);
            // Changes to both the value and the maximum re-evaluate the near-maximum speed
            // warning.
            m_fastHomingVel.MaxValueChanged.AddHandler(FastVelocity_ValueChanged);
            ((IParameterBase) m_slowHomingVel).ValueChanged.AddHandler(SlowVelocity_ValueChanged);
            m_slowHomingVel.MaxValueChanged.AddHandler(SlowVelocity_ValueChanged);
        }

        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no SynchronizingObject. It clears
        /// the notice and stops the timer, which would otherwise fire every 5000 ms since AutoReset
        /// defaults to true.
        /// </summary>
        private void ShaftAngleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ShaftAngleWasSet = false;
            UpdateShaftAngleNotice();
            m_shaftAngleTimer.Stop();
        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            EcNodeId,
            Ec1GNodeId,
            ScIntegratedNodeId
        };

        private void StyleSelector_StyleChanged(object sender, EventArgs e)
        {
            StyleSetup();
        }

        /// <summary>
        /// Must run only after the three view models exist, because it writes their FormatString.
        /// </summary>
        private void StyleSetup()
        {
            UnitStyle style = m_styleSelector.CurrentStyle;

            HomingAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
            HomingVelocityFast.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
            HomingVelocitySlow.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
        }

        /// <summary>
        /// The drive exposes the method as either an int or a double parameter, and the code is
        /// written in whichever form matches. A parameter of any other type receives nothing.
        /// </summary>
        private void SetHomingMethod(SupportedEcHomingMethods value)
        {
            if (m_homingMethod is IParameter<int> intParam)
            {
                intParam.ValueSetRequest((int) value);
            }
            else if (m_homingMethod is IParameter<double> doubleParam)
            {
                doubleParam.ValueSetRequest((double) value);
            }
        }

        /// <summary>
        /// Truncates to int before casting. A stored 6.0 therefore becomes member value 6, and a
        /// value with no named member matches no switch case.
        /// </summary>
        private SupportedEcHomingMethods GetHomingMethod()
        {
            return (SupportedEcHomingMethods) (int) HomingMethodNumber;
        }

        /// <summary>
        /// Returns the raw code in whichever numeric form the parameter has. It returns 0 when the
        /// parameter is neither int nor double.
        /// </summary>
        public double HomingMethodNumber
        {
            get
            {
                if (m_homingMethod is IParameter<int> intParam)
                {
                    return intParam.Value;
                }

                if (m_homingMethod is IParameter<double> doubleParam)
                {
                    return doubleParam.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Looks up the current code in this instance's name table and returns "Unsupported" for
        /// any code the table lacks.
        /// </summary>
        public string HomingMethodName
        {
            get
            {
                if (m_homingMethodToNameDict.TryGetValue(GetHomingMethod(), out string name))
                {
                    return name;
                }

                return "Unsupported";
            }
        }

        public bool HomingMethodEnabled => m_homingMethod.WriteAccess;

        public bool IsScIp { get; }
        /// <summary>
        /// True for HomeSensor and LimitSwitch, the two methods that search for an input.
        /// </summary>
        public bool SensorHoming => (int) HomingMethod == (int) EcHomingMethod.HomeSensor ||
                                    HomingMethod == EcHomingMethod.LimitSwitch;

        private void HomingMethod_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(HomingMethodEnabled));
        }

        private EcHomingMethod m_homingMethodEnum;

        /// <summary>
        /// The setter stores the choice and at once pushes the combined code to the drive. The push
        /// runs even when SetProperty reports no change, so choosing the same method again re-sends
        /// it.
        /// </summary>
        public EcHomingMethod HomingMethod
        {
            get { return m_homingMethodEnum; }
            set
            {
                SetProperty(ref m_homingMethodEnum, value, nameof(HomingMethod));
                HomingMethodPolarity_ValueChanged(this, EventArgs.Empty);
            }
        }

        private HomingDirection m_homingDir;

        /// <summary>
        /// Like HomingMethod, setting the direction immediately writes a new combined code to the
        /// drive.
        /// </summary>
        public HomingDirection HomingDirection
        {
            get { return m_homingDir; }
            set
            {
                SetProperty(ref m_homingDir, value, nameof(HomingDirection));
                HomingMethodPolarity_ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Combines HomingMethod, HomingDirection and, for the home sensor, the inversion flag into
        /// one SupportedEcHomingMethods code and requests it on the drive. For example, HomeSensor
        /// with Ccw and m_homeSensorInverted equal to 1 gives HomeSensorOffCcwPlus, while inversion
        /// 0 gives HomeSensorOnCcwPlus. Unknown and Reserved write nothing.
        /// </summary>
        private void HomingMethodPolarity_ValueChanged(object sender, EventArgs e)
        {
            switch (HomingMethod)
            {
                case EcHomingMethod.HomeSensor:
                {
                    // Here Ccw and Cw are tested separately, so a direction that is neither writes
                    // nothing. The other methods treat anything but Ccw as Cw.
                    if (HomingDirection == HomingDirection.Ccw)
                    {
                        if (m_homeSensorInverted.Value == 1u)
                        {
                            SetHomingMethod(SupportedEcHomingMethods.PosLowHomeSensor);
                        }
                        else
                        {
                            SetHomingMethod(SupportedEcHomingMethods.PosHighHomeSensor);
                        }
                    }

                    if (HomingDirection == HomingDirection.Cw)
                    {
                        if (m_homeSensorInverted.Value == 1u)
                        {
                            SetHomingMethod(SupportedEcHomingMethods.NegLowHomeSensor);
                        }
                        else
                        {
                            SetHomingMethod(SupportedEcHomingMethods.NegHighHomeSensor);
                        }
                    }

                    break;
                }
                case EcHomingMethod.HardStop:
                {
                    if (HomingDirection == HomingDirection.Ccw)
                    {
                        SetHomingMethod(SupportedEcHomingMethods.NegHardStop);
                    }
                    else
                    {
                        SetHomingMethod(SupportedEcHomingMethods.PosHardStop);
                    }

                    // TorqueWarning picks the positive or negative limit by direction, so a change
                    // of hard-stop direction announces it again.
                    OnPropertyChanged(nameof(TorqueWarning));
                    break;
                }
                case EcHomingMethod.LimitSwitch:
                {
                    if (HomingDirection == HomingDirection.Ccw)
                    {
                        SetHomingMethod(SupportedEcHomingMethods.PosLimitSwitch);
                    }
                    else
                    {
                        SetHomingMethod(SupportedEcHomingMethods.NegLimitSwitch);
                    }

                    break;
                }
                case EcHomingMethod.ShaftAngle:

                    if (HomingDirection == HomingDirection.Ccw)
                    {
                        SetHomingMethod(SupportedEcHomingMethods.PosShaftAngle);
                    }
                    else
                    {
                        SetHomingMethod(SupportedEcHomingMethods.NegShaftAngle);
                    }

                    break;
                // Direction plays no part, because there is only one current-position code.
                case EcHomingMethod.CurrentPosition:
                    SetHomingMethod(SupportedEcHomingMethods.CurrentPosition);
                    break;
                case EcHomingMethod.Unknown:
                default:
                    break;
            }
        }

        /// <summary>
        /// Does the reverse of HomingMethodPolarity_ValueChanged, splitting the drive's code into
        /// method and direction. It writes the backing fields rather than the setters, because the
        /// setters would send a new code to the drive from inside the drive's own change event. For
        /// example, HomeSensorOffCwMinus gives HomeSensor and Cw; the sensor inversion is not
        /// recovered here.
        /// </summary>
        private void HomingMethod_ValueChanged(object sender, EventArgs e)
        {
            switch (GetHomingMethod())
            {
                case SupportedEcHomingMethods.NegHardStop:
                    m_homingDir = HomingDirection.Ccw;
                    m_homingMethodEnum = EcHomingMethod.HardStop;
                    break;
                case SupportedEcHomingMethods.PosHardStop:
                    m_homingDir = HomingDirection.Cw;
                    m_homingMethodEnum = EcHomingMethod.HardStop;
                    break;
                case SupportedEcHomingMethods.PosLimitSwitch:
                    m_homingDir = HomingDirection.Ccw;
                    m_homingMethodEnum = EcHomingMethod.LimitSwitch;
                    break;
                case SupportedEcHomingMethods.NegLimitSwitch:
                    m_homingDir = HomingDirection.Cw;
                    m_homingMethodEnum = EcHomingMethod.LimitSwitch;
                    break;
                case SupportedEcHomingMethods.PosHighHomeSensor:
                    m_homingDir = HomingDirection.Ccw;
                    m_homingMethodEnum = EcHomingMethod.HomeSensor;
                    break;
                case SupportedEcHomingMethods.NegHighHomeSensor:
                    m_homingDir = HomingDirection.Cw;
                    m_homingMethodEnum = EcHomingMethod.HomeSensor;
                    break;
                case SupportedEcHomingMethods.NegLowHomeSensor:
                    m_homingDir = HomingDirection.Cw;
                    m_homingMethodEnum = EcHomingMethod.HomeSensor;
                    break;
                case SupportedEcHomingMethods.PosLowHomeSensor:
                    m_homingDir = HomingDirection.Ccw;
                    m_homingMethodEnum = EcHomingMethod.HomeSensor;
                    break;
                case SupportedEcHomingMethods.NegShaftAngle:
                    m_homingDir = HomingDirection.Cw;
                    m_homingMethodEnum = EcHomingMethod.ShaftAngle;
                    break;
                case SupportedEcHomingMethods.PosShaftAngle:
                    m_homingDir = HomingDirection.Ccw;
                    m_homingMethodEnum = EcHomingMethod.ShaftAngle;
                    break;
                // The direction keeps its previous value for CurrentPosition.
                case SupportedEcHomingMethods.CurrentPosition:
                    m_homingMethodEnum = EcHomingMethod.CurrentPosition;
                    break;
                // NoMethod and any unlisted code show as Unknown, and the direction keeps its
                // previous value.
                case SupportedEcHomingMethods.NoMethod:
                default:
                    m_homingMethodEnum = EcHomingMethod.Unknown;
                    break;
            }

            // Raised by hand because the backing fields above were set directly.
            OnPropertyChanged(nameof(HomingDirection));
            OnPropertyChanged(nameof(HomingMethod));
            OnPropertyChanged(nameof(HomingMethodNumber));
            OnPropertyChanged(nameof(HomingMethodName));
            OnPropertyChanged(nameof(SensorHoming));
        }

        /// <summary>
        /// Recomputes all five input warnings from the method code and the four source fields.
        /// Source values 1 and 2 are what the A and B checks compare against, and 0 on the source a
        /// method needs raises its missing-source warning.
        /// </summary>
        private void HomeTargetWarnings_ValueChanged(object sender, EventArgs e)
        {
            switch (GetHomingMethod())
            {
                case SupportedEcHomingMethods.PosHighHomeSensor:
                case SupportedEcHomingMethods.NegHighHomeSensor:
                case SupportedEcHomingMethods.NegLowHomeSensor:
                case SupportedEcHomingMethods.PosLowHomeSensor:
                    // Every home-sensor variant needs a home sensor source, and a value of 0 shows
                    // the warning.
                    ShowHomeSensorWarning = m_homeSensor.ValueUInt == 0u;
                    ShowLimitSwitchWarning = false;
                    break;
                // NegLimitSwitchCcwPlus checks the positive limit source, and
                // NegLimitSwitchCwMinus checks the negative one.
                case SupportedEcHomingMethods.PosLimitSwitch:
                    ShowHomeSensorWarning = false;
                    ShowLimitSwitchWarning = m_posLimSwitch.ValueUInt == 0u;
                    break;
                case SupportedEcHomingMethods.NegLimitSwitch:
                    ShowHomeSensorWarning = false;
                    ShowLimitSwitchWarning = m_negLimSwitch.ValueUInt == 0u;
                    break;
                default:
                    ShowHomeSensorWarning = false;
                    ShowLimitSwitchWarning = false;
                    break;
            }

            // For example, home sensor 1 with interlock 1 sets ShowInputAWarning, and home sensor
            // 2 with positive limit 2 sets ShowInputBWarning.
            ShowInputAWarning = m_homeSensor.ValueUInt == 1u && (m_posLimSwitch.ValueUInt == 1u ||
                                                                 m_negLimSwitch.ValueUInt == 1u ||
                                                                 m_interlockSrc.ValueUInt == 1u);
            ShowInputBWarning = m_homeSensor.ValueUInt == 2u && (m_posLimSwitch.ValueUInt == 2u ||
                                                                 m_negLimSwitch.ValueUInt == 2u ||
                                                                 m_interlockSrc.ValueUInt == 2u);

            // Flags both limits on one source, or a limit sharing a source with the home sensor or
            // interlock. For example, negative limit 2 with interlock 2 makes limitSwitchInUseB
            // true, and negative 1 with positive 1 makes sameSourceSet true.
            var sameSourceSet = (m_negLimSwitch.ValueUInt == 1u && m_posLimSwitch.ValueUInt == 1u) ||
                                (m_negLimSwitch.ValueUInt == 2u && m_posLimSwitch.ValueUInt == 2u);
            var limitSwitchInUseA = (m_negLimSwitch.ValueUInt == 1u || m_posLimSwitch.ValueUInt == 1u) &&
                                    (m_homeSensor.ValueUInt == 1u || m_interlockSrc.ValueUInt == 1u);
            var limitSwitchInUseB = (m_negLimSwitch.ValueUInt == 2u || m_posLimSwitch.ValueUInt == 2u) &&
                                    (m_homeSensor.ValueUInt == 2u || m_interlockSrc.ValueUInt == 2u);
            ShowLimitSwitchInUseWarning = sameSourceSet || limitSwitchInUseA || limitSwitchInUseB;

            // These flags are plain auto-properties, so the view learns of new values only through
            // these calls.
            OnPropertyChanged(nameof(ShowInputAWarning));
            OnPropertyChanged(nameof(ShowInputBWarning));
            OnPropertyChanged(nameof(ShowHomeSensorWarning));
            OnPropertyChanged(nameof(ShowLimitSwitchWarning));
            OnPropertyChanged(nameof(ShowLimitSwitchInUseWarning));
        }

        public IParameterVM HomingVelocityFast { get; }

        private void FastVelocity_ValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(ShowFastVelocityWarning));
        }

        /// <summary>
        /// True within 1 unit of the maximum: with MaxValue 100, any value from 99 up raises it.
        /// </summary>
        public bool ShowFastVelocityWarning
        {
            get
            {
                if (m_fastHomingVel == null)
                {
                    return false;
                }

                return m_fastHomingVel.Value >= m_fastHomingVel.MaxValue - 1;
            }
        }

        public IParameterVM HomingVelocitySlow { get; }

        private void SlowVelocity_ValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(ShowSlowVelocityWarning));
        }

        /// <summary>
        /// Uses the same rule as the fast speed: with MaxValue 100, a slow speed of 99 or more
        /// warns.
        /// </summary>
        public bool ShowSlowVelocityWarning
        {
            get
            {
                if (m_slowHomingVel == null)
                {
                    return false;
                }

                return m_slowHomingVel.Value >= m_slowHomingVel.MaxValue - 1;
            }
        }

        public IParameterVM HomingAcceleration { get; }
        public IParameterVM EcHomingOffset { get; }
        public IFieldVM HomingActive { get; }
        public IParameterVM HomingTorque { get; }
        public IParameterVM HardstopHomeClearance { get; }
        public IFieldVM HomeSensor { get; }
        public bool ShowInputAWarning { get; private set; }
        public bool ShowInputBWarning { get; private set; }
        public bool ShowHomeSensorWarning { get; private set; }
        public bool ShowLimitSwitchWarning { get; private set; }
        public bool ShowLimitSwitchInUseWarning { get; private set; }

        /// <summary>
        /// True only for ShaftAngle with a negative stored target, such as the -1 that
        /// SetShaftHomePosition writes when it cannot capture an angle.
        /// </summary>
        public bool UseShaftWarning => (m_shaftHomeTarget != null &&
                                        m_homingMethodEnum == EcHomingMethod.ShaftAngle &&
                                        m_shaftHomeTarget.Value < 0);

        /// <summary>
        /// One handler serves method, index count, target value and target write-access changes,
        /// because all three properties depend on them.
        /// </summary>
        private void SetHomeShaftWarning_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SetHomeShaftWarning));
            OnPropertyChanged(nameof(SetHomeAngleEnabled));
            OnPropertyChanged(nameof(ShaftAngleIsDefault));
        }

        /// <summary>
        /// Shown under ShaftAngle when the index count is 0 or 1. That is the same index-count
        /// condition under which SetShaftHomePosition writes -1 instead of a captured angle.
        /// </summary>
        public bool SetHomeShaftWarning =>
            m_homingMethodEnum == EcHomingMethod.ShaftAngle && m_indexCount != null && m_indexCount.Value <= 1;

        /// <summary>
        /// Requires write access to the target and an index count above 1. It is therefore never
        /// true at the same time as SetHomeShaftWarning.
        /// </summary>
        public bool SetHomeAngleEnabled => m_homingMethodEnum == EcHomingMethod.ShaftAngle &&
                                           (((IParameterBase) m_shaftHomeTarget)?.WriteAccess ?? false) &&
                                           m_indexCount != null && m_indexCount.Value > 1;

        /// <summary>
        /// False when the target parameter is absent, because a null int? does not equal -1.
        /// </summary>
        public bool ShaftAngleIsDefault => m_shaftHomeTarget?.Value == -1;

        /// <summary>
        /// Set to true by a capture and cleared by the timer 5000 ms later. Assigning it raises no
        /// notification, so each write is followed by UpdateShaftAngleNotice.
        /// </summary>
        public bool ShaftAngleWasSet { get; set; }

        private void UpdateShaftAngleNotice()
        {
            OnPropertyChanged(nameof(ShaftAngleWasSet));
        }

        /// <summary>
        /// On non-IsScIp nodes the homing torque text is parsed and compared with each limit
        /// divided by 10. For example, a maximum of 1000 gives a threshold of 100, so 120 warns in
        /// either direction; below that, Ccw checks the positive limit and any other direction the
        /// negative one. IsScIp nodes compare the drive's homing torque with the raw limits. Text
        /// that fails to parse gives false.
        /// </summary>
        public bool TorqueWarning
        {
            get
            {
                if (m_trqLim == null)
                {
                    return false;
                }

                // double.TryParse uses the current culture, so the text must use that culture's
                // decimal separator.
                if (!IsScIp && double.TryParse(HomingTorque.Value, out double result))
                {
                    if (result > m_trqLim.Value / 10)
                    {
                        return true;
                    }

                    if (m_homingDir == HomingDirection.Ccw)
                    {
                        return m_posTrqLim != null && result > m_posTrqLim.Value / 10;
                    }

                    return m_negTrqLim != null && result > m_negTrqLim.Value / 10;
                }

                if (IsScIp && m_homingTrqDrive != null)
                {
                    if (m_homingTrqDrive.Value > m_trqLim.Value)
                    {
                        return true;
                    }

                    if (m_homingDir == HomingDirection.Ccw)
                    {
                        return m_posTrqLim != null && m_homingTrqDrive.Value > m_posTrqLim.Value;
                    }

                    return m_negTrqLim != null && m_homingTrqDrive.Value > m_negTrqLim.Value;
                }

                return false;
            }
        }

        private void TorqueWarning_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TorqueWarning));
        }

        /// <summary>
        /// m_stepResActive is an int, so halving it truncates. A value of 801 gives 400, and a
        /// clearance of 399.5 then warns while 400 does not.
        /// </summary>
        public bool ClearanceWarning
        {
            get
            {
                return HomingMethod == EcHomingMethod.HardStop &&
                       double.TryParse(HardstopHomeClearance.Value, out double result) &&
                       m_stepResActive != null && result < m_stepResActive.Value / 2;
            }
        }

        private void ClearanceWarning_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ClearanceWarning));
        }

        public IRelayCommand SetShaftHomePositionCommand { get; }

        /// <summary>
        /// Stores the current mechanical position as the shaft home target when that parameter
        /// exists and the index count exceeds 1. Otherwise it writes -1, which ShaftAngleIsDefault
        /// reports and UseShaftWarning flags as negative.
        /// </summary>
        private void SetShaftHomePosition()
        {
            if (m_mechanicalPosition != null && m_indexCount != null && m_indexCount.Value > 1)
            {
                ((IParameterBase) m_mechanicalPosition).Refresh();
                // The mechanical position is refreshed just before this read, so the target comes
                // from the latest reading.
                m_shaftHomeTarget?.ValueSetRequest(m_mechanicalPosition.Value);

                ShaftAngleWasSet = true;
                UpdateShaftAngleNotice();
                // Opens the 5000 ms window, after which ShaftAngleTimer_Elapsed clears the notice.
                m_shaftAngleTimer.Start();
            }
            else
            {
                m_shaftHomeTarget?.ValueSetRequest(-1);
            }
        }

        private void OpMode_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(OpMode));
        }

        /// <summary>
        /// Accepts a uint or a double parameter, and a double is cast straight to the enum,
        /// dropping any fraction. A null parameter (IIpNode nodes), any other type, or a mode
        /// missing from EcOpModeNames gives the error text.
        /// </summary>
        public string OpMode
        {
            get
            {
                EcOperatingMode? opMode = null;

                if (m_opModeDisplay is IParameter<uint> uintParam)
                {
                    opMode = (EcOperatingMode) uintParam.Value;
                }
                else if (m_opModeDisplay is IParameter<double> doubleParam)
                {
                    opMode = (EcOperatingMode) doubleParam.Value;
                }

                if (opMode != null && EcOpModeNames.Names.TryGetValue(opMode.Value, out string result))
                {
                    return result;
                }

                return "ERR: Unsupported mode";
            }
        }

        private void DistIntoSwitch_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(DistIntoSwitch));
        }

        /// <summary>
        /// Returns NaN when the node has no distance-into-switch parameter, which keeps an absent
        /// parameter apart from a zero distance.
        /// </summary>
        public double DistIntoSwitch
        {
            get
            {
                if (m_distIntoSwitch == null)
                {
                    return double.NaN;
                }

                return m_distIntoSwitch.Value;
            }
        }

        #region IDisposable

        /// <summary>
        /// Makes Dispose idempotent, so later calls do nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// m_shaftHomeTarget through m_rasDelayTime come from optional lookups and may be null.
        /// m_opModeDisplay exists only on non-IIpNode nodes and m_homingTrqDrive only on IIpNode
        /// nodes.
        /// </summary>
        private readonly IParameterBase m_homingMethod;
        private readonly IParameterBase m_opModeDisplay;
        private readonly IParameter<double> m_fastHomingVel;
        private readonly IParameter<double> m_slowHomingVel;
        private readonly IFieldVM m_negLimSwitch;
        private readonly IFieldVM m_negLimSwitchInverted;
        private readonly IFieldVM m_posLimSwitch;
        private readonly IFieldVM m_posLimSwitchInverted;
        private readonly IFieldVM m_interlockSrc;
        private readonly IFieldVM m_homeSensor;
        private readonly IParameter<uint> m_homeSensorInverted;
        private readonly IParameter<int> m_shaftHomeTarget;
        private readonly IParameter<int> m_stepResActive;
        private readonly IParameter<int> m_mechanicalPosition;
        private readonly IParameter<int> m_indexCount;
        private readonly IParameter<double> m_distIntoSwitch;
        private readonly IParameter<double> m_rasDelayTime;
        private readonly IParameter<double> m_trqLim;
        private readonly IParameter<double> m_posTrqLim;
        private readonly IParameter<double> m_negTrqLim;
        private readonly IParameter<double> m_homingTrqDrive;
        private readonly IUnitDisplayStyleSelector m_styleSelector;
        private readonly System.Timers.Timer m_shaftAngleTimer;

        /// <summary>
        /// Detaches every handler the constructor attached, so the node's parameters and the style
        /// selector no longer reference this instance. It then disposes the timer and the child
        /// view models. A call with false does no work beyond setting the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_homingMethod.ValueChanged.RemoveHandler(HomingMethod_ValueChanged);
                    m_homingMethod.WriteAccessChanged.RemoveHandler(HomingMethod_WriteAccessChanged);
                    m_posLimSwitchInverted.ValueChanged.RemoveHandler(HomingMethodPolarity_ValueChanged);
                    m_negLimSwitchInverted.ValueChanged.RemoveHandler(HomingMethodPolarity_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(HomeTargetWarnings_ValueChanged);
                    m_homeSensor.ValueChanged.RemoveHandler(HomeTargetWarnings_ValueChanged);
                    m_posLimSwitch.ValueChanged.RemoveHandler(HomeTargetWarnings_ValueChanged);
                    m_negLimSwitch.ValueChanged.RemoveHandler(HomeTargetWarnings_ValueChanged);
                    m_interlockSrc.ValueChanged.RemoveHandler(HomeTargetWarnings_ValueChanged);
                    ((IParameterBase) m_trqLim)?.ValueChanged.RemoveHandler(TorqueWarning_ValueChanged);
                    ((IParameterBase) m_posTrqLim)?.ValueChanged.RemoveHandler(TorqueWarning_ValueChanged);
                    ((IParameterBase) m_negTrqLim)?.ValueChanged.RemoveHandler(TorqueWarning_ValueChanged);
                    HomingTorque.ValueChanged.RemoveHandler(TorqueWarning_ValueChanged);
                    HardstopHomeClearance.ValueChanged.RemoveHandler(ClearanceWarning_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(ClearanceWarning_ValueChanged);
                    m_homingMethod.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    ((IParameterBase) m_indexCount)?.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    ((IParameterBase) m_shaftHomeTarget)?.ValueChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    ((IParameterBase) m_shaftHomeTarget)?.WriteAccessChanged.RemoveHandler(SetHomeShaftWarning_ValueChanged);
                    m_opModeDisplay?.ValueChanged.RemoveHandler(OpMode_ValueChanged);
                    ((IParameterBase) m_distIntoSwitch)?.ValueChanged.RemoveHandler(DistIntoSwitch_ValueChanged);
                    ((IParameterBase) m_rasDelayTime)?.ValueChanged.RemoveHandler(DistIntoSwitch_ValueChanged);
                    HomingVelocityFast.ValueChanged.RemoveHandler(DistIntoSwitch_ValueChanged);
                    HomingAcceleration.ValueChanged.RemoveHandler(DistIntoSwitch_ValueChanged);
                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);
                    ((IParameterBase) m_fastHomingVel).ValueChanged.RemoveHandler(FastVelocity_ValueChanged);
                    m_fastHomingVel.MaxValueChanged.RemoveHandler(FastVelocity_ValueChanged);
                    ((IParameterBase) m_slowHomingVel).ValueChanged.RemoveHandler(SlowVelocity_ValueChanged);
                    m_slowHomingVel.MaxValueChanged.RemoveHandler(SlowVelocity_ValueChanged);
                    // The handler is detached first, so any later Elapsed raise has no handler to
                    // call.
                    m_shaftAngleTimer.Elapsed -= ShaftAngleTimer_Elapsed;
                    m_shaftAngleTimer.Dispose();

                    // The view models created in the constructor belong to this instance and are
                    // released with it.
                    HomingVelocityFast.Dispose();
                    HomingVelocitySlow.Dispose();
                    HomingAcceleration.Dispose();
                    EcHomingOffset.Dispose();
                    m_homeSensor.Dispose();
                    m_negLimSwitch.Dispose();
                    m_negLimSwitchInverted.Dispose();
                    m_posLimSwitch.Dispose();
                    m_posLimSwitchInverted.Dispose();
                    m_interlockSrc.Dispose();
                    HomeSensor.Dispose();
                    HomingActive.Dispose();
                    HomingTorque.Dispose();
                    HardstopHomeClearance.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Runs the full release path and asks the runtime not to finalize this object afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
