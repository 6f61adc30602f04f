using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// ViewModel for application's OperatingMode dialog
    /// </summary>
    public class OperatingModeVM : ObservableObject, IRebindToActiveNode
    {
        private const Int32 MINIMUM_STEPS_PER_REV = 200;

        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        private Boolean? m_dialogResult = null;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly IParameterBase m_fwVersionBase;
        private readonly IParameter<Int32> m_maxStepRate;
        private readonly IFieldShadowVM m_currentOpMode;
        private readonly IFieldVM m_hWPlatform;
        private bool m_showWarningTriangle;
        private string m_warningMessage;

        /// <summary>
        /// This constructor retains usability in Blend. However, this class should never be instantiated
        /// directly, because it's lifetime should not extend beyond that of the Active node. Instead,
        /// it should only be provided through the View's DataContext.
        /// </summary>
        public OperatingModeVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode,
                ParamVMFactory.Instance,
                FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Constructor provides the designated <paramref name="node"/> and a specific <paramref name="paramViewModelFactory"/> on creation.
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="paramViewModelFactory">Parameter VM factory</param>
        /// <param name="fieldViewModelFactory">Field VM factory</param>
        public OperatingModeVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (!node.TryGetParam(sFndCLIWrapper.ParameterKeys.kParamStepGenMaxFrequency, out IParameter<Int32> maxStepRate))
            {
                throw new ArgumentNullException(string.Format(@"Node must have {0} parameter!",
                    sFndCLIWrapper.ParameterKeys.kParamStepGenMaxFrequency));
            }

            m_maxStepRate = maxStepRate;

            m_okCmd = new RelayCommand(OkCommand);
            m_cancelCmd = new RelayCommand(() => { DialogResult = false; });
            m_nodeAccessLevel = node.NodeAccessLevel;
            IsAdvanced = (node.NodeType == sFndCLIWrapper.cliIInfo._nodeTypes.CLearView || node.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.CLearSpin);
            (Boolean createSuccess, IParamShadowVM pulsesPerRev) = paramViewModelFactory.TryCreateShadow(
              node, sFndCLIWrapper.ParameterKeys.kParamStepGenPulsesPerRev, ParamNameFormatEnum.Long);
            PulsesPerRev = pulsesPerRev;
            node.TryGetParamBase(sFndCLIWrapper.ParameterKeys.kFirmwareVersion, out m_fwVersionBase);

            m_currentOpMode = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.kMotOptReg, @"Mode", @"Operating Mode");
            InverseDirection = fieldViewModelFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.kMotOptReg, @"DirInputReverse", @"Invert Direction");
            m_hWPlatform = fieldViewModelFactory.Create(node, sFndCLIWrapper.ParameterKeys.kMnHwPlatform, @"HwPlatform", @"Hardware Platform");
            IsDriveDisabled = fieldViewModelFactory.Create(node, sFndCLIWrapper.ParameterKeys.kMtrDriveState, @"Disabled", @"Drive Disabled");

            m_nodeAccessLevel.AccessLevelChanged.AddHandler(UpdateAccessLevel);
            UpdateAccessLevel(this, EventArgs.Empty);

            IsDriveDisabled.ValueChanged.AddHandler(UpdateDriveEnabled);
            UpdateDriveEnabled(this, EventArgs.Empty);

            PulsesPerRev.ValueChanged.AddHandler(CheckMaxRPM);
            m_currentOpMode.ValueChanged.AddHandler(CheckMaxRPM);
            CheckMaxRPM(this, EventArgs.Empty);

            m_currentOpMode.ValueChanged.AddHandler(UpdateSelectedMode);
        }

        /// <summary>
        /// Gets the options for parameter <see cref="sFndCLIWrapper.ParameterKeys.kParamStepGenPulsesPerRev"/>.
        /// </summary>
        public IReadOnlyList<string> PulsesPerRevOptions { get; } = new string[]
        {
            @"200", @"400", @"800", @"1,600", @"3,200", @"6,400", @"12,800", @"25,600", @"51,200"
        };

        private Int32? PulsesPerRevValue()
        {
            if (Int32.TryParse(PulsesPerRev.Value.Replace(@",", string.Empty), out Int32 value))
            {
                return value;
            }

            return null;
        }

        [MemberNotNull(nameof(m_warningMessage))]
        private void CheckMaxRPM(Object sender, EventArgs args)
        {
            Int32? stepsPerRev = PulsesPerRevValue();

            if (!stepsPerRev.HasValue || (stepsPerRev < MINIMUM_STEPS_PER_REV))
            {
                stepsPerRev = MINIMUM_STEPS_PER_REV;
            }

            Int32? maxPPS = SelectedMode != OperatingMode.STEP_AND_DIRECTION
                ? (4 * m_maxStepRate.Value * 60) / stepsPerRev
                : (m_maxStepRate.Value * 60) / stepsPerRev;
            Int32 maxAllowedHz = maxPPS.Value;
            Int32 hwMaxRpm = m_hWPlatform.ValueUInt switch
            {
                (UInt32)sFndCLIWrapper.cliMNOptionReg._hwPlatforms.CLearView => 4000,
                (UInt32)sFndCLIWrapper.cliMNOptionReg._hwPlatforms.CLearFast => 2500,
                (UInt32)sFndCLIWrapper.cliMNOptionReg._hwPlatforms.CLearSpin => 0,
                _ => 0
            };
            if (maxAllowedHz <= hwMaxRpm && (SelectedMode == OperatingMode.STEP_AND_DIRECTION || SelectedMode == OperatingMode.QUADRATURE_A_B))
            {
                ShowWarningTriangle = true;
                WarningMessage = $"The selected resolution of {PulsesPerRev.Value} {(SelectedMode == OperatingMode.STEP_AND_DIRECTION ? @"pulses" : @"quad counts")} / rev, along with the input" +
                    $"\nfrequency of {m_maxStepRate.Value / 1000}kHz will limit the maximum speed to {maxAllowedHz} RPM";
            }
            else
            {
                ShowWarningTriangle = false;
                WarningMessage = string.Empty;
            }
        }

        /// <summary>
        /// IFieldShadowVM for parameter <see cref="sFndCLIWrapper.ParameterKeys.kMotOptReg"/>: <c><see cref="sFndCLIWrapper.cliMotOptionReg"/>.DirInputReverse</c>.
        /// </summary>
        public IFieldShadowVM InverseDirection { get; }

        /// <summary>
        /// IFieldVM for parameter <see cref="sFndCLIWrapper.ParameterKeys.kMtrDriveState"/>: <c><see cref="sFndCLIWrapper.cliMotorDriveState"/>.Disabled</c>.
        /// </summary>
        public IFieldVM IsDriveDisabled { get; }

        /// <summary>
        /// IParamShadowVM for parameter <see cref="sFndCLIWrapper.ParameterKeys.kParamStepGenPulsesPerRev"/>.
        /// </summary>
        public IParamShadowVM PulsesPerRev { get; }

        /// <summary>
        /// Indicates whether the UI should include Advanced step and direction options for ClearView.
        /// </summary>
        public Boolean IsAdvanced { get; }

        /// <summary>
        /// Indicates whether the firmware version indicates Major number 2 or higher.
        /// </summary>
        public Boolean FirmwareVersion2OrHigher => (m_fwVersionBase is IFirmwareVersionParam version) && (version.Major >= 2);

        private void UpdateDriveEnabled(Object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsDriveEnabled));
            OnPropertyChanged(nameof(IsDriveDisabledAndFullAccess));
            OnPropertyChanged(nameof(CanModifyPulseInputSettings));
        }

        /// <summary>
        /// Indicates whether or not the Drive is enabled.
        /// </summary>
        public Boolean IsDriveEnabled => !IsDriveDisabled.ValueBool;

        private void UpdateAccessLevel(Object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsDriveDisabledAndFullAccess));
            OnPropertyChanged(nameof(CanModifyPulseInputSettings));
        }

        /// <summary>
        /// Indicates whether the Drive is both disabled and in full access mode.
        /// </summary>
        public Boolean IsDriveDisabledAndFullAccess => IsDriveDisabled.ValueBool && (m_nodeAccessLevel.Current >= AccessLevel.Full);

        private void UpdateSelectedMode(Object sender, EventArgs e)
        {
            SelectedMode = (OperatingMode)(Int32)m_currentOpMode.ValueUInt;
        }

        /// <summary>
        /// Gets or sets the Operating Mode.
        /// </summary>
        public OperatingMode SelectedMode
        {
            get =>(OperatingMode)(Int32)m_currentOpMode.ValueUInt;
            set
            {
                if (m_currentOpMode.ValueUInt != (UInt32)value)
                {
                    m_currentOpMode.ValueUInt = (UInt32)value;
                    OnPropertyChanged(nameof(SelectedMode));
                    OnPropertyChanged(nameof(IsSoftwareControl));
                    OnPropertyChanged(nameof(IsQuadInput));
                    OnPropertyChanged(nameof(CanModifyPulseInputSettings));
                }
            }
        }

        /// <summary>
        /// Indicates whether the current operating mode is <see cref="OperatingMode.SOFTWARE_COMMAND"/>.
        /// </summary>
        public Boolean IsSoftwareControl => SelectedMode == OperatingMode.SOFTWARE_COMMAND;

        /// <summary>
        /// Indicates whether the current operating mode is <see cref="OperatingMode.QUADRATURE_A_B"/>.
        /// </summary>
        public Boolean IsQuadInput => SelectedMode == OperatingMode.QUADRATURE_A_B;

        /// <summary>
        /// Indicates whether extended input options should modifiable in the UI.
        /// </summary>
        public Boolean CanModifyPulseInputSettings => IsDriveDisabledAndFullAccess && !IsSoftwareControl;

        /// <summary>
        /// Indicates whether or not the various "triangle" warning images should be displayed.
        /// </summary>
        public bool ShowWarningTriangle
        {
            get => m_showWarningTriangle;
            private set => SetProperty(ref m_showWarningTriangle, value);
        }

        /// <summary>
        /// The Warning message to display when triangle images are visible.
        /// </summary>
        public string WarningMessage
        {
            get => m_warningMessage;
            [MemberNotNull(nameof(m_warningMessage))]
            private set => SetProperty(ref m_warningMessage, value);
        }

        /// <summary>
        /// Indicates the DialogResponse
        /// </summary>
        public Boolean? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        /// <summary>
        /// Bound to the accept button
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;

        private void OkCommand()
        {
            Boolean committed = false;
            try
            {
                m_currentOpMode.CommitValue();
                InverseDirection.CommitValue();
                Int32? steps = PulsesPerRevValue();
                if (steps.HasValue && steps < MINIMUM_STEPS_PER_REV)
                {
                    PulsesPerRev.Value = MINIMUM_STEPS_PER_REV.ToString();
                }
                PulsesPerRev.CommitValue();
                committed = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                DialogResult = committed;
            }
        }

        /// <summary>
        /// Bound to the cancel button
        /// </summary>
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        /// <summary>
        /// Dispose of all Managed and optionally unmanaged resources of this VM.
        /// </summary>
        /// <param name="disposing"><c>true</c> to dispose of managed resources also;<br /><c>false</c> to dispose only
        /// of unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(UpdateAccessLevel);
                    IsDriveDisabled.ValueChanged.RemoveHandler(UpdateDriveEnabled);
                    PulsesPerRev.ValueChanged.RemoveHandler(CheckMaxRPM);
                    m_currentOpMode.ValueChanged.RemoveHandler(CheckMaxRPM);
                    m_currentOpMode.ValueChanged.RemoveHandler(UpdateSelectedMode);
                    PulsesPerRev.Dispose();
                    InverseDirection.Dispose();
                    IsDriveDisabled.Dispose();
                    m_currentOpMode.Dispose();
                    m_hWPlatform.Dispose();
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
