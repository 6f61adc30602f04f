/*
 * Exposes one drive node's motor setup parameters and bit fields as view models for a settings
 * screen, and derives extra display state from them: a filtered list of encoder densities, a
 * speed-limit warning, a ramp-up switch and two current and torque labels. The constructor fetches
 * raw parameters from the node to feed these derived values and subscribes to their change events.
 * It then builds the displayed parameter and field view models through the injected factories.
 * Each change handler recomputes or re-announces one derived property, so bindings refresh when
 * the drive's values move. Dispose detaches every handler it attached and disposes every view
 * model it created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MicroLoopSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Binds to whatever node the application currently marks as active, using the shared
        /// factory instances.
        /// </summary>
        public MicroLoopSetupVM()
            : this(
                  ClearView.Instance.NetworkTree.ActiveNode,
                  Parameter.ParamVMFactory.Instance,
                  Field.FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Throws ArgumentNullException for a null node and ArgumentException when a required
        /// parameter or field is missing; the recommended speed limit is the only optional one.
        /// </summary>
        public MicroLoopSetupVM(
            INode node,
            IParamVMFactory paramVmFactory,
            IFieldVMFactory fieldVmFactory)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            m_node = node;
            // The result is ignored: a node without a recommended speed limit leaves
            // m_recommendedSpeedLimit null, and both the speed-limit warning and Dispose allow for
            // that.
            m_node.TryGetParam(ParameterKeys.MlRecSpeedLimit, out m_recommendedSpeedLimit);

            var (enabledFound, enabledField) = fieldVmFactory.TryCreate(m_node, ParameterKeys.Status1Accum, nameof(Enabled));
            m_enabledField = enabledField;
            var (hwPlatformFound, hwPlatformField) = fieldVmFactory.TryCreate(m_node, ParameterKeys.OptionRegister, "HwPlatform");
            m_hwPlatformField = hwPlatformField;
            // The conditions short-circuit, so the remaining TryGetParam calls are skipped once
            // one fails, but construction throws in that case, so no partly filled instance is
            // returned.
            if (!enabledFound || !hwPlatformFound ||
                !m_node.TryGetParam(ParameterKeys.Poles, out m_poles) ||
                !m_node.TryGetParam(ParameterKeys.EncoderDensity, out m_encoderDensity) ||
                !m_node.TryGetParam(ParameterKeys.SpeedLimit, out m_speedLimit) ||
                !m_node.TryGetParam(ParameterKeys.TorqueLimit, out m_torqueLimit))
                throw new ArgumentException("Node must support the Status1Accum, OptionRegister, Poles, EncoderDensity, and SpeedLimit parameters", nameof(node));

            ((IParameterBase)m_poles).ValueChanged.AddHandler(EncoderDensityOptions_ValueChanged);
            ((IParameterBase)m_encoderDensity).ValueChanged.AddHandler(EncoderDensityOptions_ValueChanged);
            ((IParameterBase?)m_recommendedSpeedLimit)?.ValueChanged.AddHandler(SpeedLimitWarning_ValueChanged);
            ((IParameterBase)m_speedLimit).ValueChanged.AddHandler(SpeedLimitWarning_ValueChanged);
            ((IParameterBase)m_torqueLimit).ValueChanged.AddHandler(TorqueLabel_ValueChanged);
            // Enabled and SetupAvailable read live values in their getters, so these events only
            // need to raise their change notifications.
            m_enabledField.ValueChanged.AddHandler(EnabledField_ValueChanged);
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(SetupAvailable_Changed);
            m_hwPlatformField.ValueChanged.AddHandler(SetupAvailable_Changed);
            // The motor type labels come from the shared field-state mapping, not from the node.
            MotorTypesDictionary = FieldStatesMapping.FieldStatesDictionary[FieldState.MotorType].FieldStatesDictionary;
            m_motorType = fieldVmFactory.Create(m_node, ParameterKeys.ConfigHardware, nameof(MotorType));
            m_motorType.ValueChanged.AddHandler(MotorType_ValueChanged);

            // Only the created view model (Item2) is kept from each TryCreate; the found flag is
            // discarded.
            Poles = paramVmFactory.TryCreate(m_node, ParameterKeys.Poles).Item2;
            ResistancePhPh = paramVmFactory.TryCreate(m_node, ParameterKeys.MotorOhms, nameOverride: "Resistance ph-ph").Item2;
            ElecTimeConstant = paramVmFactory.TryCreate(m_node, ParameterKeys.MotorElectricalTc, nameOverride: "Elec. Time Constant").Item2;
            RampupTime = paramVmFactory.TryCreate(m_node, ParameterKeys.MagAlignRampupTime).Item2;
            // Ramp-up time changes drive the ApplyGrad switch, which is derived from this
            // parameter's text value.
            RampupTime.ValueChanged.AddHandler(RampupTime_ValueChanged);
            Ke = paramVmFactory.TryCreate(m_node, ParameterKeys.MotorKe, nameOverride: "Ke").Item2;
            
            
            EncoderDensity = paramVmFactory.TryCreate(m_node, ParameterKeys.EncoderDensity).Item2;
            RecommendedSpeedLimit = paramVmFactory.TryCreate(m_node, ParameterKeys.MlRecSpeedLimit).Item2;
            SpeedLimit = paramVmFactory.TryCreate(m_node, ParameterKeys.SpeedLimit).Item2;
            // Index, encoder direction and phase direction are three named bit fields of the same
            // ConfigHardware register, each wrapped in its own labelled field view model.
            IndexAvailable = fieldVmFactory.Create(m_node, ParameterKeys.ConfigHardware, "IndexAvailable", "Encoder Has Index");
            SwapEncoderDir = fieldVmFactory.Create(m_node, ParameterKeys.ConfigHardware, "EncoderDirSwap", "Swap Encoder Dir");
            SwapPhaseDir = fieldVmFactory.Create(m_node, ParameterKeys.ConfigHardware, "PhaseDirSwap", "Swap Phase Dir");
            MagAlignStart = paramVmFactory.TryCreate(m_node, ParameterKeys.NoCommStartTorque, nameOverride: "Mag. Align Start").Item2;

            MaxRmsCurrentLimit = paramVmFactory.TryCreate(m_node, ParameterKeys.RmsLimit, nameOverride: "Max RMS Current Limit").Item2;
            // Changing the max RMS current limit re-announces the 3x label, whose text is computed
            // from this parameter.
            MaxRmsCurrentLimit.ValueChanged.AddHandler(MaxTimeAt3xCurrentLimitLabel_ValueChanged);
            MaxTimeAt3XCurrentLimit = paramVmFactory.TryCreate(m_node, ParameterKeys.RmsTc).Item2;

            TorqueLimit = paramVmFactory.TryCreate(m_node, ParameterKeys.TorqueLimit).Item2;
            
            // Both derived values are computed here so they are valid before any change event
            // fires; EncoderDensityOptions must be non-null once construction ends.
            EncoderDensityOptions_ValueChanged(this, EventArgs.Empty);
            SpeedLimitWarning_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new single-entry list is built on each read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_CP,
        };

        private bool m_disposed;
        private readonly INode m_node;
        private readonly IFieldVM m_enabledField;
        private readonly IFieldVM m_hwPlatformField;
        private readonly IParameter<int> m_poles;
        private readonly IParameter<int> m_encoderDensity;
        private readonly IFieldVM m_motorType;
        private readonly IParameter<double>? m_recommendedSpeedLimit;
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameter<double> m_torqueLimit;

        /// <summary>
        /// Candidate encoder densities, kept in ascending order so the filtered list stays sorted
        /// without an extra sort unless the current value has to be inserted.
        /// </summary>
        private readonly int[] m_encoderDensityOptions = new[]
            {400, 792, 800, 1000, 1024, 1440, 1600, 2000, 2048, 2160, 2880, 3200, 3600, 4000, 4096, 5000, 8000};

        /// <summary>
        /// Multiplied by the pole count to give the lowest encoder density offered.
        /// </summary>
        private const int MIN_COUNTS_PER_POLE = 20;
        
        private void EnabledField_ValueChanged(object? s, EventArgs e)
        {
            OnPropertyChanged(nameof(Enabled));
        }
        
        public bool Enabled => m_enabledField.ValueBool;

        private void SetupAvailable_Changed(object? sender, EventArgs args)
        {
            OnPropertyChanged(nameof(SetupAvailable));
        }

        /// <summary>
        /// True only for the listed node type and an access level of at least Level2; the
        /// hardware-platform field serves only as a change trigger.
        /// </summary>
        public bool SetupAvailable =>
            m_node.NodeID == cliNodeIds.NODEID_CP && m_node.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL;
        
        public IDictionary<uint, string> MotorTypesDictionary { get; }

        private void MotorType_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MotorType));
            OnPropertyChanged(nameof(IsBrush));
        }

        public uint MotorType
        {
            get => m_motorType.ValueUInt;
            set => m_motorType.ValueUInt = value;
        }
        /// <summary>
        /// True when the motor type field holds 2; MotorType_ValueChanged raises its notification
        /// together with MotorType.
        /// </summary>
        public bool IsBrush => m_motorType.ValueUInt == 2;
        

        
        public IParameterVM Poles { get; }
        public IParameterVM ResistancePhPh { get; }
        public IParameterVM ElecTimeConstant { get; }
        public IParameterVM Ke { get; }
        public IParameterVM EncoderDensity { get; }

        /// <summary>
        /// Marked MemberNotNull so the compiler accepts the constructor's call to this method as
        /// initialising EncoderDensityOptions.
        /// </summary>
        [MemberNotNull(nameof(EncoderDensityOptions))]
        private void EncoderDensityOptions_ValueChanged(object? sender, EventArgs e)
        {
            List<int> vals = new List<int>();

            // For example, 40 poles give 20 × 40 = 800, so 400 and 792 are dropped and the list
            // starts at 800; with 0 poles every option is kept.
            int minDensity = MIN_COUNTS_PER_POLE * m_poles.Value;
            foreach (int possible in m_encoderDensityOptions)
            {
                if (possible >= minDensity)
                    vals.Add(possible);
            }
            // The current density stays selectable even when it is below the minimum or not in the
            // table; for example, 600 with 40 poles is inserted and sorted to the front.
            if (!vals.Contains(m_encoderDensity.Value))
            {
                vals.Add(m_encoderDensity.Value);
                vals.Sort();
            }

            // Each call assigns a fresh list rather than changing the previous one.
            EncoderDensityOptions = vals;
            OnPropertyChanged(nameof(EncoderDensityOptions));
        }

        public IReadOnlyCollection<int> EncoderDensityOptions { get; private set; }

        private void SpeedLimitWarning_ValueChanged(object? sender, EventArgs e)
        {
            // No warning when the speed limit is zero or no recommended limit exists. When the
            // recommended limit reads zero, the previous warning state is kept. Otherwise the
            // warning is set when the limit exceeds the recommendation, for example 5000 against
            // 4000.
            if (m_speedLimit.Value == 0 || m_recommendedSpeedLimit == null)
                SpeedLimitWarning = false;
            else if (m_recommendedSpeedLimit.Value != 0)
                SpeedLimitWarning = m_speedLimit.Value > m_recommendedSpeedLimit.Value;
            OnPropertyChanged(nameof(SpeedLimitWarning));
        }

        public bool SpeedLimitWarning { get; private set; }
        
        /// <summary>
        /// Shows the ramp-up time as an on/off switch: any text other than "0" counts as on, and
        /// switching on writes the fixed text "200".
        /// </summary>
        public bool ApplyGrad
        {
            get => RampupTime.Value != "0";
            set
            {
                if (value)
                    RampupTime.Value = "200";
                else
                    RampupTime.Value = "0";
            }
        }
        public IParameterVM RecommendedSpeedLimit { get; }
        public IParameterVM SpeedLimit { get; }
        public IParameterVM RampupTime { get; set; }

        private void RampupTime_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ApplyGrad));
        }
        
        public IFieldVM IndexAvailable { get; }
        public IFieldVM SwapEncoderDir { get; }
        public IFieldVM SwapPhaseDir { get; }
        public IParameterVM MagAlignStart { get; }
        public IParameterVM MaxRmsCurrentLimit { get; }
        public IParameterVM MaxTimeAt3XCurrentLimit { get; }
        private void MaxTimeAt3xCurrentLimitLabel_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MaxTimeAt3xCurrentLimitLabel));
        }

        /// <summary>
        /// Shows three times the max RMS current when its text parses as a double; for example
        /// "2.5" gives "7.5 amperes". Otherwise it falls back to a generic caption.
        /// </summary>
        public string MaxTimeAt3xCurrentLimitLabel
        {
            get
            {
                double maxRmsCurrent;
                // Parsing uses the current culture, so the decimal separator in the text has to
                // match it.
                if (double.TryParse(MaxRmsCurrentLimit.Value, out maxRmsCurrent))
                    return $"{3 * maxRmsCurrent} amperes";
                return "3x RMS Current Limit";
            }
        }   
        public IParameterVM TorqueLimit { get; }

        private void TorqueLabel_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TorqueLabel));
        }

        /// <summary>
        /// The "#.0" format gives one decimal digit and no required integer digit, so 12.34 shows
        /// as 12.3 and 0.5 shows as .5.
        /// </summary>
        public string TorqueLabel => $"(% of max) ({m_torqueLimit.Value:#.0} Amps)";

        /// <summary>
        /// Cleanup runs only once, because later calls see m_disposed. Handlers are detached first,
        /// then the view models this instance created are disposed; the node and its raw parameters
        /// are only unsubscribed from, not disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here.
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(SetupAvailable_Changed);
                    ((IParameterBase)m_poles).ValueChanged.RemoveHandler(EncoderDensityOptions_ValueChanged);
                    ((IParameterBase)m_encoderDensity).ValueChanged.RemoveHandler(EncoderDensityOptions_ValueChanged);
                    ((IParameterBase?)m_recommendedSpeedLimit)?.ValueChanged.RemoveHandler(SpeedLimitWarning_ValueChanged);
                    ((IParameterBase)m_speedLimit).ValueChanged.RemoveHandler(SpeedLimitWarning_ValueChanged);
                    ((IParameterBase)m_torqueLimit).ValueChanged.RemoveHandler(TorqueLabel_ValueChanged);
                    m_enabledField.ValueChanged.RemoveHandler(EnabledField_ValueChanged);
                    m_hwPlatformField.ValueChanged.RemoveHandler(SetupAvailable_Changed);
                    m_motorType.ValueChanged.RemoveHandler(MotorType_ValueChanged);
                    MaxRmsCurrentLimit.ValueChanged.RemoveHandler(MaxTimeAt3xCurrentLimitLabel_ValueChanged);
                    RampupTime.ValueChanged.RemoveHandler(RampupTime_ValueChanged);

                    m_enabledField.Dispose();
                    m_hwPlatformField.Dispose();
                    m_motorType.Dispose();
                    Poles.Dispose();
                    ResistancePhPh.Dispose();
                    ElecTimeConstant.Dispose();
                    Ke.Dispose();
                    EncoderDensity.Dispose();
                    RecommendedSpeedLimit.Dispose();
                    SpeedLimit.Dispose();
                    IndexAvailable.Dispose();
                    SwapEncoderDir.Dispose();
                    SwapPhaseDir.Dispose();
                    RampupTime.Dispose();
                    MagAlignStart.Dispose();
                    MaxRmsCurrentLimit.Dispose();
                    MaxTimeAt3XCurrentLimit.Dispose();
                    TorqueLimit.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Follows the standard dispose pattern: cleanup has already run here, so finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
