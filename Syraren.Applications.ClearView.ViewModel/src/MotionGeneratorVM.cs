/*
 * Connects one motor's motion generator to a test-move panel. Edits to velocity, acceleration,
 * distance, dwell, and each stimulus amplitude and period flow through parameter view models into
 * the generator. Generator events then copy the new values into that motor's saved settings,
 * except while auto-tune is executing. The selected motion type decides which pair of fields the
 * panel shows: distance and dwell for profiled moves, or the amplitude and period of the chosen
 * stimulus. A speed-limit warning is rebuilt from the velocity limit, the device speed limit and
 * the active stepping resolution. Dispose detaches every handler that the constructor attached.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Holds no motion state of its own beyond the selected field pair and the tune flag;
    /// everything else is read live from the motion generator, so property getters always reflect
    /// the generator.
    /// </summary>
    public class MotionGeneratorVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// True for every motion type except Single; set in the constructor and again on each
        /// motion type change.
        /// </summary>
        private bool m_inRepeatingMode;
        private readonly MotionGenerator m_motionGenerator;
        /// <summary>
        /// The per-motor saved settings object; every value handler writes into it, so what lands
        /// here is what the next session starts from.
        /// </summary>
        private readonly PersistedMotionSettings m_settings;
        private readonly IUnitDisplayStyleSelector m_styleSelector;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Keyed only by Position, Velocity and Torque; a motion type missing from this map means a
        /// profiled move that shows distance and dwell instead.
        /// </summary>
        private readonly IDictionary<MotionTypes, IParameterVM> m_amplitudeDictionary;
        private readonly IDictionary<MotionTypes, IParameterVM> m_periodDictionary;
        /// <summary>
        /// Starts as distance and dwell, then is resynchronised by the handler call at the end of
        /// the constructor.
        /// </summary>
        private IParameterVM m_selectedAmplitudeOrDistance;
        private IParameterVM m_selectedDwellOrPeriod;
        /// <summary>
        /// When set, all seven motion types are offered; otherwise stimulus types appear only while
        /// selected.
        /// </summary>
        private bool m_tuneMode;

        /// <summary>
        /// The four profiled move types that are always offered in the motion type list.
        /// </summary>
        private IReadOnlyDictionary<MotionTypes, string> MotionTypesDefaultDictionary { get; } =
            new Dictionary<MotionTypes, string>
            {
                {MotionTypes.SingleProfiled, "Single Move"},
                {MotionTypes.BackAndForthProfiled, "Back And Forth Move"},
                {MotionTypes.RepeatingProfiled, "Repeating Move"},
                {MotionTypes.ConstantVelocityProfiled, "Constant Velocity Move"}
            };

        /// <summary>
        /// Stimulus types; offered all at once only in tune mode.
        /// </summary>
        private IReadOnlyDictionary<MotionTypes, string> MotionTypesStimDictionary { get; } =
            new Dictionary<MotionTypes, string>
            {
                {MotionTypes.Velocity, "Velocity"},
                {MotionTypes.Position, "Position"},
                {MotionTypes.Torque, "Torque"}
            };

        private readonly IParameterVM m_dwell;
        private readonly IParameterVM m_distance;
        private readonly IParameterVM m_velAmplitude;
        private readonly IParameterVM m_velPeriod;
        private readonly IParameterVM m_posnAmplitude;
        private readonly IParameterVM m_posnPeriod;
        private readonly IParameterVM m_trqAmplitude;
        private readonly IParameterVM m_trqPeriod;
        /// <summary>
        /// May stay null when the node lacks the parameter; handlers attach and detach with null
        /// checks, and the warning text returns empty in that case.
        /// </summary>
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameterVM m_speedLimitVm;
        private readonly IParameter<int> m_stepResActive;
        private readonly IFieldVM m_statusInMotion;
        private readonly IAutoTuner m_autoTuner;
        private bool m_disposed;

        /// <summary>
        /// Resolves the active node, app settings, factories and style selector from global
        /// instances, so the view model can be created with no arguments.
        /// </summary>
        [CLSCompliant(false)]
        public MotionGeneratorVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings,
            ParamVMFactory.Instance, FieldVMFactory.Instance, UnitDisplayStyleDefault.Selector)
        {
        }

        /// <summary>
        /// Order matters: settings are loaded before the generator is initialised and before any
        /// handler that writes them is attached, and the field view models exist before StyleSetup
        /// and the final motion type sync.
        /// </summary>
        internal MotionGeneratorVM(INode node, PersistentAppSettings settings, IParamVMFactory paramFactory,
           IFieldVMFactory fieldFactory, IUnitDisplayStyleSelector styleSelector)
        {
            // A disposed node is rejected the same way as a null one.
            if (node == null || node.IsDisposed)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // A node with no motion generator cannot drive this panel, so construction stops here.
            m_motionGenerator = node.MotionGenerator ??
                                throw new InvalidOperationException(nameof(INode.MotionGenerator));
            // The command parameter is an int direction or toggle code (see StopParam,
            // PositiveParam, NegativeParam, ToggleParam) passed straight to the generator.
            MoveCommand = new RelayCommandWrapper<int>(p => m_motionGenerator.Execute(p),
                         p => m_motionGenerator.CanExecute(p));
            // Forwards the generator's can-execute changes so bound buttons enable and disable
            // with it.
            m_motionGenerator.CanExecuteChanged.AddHandler(MotionGenerator_CanExecuteChanged);

            m_amplitudeDictionary = new Dictionary<MotionTypes, IParameterVM>();
            m_periodDictionary = new Dictionary<MotionTypes, IParameterVM>();

            m_autoTuner = node.AutoTuner;
            // Loaded first so InitializeMotionParams seeds the generator from this motor's saved
            // values.
            m_settings = GetMotionSettings(node, settings);
            m_motionGenerator.InitializeMotionParams(m_settings);

            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            (_, Velocity) = paramFactory.TryCreate(node, m_motionGenerator.VelLimit, "Velocity");
            (_, Acceleration) =
                paramFactory.TryCreate(node, m_motionGenerator.AccelLimit, "Acceleration", null, "Mcnts/s²", "RPM/s");

            (_, m_dwell) = paramFactory.TryCreate(node, m_motionGenerator.Dwell, "Dwell");
            (_, m_distance) = paramFactory.TryCreate(node, m_motionGenerator.Distance, "Distance");
            // Matches the profiled move types; replaced if the current type is a stimulus.
            m_selectedAmplitudeOrDistance = m_distance;
            m_selectedDwellOrPeriod = m_dwell;

            (_, m_posnAmplitude) = paramFactory.TryCreate(node, m_motionGenerator.PosnAmplitude, "Amplitude");
            (_, m_velAmplitude) = paramFactory.TryCreate(node, m_motionGenerator.VelAmplitude, "Amplitude");
            (_, m_trqAmplitude) = paramFactory.TryCreate(node, m_motionGenerator.TrqAmplitude, "Amplitude");

            // The same keys are used in the period map below, so a key found here always has a
            // period entry too.
            m_amplitudeDictionary[MotionTypes.Position] = m_posnAmplitude;
            m_amplitudeDictionary[MotionTypes.Velocity] = m_velAmplitude;
            m_amplitudeDictionary[MotionTypes.Torque] = m_trqAmplitude;

            m_posnAmplitude.Value = m_posnAmplitude.Value;

            (_, m_posnPeriod) = paramFactory.TryCreate(node, m_motionGenerator.PosnPeriod, "Period");
            (_, m_velPeriod) = paramFactory.TryCreate(node, m_motionGenerator.VelPeriod, "Period");
            (_, m_trqPeriod) = paramFactory.TryCreate(node, m_motionGenerator.TrqPeriod, "Period");

            m_periodDictionary[MotionTypes.Position] = m_posnPeriod;
            m_periodDictionary[MotionTypes.Velocity] = m_velPeriod;
            m_periodDictionary[MotionTypes.Torque] = m_trqPeriod;

            // Out parameters stay null if the node has no such parameter, which the later null
            // checks rely on.
            node.TryGetParam(ParameterKeys.SpeedLimit, out m_speedLimit);
            (_, m_speedLimitVm) = paramFactory.TryCreate(node, ParameterKeys.SpeedLimit, ParamNameFormat.DisplayLong);
            node.TryGetParam(ParameterKeys.StepResActive, out m_stepResActive);
            // The speed limit and stepping resolution both feed the warning text, so they reuse
            // the velocity handler; as a side effect that handler also re-saves the profiled
            // velocity.
            m_speedLimit?.ValueChanged.AddHandler(VelLimit_ValueChanged);
            m_stepResActive?.ValueChanged.AddHandler(VelLimit_ValueChanged);

            MoveCmdComplete =
                fieldFactory.Create(node, ParameterKeys.Status1Rt, nameof(MoveCmdComplete));

            // Read from the generator after InitializeMotionParams, so it reflects the saved
            // motion type.
            m_inRepeatingMode = SelectedMotionType != MotionTypes.SingleProfiled;

            m_styleSelector = styleSelector;
            // Subscribed before the first StyleSetup call so no style change between the two is
            // missed.
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
            StyleSetup();

            m_motionGenerator.MotionTypeChanged.AddHandler(MotionType_ValueChanged);
            m_motionGenerator.MotionActiveChanged.AddHandler(Gen_MotionActiveChanged);
            // Both the value and the maximum feed ShowVelocityWarning, so both events share one
            // handler.
            m_motionGenerator.VelLimit.ValueChanged.AddHandler(VelLimit_ValueChanged);
            m_motionGenerator.VelLimit.MaxValueChanged.AddHandler(VelLimit_ValueChanged);
            m_motionGenerator.AccelLimit.ValueChanged.AddHandler(AccelLimit_ValueChanged);
            m_motionGenerator.Distance.ValueChanged.AddHandler(Distance_ValueChanged);
            m_motionGenerator.Dwell.ValueChanged.AddHandler(Dwell_ValueChanged);
            m_motionGenerator.MotionTypeWriteAccessChanged.AddHandler(Gen_WriteAccessChanged);
            m_motionGenerator.VelAmplitude.ValueChanged.AddHandler(VelAmplitude_ValueChanged);
            m_motionGenerator.VelPeriod.ValueChanged.AddHandler(VelPeriod_ValueChanged);
            m_motionGenerator.PosnAmplitude.ValueChanged.AddHandler(PosnAmplitude_ValueChanged);
            m_motionGenerator.PosnPeriod.ValueChanged.AddHandler(PosnPeriod_ValueChanged);
            m_motionGenerator.TrqAmplitude.ValueChanged.AddHandler(TrqAmplitude_ValueChanged);
            m_motionGenerator.TrqPeriod.ValueChanged.AddHandler(TrqPeriod_ValueChanged);
            m_motionGenerator.SingleMoveDirChanged.AddHandler(SingleMoveDir_Changed);

            m_statusInMotion =
                fieldFactory.Create(node, ParameterKeys.Status1Rt, "InMotion");

            // An in-motion status change triggers the same refresh as the generator's
            // motion-active event.
            m_statusInMotion.PropertyChanged += StatusInMotion_PropertyChanged;
            VelCompensatorToolTip = "Velocity Compensator is on but ClearView will use the Position Compensator anyways";

            DevMode = settings.SoftwareDeveloper();
            VelCompensator = fieldFactory.Create(node, ParameterKeys.ConfigTune,
                 "UseVelocityController");

            // Runs the type handler once so the type list, the selected field pair,
            // InRepeatingMode and the saved motion type all match the generator before the view
            // binds.
            MotionType_ValueChanged(this, EventArgs.Empty);
        }

        [CLSCompliant(false)]
        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            get
            {
                // The panel is offered for every node in the all-motors allow list.
                return NodeAllowLists.AllMotors;
            }
        }

        private void StatusInMotion_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property-change details are ignored; any change refreshes both motion-active
            // properties.
            Gen_MotionActiveChanged(sender, EventArgs.Empty);
        }

        private void StyleSelector_StyleChanged(object sender, EventArgs e)
        {
            StyleSetup();
            // A style change can change the displayed units, which both warning properties depend
            // on.
            OnPropertyChanged(nameof(ShowVelocityWarning));
            OnPropertyChanged(nameof(VelocityWarningText));
        }

        private void StyleSetup()
        {
            var style = m_styleSelector.CurrentStyle;
            // Decimal places come from lookup tables indexed by the current display style.
            Acceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
            Velocity.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
        }

        private static PersistedMotionSettings GetMotionSettings(INode node, PersistentAppSettings settings)
        {
            // Both parameters must exist on the node or loading stops with an exception; the
            // encoder type value itself is discarded.
            if (!node.TryGetParamBase(ParameterKeys.IMax, out IParameterBase _) ||
                !node.TryGetParam(ParameterKeys.NV_NODE_CONTROLLER_TYPE, out IParameter<int> controllerType))
            {
                throw new ArgumentNullException(
                    $"Node must have both {ParameterKeys.IMax} && {ParameterKeys.NV_NODE_CONTROLLER_TYPE} parameters!");
            }

            // Settings are nested by node key, then by serial number; missing levels are created
            // so the returned object is the live one stored in the app settings, and edits land
            // there.
            if (node.GetKeyAndSerialNumber(out var key, out int? serialNumber))
            {
                var sn = serialNumber.Value;
                if (!settings.MotorSpecificSettings.ContainsKey(key))
                {
                    settings.MotorSpecificSettings[key] = new Dictionary<int, MotorSpecificSettings>
                    {
                        {sn, new MotorSpecificSettings()}
                    };
                }
                else if (!settings.MotorSpecificSettings[key].ContainsKey(sn))
                {
                    settings.MotorSpecificSettings[key][sn] = new MotorSpecificSettings();
                }

                return settings.MotorSpecificSettings[key][sn].MotionSettings;
            }

            // When no key or serial number is available, a fresh object not stored anywhere is
            // returned, so edits in this case go to that object alone.
            return new PersistedMotionSettings();
        }

        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        public bool HasFullAccess
        {
            // Compares the numeric values of the access levels, so any level numbered at or above
            // FullAccess counts.
            get { return (int)m_accessLevel.Current >= (int)cliNodeAccessLevel.FULL; }
        }

        public IFieldVM VelCompensator { get; }

        public bool DevMode { get; private set; }
        public string VelCompensatorToolTip { get; private set; }

        /// <summary>
        /// Direction codes used as MoveCommand parameters: 0 stops, 1 moves positive, -1 moves
        /// negative.
        /// </summary>
        public static int StopParam
        {
            get { return 0; }
        }

        public static int PositiveParam
        {
            get { return 1; }
        }

        public static int NegativeParam
        {
            get { return -1; }
        }

        /// <summary>
        /// Supplied by the generator rather than fixed here like the direction codes.
        /// </summary>
        public int ToggleParam
        {
            get { return m_motionGenerator.ToggleParam; }
        }

        public bool InRepeatingMode
        {
            get => m_inRepeatingMode;
            private set => SetProperty(ref m_inRepeatingMode, value);
        }

        /// <summary>
        /// True for the two profiled types that use the single-move settings.
        /// </summary>
        public bool SingleOrConstantVelocityProfiled
        {
            get
            {
                return m_motionGenerator.MotionType == MotionTypes.SingleProfiled ||
                       m_motionGenerator.MotionType == MotionTypes.ConstantVelocityProfiled;
            }
        }

        public bool MotionTypeWriteAccess
        {
            get { return m_motionGenerator.MotionTypeWriteAccess; }
        }

        public bool NoMotionActive
        {
            get { return !m_motionGenerator.MotionActive; }
        }

        public bool MoveIndicatorState
        {
            get { return m_motionGenerator.MotionActive; }
        }

        private void MotionGenerator_CanExecuteChanged(object sender, EventArgs args)
        {
            // Lets the UI re-query CanExecute, which calls into the generator.
            MoveCommand.NotifyCanExecuteChanged();
        }

        public IRelayCommand<int> MoveCommand { get; }

        public IParameterVM Velocity { get; }

        public IParameterVM Acceleration { get; }

        public bool SingleMoveDir
        {
            get { return m_motionGenerator.SingleMoveDir; }
        }

        [Obsolete(ObsoleteValues.NoRelatedCstVariable)]
        public IFieldVM MoveCmdComplete { get; }

        /// <summary>
        /// Exposes the generator's effective encoder density parameter to other view models in the
        /// assembly.
        /// </summary>
        internal IParameter<int> EffEncDens => m_motionGenerator.EffEncDens;

        // ReSharper disable once MemberCanBePrivate.Local
        public IParameterVM SelectedAmplitudeOrDistance
        {
            get { return m_selectedAmplitudeOrDistance; }
            // SetProperty raises change notification only when the reference actually changes.
            private set { SetProperty(ref m_selectedAmplitudeOrDistance, value); }
        }

        // ReSharper disable once MemberCanBePrivate.Local
        public IParameterVM SelectedDwellOrPeriod
        {
            get { return m_selectedDwellOrPeriod; }
            private set { SetProperty(ref m_selectedDwellOrPeriod, value); }
        }

        public MotionTypes SelectedMotionType
        {
            get { return m_motionGenerator.MotionType; }
            set { m_motionGenerator.MotionType = value; }
        }

        internal bool TuneMode
        {
            get => m_tuneMode;
            set
            {
                // The list of types depends on the tune flag, so it is re-announced only when the
                // flag really changes.
                if (SetProperty(ref m_tuneMode, value))
                {
                    OnPropertyChanged(nameof(MotionTypesDictionary));
                }
            }
        }

        /// <summary>
        /// A new dictionary is built on every read, so the view gets a fresh copy after each change
        /// notification.
        /// </summary>
        public IDictionary<MotionTypes, string> MotionTypesDictionary => TuneMode
            ? MotionTypesTuneDictionary
            : MotionTypesSourceDictionary;

        private IDictionary<MotionTypes, string> MotionTypesSourceDictionary
        {
            get
            {
                // Copies the read-only defaults so adding a stimulus entry never alters the shared
                // table.
                var retVal = new Dictionary<MotionTypes, string>(MotionTypesDefaultDictionary);

                // Adds the current stimulus type so a list bound to the selection can still find
                // it; for example, with Torque selected outside tune mode the list has five
                // entries.
                if (!retVal.ContainsKey(SelectedMotionType) &&
                    MotionTypesStimDictionary.ContainsKey(SelectedMotionType))
                {
                    retVal.Add(SelectedMotionType, MotionTypesStimDictionary[SelectedMotionType]);
                }

                return retVal;
            }
        }

        private IDictionary<MotionTypes, string> MotionTypesTuneDictionary
        {
            get
            {
                // All four profiled types plus all three stimulus types; Add cannot collide
                // because the two tables share no keys.
                IDictionary<MotionTypes, string> retVal = new Dictionary<MotionTypes, string>(MotionTypesDefaultDictionary);

                foreach (var pair in MotionTypesStimDictionary)
                {
                    retVal.Add(pair);
                }

                return retVal;
            }
        }

        private void MotionType_ValueChanged(object sender, EventArgs eventArgs)
        {
            // Raised first because the list contents can change with the selected type outside
            // tune mode.
            OnPropertyChanged(nameof(MotionTypesDictionary));
            OnPropertyChanged(nameof(SelectedMotionType));
            OnPropertyChanged(nameof(SingleOrConstantVelocityProfiled));

            // A null auto-tuner is not in Execution, so the type is saved; during auto-tune
            // execution, type changes are not written to the saved settings.
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.MotionGenType = SelectedMotionType;
            }

            // Kept in step with the constructor's rule: any type but Single repeats.
            InRepeatingMode = SelectedMotionType != MotionTypes.SingleProfiled;

            // Profiled types have no amplitude entry and fall back to distance and dwell.
            if (!m_amplitudeDictionary.ContainsKey(m_motionGenerator.MotionType))
            {
                SelectedAmplitudeOrDistance = m_distance;
                SelectedDwellOrPeriod = m_dwell;
                return;
            }

            // Stimulus types show their own amplitude and period view models.
            SelectedAmplitudeOrDistance = m_amplitudeDictionary[m_motionGenerator.MotionType];
            SelectedDwellOrPeriod = m_periodDictionary[m_motionGenerator.MotionType];
        }

        private void Gen_MotionActiveChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(MoveIndicatorState));
            OnPropertyChanged(nameof(NoMotionActive));
        }

        private void VelLimit_ValueChanged(object sender, EventArgs eventArgs)
        {
            // Same auto-tune guard as the other value handlers; the warning properties are
            // refreshed either way.
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.MotionGenProfiledVelocity = m_motionGenerator.VelLimit.Value;
            }

            OnPropertyChanged(nameof(ShowVelocityWarning));
            OnPropertyChanged(nameof(VelocityWarningText));
        }

        //Show a warning if the velocity setting is at its max
        public bool ShowVelocityWarning
        {
            get => m_motionGenerator.VelLimit.Value >= m_motionGenerator.VelLimit.MaxValue - 1;
        }

        public string VelocityWarningText
        {
            get
            {
                // Without both parameters there is no text to build.
                if (m_stepResActive == null || m_speedLimit == null)
                    return string.Empty;
                // Example: a stepping resolution of 3 gives 5/3.0 * 3 = 5; a speed limit of 100
                // gives round((100 - 5) / 5) = 19, times 5 = 95, floored to 95.
                var floatingStepVal = 5 / 3.0 * m_stepResActive.Value;
                var velo = Math.Floor(Math.Round((m_speedLimit.Value - floatingStepVal) / floatingStepVal, 0, MidpointRounding.AwayFromZero) * floatingStepVal);
                // If the generator's maximum also floors to 95, the limit comes from the speed
                // limit minus one step, so the message names that gap; otherwise it cites the
                // velocity field's own maximum.
                if (velo == Math.Floor(m_motionGenerator.VelLimit.MaxValue))
                {
                    // RPM always shows a fixed "100"; other units show the step divided by 1000
                    // with up to three decimals, so a step of 5 displays as 0.005.
                    var dispVal = m_speedLimitVm.Units == "RPM" ? "100" : $"{floatingStepVal / 1000:0.###}";
                    return
                        "Stimulus Velocity must be less than or equal to " + dispVal + " " + m_speedLimitVm.Units + " below the Speed Limit of " +
                        m_speedLimitVm.Value + " " + m_speedLimitVm.Units + ".";
                }
                else
                {
                    // Quotes the velocity view model's maximum and units as displayed.
                    return "Stimulus Velocity must be less than or equal to the Max Motor Speed of " +
                           this.Velocity.MaxValue + " " + this.Velocity.Units + ".";
                }
            }
        }

        private void AccelLimit_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                // Not saved while auto-tune is executing, so values set during a tune never
                // replace the user's saved acceleration.
                m_settings.MotionGenProfiledAcceleration = m_motionGenerator.AccelLimit.Value;
            }
        }

        private void Distance_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                // Same auto-tune guard as above, applied to the saved move distance.
                m_settings.MotionGenProfiledDistance = m_motionGenerator.Distance.Value;
            }
        }

        private void Dwell_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                // Same auto-tune guard as above, applied to the saved dwell.
                m_settings.MotionGenDwell = m_motionGenerator.Dwell.Value;
            }
        }

        private void Gen_WriteAccessChanged(object sender, EventArgs eventArgs)
        {
            // Only re-announces the property; the value is read live from the generator.
            OnPropertyChanged(nameof(MotionTypeWriteAccess));
        }

        private void VelAmplitude_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                // Each stimulus amplitude and period has its own saved slot, so switching stimulus
                // types keeps the values of the others.
                m_settings.VelAmplitude = m_motionGenerator.VelAmplitude.Value;
            }
        }

        private void VelPeriod_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.VelPeriod = m_motionGenerator.VelPeriod.Value;
            }
        }

        private void PosnAmplitude_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.PosnAmplitude = m_motionGenerator.PosnAmplitude.Value;
            }
        }

        private void PosnPeriod_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.PosnPeriod = m_motionGenerator.PosnPeriod.Value;
            }
        }

        private void TrqAmplitude_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.TrqAmplitude = m_motionGenerator.TrqAmplitude.Value;
            }
        }

        private void TrqPeriod_ValueChanged(object sender, EventArgs eventArgs)
        {
            if (m_autoTuner?.State != AutoTuneRunState.Running)
            {
                m_settings.TrqPeriod = m_motionGenerator.TrqPeriod.Value;
            }
        }

        private void SingleMoveDir_Changed(object sender, EventArgs args)
        {
            // Re-announces the direction read live from the generator.
            OnPropertyChanged(nameof(SingleMoveDir));
        }

        /// <summary>
        /// Writes amplitude and period only for Velocity and Position; every type, those two
        /// included, then has its stimulus set off and becomes the generator's motion type.
        /// </summary>
        public void UpdateAndSetStimOff(MotionTypes motionType, double amplitude, double period)
        {
            switch (motionType)
            {
                case MotionTypes.Velocity:
                    m_motionGenerator.VelAmplitude.ValueSetRequest(amplitude);
                    m_motionGenerator.VelPeriod.ValueSetRequest(period);
                    break;
                case MotionTypes.Position:
                    // The position amplitude takes an int, so the fraction is dropped toward zero;
                    // 2.7 becomes 2.
                    m_motionGenerator.PosnAmplitude.ValueSetRequest((int)amplitude);
                    m_motionGenerator.PosnPeriod.ValueSetRequest(period);
                    break;
            }

            // Turned off before the type change, whose handlers then resync the selected fields
            // and saved type.
            m_motionGenerator.SetStimStateOff();
            m_motionGenerator.MotionType = motionType;
        }
        
        /// <summary>
        /// The flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Every handler attached in the constructor is detached so generator, node and
                // style events no longer reach this view model.
                if (disposing)
                {
                    m_motionGenerator.CanExecuteChanged.RemoveHandler(
                        MotionGenerator_CanExecuteChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

                    m_speedLimit?.ValueChanged.RemoveHandler(VelLimit_ValueChanged);
                    m_stepResActive?.ValueChanged.RemoveHandler(VelLimit_ValueChanged);
                    m_motionGenerator.MotionTypeChanged.RemoveHandler(MotionType_ValueChanged);
                    m_motionGenerator.MotionActiveChanged.RemoveHandler(Gen_MotionActiveChanged);
                    m_motionGenerator.VelLimit.ValueChanged.RemoveHandler(VelLimit_ValueChanged);
                    m_motionGenerator.VelLimit.MaxValueChanged.RemoveHandler(VelLimit_ValueChanged);
                    m_motionGenerator.AccelLimit.ValueChanged.RemoveHandler(AccelLimit_ValueChanged);
                    m_motionGenerator.Distance.ValueChanged.RemoveHandler(Distance_ValueChanged);
                    m_motionGenerator.Dwell.ValueChanged.RemoveHandler(Dwell_ValueChanged);
                    m_motionGenerator.MotionTypeWriteAccessChanged.RemoveHandler(
                        Gen_WriteAccessChanged);
                    m_motionGenerator.VelAmplitude.ValueChanged.RemoveHandler(
                        VelAmplitude_ValueChanged);
                    m_motionGenerator.VelPeriod.ValueChanged.RemoveHandler(
                        VelPeriod_ValueChanged);
                    m_motionGenerator.PosnAmplitude.ValueChanged.RemoveHandler(
                        PosnAmplitude_ValueChanged);
                    m_motionGenerator.PosnPeriod.ValueChanged.RemoveHandler(
                        PosnPeriod_ValueChanged);
                    m_motionGenerator.TrqAmplitude.ValueChanged.RemoveHandler(
                        TrqAmplitude_ValueChanged);
                    m_motionGenerator.TrqPeriod.ValueChanged.RemoveHandler(
                        TrqPeriod_ValueChanged);
                    m_motionGenerator.SingleMoveDirChanged.RemoveHandler(SingleMoveDir_Changed);

                    // Detached with the -= operator, unlike the other events, because this is a
                    // plain PropertyChanged event.
                    m_statusInMotion.PropertyChanged -= StatusInMotion_PropertyChanged;

                    // Disposes the view models created for each stimulus amplitude and period.
                    foreach (var vm in m_amplitudeDictionary.Values)
                    {
                        vm.Dispose();
                    }

                    foreach (var vm in m_periodDictionary.Values)
                    {
                        vm.Dispose();
                    }

                    m_selectedAmplitudeOrDistance.Dispose();
                    m_selectedDwellOrPeriod.Dispose();
                    m_dwell.Dispose();
                    m_distance.Dispose();
                    m_velAmplitude.Dispose();
                    m_velPeriod.Dispose();
                    m_posnAmplitude.Dispose();
                    m_posnPeriod.Dispose();
                    m_trqAmplitude.Dispose();
                    m_trqPeriod.Dispose();
                    Velocity.Dispose();
                    Acceleration.Dispose();
                    MoveCmdComplete.Dispose();
                    m_statusInMotion.Dispose();
                    m_speedLimitVm.Dispose();
                    VelCompensator.Dispose();
                }

                // Set even when called with disposing false, so later calls return at once.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Everything is released here, so finalisation is suppressed.
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
