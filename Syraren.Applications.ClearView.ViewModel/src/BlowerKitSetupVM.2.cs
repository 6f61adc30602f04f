/*
 * Backs a dialog that turns a blower option on or off for one node and adjusts its RMS
 * junction-temperature overrides to match. The constructor builds shadow view models for the
 * blower flag and the two RMS override parameters, plus a live field for the thermal protection
 * state. It subscribes to their change events so that EditEnabled, BlowerEnabled and
 * EnabledNoteVisible follow the node. OK checks the motor model, may ask the user to confirm, and
 * then calls UseBlower to commit the choice; Cancel only sets DialogResult. Dispose detaches every
 * handler and disposes the view models and commands.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class BlowerKitSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Binds to the network tree's active node and the shared factory instances; the other
        /// constructor takes them as arguments.
        /// </summary>
        public BlowerKitSetupVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

        public BlowerKitSetupVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (null == node) { throw new ArgumentNullException(nameof(node)); }

            m_okCmd = new RelayCommand(
                () =>
                {
                    // ShowMessageBox runs only when ValidModel is false, so valid models skip the
                    // notice. If the user picks Cancel, which is also the default result passed
                    // in, the dialog closes with DialogResult false and nothing is written.
                    if (!ValidModel() && App.ShowMessageBox(new MessageBoxParamGroup(
                        "The continuous torque and power of your particular motor model are limited by factors other than maximum temperature. Adding a blower will reduce the motor's temperature, but not increase its output.",
                        "NOTICE",
                        System.Windows.MessageBoxButton.OKCancel,
                        System.Windows.MessageBoxImage.Warning,
                        System.Windows.MessageBoxResult.Cancel)) == System.Windows.MessageBoxResult.Cancel)
                    {
                        DialogResult = false;
                        return;
                    }
                    // UseBlower returns early when EditEnabled is false, so DialogResult can be
                    // true even though nothing was committed.
                    UseBlower();
                    DialogResult = true;
                });
            m_cancelCmd = new RelayCommand(
                () =>
                {
                    DialogResult = false;
                });

            m_node = node;
            m_accessLevel = m_node.NodeAccessLevel;

            // Only the second element of the returned tuple, the view model, is kept.
            m_rmsSlowLim = paramViewModelFactory.TryCreateShadow(m_node,
                sFndCLIWrapper.ParameterKeys.junctionTempRMSIt2LimOverride,
                ParamNameFormatEnum.Long).Item2;
            m_rmsSlowTC = paramViewModelFactory.TryCreateShadow(m_node,
                sFndCLIWrapper.ParameterKeys.junctionTempRMSIt2LimTCOverride,
                ParamNameFormatEnum.Long).Item2;
            m_fldBlower = fieldViewModelFactory.CreateShadow(m_node,
                sFndCLIWrapper.ParameterKeys.motorThermalModel,
                nameof(IMotorThermalModel.UsingBlower));

            m_enabled = fieldViewModelFactory.Create(m_node,
                sFndCLIWrapper.ParameterKeys.motorThermalProtectionState,
                nameof(IMotorThermalProtectionState.Enabled));

            // Each handler is subscribed and then called once, so the bound properties hold
            // current values before the view reads them.
            m_fldBlower.ValueChanged.AddHandler(UpdateBlowerSelection);
            UpdateBlowerSelection(this, EventArgs.Empty);

            // EditEnabled depends on both the access level and the protection state, so it listens
            // to changes on both.
            m_accessLevel.AccessLevelChanged.AddHandler(UpdateEditEnabled);
            m_enabled.ValueChanged.AddHandler(UpdateEditEnabled);
            UpdateEditEnabled(this, EventArgs.Empty);

            m_enabled.ValueChanged.AddHandler(UpdateEnabledNoteVisible);
            UpdateEnabledNoteVisible(this, EventArgs.Empty);
        }

        public Boolean EditEnabled
        {
            get => m_editEnabled;
            set => SetProperty(ref m_editEnabled, value);
        }
        private void UpdateEditEnabled(Object sender, EventArgs e)
        {
            // Editing is allowed only when thermal protection is off, the node is on the XE
            // platform and the access level is at least Config. For example, an XE node at Config
            // level with protection enabled gives false.
            EditEnabled = !m_enabled.ValueBool &&
                          ((Boolean)(m_node?.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.platformXE)) &&
                           m_accessLevel.Current >= NodeAccessLevelEnum.Config;
        }

        public Boolean BlowerEnabled
        {
            get => m_blowerEnabled;
            set => SetProperty(ref m_blowerEnabled, value);
        }
        public void UpdateBlowerSelection(Object sender, EventArgs e)
        {
            // BlowerEnabled has a public setter, so the view can change it without touching the
            // field until UseBlower copies it back.
            BlowerEnabled = m_fldBlower.ValueBool;
        }

        public Boolean EnabledNoteVisible
        {
            get => m_enabledNoteVisible;
            set => SetProperty(ref m_enabledNoteVisible, value);
        }

        private void UpdateEnabledNoteVisible(Object sender, EventArgs e)
        {
            // The note appears exactly when enabled protection is what keeps EditEnabled false.
            EnabledNoteVisible = ((Boolean)m_enabled.ValueBool);
        }

        #region Binding_Properties

        public Boolean? DialogResult { get => m_dialogResult; private set => SetProperty(ref m_dialogResult, value); }

        #endregion Binding_Properties

        #region Methods

        private void UseBlower()
        {
            if (!EditEnabled) { return; }

            // The user's selection is copied into the shadow field and committed before the
            // override parameters are touched.
            m_fldBlower.ValueBool = BlowerEnabled;
            m_fldBlower.CommitValue();

            if (BlowerEnabled)
            {
                // When the blower is selected on a valid model, the limit is set to 15.5 and the
                // time constant to 1, and both are committed. When the model is invalid, only the
                // blower flag is committed and the overrides keep their values.
                if (ValidModel())
                {
                    m_rmsSlowLim.Value = RMS_LIM_BLOWER.ToString();
                    m_rmsSlowTC.Value = RMS_TC_BLOWER.ToString();
                    m_rmsSlowLim.CommitValue();
                    m_rmsSlowTC.CommitValue();
                    return;
                }
            }
            else
            {
                // When the blower is turned off, the parameters are fetched straight from the node
                // rather than through the shadows and reloaded to their defaults. The ?. calls
                // skip any parameter that TryGetParam leaves null.
                m_node.TryGetParam<Double>(sFndCLIWrapper.ParameterKeys.junctionTempRMSIt2LimOverride, out var rmsSlowLim);
                m_node.TryGetParam<Double>(sFndCLIWrapper.ParameterKeys.junctionTempRMSIt2LimTCOverride, out var rmsSlowTC);
                rmsSlowLim?.ReloadDefault();
                rmsSlowTC?.ReloadDefault();
            }
        }

        #endregion Methods

        #region Commands

        /// <summary>
        /// After disposal both commands read as null.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        // Helpers ---------------

        private Boolean ValidModel()
        {
            // Splits the part number on '-' and requires an XE platform, a model that is not SK,
            // and a power level of 3 or more. A missing part number or a null value returns false,
            // as does any split that parses to power level 2.
            m_node.TryGetParam<String>(sFndCLIWrapper.ParameterKeys.productPartNumber, out var currPartNumber);
            if (currPartNumber != null && currPartNumber.Value != null)
            {
                var currPartNumberSplit = currPartNumber.Value.Split('-');
                return m_node?.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.platformXE
                       && !PartNumberParser.IsModelSK(currPartNumberSplit)
                       && PartNumberParser.GetPowerLevel(currPartNumberSplit) >= 3;
            }
            return false;
        }

        #endregion Commands

        #region IDisposable Support

        protected override void Dispose(Boolean disposing)
        {
            // A repeated Dispose call returns here, so handlers are not removed twice.
            if (IsDisposed) return;

            base.Dispose(disposing);

            if (disposing)
            {
                // Handlers are detached before the view models are disposed, so no callback
                // reaches a disposed object.
                m_fldBlower.ValueChanged.RemoveHandler(UpdateBlowerSelection);
                m_accessLevel.AccessLevelChanged.RemoveHandler(UpdateEditEnabled);
                m_enabled.ValueChanged.RemoveHandler(UpdateEditEnabled);
                m_enabled.ValueChanged.RemoveHandler(UpdateEnabledNoteVisible);

                m_enabled.Dispose();
                m_fldBlower.Dispose();
                m_rmsSlowLim.Dispose();
                m_rmsSlowTC.Dispose();
                m_okCmd.Dispose();
                m_cancelCmd.Dispose();
            }
        }

        #endregion IDisposable Support

        #region Fields

        private readonly RelayCommand m_okCmd, m_cancelCmd;
        private Boolean? m_dialogResult;

        private readonly AccessLevel.INodeAccessLevel m_accessLevel;
        private readonly INode m_node;

        private readonly IFieldVM m_enabled;
        private readonly IFieldShadowVM m_fldBlower;
        private readonly IParamShadowVM m_rmsSlowLim;
        private readonly IParamShadowVM m_rmsSlowTC;

        /// <summary>
        /// These are the fixed values UseBlower writes, through ToString, when the blower is
        /// enabled on a valid model.
        /// </summary>
        private const Double RMS_LIM_BLOWER = 15.5;
        private const Double RMS_TC_BLOWER = 1;

        private Boolean m_editEnabled = false;
        private Boolean m_blowerEnabled = false;
        private Boolean m_enabledNoteVisible = false;

        #endregion Fields
    }
}
