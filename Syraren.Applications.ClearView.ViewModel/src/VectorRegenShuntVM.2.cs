/*
 * Backs a dialog that turns the drive's VRS feature on or off through a shadow field, which holds
 * the change until OK. The constructor resolves every needed node field and parameter up front and
 * refuses to build if any is missing. Clicking the toggle records the bus voltage. OK then calls
 * SaveChanges, which, when HwPlatform is not 1, derives VRS thresholds from that recorded voltage
 * before committing the shadow value; Cancel only sets DialogResult. Field change events re-raise
 * CanModify and WarningMessage for the view.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Device;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Contains the data used in the Vector/Regen Shunt Tune box that is independent of the refresh rate.
    /// </summary>
    public class VectorRegenShuntVM : ObservableObject, IRebindToActiveNode
    {
        #region definitions
        /// <summary>
        /// Snapshots at or below this voltage get thresholds scaled from the recorded bus voltage;
        /// above it, both thresholds are reset to defaults.
        /// </summary>
        private const double FRACTIONAL_VRS_LIMIT_V = 57;                           // VRS level limit cut-off for fractional limits
        /// <summary>
        /// These are factors, not percents: a 48 V snapshot gives an on level of 52.8 V and an off
        /// level of 50.4 V, so for any positive snapshot the on threshold sits above the off
        /// threshold.
        /// </summary>
        private const double FRACTIONAL_VRS_ON_FACT = 1.1;                          // Fractional VRS on percent of bus voltage
        private const double FRACTIONAL_VRS_OFF_FACT = 1.05;                        // Fractional VRS off percent of bus voltage
        private readonly IParamField m_isDisabled;
        private readonly IParamField m_hwPlatform;
        private readonly IParamField m_lpb;
        private readonly IParameter<double> m_vrsOnLevel;
        private readonly IParameter<double> m_vrsOffLevel;
        private readonly IParameter<double> m_busVolts;
        private readonly IFieldShadowVM m_vrsEnabled;
        /// <summary>
        /// Set only when the toggle turns VRS on while modifiable; SaveChanges reads it only in
        /// that case.
        /// </summary>
        private double m_busVoltsSnapshot;      // bus voltage at the time the user enabled VRS
        /// <summary>
        /// Keeps SaveChanges from writing anything when the dialog is closed with OK and no toggle
        /// click was made.
        /// </summary>
        private bool m_changeRequested;         // true once an enable|disable button click is registered
        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        private bool? m_dialogResult;
        #endregion definitions

        #region constructor
        public VectorRegenShuntVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {
        }

        public VectorRegenShuntVM(INode node, IFieldVMFactory shadowFieldFactory)
        {
            if (node is null)
                throw new ArgumentNullException(nameof(node));
            // OK writes the changes before setting DialogResult to true, so a view that closes on
            // DialogResult sees the write already issued.
            m_okCmd = new RelayCommand(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommand(() => DialogResult = false);
            // Item1 tells whether the shadow was created; Item2 is stored even on failure so it
            // can be disposed below.
            var vrsShadow = shadowFieldFactory.TryCreateShadow(node, ParameterKeys.kParmKey_VelReg_ECEnables, "VRSEnable");
            m_vrsEnabled = vrsShadow.Item2;
            // Short-circuit order means each lookup runs only if the earlier ones succeeded;
            // vrsEnabledField is checked for presence but not stored.
            if (!vrsShadow.Item1 ||
                !node.TryGetField(ParameterKeys.kParmKey_VelReg_ECEnables, "VRSEnable", out IParamField vrsEnabledField) ||
               !node.TryGetField(ParameterKeys.kParmKey_EStopReq, "Disabled", out IParamField isDisabledField) ||
               !node.TryGetField(ParameterKeys.kParmKey_ECHwPlatforms, "HwPlatform", out IParamField hardWarePlatformField) ||
               !node.TryGetField(ParameterKeys.kParmKey_ECAlertReg, "BusVoltageLow", out IParamField lpbField) ||
               !node.TryGetParam(ParameterKeys.kParmKey_ECVRSOffThreshold, out IParameter<double> vrsOffLevelParam) ||
               !node.TryGetParam(ParameterKeys.kParmKey_ECVRSOnThreshold, out IParameter<double> vrsOnLevelParam) ||
               !node.TryGetParam(ParameterKeys.kParmKey_ECMeasuredBusV, out IParameter<double> busVoltsParam))
            {
                // The shadow is the only resource acquired so far, so it is released before
                // throwing.
                m_vrsEnabled?.Dispose();
                throw new NullReferenceException("VectorRegenShuntVM.Required parameters are not available");
            }
            m_isDisabled = isDisabledField;
            m_hwPlatform = hardWarePlatformField;
            m_lpb = lpbField;
            m_vrsOffLevel = vrsOffLevelParam;
            m_vrsOnLevel = vrsOnLevelParam;
            m_busVolts = busVoltsParam;
            // Handlers are attached only after every lookup has succeeded, so a failed
            // construction leaves nothing subscribed.
            this.m_vrsEnabled.ValueChanged.AddHandler(VrsEnabled_Changed);
            m_vrsEnabled.WriteAccessChanged.AddHandler(AccessChangedHandler);
            m_hwPlatform.ValueChanged.AddHandler(AccessChangedHandler);
            m_isDisabled.ValueChanged.AddHandler(AccessChangedHandler);
            m_lpb.ValueChanged.AddHandler(AccessChangedHandler);
        }
        #endregion constructor
    
        private void VrsEnabled_Changed(object sender, EventArgs e)
        {
            // at the time of click, record bus voltage for fractional bus voltage selections if OK is clicked
            if (m_vrsEnabled.CanModify)
            {
                // The snapshot is taken only on a switch to on; turning VRS off leaves the
                // previous snapshot, which SaveChanges does not use in that case.
                if (m_vrsEnabled.ValueBool)
                {
                    m_busVoltsSnapshot = m_busVolts.Value;
                }
                m_changeRequested = true;
            }
            OnPropertyChanged(nameof(CanModify));
            OnPropertyChanged(nameof(WarningMessage));
        }
        /// <summary>
        /// Shared by the access, platform, Disabled and BusVoltageLow changes, since CanModify and
        /// WarningMessage read all of them.
        /// </summary>
        private void AccessChangedHandler(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(CanModify));
            OnPropertyChanged(nameof(WarningMessage));
        }
        /// <summary>
        /// CanModify lets the toggle through when the shadow is writable and either VRS is already
        /// on, which allows turning it off, or Disabled is non-zero and either HwPlatform is 1 or
        /// BusVoltageLow is 0.
        /// </summary>
        public IFieldVM VrsEnabled => m_vrsEnabled;
        /// <summary>
        /// Whether the user button is allowed to be invoked.
        /// </summary>
        public bool CanModify => m_vrsEnabled.CanModify && (m_vrsEnabled.ValueBool ||
            (m_isDisabled.Value != 0 && (m_hwPlatform.Value == 1 || m_lpb.Value == 0)));
        /// <summary>
        /// Example: VRS off, Disabled non-zero, HwPlatform 2 and BusVoltageLow set gives the
        /// restore-bus-voltage text; Disabled zero with VRS off gives the disable-the-motor text.
        /// With Disabled non-zero and BusVoltageLow clear, CanModify can fail only on the shadow
        /// itself, and null is returned.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                if (!CanModify)
                {
                    if (m_isDisabled.Value != 0)
                    {
                        if (m_lpb.Value != 0)
                        {
                            return "Restore bus voltage to change this setting";
                        }
                        
                    }
                    else
                    {
                        return "Disable the motor to change this setting";
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Writes any shadow parameter changes if VRS On or Off were clicked
        /// </summary>
        public void SaveChanges()
        {
            // Returns without writing when nothing was clicked, or when the shadow became
            // read-only after the click.
            if (!m_changeRequested || !m_vrsEnabled.CanModify)
                return;
            /////////////////////////////////////////////////////////////
            // The user wants VRS turned on
            if (m_vrsEnabled.ValueBool)
            {
                // When HwPlatform is 1, only the enable bit is committed and the thresholds are
                // left untouched.
                if (m_hwPlatform.Value != 1)
                {
                    // if fractional VRS functionality applies, set the thresholds relative to the recorded bus voltage
                    if (m_busVoltsSnapshot <= FRACTIONAL_VRS_LIMIT_V)
                    {
                        // Example: a 40 V snapshot gives an off level of 42 V and an on level of
                        // 44 V.
                        m_vrsOffLevel.ValueSetRequest(FRACTIONAL_VRS_OFF_FACT*m_busVoltsSnapshot);
                        m_vrsOnLevel.ValueSetRequest(FRACTIONAL_VRS_ON_FACT*m_busVoltsSnapshot);
                    }
                    else 
                    {
                        // Clear both to default since fractional functionality not applicable
                        m_vrsOffLevel.ReloadDefault();
                        m_vrsOnLevel.ReloadDefault();
                    }
                }

            }
            // Write the shadow params to the motor
            m_vrsEnabled.CommitValue();
        }

        /// <summary>
        /// Both commands read as null once disposed, so the view gets no command object after
        /// disposal.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;

        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        public bool? DialogResult { get => m_dialogResult; private set => SetProperty(ref m_dialogResult, value); }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Base disposal runs first, then the handlers are detached and the shadow and
                // commands are released; IsDisposed prevents a second pass.
                base.Dispose(disposing);
                if (disposing)
                {
                    m_vrsEnabled.ValueChanged.RemoveHandler(VrsEnabled_Changed);
                    m_vrsEnabled.WriteAccessChanged.RemoveHandler(AccessChangedHandler);
                    m_hwPlatform.ValueChanged.RemoveHandler(AccessChangedHandler);
                    m_isDisabled.ValueChanged.RemoveHandler(AccessChangedHandler);
                    m_lpb.ValueChanged.RemoveHandler(AccessChangedHandler);
                    m_vrsEnabled.Dispose();
                    // If this window doesn't get closed properly (i.e. doesn't call the dtor), commands could still be callable
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
