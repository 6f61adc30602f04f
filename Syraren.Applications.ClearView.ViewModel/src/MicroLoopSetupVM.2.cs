/*
 * Backs a motor setup screen for one node. The constructor looks up the node's parameters and bit
 * fields, builds view models for them and subscribes to their ValueChanged events. Each handler
 * recomputes or re-announces one derived property through OnPropertyChanged, so bindings refresh
 * without polling: Enabled, SetupAvailable, MotorType, EncoderDensityOptions, SpeedLimitWarning
 * and the two labels. Two of these values are computed once at the end of the constructor, because
 * their handlers otherwise run only on a change. Dispose removes every subscription the
 * constructor made and disposes the view models it created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters.ParameterDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Math;
using Syraren.Utilities.MvvmToolKit;
using PersistenceUtilities;
using Utilities.Logging;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class MicroLoopSetupVM : ObservableObject, IRebindToActiveNode
    {
        private readonly INode m_node;
        private readonly IFieldVM m_enabledField;
        private readonly IFieldVM m_hwPlatformField;
        private readonly Model.Parameters.IParameter<int> m_poles;
        private readonly Model.Parameters.IParameter<int> m_encoderDensity;
        private readonly IFieldVM m_motorType;
        /// <summary>
        /// Optional: stays null when the node has no recommended speed limit parameter, and every
        /// use below checks for null first.
        /// </summary>
        private readonly Model.Parameters.IParameter<double> m_recommendedSpeedLimit;
        private readonly Model.Parameters.IParameter<double> m_speedLimit;
        private readonly Model.Parameters.IParameter<double> m_torqueLimit;

        /// <summary>
        /// Lowest encoder density offered per motor pole. With 8 poles the minimum is 160 counts,
        /// so every candidate qualifies.
        /// </summary>
        private const int MinCountsPerPole = 20;
        /// <summary>
        /// Candidate densities in ascending order. The filter in EncoderDensityOptions_ValueChanged
        /// keeps this order, so the result needs sorting only when the node's own value is added.
        /// </summary>
        private readonly int[] m_encoderDensityOptions =
        {
            400, 792, 800, 1000, 1024, 1440, 1600, 2000, 2048, 2160, 2880,
            3200, 3600, 4000, 4096, 5000, 8000
        };

        /// <summary>
        /// The parameterless form binds to the network tree's currently active node and to the
        /// shared factory instances.
        /// </summary>
        public MicroLoopSetupVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ViewModel.Parameter.ParamVMFactory.Instance,
                FieldVMFactory.Instance)
        {
        }
        public MicroLoopSetupVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            // A null node and a node whose HardwarePlatform is not iMN_EthernetIP_H1099 both end
            // in ArgumentNullException.
            if (node == null || node.HardwarePlatform != sFndCLIWrapper.cliMNOptionReg._hwPlatforms.iMN_EthernetIP_H1099)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = node;

            // Looked up on its own because it is optional. A failed lookup leaves the field null
            // instead of failing construction.
            if(((IParamCollection)m_node).TryGetParam(sFndCLIWrapper.ParameterKeys.iRecommendedSpeedLimit, out Model.Parameters.IParameter<double> recommendedSpeedLimit))
            {
                m_recommendedSpeedLimit = recommendedSpeedLimit;
            }

            bool enabledSuccess, hwPlatformSuccess;
            (bool success, IFieldVM vm) = fieldViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iStatusAccumReg, "Enabled");
            enabledSuccess = success;
            m_enabledField = vm;
            (success, vm) = fieldViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iHwPlatform, "HwPlatform");
            hwPlatformSuccess = success;
            m_hwPlatformField = vm;

            // The conditions short-circuit, so each lookup runs only if all earlier checks passed.
            // The out variables are read only once the whole condition is false, when all four
            // have been assigned.
            if (!enabledSuccess || !hwPlatformSuccess ||
                !((IParamCollection)m_node).TryGetParam(sFndCLIWrapper.ParameterKeys.iPoles, out Model.Parameters.IParameter<int> poles) ||
                !((IParamCollection)m_node).TryGetParam(sFndCLIWrapper.ParameterKeys.iEncoderDensity, out Model.Parameters.IParameter<int> encoderDensity) ||
                !((IParamCollection)m_node).TryGetParam(sFndCLIWrapper.ParameterKeys.iSpeedLimit, out Model.Parameters.IParameter<double> speedLimit) ||
                !((IParamCollection)m_node).TryGetParam(sFndCLIWrapper.ParameterKeys.iTorqueLimit, out Model.Parameters.IParameter<double> torqueLimit))
            {
                throw new ArgumentException("Node must support the Status1Accum, OptionRegister, Poles, EncoderDensity, and SpeedLimit parameters",
                    nameof(node));
            }

            m_poles = poles;
            m_encoderDensity = encoderDensity;
            m_speedLimit = speedLimit;
            m_torqueLimit = torqueLimit;

            // Both poles and encoder density feed the option list, so a change to either one
            // rebuilds it.
            m_poles.ValueChanged.AddHandler(EncoderDensityOptions_ValueChanged);
            m_encoderDensity.ValueChanged.AddHandler(EncoderDensityOptions_ValueChanged);

            if(m_recommendedSpeedLimit != null)
            {
                m_recommendedSpeedLimit.ValueChanged.AddHandler(SpeedLimitWarning_ValueChanged);
            }
            m_speedLimit.ValueChanged.AddHandler(SpeedLimitWarning_ValueChanged);
            m_torqueLimit.ValueChanged.AddHandler(TorqueLabel_ValueChanged);

            m_enabledField.ValueChanged.AddHandler(EnabledField_ValueChanged);
            // SetupAvailable depends on two sources, the access level and the hardware platform
            // field, so both raise the same notification.
            m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(SetupAvailable_Changed);
            m_hwPlatformField.ValueChanged.AddHandler(SetupAvailable_Changed);

            // Lookup table from motor type values to display text, taken from the shared
            // field-state mapping. MotorType holds the raw value that the table is keyed by.
            MotorTypesDictionary = FieldStatesMapping.FieldStatesDictionary[FieldStatesEnum.MotorTypeFS].FieldStatesDictionary;
            m_motorType = fieldViewModelFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.iMotorType, "MotorType");
            m_motorType.ValueChanged.AddHandler(MotorType_ValueChanged);

            Poles = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iPoles).vm;
            ResistancePhPh = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iResPhPh, ParamNameFormatEnum.Long, nameOverride: "Resistance ph-ph").vm;
            ElecTimeConstant = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iElectilCal, ParamNameFormatEnum.Long, nameOverride: "Elec. Time Constant").vm;
            Ke = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iKe, ParamNameFormatEnum.Long, nameOverride: "Ke").vm;
            EncoderDensity = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iEncoderDensity).vm;
            RecommendedSpeedLimit = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iRecommendedSpeedLimit).vm;
            SpeedLimit = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iSpeedLimit).vm;
            // These three are separate field view models on the same motor type register, each
            // addressing its own named field.
            IndexAvailable = fieldViewModelFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.iMotorType, "IndexAvailable", "Encoder Has Index");
            SwapEncoderDir = fieldViewModelFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.iMotorType, "EncoderDirSwap", "Swap Encoder Dir");
            SwapPhaseDir = fieldViewModelFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.iMotorType, "PhaseDirSwap", "Swap Phase Dir");
            MagAlignStart = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iMagAlignStart, ParamNameFormatEnum.Long, nameOverride: "Mag. Align Start").vm;
            MaxRmsCurrentLimit = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iMaxRmsCurrLimit, ParamNameFormatEnum.Long, nameOverride: "Max RMS Current Limit").vm;
            // Only the RMS current limit feeds MaxTimeAt3xCurrentLimitLabel, so only it is watched
            // for that label.
            MaxRmsCurrentLimit.ValueChanged.AddHandler(MaxTimeAt3xCurrentLimitLabel_ValueChanged);
            MaxTimeAt3XCurrentLimit = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iMaxTimeRmsCurrOver).vm;
            TorqueLimit = paramViewModelFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.iTorqueLimit).vm;

            // The handlers run only on later changes, so the two computed properties are filled
            // once here. This call also sets EncoderDensityOptions, which the MemberNotNull
            // attribute lets the compiler treat as initialised.
            EncoderDensityOptions_ValueChanged(this, EventArgs.Empty);
            SpeedLimitWarning_ValueChanged(this, EventArgs.Empty);
        }

        private void EnabledField_ValueChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Reads the Enabled bit of the status accumulator field. EnabledField_ValueChanged
        /// announces its changes.
        /// </summary>
        public bool Enabled => m_enabledField.ValueBool;

        private void SetupAvailable_Changed(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(SetupAvailable));
        }

        public bool SetupAvailable
        {
            get
            {
                // Setup is offered only when the HwPlatform field reads 2 and the node's access
                // level is Config or higher. Any other platform value, or a lower level, gives
                // false.
                if (m_hwPlatformField.ValueUInt != 2 || m_node.NodeAccessLevel.Current < NodeAccessLevelEnum.Config)
                {
                        return false;
                }
                return true;
            }
        }

        public IDictionary<uint, string> MotorTypesDictionary { get; }
        private void MotorType_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MotorType));
        }

        /// <summary>
        /// The setter passes the raw value to the motor type field view model and raises no
        /// notification itself. MotorType_ValueChanged announces changes reported by that field.
        /// </summary>
        public uint MotorType
        {
            get => m_motorType.ValueUInt;
            set => m_motorType.ValueUInt = value;
        }

        public IParameterVM Poles { get; }
        public IParameterVM ResistancePhPh { get; }
        public IParameterVM ElecTimeConstant { get; }
        public IParameterVM Ke { get; }
        public IParameterVM EncoderDensity { get; }
        /// <summary>
        /// Rebuilds the densities offered to the user. Example: 50 poles give a minimum of 1000,
        /// which keeps 1000 through 8000. If the node currently holds 792, it is appended and the
        /// list sorted, so the present value stays selectable even though it is below the minimum.
        /// Zero poles keep all 17 entries.
        /// </summary>
        [MemberNotNull(nameof(EncoderDensityOptions))]
        private void EncoderDensityOptions_ValueChanged(object sender, EventArgs e)
        {
            List<int> encoderDensityOptions = new();
            int minDensityOption = MinCountsPerPole * m_poles.Value;
            foreach (int encoderDensityOption in m_encoderDensityOptions)
            {
                if (encoderDensityOption >= minDensityOption)
                {
                    encoderDensityOptions.Add(encoderDensityOption);
                }
            }

            // The node's current value is added when the filter dropped it, so it is always
            // present in the offered list.
            if (!encoderDensityOptions.Contains(m_encoderDensity.Value))
            {
                encoderDensityOptions.Add(m_encoderDensity.Value);
                encoderDensityOptions.Sort();
            }

            // A new list is assigned each time rather than edited in place, and the notification
            // tells bindings to re-read it.
            EncoderDensityOptions = encoderDensityOptions;
            OnPropertyChanged(nameof(EncoderDensityOptions));
        }

        public IReadOnlyCollection<int> EncoderDensityOptions { get; private set; }

        private void SpeedLimitWarning_ValueChanged(object sender, EventArgs e)
        {
            // There is no warning when the speed limit is 0 or the node has no recommended limit.
            // When the recommended value is 0 and the speed limit is not, neither branch runs and
            // the previous state is kept, which is false at construction. Example: speed limit
            // 5000 with recommended 4000 gives true.
            if (m_speedLimit.Value == 0 || m_recommendedSpeedLimit == null)
            {
                SpeedLimitWarning = false;
            }
            else if (m_recommendedSpeedLimit.Value != 0)
            {
                SpeedLimitWarning = m_speedLimit.Value > m_recommendedSpeedLimit.Value;
            }
            // Notifies even when the value did not change.
            OnPropertyChanged(nameof(SpeedLimitWarning));
        }

        public bool SpeedLimitWarning { get; private set; }
        public IParameterVM RecommendedSpeedLimit { get; }
        public IParameterVM SpeedLimit { get; }
        public IFieldVM IndexAvailable { get; }
        public IFieldVM SwapEncoderDir { get; }
        public IFieldVM SwapPhaseDir { get; }
        public IParameterVM MagAlignStart { get; }
        public IParameterVM MaxRmsCurrentLimit { get; }
        public IParameterVM MaxTimeAt3XCurrentLimit { get; }
        private void MaxTimeAt3xCurrentLimitLabel_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MaxTimeAt3xCurrentLimitLabel));
        }

        public string MaxTimeAt3xCurrentLimitLabel
        {
            get
            {
                // The parameter value is text, parsed by double.TryParse with the current culture.
                // Example: "2.5" gives "7.5 amperes". Text that does not parse falls back to the
                // generic label.
                if (double.TryParse(MaxRmsCurrentLimit.Value, out var maxRmsCurrentDouble))
                {
                    return $"{3 * maxRmsCurrentDouble} amperes";
                }

                return "3x RMS Current Limit";
            }
        }
        public IParameterVM TorqueLimit { get; }
        private void TorqueLabel_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TorqueLabel));
        }

        /// <summary>
        /// The #.0 format keeps one decimal and drops a leading zero: 12.34 shows as 12.3, 0.5 as
        /// .5 and 0 as .0.
        /// </summary>
        public string TorqueLabel => $"(% of max) ({m_torqueLimit.Value:#.0} Amps)";

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes repeated calls do nothing. Handlers are removed before
            // the view models are disposed, so the node, parameters and fields no longer hold
            // references back to this instance.
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(SetupAvailable_Changed);
                    m_poles.ValueChanged.RemoveHandler(EncoderDensityOptions_ValueChanged);
                    m_encoderDensity.ValueChanged.RemoveHandler(EncoderDensityOptions_ValueChanged);
                    if (m_recommendedSpeedLimit != null)
                    {
                        m_recommendedSpeedLimit.ValueChanged.RemoveHandler(SpeedLimitWarning_ValueChanged);
                    }
                    m_speedLimit.ValueChanged.RemoveHandler(SpeedLimitWarning_ValueChanged);
                    m_torqueLimit.ValueChanged.RemoveHandler(TorqueLabel_ValueChanged);
                    m_enabledField.ValueChanged.RemoveHandler(EnabledField_ValueChanged);
                    m_hwPlatformField.ValueChanged.RemoveHandler(SetupAvailable_Changed);
                    m_motorType.ValueChanged.RemoveHandler(MotorType_ValueChanged);
                    MaxRmsCurrentLimit.ValueChanged.RemoveHandler(MaxTimeAt3xCurrentLimitLabel_ValueChanged);

                    // The parameter objects and the node are only unsubscribed, not disposed. Only
                    // the view models built in the constructor are disposed.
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
                    MagAlignStart.Dispose();
                    MaxRmsCurrentLimit.Dispose();
                    MaxTimeAt3XCurrentLimit.Dispose();
                    TorqueLimit.Dispose();
                }
            }
        }
    }
}
