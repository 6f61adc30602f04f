/*
 * Backs a dialog for a node's E-stop deceleration limit and shows whether node-stop and
 * hardware-limit stops will use that ramp. The constructor creates a shadow for the deceleration
 * value and formats it by the current unit display style. It also reads several output, input and
 * disable-action fields from the node. Any of these fields may be missing, so every use of them
 * goes through null-conditional access. A change to these fields reruns UpdateNodeStopRamp or
 * UpdateLimitStopRamp, which set the two ramping flags. Only EstopDecel is written back, on OK,
 * and Dispose removes every handler the constructor added.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Role;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EStopDecRateSetupVM : ObservableObject, IRebindToActiveNode
    {
        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        private bool? m_dialogResult;
        private readonly IUnitDisplayStyleSelector m_styleSelector;

        private bool m_hwLimitRamping, m_nodeStopRamping;
        private readonly IParamField m_stopStyle;
        private readonly IParamField m_outSrcNodeStop, m_stopOnInputA, m_stopOnInputB, m_stopOnNotInputA, m_stopOnNotInputB;
        private readonly IParamField m_limitRampStop;
        private readonly IParamField m_limitMode;
        private readonly INodeAccessLevel m_nodeAccessLevel;

        public EStopDecRateSetupVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, UnitDisplayStyleDefault.Selector, ParamVMFactory.Instance) { }

        public EStopDecRateSetupVM(INode node, IUnitDisplayStyleSelector styleSelector, IParamVMFactory paramViewModelFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            m_okCmd = new RelayCommand(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommand(() => DialogResult = false);
            (bool _, IParamShadowVM estopDec) = paramViewModelFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.PK_kMNMoveMaxAccelLimit, ParamNameFormatEnum.Long);
            EstopDecel = estopDec;
            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(OnStyleChanged);
            // StyleSetup has to run after EstopDecel is assigned because it writes that shadow's
            // FormatString.
            StyleSetup();

            // Relevant params:
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_MNOutAStyle, "Stop Style", out m_stopStyle); // 1 = Stop
            // When a field is not found its member is left null; the return value is ignored, and
            // the update methods treat a null field as not equal to 1.
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_InAModeRequiredForNodeStop, "NodeStop", out m_outSrcNodeStop); // 1 = Yes
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_InAModeRequiredForHardStop, "Input A", out m_stopOnInputA); // 1 = Yes
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_InAModeRequiredForHardStop, "Input B", out m_stopOnInputB); // 1 = Yes
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_InAModeRequiredForHardStop, "Not Input A", out m_stopOnNotInputA); // 1 = Yes
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_InAModeRequiredForHardStop, "Not Input B", out m_stopOnNotInputB); // 1 = Yes
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_kMNMNDisableAction, "LimitRampStop", out m_limitRampStop); // 1 = E-Stop Ramp
            _ = node.TryGetField(sFndCLIWrapper.ParameterKeys.PK_kMNMNDisableAction, "LimitMode", out m_limitMode); // & 1 = Stop on limit

            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            m_stopStyle?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            m_outSrcNodeStop?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            m_stopOnInputA?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            m_stopOnInputB?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            m_stopOnNotInputA?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            m_stopOnNotInputB?.ValueChanged.AddHandler(UpdateNodeStopRamp);
            // The handler is called once directly so the flag matches the current field values
            // before any ValueChanged fires; UpdateLimitStopRamp is primed the same way below.
            UpdateNodeStopRamp(this, EventArgs.Empty);

            m_limitRampStop?.ValueChanged.AddHandler(UpdateLimitStopRamp);
            m_limitMode?.ValueChanged.AddHandler(UpdateLimitStopRamp);
            UpdateLimitStopRamp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Maps each unit style to the format string for the deceleration value. Only Counts and
        /// Rpm have entries, so StyleSetup throws KeyNotFoundException for any other current style.
        /// </summary>
        private static readonly Dictionary<StyleEnum, string> DecelDecimalPlaces = new Dictionary<StyleEnum, string>
        {
            { StyleEnum.Counts, "{0:#,##0.00#}" },
            { StyleEnum.Rpm, "{0:N0}" },
        };

        /// <summary>
        /// Reapplies the format whenever the selector reports a style change.
        /// </summary>
        private void OnStyleChanged(object s, EventArgs e) => StyleSetup();

        private void StyleSetup()
        {
            EstopDecel.FormatString = DecelDecimalPlaces[m_styleSelector.CurrentStyle];
        }

        /// <summary>
        /// When LimitRampStop is 1, the flag follows bit 0 of LimitMode. For example, LimitMode 3
        /// gives 3 &amp; 1 = 1, which is true, while LimitMode 2 gives 0, which is false. Any other
        /// LimitRampStop value, or a missing LimitRampStop field, gives false.
        /// </summary>
        private void UpdateLimitStopRamp(object sender, EventArgs args)
        {
            bool tmp;
            if (m_limitRampStop?.Value == 1)
            {
                tmp = (m_limitMode?.Value & 1u) != 0;
            }
            else tmp = false;
            IsHwLimitRamping = tmp;
        }

        /// <summary>
        /// The flag is true only when stop style is 1, NodeStop is 1 and at least one of the four
        /// input conditions is 1. For example, style 1, NodeStop 1 and only Not Input B at 1 gives
        /// true. NodeStop 0 gives false whatever the inputs are. A missing field compares unequal
        /// to 1.
        /// </summary>
        private void UpdateNodeStopRamp(object sender, EventArgs args)
        {
            bool tmp;
            if (m_stopStyle?.Value == 1)
            {
                tmp = m_outSrcNodeStop?.Value == 1 &&
                      (m_stopOnInputA?.Value == 1 ||
                       m_stopOnInputB?.Value == 1 ||
                       m_stopOnNotInputA?.Value == 1 ||
                       m_stopOnNotInputB?.Value == 1);
            }
            else tmp = false;
            IsNodeStopRamping = tmp;
        }

        private void AccessLevelChanged(object s, EventArgs e) => OnPropertyChanged(nameof(HasFullAccess));

        public bool HasFullAccess => m_nodeAccessLevel.Current >= AccessEnum.Full;

        public IParamShadowVM EstopDecel { get; }

        /// <summary>
        /// These flags are derived from the node fields. The handlers above are what keep them in
        /// step, even though the setters are public.
        /// </summary>
        public bool IsNodeStopRamping
        {
            get => m_nodeStopRamping;
            set => SetProperty(ref m_nodeStopRamping, value);
        }

        public bool IsHwLimitRamping
        {
            get => m_hwLimitRamping;
            set => SetProperty(ref m_hwLimitRamping, value);
        }

        /// <summary>
        /// Only the deceleration shadow is committed; the stop-style and disable-action fields are
        /// only read by this view model.
        /// </summary>
        public void SaveChanges()
        {
            EstopDecel.CommitValue();
        }

        /// <summary>
        /// Like OkClick, this returns null once the view model is disposed.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? default : m_okCmd;

        public IRelayCommand CancelClick => IsDisposed ? default : m_cancelCmd;

        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Unsubscribing uses the same null checks as subscribing, so fields that were
                    // missing at construction are skipped.
                    m_stopStyle?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_outSrcNodeStop?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_stopOnInputA?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_stopOnInputB?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_stopOnNotInputA?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_stopOnNotInputB?.ValueChanged.RemoveHandler(UpdateNodeStopRamp);
                    m_limitRampStop?.ValueChanged.RemoveHandler(UpdateLimitStopRamp);
                    m_limitMode?.ValueChanged.RemoveHandler(UpdateLimitStopRamp);

                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                    m_styleSelector.StyleChanged.RemoveHandler(OnStyleChanged);
                    EstopDecel.Dispose();
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
