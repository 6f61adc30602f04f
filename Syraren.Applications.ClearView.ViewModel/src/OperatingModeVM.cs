/*
 * Backs a dialog that edits a drive's pulse input mode, direction inversion and pulses per
 * revolution, and warns when the chosen resolution limits top speed. The constructor builds shadow
 * view models for the editable values and hooks their change events and the node's access-level
 * event. It then calls each handler once so that bound properties start out consistent.
 * CheckMaxRPM reruns whenever the resolution or mode changes and updates ShowWarningTriangle and
 * WarningMessage. OkCommand commits mode, inversion and resolution to the node and then sets
 * DialogResult to whether they all went through. Dispose detaches every handler added in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Globalization;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// View model for OperatingModeSetup.xaml
    /// Use as val for data context attribute.
    /// </summary>
    public class OperatingModeVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>Default ctor that will rebind to the active node. Also used for design-time data context binding.</summary>
        public OperatingModeVM() : this(ClearView.Instance.NetworkTree.ActiveNode, Parameter.ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Lowest resolution accepted. CheckMaxRPM substitutes it for unparseable or smaller
        /// values, and OkCommand raises smaller parsed values to it before committing.
        /// </summary>
        private const int MINIMUM_STEPS_PER_REV = 200;

        /// <summary>Normal public ctor. You may pass in a specific node for testing but this should never happen in practice.</summary>
        public OperatingModeVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The maximum step rate is the input frequency used in every CheckMaxRPM calculation,
            // so construction cannot continue without it.
            if (!node.TryGetParam(ParameterKeys.MaxStepRate, out m_maxStepRate))
            {
                throw new ArgumentNullException($"Node must have {ParameterKeys.MaxStepRate} parameter!");
            }

            // Held so the handler can be detached in Dispose and so IsDriveDisabledAndFullAccess
            // can read the current level.
            m_accessLevel = node.NodeAccessLevel;
            IsAdvanced = HelperFunctions.IsAdvanced(node.NodeID, node.NodeType);
            // The node ID picks the RPM ceiling in CheckMaxRPM. The pulses-per-rev shadow created
            // next is committed in OkCommand.
            m_nodeID = node.NodeID;
            (_, PulsesPerRev) = paramVmFactory.TryCreateShadow(node, ParameterKeys.StepResolution, ParamNameFormat.DisplayLong, null, null, false);
            // Optional lookup: when the parameter is absent or is not a firmware version
            // parameter, FirmwareVersion2OrHigher reports false.
            node.TryGetParamBase(ParameterKeys.FirmwareVersion, out m_fwVersionBase);
            m_okCmd = new RelayCommandWrapper(() => { OkCommand(); });
            m_cancelCmd = new RelayCommandWrapper(() => { DialogResult = false; });
            // Mode and direction inversion are separate fields of the same ConfigApp
            // parameter, each with its own shadow, and both are committed in OkCommand.
            m_currentOpMode = fieldVmFactory.CreateShadow(node, ParameterKeys.ConfigApp, "Mode", "Operating Mode");
            InverseDirection = fieldVmFactory.CreateShadow(node, ParameterKeys.ConfigApp, "DirInputReverse", "Invert Direction");
            // Read only by CheckMaxRPM, where a value of 1 lowers the RPM ceiling for the SC and
            // MC node IDs.
            m_hWPlatform = fieldVmFactory.Create(node, ParameterKeys.OptionRegister, "HwPlatform", "Hardware Platform");
            IsDriveDisabled = fieldVmFactory.Create(node, ParameterKeys.Status1Rt, "Disabled", "Drive Disabled");

            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            // Called once directly so the view reads the initial access-dependent properties
            // without waiting for a change.
            Node_AccessLevelChanged(this, EventArgs.Empty);

            IsDriveDisabled.ValueChanged.AddHandler(DriveEnabled_ValueChanged);
            DriveEnabled_ValueChanged(this, EventArgs.Empty);
            // Both resolution and mode feed the RPM formula, so a change to either reruns the
            // check. The direct call that follows sets WarningMessage before the constructor ends,
            // as its MemberNotNull attribute requires.
            PulsesPerRev.ValueChanged.AddHandler(CheckMaxRPM);
            m_currentOpMode.ValueChanged.AddHandler(CheckMaxRPM);
            CheckMaxRPM(this, EventArgs.Empty);
            m_currentOpMode.ValueChanged.AddHandler(OpMode_ValueChanged);
        }

        /// <summary>Gets the required selectable pulses per revolution options.</summary>
        public IReadOnlyList<string> PulsesPerRevOptions { get; } = new[] { "200", "400", "800", "1,600", "3,200", "6,400", "12,800", "25,600", "51,200" };

        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;
        private bool? m_dialogResult;

        private readonly INodeAccessLevel m_accessLevel;
        private readonly IParameterBase? m_fwVersionBase;
        private readonly IParameter<int> m_maxStepRate;
        private readonly IFieldShadowVM m_currentOpMode;
        private readonly IFieldVM m_hWPlatform;
        private bool m_showWarningTriangle;
        private string m_warningMessage;
        private bool m_disposed;
        private readonly cliNodeIds m_nodeID;

        /// <summary>Always Maxz2. Originally for advanced and standard.</summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_CP };

        /// <summary>
        /// Strips commas so the grouped option strings parse, so "12,800" becomes 12800. Returns
        /// null when the text still isn't an integer.
        /// </summary>
        private int? PulsesPerRevValue()
        {
            if (int.TryParse(PulsesPerRev.Value.Replace(",", string.Empty), out int pulsesPerRev))
            {
                return pulsesPerRev;
            }

            return null;
        }

        [MemberNotNull(nameof(m_warningMessage))]
        private void CheckMaxRPM(object sender, EventArgs args)
        {
            var pulses = PulsesPerRevValue() ?? MINIMUM_STEPS_PER_REV; // Prevent entry of unparseable value or zero.
            pulses = pulses < MINIMUM_STEPS_PER_REV ? MINIMUM_STEPS_PER_REV : pulses; // Prevent entry of < 200.

            // Every mode other than step and direction multiplies the rate by 4. With an example
            // rate of 500000 and 51,200 pulses, step and direction gives 30000000 / 51200 = 585
            // RPM, since integer division truncates. Quadrature gives 120000000 / 51200 = 2343
            // RPM.
            int maxLimitingRpm = SelectedMode != OperatingMode.StepAndDirection
                ? ((4 * m_maxStepRate.Value) * 60) / pulses
                : (m_maxStepRate.Value * 60) / pulses;

            int rpmCeiling;

            // Only the two listed node IDs get a ceiling: 2500 RPM when HwPlatform is 1, otherwise
            // 4000. Any other node uses 0, so there the warning shows only if the computed limit
            // is 0 or less.
            switch (m_nodeID)
            {
                case cliNodeIds.NODEID_CS:
                case cliNodeIds.NODEID_CP:
                    rpmCeiling = m_hWPlatform.ValueUInt == 1 ? 2500 : 4000;
                    break;
                default:
                    rpmCeiling = 0;
                    break;
            }

            // Software command mode never warns. In the example above, 585 RPM is at or below
            // 4000, so the warning is shown.
            if (maxLimitingRpm <= rpmCeiling &&
                (SelectedMode == OperatingMode.StepAndDirection || SelectedMode == OperatingMode.QuadratureAB))
            {
                ShowWarningTriangle = true;
                // The message shows the resolution text as entered and the rate truncated to whole
                // kHz, so 500000 gives 500kHz.
                WarningMessage = "The selected resolution of " + PulsesPerRev.Value + " " +
                                 (SelectedMode == OperatingMode.StepAndDirection ? "pulses" : "quad counts") +
                                 " / rev, along with the input " +
                                 $"frequency of {m_maxStepRate.Value / 1000}kHz will limit the maximum speed to {maxLimitingRpm} RPM";
            }
            else
            {
                // Clearing to an empty string rather than null keeps the MemberNotNull contract on
                // every path.
                ShowWarningTriangle = false;
                WarningMessage = string.Empty;
            }
        }

        /// <summary>Inverse direction/invert direction parameter.</summary>
        public IFieldShadowVM InverseDirection { get; }

        /// <summary>Drive disabled/drive enabled parameter.</summary>
        public IFieldVM IsDriveDisabled { get; }

        /// <summary>Shadow of pulses per revolution.</summary>
        public IParamShadowVM PulsesPerRev { get; }

        /// <summary>Advanced/standard path.</summary>
        public bool IsAdvanced { get; }

        /// <summary>Major firmware version &gt;= 2.</summary>
        public bool FirmwareVersion2OrHigher
        {
            get
            {
                // Returns true for major version 2 or above. A missing parameter, or one of
                // another type, gives false.
                if (m_fwVersionBase is IFirmwareVersionParam fw)
                {
                    return fw.Major >= 2;
                }

                return false;
            }
        }

        /// <summary>
        /// The drive-disabled state feeds IsDriveEnabled and IsDriveDisabledAndFullAccess, and
        /// through the latter CanModifyPulseInputSettings, so all three are renotified.
        /// </summary>
        private void DriveEnabled_ValueChanged(object sender, EventArgs e)
        {
            // Disable IP. This will be inverted only for display.
            OnPropertyChanged(nameof(IsDriveEnabled));
            OnPropertyChanged(nameof(IsDriveDisabledAndFullAccess));
            OnPropertyChanged(nameof(CanModifyPulseInputSettings));
        }

        /// <summary>
        /// The access level feeds only the full-access properties, so IsDriveEnabled is not
        /// renotified here.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsDriveDisabledAndFullAccess));
            OnPropertyChanged(nameof(CanModifyPulseInputSettings));
        }

        private void OpMode_ValueChanged(object sender, EventArgs e)
        {
            SelectedMode = (OperatingMode)m_currentOpMode.ValueUInt;
        }

        /// <summary>Operating mode parameter.</summary>
        public OperatingMode SelectedMode
        {
            get => (OperatingMode)m_currentOpMode.ValueUInt;
            // Writes straight into the mode field's shadow and notifies only on a real change.
            // IsSoftwareControl, IsQuadInput and CanModifyPulseInputSettings derive from the mode,
            // so they are raised too.
            set
            {
                if (m_currentOpMode.ValueUInt != (uint)value)
                {
                    m_currentOpMode.ValueUInt = (uint)value;
                    OnPropertyChanged(nameof(SelectedMode));
                    OnPropertyChanged(nameof(IsSoftwareControl));
                    OnPropertyChanged(nameof(IsQuadInput));
                    OnPropertyChanged(nameof(CanModifyPulseInputSettings));
                }
            }
        }

        /// <summary>Report if operating mode was set to software control.</summary>
        public bool IsSoftwareControl => SelectedMode == OperatingMode.SoftwareCommand;

        /// <summary>Report if operating mode is set to quadrature. Only two options: quad and step/dir.</summary>
        public bool IsQuadInput => SelectedMode == OperatingMode.QuadratureAB;

        /// <summary>Report if disabled and full access. Drive must be disabled to change. Full access / lab level.</summary>
        public bool CanModifyPulseInputSettings => IsDriveDisabledAndFullAccess && !IsSoftwareControl;

        /// <summary>Get the drive enabled status, inverted false = disabled, true = enabled.</summary>
        public bool IsDriveEnabled => !IsDriveDisabled.ValueBool;

        /// <summary>Report if disabled and full access. Drive must be disabled to change. Full access / lab level.</summary>
        public bool IsDriveDisabledAndFullAccess => IsDriveDisabled.ValueBool && (m_accessLevel.Current >= cliNodeAccessLevel.FULL);

        /// <summary>Report if warning triangle and message should be shown below the pulse resolution.</summary>
        public bool ShowWarningTriangle
        {
            get => m_showWarningTriangle;
            private set => SetProperty(ref m_showWarningTriangle, value);
        }

        /// <summary>Report the message of the warning.</summary>
        public string WarningMessage
        {
            get => m_warningMessage;
            // The setter carries MemberNotNull so that the compiler treats m_warningMessage as set
            // after any assignment through it.
            [MemberNotNull(nameof(m_warningMessage))] private set => SetProperty(ref m_warningMessage, value);
        }

        /// <summary>Dialog result.</summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }


        /// <summary>Ok Click Relay Command.</summary>
        public IRelayCommand? OkClick => !m_disposed ? m_okCmd : null;

        /// <summary>
        /// Both mode fields commit before the resolution. A parsed value below 200 is replaced
        /// first; a null parse result compares false and is committed as entered. Any exception
        /// from a commit is caught, and the finally block sets DialogResult to true
        /// only when every commit went through, so the dialog closes either way.
        /// </summary>
        private void OkCommand()
        {
            bool committed = false;
            try
            {
                // Commit to firmware.
                m_currentOpMode.CommitValue();
                InverseDirection.CommitValue();

                var pulses = PulsesPerRevValue();
                if (pulses < MINIMUM_STEPS_PER_REV) // Prevent entry of < 200.
                {
                    // Formats with the current culture, so 200 is written without grouping.
                    PulsesPerRev.Value = MINIMUM_STEPS_PER_REV.ToString(CultureInfo.CurrentCulture);
                }

                PulsesPerRev.CommitValue();
                committed = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Now do a dialog close.
                DialogResult = committed;
            }
        }

        /// <summary>Cancel Click Relay Command.</summary>
        public IRelayCommand? CancelClick => !m_disposed ? m_cancelCmd : null;

        #region IDisposable Support
        /// <summary>
        /// A second call returns at once. Removing the handlers stops the node's events from
        /// calling back into a disposed view model. After this, OkClick and CancelClick return
        /// null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            {
                m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                IsDriveDisabled.ValueChanged.RemoveHandler(DriveEnabled_ValueChanged);
                PulsesPerRev.ValueChanged.RemoveHandler(CheckMaxRPM);
                m_currentOpMode.ValueChanged.RemoveHandler(CheckMaxRPM);
                m_currentOpMode.ValueChanged.RemoveHandler(OpMode_ValueChanged);
                PulsesPerRev.Dispose();
                InverseDirection.Dispose();
                IsDriveDisabled.Dispose();
                m_currentOpMode.Dispose();
                m_hWPlatform.Dispose();
            }

            m_disposed = true;
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
