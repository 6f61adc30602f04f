/*
 * Backs the motor tuning window by exposing a node's tuning gains and tuning configuration fields
 * to the view and running the commands that act on them. The constructor reads raw node
 * parameters, wraps the tunable ones in parameter and field view models, and subscribes to
 * access-level and value changes. Store and Recall each have two slots (0 and 1) and copy the
 * saved parameter set to or from persistent settings, keyed by the node's key and serial number.
 * The three setup commands zero gains, point monitor channel 0 at a signal, and hand a stimulus to
 * the motion generator. Dispose undoes the subscriptions and disposes the commands and view models
 * it created.
 */
using CLRWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using static Syraren.Applications.ClearView.ViewModel.Parameter.ParamVMFactory;
using static CLRWrapper.sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel {

    /// <summary>
    /// Implements IRebindToActiveNode, but the node, its parameters and its view models are fixed
    /// at construction.
    /// </summary>
    public class TuningSetupVM : ObservableObject, IRebindToActiveNode {

        // constants
        private const int DEF_VEL_STIM_AMPL = 750; // counts
        private const int DEF_VEL_STIM_PER = 500; // ms
        private const int DEF_POSN_STIM_AMPL = 30; // degrees
        private const int DEF_POSN_STIM_PER = 1000; // ms
        /// <summary>
        /// Monitor amplitude multipliers: position uses stimulus amplitude times 8/3, and velocity
        /// uses stimulus amplitude times 2.5.
        /// </summary>
        private const double DEF_MON_SCALE_POSN = 8.0 / 3.0;
        private const double DEF_MON_SCALE_VEL = 2.5;
        private const string ON = "ON";
        private const string OFF = "OFF";

        /// <summary>
        /// Read through the application singleton each time rather than stored.
        /// </summary>
        public NetworkTreeVM NetworkTreeVM { get { return ClearView.Instance.NetworkTreeVM; } }

        /// <summary>
        /// Used to expose a collection of options to binding triggers
        /// </summary>
        public IReadOnlyList<string> AntiHuntContentOptions { get; } = new string[] { ON, OFF };

        /// <summary>
        /// Runtime entry point that binds to the currently active node and the shared factories,
        /// settings and network tree, with a fresh motion generator.
        /// </summary>
        public TuningSetupVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance, ClearView.Instance.Settings, new MotionGeneratorVM(), ClearView.Instance.NetworkTree) { }

        /// <summary>
        /// Injectable constructor. It throws if the node is null, or if the hardware platform is
        /// not C3 and the software-developer setting is off.
        /// </summary>
        internal TuningSetupVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory, PersistentAppSettings settings, MotionGeneratorVM motionGeneratorVM, INetworkTree networkTree) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            if (node.HardwarePlatform != cliMNOptionReg._hwPlatforms.C3 && !settings.SoftwareDeveloper()) {
                throw new Exception("Window not supported for non-EC motors.");
            }

            m_node = node;
            // Each TryGetParam result lands in a nullable field; later uses go through ?. or an
            // explicit null check, so a parameter the node lacks is skipped or rejected there.
            m_node.TryGetParam<double>(ParameterKeys.iMax, out m_iMax);
            m_node.TryGetParam<int>(ParameterKeys.serialNumber, out m_serialNumber);
            m_node.TryGetParam<int>(ParameterKeys.VelKvt, out m_kv);
            m_node.TryGetParam<int>(ParameterKeys.KpOut, out m_kpOut);
            m_node.TryGetParam<int>(ParameterKeys.KiOut, out m_kiOut);
            m_node.TryGetParam<int>(ParameterKeys.KpZero, out m_kpZero);
            m_node.TryGetParam<int>(ParameterKeys.KiZero, out m_kiZero);
            m_node.TryGetParam<int>(ParameterKeys.VelKnv, out m_knv);
            m_node.TryGetParam<int>(ParameterKeys.VelKfv, out m_kfv);
            m_node.TryGetParam<int>(ParameterKeys.VelKfa, out m_kfa);
            m_node.TryGetParam<int>(ParameterKeys.VelKfj, out m_kfj);
            m_node.TryGetParam<double>(ParameterKeys.VelKt, out m_trqBias);
            m_node.TryGetParam<double>(ParameterKeys.PosnKpl, out m_kpl);
            m_node.TryGetParam<int>(ParameterKeys.PosnTargetWindow, out m_targetWindow);
            m_node.TryGetParam<int>(ParameterKeys.PosnStabilityWindow, out m_stabilityWindow);
            m_node.TryGetParam<uint>(ParameterKeys.FineTunePosn, out m_fineTunePosn);
            m_node.TryGetParam<double>(ParameterKeys.BusVolts, out m_busVolts);
            m_node.TryGetParam<double>(ParameterKeys.Ohms, out m_ohms);
            m_node.TryGetParam<double>(ParameterKeys.RMSLimit, out m_rmsLimit);
            m_node.TryGetParam<double>(ParameterKeys.Ke, out m_ke);
            m_node.TryGetParam<ushort>(ParameterKeys.MonVar0, out m_monVar0);
            m_node.TryGetParam<double>(ParameterKeys.MonAmplitude0, out m_monAmplitude0);
            m_node.TryGetParam<double>(ParameterKeys.MonFilter0, out m_monFilter0);
            m_settings = settings;
            // agregate observer pattern
            m_nodeAccessLevel = m_node.NodeAccessLevel; // save
            m_networkTree = networkTree;
            m_networkTree.NetworkTreeChanged.AddHandler(AccessLevelChanged);
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            MotionGeneratorVM = motionGeneratorVM; // dependency injection  
            // Puts the injected motion generator into tune mode before any setup command uses it.
            MotionGeneratorVM.TuneMode = true;

            // Parameters (grab from param view model factory)
            Kv = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKvt, ParamNameFormatEnum.ConfigReport).Item2;
            // Only the second element of each TryCreate tuple is kept.
            KpOut = paramViewModelFactory.TryCreate(m_node, ParameterKeys.KpOut, ParamNameFormatEnum.ConfigReport).Item2;
            KiOut = paramViewModelFactory.TryCreate(m_node, ParameterKeys.KiOut, ParamNameFormatEnum.ConfigReport).Item2;
            KpZero = paramViewModelFactory.TryCreate(m_node, ParameterKeys.KpZero, ParamNameFormatEnum.ConfigReport).Item2;
            KiZero = paramViewModelFactory.TryCreate(m_node, ParameterKeys.KiZero, ParamNameFormatEnum.ConfigReport).Item2;
            Knv = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKnv, ParamNameFormatEnum.ConfigReport).Item2;
            Kfv = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKfv, ParamNameFormatEnum.ConfigReport).Item2;
            Kfa = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKfa, ParamNameFormatEnum.ConfigReport).Item2;
            Kfj = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKfj, ParamNameFormatEnum.ConfigReport).Item2;
            TrqBias = paramViewModelFactory.TryCreate(m_node, ParameterKeys.VelKt, ParamNameFormatEnum.ConfigReport).Item2;
            Kip = paramViewModelFactory.TryCreate(m_node, ParameterKeys.PosnKpi, ParamNameFormatEnum.ConfigReport).Item2;
            Kii = paramViewModelFactory.TryCreate(m_node, ParameterKeys.PosnKii, ParamNameFormatEnum.ConfigReport).Item2;
            Kr = paramViewModelFactory.TryCreate(m_node, ParameterKeys.ResponseTime, ParamNameFormatEnum.ConfigReport).Item2;
            ConfigTune = paramViewModelFactory.TryCreate(m_node, ParameterKeys.ConfigTune, ParamNameFormatEnum.ConfigReport).Item2;

            // Fields (grab thru field view model factory)
            AntiHunt = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "AntiHunt", AntiHuntLabelName);
            // These fields are named bits of the ConfigTune register; the last two are private and
            // are used only by reset and the config-source marking.
            MtrVelocityEst = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "MtrVelocityEst", MtrVelocistyEstLabelName);
            PosnGainTrack = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "TrackGains");
            DisableNonlinearGains = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "DisableNonLinearGains");
            m_enableFineTuning = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "EnableFineTuning");
            m_configFileSource = fieldViewModelFactory.Create(m_node, ParameterKeys.ConfigTune, "ConfigFileSource");

            // parameters that are stored and recalled with a tuning set
            m_savedParams = new Dictionary<ParameterKeys, IParameterVM> {
                { ParameterKeys.VelKvt,  Kv },
                { ParameterKeys.KpOut, KpOut },
                { ParameterKeys.KiOut, KiOut },
                { ParameterKeys.KpZero, KpZero },
                { ParameterKeys.KiZero, KiZero },
                { ParameterKeys.VelKnv, Knv },
                { ParameterKeys.VelKfv, Kfv },
                { ParameterKeys.VelKfa, Kfa },
                { ParameterKeys.VelKfj, Kfj },
                { ParameterKeys.VelKt, TrqBias },
                { ParameterKeys.PosnKpi, Kip },
                { ParameterKeys.PosnKii, Kii },
                { ParameterKeys.ResponseTime, Kr }
            };
            // events listening for on param change 
            foreach (var param in m_savedParams.Values) {
                // Any change to a watched gain sets the config file source field to 2 through
                // UpdateDefaultTuningWarning.
                param.ValueChanged.AddHandler(UpdateDefaultTuningWarning);
            }
            m_savedParams.Add(ParameterKeys.ConfigTune, ConfigTune); // stored and recalled, but not watched for changes

            // Commands
            m_storeCommand = new IRelayCommand[] { new RelayCommand(() => {
                // Store commands have no CanExecute, so they are always available; the work runs
                // on the thread pool.
                Task.Run(() => StoreSettings(0));
            }), new RelayCommand(() => {
                Task.Run(() => StoreSettings(1));
            })};

            // Recall commands are enabled only when CheckForRecall finds the slot; StoreSettings
            // re-raises CanExecuteChanged so a newly stored slot becomes recallable.
            m_recallCommands = new IRelayCommand[] { new RelayCommand(() => {
                Task.Run(() => RecallSettings(0));
            }, () => {
                return CheckForRecall(0);
            }), new RelayCommand(() => {
                Task.Run(() => RecallSettings(1));
            }, () => {
                return CheckForRecall(1);
            })};

            // Unlike store and recall, the setup commands run synchronously on the invoking
            // thread.
            SetupKVTune = new RelayCommand(() => {
                SetupVelTuning();
            });
            SetupKPTune = new RelayCommand(() => {
                SetupPosnTuning();
            });
            SetupStepRespTune = new RelayCommand(() => {
                SetupStepRespTuning();
            });
            // events
            AntiHunt.ValueChanged.AddHandler(UpdateAntiHuntContent);
            // Tracking must react to KpOut and KiOut as well as to the flag itself, so that KpZero
            // and KiZero follow later edits.
            MtrVelocityEst.ValueChanged.AddHandler(UpdateMtrVelocityEstContent);
            PosnGainTrack.ValueChanged.AddHandler(UpdatePosnGainTrackContent);
            KpOut.ValueChanged.AddHandler(UpdatePosnGainTrackContent);
            KiOut.ValueChanged.AddHandler(UpdatePosnGainTrackContent);

            //initiate values since ClearView will not invoke first
            UpdateAntiHuntContent(this, EventArgs.Empty);
            // Syncs the string and backing fields and applies gain tracking once at startup.
            UpdateMtrVelocityEstContent(this, EventArgs.Empty);
            UpdatePosnGainTrackContent(this, EventArgs.Empty);
        }

        #region User Interface Members
        public MotionGeneratorVM MotionGeneratorVM { get; }

        // agregate observer pattern            
        public bool Enabled { get => (int)m_nodeAccessLevel.Current >= (int)NodeAccessLevelEnum.Tune; }
        /// <summary>
        /// One handler serves both the network-tree and access-level events.
        /// </summary>
        private void AccessLevelChanged(object s, EventArgs e) => OnPropertyChanged("Enabled");

        /// <summary>
        /// Setting any string other than "ON" writes false to the AntiHunt bit; the bit is written
        /// only when the string actually changes.
        /// </summary>
        public string AntiHuntContent {
            get => m_antiHuntContent;
            [MemberNotNull(nameof(m_antiHuntContent))]
            set {
                if (SetProperty(ref m_antiHuntContent, value)) {
                    AntiHunt.ValueBool = value.Equals(ON);
                }
            }
        }

        /// <summary>
        /// Maps the bit back to "ON" or "OFF"; the resulting setter write is a no-op on the bit
        /// because it already matches.
        /// </summary>
        [MemberNotNull(nameof(m_antiHuntContent))]
        public void UpdateAntiHuntContent(object sender, EventArgs e) {
            AntiHuntContent = (AntiHunt.ValueBool == true) ? ON : OFF;
        }

        /// <summary>
        /// The getter reads the field view model directly; the backing field only tracks the last
        /// value for change notification.
        /// </summary>
        public string MtrVelocityEstContent { 
            get => MtrVelocityEst.ValueUInt.ToString();
            [MemberNotNull(nameof(m_mtrVelocityEstContent))]
            set {
                try {
                    // Parses as double and clamps to the uint range before truncating. For
                    // example, "-5" becomes "0", "5000000000" becomes "4294967295", and "12.7"
                    // becomes "12". Unparsable text is left unchanged by the bare catch and goes
                    // on to ValueValidate.
                    double intermediate = double.Parse(value);
                    if (intermediate > uint.MaxValue) {
                        intermediate = uint.MaxValue;
                    }
                    if (intermediate < uint.MinValue) {
                        intermediate = uint.MinValue;
                    }
                    value = ((uint)intermediate).ToString();
                }
                catch (OverflowException) {
                    value = uint.MaxValue.ToString();
                }
                catch {
                    // Out of range does not need to throw
                }

                // The validated string is written only if it parses as uint and differs from the
                // last mirrored value.
                value = MtrVelocityEst.ValueValidate(value);
                if (uint.TryParse(value, out uint result)) {
                    if (m_mtrVelocityEstContent != result) {
                        MtrVelocityEst.ValueUInt = result;
                    }
                }
                // Always resyncs the backing field to what the field now holds, raising
                // PropertyChanged only if that differs.
                SetProperty(ref m_mtrVelocityEstContent, MtrVelocityEst.ValueUInt);
            }
        }

        [MemberNotNull(nameof(m_mtrVelocityEstContent))]
        private void UpdateMtrVelocityEstContent(object sender, EventArgs e) {
            // Pushes the field's current value back through the setter so the mirror and the
            // notification stay in step with external changes.
            MtrVelocityEstContent = MtrVelocityEst.ValueUInt.ToString();
        }

        /// <summary>
        /// Writes only on a real difference, so no redundant ValueChanged is raised.
        /// </summary>
        public bool EnableTrackGainsBool {
            get => PosnGainTrack.ValueBool;
            set {
                if (PosnGainTrack.ValueBool != value) {
                    PosnGainTrack.ValueBool = value; 
                }
            }
        }

        private void UpdatePosnGainTrackContent(object sender, EventArgs e) {
            // With tracking on and at least Tune access, KpZero and KiZero are overwritten with
            // KpOut and KiOut. This runs on every change to any of the three sources.
            if (PosnGainTrack.ValueBool && Enabled) {
                KpZero.Value = KpOut.Value;
                KiZero.Value = KiOut.Value;
            }
            OnPropertyChanged("EnableTrackGainsBool");
        }

        private void UpdateDefaultTuningWarning(object sender, EventArgs e) {
            // The check avoids a write, and a further change event, when the field is already 2.
            if(m_configFileSource.ValueUInt != 2) {
                m_configFileSource.ValueUInt = 2;
            }
        }

        #region Commands

        /// <summary>
        /// Indexed by slot, 0 or 1.
        /// </summary>
        public IRelayCommand[] Store_Click { get => m_storeCommand; }
        private void StoreSettings(int index) {
            // Nothing is stored when the node cannot supply a key and serial number; a true return
            // is treated as guaranteeing a non-null serial number.
            if (!m_node.GetKeyAndSerialNumber(out string key, out int? serialNumberStringSafe)) {
                return;
            }
            int serialNumber = (int)serialNumberStringSafe;

            // Creates whichever level is missing: the key map, the serial entry, or the slot
            // dictionary. For example, a first store to slot 1 for an unseen motor builds the key,
            // then serial, then LoadedTuneSet[1]. The loop then writes every saved parameter's
            // Value under its integer key.
            if (!m_settings.MotorSpecificSettings.ContainsKey(key)) {
                m_settings.MotorSpecificSettings[key] = new Dictionary<int, MotorSpecificSettings>() { { serialNumber, new MotorSpecificSettings() } };
                m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet[index] = new Dictionary<int, string>();
            }
            else if (!m_settings.MotorSpecificSettings[key].ContainsKey(serialNumber)) {
                m_settings.MotorSpecificSettings[key][serialNumber] = new MotorSpecificSettings();
                m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet[index] = new Dictionary<int, string>();
            }
            else if(!m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet.ContainsKey(index)) {
                m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet[index] = new Dictionary<int, string>();
            }

            foreach (ParameterKeys pkey in m_savedParams.Keys) {
                m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet[index][(int)pkey] = m_savedParams[pkey].Value;
            }
            // Listeners of the settings object learn that a tuning set changed.
            m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.NotifyLoadedTuningSetChanged(); // need to notify tht the saved setting have been updated
            ((RelayCommand)(m_recallCommands[index])).NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Indexed by slot, 0 or 1, matching Store_Click.
        /// </summary>
        public IRelayCommand[] Recall_Click { get => m_recallCommands; }
        private void RecallSettings(int index) {
            // Re-checks because the command runs on a task after CanExecute was evaluated; if the
            // slot is gone, it refreshes the button state and stops.
            if (!CheckForRecall(index)) {
                ((RelayCommand)(m_recallCommands[index])).NotifyCanExecuteChanged();
                return;
            }

            if (!m_node.GetKeyAndSerialNumber(out string key, out int? serialNumberStringSafe)) {
                return;
            }

            int serialNumber = (int)serialNumberStringSafe;

            foreach (ParameterKeys pkey in m_savedParams.Keys) {
                // Writes each stored string back through its view model. A slot that lacks any key
                // currently in m_savedParams raises KeyNotFoundException from the indexer.
                m_savedParams[pkey].Value = m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet[index][(int)pkey];
            }
        }

        /// <summary>
        /// True only when the key, the serial number and the slot index all exist in the settings.
        /// </summary>
        private bool CheckForRecall(int index) {
            if (!m_node.GetKeyAndSerialNumber(out string key, out int? serialNumberStringSafe)) {
                return false;
            }
            int serialNumber = (int)serialNumberStringSafe;

            if (!m_settings.MotorSpecificSettings.ContainsKey(key) || !m_settings.MotorSpecificSettings[key].ContainsKey(serialNumber) || !m_settings.MotorSpecificSettings[key][serialNumber].MotionSettings.LoadedTuneSet.ContainsKey(index)) {
                return false; // stop if the recall is disabled
            }
            return true;
        }

        /// <summary>
        /// Described via readonly property
        /// </summary>
        public IRelayCommand SetupKVTune { get; }

        /// <summary>
        /// Described via readonly property
        /// </summary>
        public IRelayCommand SetupKPTune { get; }

        /// <summary>
        /// Described via readonly property
        /// </summary>
        public IRelayCommand SetupStepRespTune { get; }

        /// <summary>
        /// Helper method for <see cref="SetupKVTune"/>
        /// </summary>
        private void SetupVelTuning() {
            // Velocity tuning zeroes the shared gains and then Kv, which ResetParamsAndFields
            // leaves alone. It throws if any electrical parameter needed for the speed limit is
            // missing.
            ResetParamsAndFields();
            m_kv?.ValueSetRequest(0);

            if (m_busVolts == null || m_ohms == null || m_rmsLimit == null || m_ke == null) {
                throw new NullReferenceException("TuningSetupVM.SetupVelTuning. Required parameters are not available");
            }

            double busVolts = m_busVolts.Value;
            double ohms = m_ohms.Value;
            double rmsLimit = m_rmsLimit.Value;
            double ke = m_ke.Value;
            double effEncDens = MotionGeneratorVM.EffEncDens.Value;
            
            // For example, with busVolts 75, ohms 1, rmsLimit 5 and ke 10: 0.75*(75-5)/11*1000 ≈
            // 4772.7. The smaller of that and 750 is 750, and with effEncDens 6400 temp =
            // 750*6400/60000 = 80.
            double maxVelocity = ((0.75 * (busVolts - (ohms * rmsLimit)) / (ke + 1.0)) * 1000.0);
            double temp = Math.Min(DEF_VEL_STIM_AMPL, maxVelocity) * Math.Abs(effEncDens) / 60000;

            // Monitor channel 0 watches ecCapture with amplitude 2.5*temp (200 in the example
            // above) and filter 0.
            m_monVar0?.ValueSetRequest((ushort)cliMNNetworkReg.ecCapture);
            m_monAmplitude0?.ValueSetRequest(DEF_MON_SCALE_VEL * temp);
            m_monFilter0?.ValueSetRequest(0);

            // The velocity stimulus uses temp as its amplitude and a 500 ms period, through the
            // motion generator's update-and-stim-off call.
            MotionGeneratorVM.UpdateAndSetStimOff(Model.Nodes.Commands.MotionTypes.Velocity, temp, DEF_VEL_STIM_PER);
        }
        #endregion

        /// <summary>
        /// Helper method for <see cref="SetupKPTune"/>
        /// </summary>
        private void SetupPosnTuning() {
            // Position tuning is a reset followed by the step-response setup; the step-response
            // command alone keeps the current gains.
            ResetParamsAndFields();
            SetupStepRespTuning();
        }

        private void SetupStepRespTuning() {
            double effEncDens = MotionGeneratorVM.EffEncDens.Value;
            // 30 degrees converted by effEncDens/360. For example, with effEncDens 6400 amp ≈
            // 533.3 and the monitor amplitude ≈ 1422.2. Unlike the velocity path, no Math.Abs is
            // applied, so the sign of effEncDens carries into amp.
            double amp = (DEF_POSN_STIM_AMPL * effEncDens / 360.0);
            m_monVar0?.ValueSetRequest((ushort)cliMNNetworkReg.FoldPosnCommand);
            m_monAmplitude0?.ValueSetRequest(amp * DEF_MON_SCALE_POSN);
            m_monFilter0?.ValueSetRequest(0);

            MotionGeneratorVM.UpdateAndSetStimOff(Model.Nodes.Commands.MotionTypes.Position, amp, DEF_POSN_STIM_PER);
        }

        /// <summary>
        /// Requests zero for the listed gains and windows through the raw node parameters, skipping
        /// any that the node lacked. It then sets the tuning fields through their view models.
        /// </summary>
        private void ResetParamsAndFields() {
            m_kiOut?.ValueSetRequest(0);
            m_kpOut?.ValueSetRequest(0);
            m_kpl?.ValueSetRequest(0);
            m_kfa?.ValueSetRequest(0);
            m_kfj?.ValueSetRequest(0);
            m_trqBias?.ValueSetRequest(0);
            m_kpZero?.ValueSetRequest(0);
            m_kiZero?.ValueSetRequest(0);
            m_targetWindow?.ValueSetRequest(0);
            m_stabilityWindow?.ValueSetRequest(0);
            m_knv?.ValueSetRequest(0);
            m_kfv?.ValueSetRequest(0);
            m_fineTunePosn?.ValueSetRequest(19);

            AntiHunt.ValueBool = false;
            // Turning tracking on raises UpdatePosnGainTrackContent, which may copy KpOut and
            // KiOut into KpZero and KiZero.
            PosnGainTrack.ValueBool = true;
            m_enableFineTuning.ValueBool = false;
            DisableNonlinearGains.ValueBool = true;
        }

        /// <summary>
        /// These view models are bound by the window; every one except ConfigTune and those edited
        /// only as fields also appears in m_savedParams.
        /// </summary>
        public IParameterVM ConfigTune { get; }
        public IParameterVM Kv { get; }
        public IParameterVM KpOut { get; }
        public IParameterVM KiOut { get; }
        public IParameterVM KpZero { get; }
        public IParameterVM KiZero { get; }
        public IParameterVM Knv { get; }
        public IParameterVM Kfv { get; }
        public IParameterVM Kfa { get; }
        public IParameterVM Kfj { get; }
        public IParameterVM TrqBias { get; }
        public IParameterVM Kip { get; }
        public IParameterVM Kii { get; }
        public IParameterVM Kr { get; }
        public IFieldVM AntiHunt { get; }
        public IFieldVM MtrVelocityEst { get; }
        public IFieldVM PosnGainTrack { get; }
        public IFieldVM DisableNonlinearGains { get; }
        #endregion

        #region Dispose Method

        /// <summary>
        /// The IsDisposed guard makes repeat calls no-ops. Handlers are removed before the view
        /// models are disposed, so no callback reaches a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                base.Dispose(disposing);
                if (disposing) {
                    //Step 1: Handlers
                    m_networkTree.NetworkTreeChanged.RemoveHandler(AccessLevelChanged);
                    // Unsubscribes from the objects captured at construction.
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                    AntiHunt.ValueChanged.RemoveHandler(UpdateAntiHuntContent);
                    MtrVelocityEst.ValueChanged.RemoveHandler(UpdateMtrVelocityEstContent);
                    PosnGainTrack.ValueChanged.RemoveHandler(UpdatePosnGainTrackContent);
                    KpOut.ValueChanged.RemoveHandler(UpdatePosnGainTrackContent);
                    KiOut.ValueChanged.RemoveHandler(UpdatePosnGainTrackContent);
                    foreach (var param in m_savedParams.Values) {
                        param.ValueChanged.RemoveHandler(UpdateDefaultTuningWarning);
                    }
                    //Step 1: Done

                    //Step 2: Relay Commands
                    foreach (var commands in m_storeCommand) {
                        ((IDisposable)commands).Dispose();
                    }
                    // The commands are held as IRelayCommand and cast to IDisposable to release
                    // them.
                    foreach(var commands in m_recallCommands) {
                        ((IDisposable)commands).Dispose();
                    }
                    ((IDisposable)SetupKVTune).Dispose();
                    ((IDisposable)SetupKPTune).Dispose();
                    ((IDisposable)SetupStepRespTune).Dispose();
                    //Step 2: Done
                       
                    //Step 3: Field and Parameter Views
                    m_enableFineTuning.Dispose();
                    // The private field view models are disposed along with the public ones.
                    m_configFileSource.Dispose();
                    ConfigTune.Dispose();
                    Kv.Dispose();
                    KpOut.Dispose();
                    KiOut.Dispose();
                    KpZero.Dispose();
                    KiZero.Dispose();
                    Knv.Dispose();
                    Kfv.Dispose();
                    Kfa.Dispose();
                    Kfj.Dispose();
                    TrqBias.Dispose();
                    Kip.Dispose();
                    Kii.Dispose();
                    Kr.Dispose();
                    AntiHunt.Dispose();
                    MtrVelocityEst.Dispose();
                    PosnGainTrack.Dispose();
                    DisableNonlinearGains.Dispose();
                    //Step 3: Done
                }
            }
        }
        #endregion

        /// <summary>
        /// Shift+F1, Shift+F2 and Shift+F3 are exposed statically for the view's input bindings of
        /// the three setup commands.
        /// </summary>
        public static KeyGesture SetupKVTuneGesture { get; } = new KeyGesture(Key.F1, ModifierKeys.Shift);
        public static KeyGesture SetupKPTuneGesture { get; } = new KeyGesture(Key.F2, ModifierKeys.Shift);
        public static KeyGesture SetupStepRespTuneGesture { get; } = new KeyGesture(Key.F3, ModifierKeys.Shift);

        /// <summary>
        /// Display labels passed to the field factory for the two fields that take one.
        /// </summary>
        private const string AntiHuntLabelName = "Anti-Hunt";
        private const string MtrVelocistyEstLabelName = "Vel. Est. (Mtr)";

        private readonly IRelayCommand[] m_storeCommand;
        private readonly IRelayCommand[] m_recallCommands;
        /// <summary>
        /// Maps each stored parameter to its view model; the keys are also the integer keys inside
        /// a stored tuning slot.
        /// </summary>
        private readonly IDictionary<ParameterKeys, IParameterVM> m_savedParams;
        private readonly INetworkTree m_networkTree;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly PersistentAppSettings m_settings;
        private readonly INode m_node;
        /// <summary>
        /// Raw node parameters read once in the constructor; they are null-checked at each use, and
        /// the setup methods write them directly with ValueSetRequest rather than through the view
        /// models.
        /// </summary>
        private readonly Model.Parameters.IParameter<double>? m_iMax;
        private readonly Model.Parameters.IParameter<int>? m_serialNumber;        
        private readonly Model.Parameters.IParameter<ushort>? m_monVar0;
        private readonly Model.Parameters.IParameter<double>? m_monAmplitude0;
        private readonly Model.Parameters.IParameter<double>? m_monFilter0;
        private readonly Model.Parameters.IParameter<double>? m_kpl;
        private readonly Model.Parameters.IParameter<int>? m_targetWindow;
        private readonly Model.Parameters.IParameter<int>? m_stabilityWindow;
        private readonly Model.Parameters.IParameter<uint>? m_fineTunePosn;
        private readonly Model.Parameters.IParameter<double>? m_ohms;
        private readonly Model.Parameters.IParameter<double>? m_busVolts;
        private readonly Model.Parameters.IParameter<double>? m_rmsLimit;
        private readonly Model.Parameters.IParameter<double>? m_ke;
        private readonly Model.Parameters.IParameter<int>? m_kv;  
        private readonly Model.Parameters.IParameter<int>? m_kpOut;
        private readonly Model.Parameters.IParameter<int>? m_kiOut;
        private readonly Model.Parameters.IParameter<int>? m_kpZero;
        private readonly Model.Parameters.IParameter<int>? m_kiZero;
        private readonly Model.Parameters.IParameter<int>? m_knv;
        private readonly Model.Parameters.IParameter<int>? m_kfv;
        private readonly Model.Parameters.IParameter<int>? m_kfa;
        private readonly Model.Parameters.IParameter<int>? m_kfj;
        private readonly Model.Parameters.IParameter<double>? m_trqBias;
        /// <summary>
        /// Private ConfigTune fields, written only by reset and by the config-source marking.
        /// </summary>
        private readonly IFieldVM m_enableFineTuning;
        private readonly IFieldVM m_configFileSource;
        /// <summary>
        /// Null until the constructor's first UpdateAntiHuntContent call.
        /// </summary>
        private string? m_antiHuntContent;
        /// <summary>
        /// Last value mirrored from MtrVelocityEst, used by the setter to skip unchanged writes.
        /// </summary>
        private uint  m_mtrVelocityEstContent;


    }
}
