/*
 * Builds the view model for a dialog that edits the emergency-stop deceleration limit. The value
 * is held in a shadow parameter and written to the node only when OK runs SaveChanges; Cancel
 * closes without writing. The view model also reads eight optional node fields and turns them into
 * two flags, IsNodeStopRamping and IsHwLimitRamping. Each flag is recomputed on every value change
 * and once at construction. A unit-style selector picks the number format for the decel value, and
 * the node access level drives HasFullAccess. Dispose detaches the field and access-level handlers
 * and disposes the shadow.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EStopDecRateSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Private Data
        /// <summary>
        /// The OK command commits the shadowed decel value and then closes with true. The Cancel
        /// command only sets false, so edits made in the dialog are never written.
        /// </summary>
        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;

        /// <summary>
        /// Dialog results can be null, false, or true
        /// </summary>
        private bool? m_dialogResult;

        /// <summary>
        /// Per-node object which tells us what the user prefers for units style
        /// in places where position, velocity, and acceleration are displayed
        /// </summary>
        private readonly IUnitDisplayStyleSelector m_styleSelector;

        /// <summary>
        /// Only Counts and Rpm have entries. With Counts, 1234.5 shows as "1,234.50" (two to three
        /// decimals with grouping), and with Rpm it shows as "1,235" (rounded, no decimals), with
        /// separators that follow the current culture.
        /// </summary>
        private static readonly Dictionary<UnitStyle, string> DecelDecimalPlaces =
            new Dictionary<UnitStyle, string>
            {
                { UnitStyle.Counts, "{0:#,##0.00#}" },
                { UnitStyle.Rpm, "{0:N0}" }
            };

        /// <summary>
        /// These are backing fields for the two ramp flags, so that SetProperty can raise
        /// PropertyChanged only when a flag actually flips.
        /// </summary>
        private bool m_hwLimitRamping;
        private bool m_nodeStopRamping;
        private bool m_disposed = false;
        #endregion Private Data

        /// <summary>
        /// Each of these fields stays null when the node has no such field. That is why every read,
        /// subscription and removal below goes through the null-conditional operator.
        /// </summary>
        private readonly IParamField m_stopStyle;
        private readonly IParamField m_outSrcNodeStop;
        private readonly IParamField m_stopOnInputA;
        private readonly IParamField m_stopOnInputB;
        private readonly IParamField m_stopOnNotInputA;
        private readonly IParamField m_stopOnNotInputB;
        private readonly IParamField m_limitRampStop;
        private readonly IParamField m_limitMode;
        private readonly INodeAccessLevel m_accessLevel;
        #region Construction
        /// <summary>
        /// Default constructor. Creates this view model with the app's Active node
        /// and a default factory
        /// </summary>
#pragma warning disable PC001 // API not supported on all platforms - This code is inlined in the .ctor call - no issue here
        public EStopDecRateSetupVM() :
            this(ClearView.Instance.NetworkTree.ActiveNode, UnitDisplayStyleDefault.Selector, ParamVMFactory.Instance)
        {
        }
#pragma warning restore PC001

        /// <summary>
        /// Constructor that allows creation of this VM with custom methods for 
        /// determining the unit style and getting the shadowed parameter
        /// </summary>
        public EStopDecRateSetupVM(
            INode node,
            IUnitDisplayStyleSelector styleSelector,
            IParamVMFactory paramVmFactory)
        {
            // A null node throws before any command or field is set up.
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The command saves first and sets the result second, so whatever reacts to
            // DialogResult becoming true sees the value already committed.
            m_okCmd = new RelayCommandWrapper((() =>
            {
                SaveChanges();
                DialogResult = true;
            }));

            m_cancelCmd = new RelayCommandWrapper(
                (() => DialogResult = false));

            // Only NODEID_IP counts as IP; both SC node ids give false.
            IsIp = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;

            // Estop decel limit
            var (_, stopDecel) = paramVmFactory.TryCreateShadow(
                node, sFndCLIWrapper.ParameterKeys.EstopDecel, ParamNameFormat.DisplayLong, null, null, false);
            // Edits stay in this shadow until SaveChanges calls CommitValue. EstopDecel must be
            // assigned before StyleSetup runs, because StyleSetup writes its FormatString.
            EstopDecel = stopDecel;

            // Setup per this object's UnitStyleHandler
            m_styleSelector = styleSelector;
            // The handler reapplies the format on every later style change. The direct call after
            // it applies the current style now, because the handler does not run for the style
            // already in effect.
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
            StyleSetup();


            node.TryGetField(sFndCLIWrapper.ParameterKeys.StopType, "Stop Style", out m_stopStyle);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.OutputRegister, "NodeStop", out m_outSrcNodeStop);
            // Four fields share the XpsFeatNodeStop key and differ only in their field names.
            node.TryGetField(sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop, "Input A", out m_stopOnInputA);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop, "Input B", out m_stopOnInputB);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop, "Not Input A", out m_stopOnNotInputA);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop, "Not Input B", out m_stopOnNotInputB);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigApp, "LimitRampStop", out m_limitRampStop);
            node.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigApp, "LimitMode", out m_limitMode);

            m_accessLevel = node.NodeAccessLevel;

            // Watch for changes to the Access Level
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            m_stopStyle?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            m_outSrcNodeStop?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            m_stopOnInputA?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            m_stopOnInputB?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            m_stopOnNotInputA?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            m_stopOnNotInputB?.ValueChanged.AddHandler(NodeStopRamp_ValueChanged);
            // This call computes the flag once from the current values, since the handler
            // otherwise runs only after a field changes.
            NodeStopRamp_ValueChanged(this, EventArgs.Empty);

            m_limitRampStop?.ValueChanged.AddHandler(LimitStopRamp_ValueChanged);
            m_limitMode?.ValueChanged.AddHandler(LimitStopRamp_ValueChanged);
            // This call computes the hardware-limit flag once at construction, for the same reason
            // as the node-stop flag.
            LimitStopRamp_ValueChanged(this, EventArgs.Empty);

        }
        #endregion Construction

        #region Node Gagging
        // The node types this VM can be rebound to
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes =>
            new List<sFndCLIWrapper.cliNodeIds>
            {
                sFndCLIWrapper.cliNodeIds.NODEID_CS,
                sFndCLIWrapper.cliNodeIds.NODEID_CP,
                sFndCLIWrapper.cliNodeIds.NODEID_IP
            };
        #endregion Node Gagging

        #region EStop Ramp Type affects units
        private void StyleSetup()
        {
            var unitStyle = m_styleSelector.CurrentStyle;

            // The current style must be Counts or Rpm, because the dictionary indexer throws
            // KeyNotFoundException for any other key.
            EstopDecel.FormatString = DecelDecimalPlaces[unitStyle];
        }

        private void StyleSelector_StyleChanged(object s, EventArgs e)
        {
            StyleSetup();
        }

        private void LimitStopRamp_ValueChanged(object sender, EventArgs args)
        {
            // A missing LimitMode field is read as 1, so only LimitRampStop decides. For example,
            // LimitRampStop 1 with LimitMode 3 gives 3&1=1, so the flag is true; with LimitMode 2
            // it gives 0, so false. A missing LimitRampStop always gives false.
            IsHwLimitRamping = m_limitRampStop?.Value == 1 && ((m_limitMode?.Value ?? 1) & 1) != 0;
        }

        private void NodeStopRamp_ValueChanged(object sender, EventArgs args)
        {
            // All three conditions must hold: stop style is 1, the node stop request is 1, and at
            // least one of the four input fields is 1. For example, stop style 1, request 1 and
            // only Not Input B at 1 gives true. Any missing field counts as not 1.
            IsNodeStopRamping = m_stopStyle?.Value == 1 &&
                m_outSrcNodeStop?.Value == 1 &&
                (m_stopOnInputA?.Value == 1 ||
                 m_stopOnInputB?.Value == 1 ||
                 m_stopOnNotInputA?.Value == 1 ||
                 m_stopOnNotInputB?.Value == 1);
        }
        #endregion EStop Ramp Type affects units
        #region Model Events
        #region Node Connection Management

        #region Node access level change
        /// <summary>
        /// Event handler called when the node's access level changes
        /// </summary>
        /// <param name="s">The Model which raised the event</param>
        /// <param name="e">The event arguments</param>
        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged("HasFullAccess");
        }

        /// <summary>
        /// This is true at Advanced or above and is re-announced by the handler when the level
        /// changes.
        /// </summary>
        public bool HasFullAccess => m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
        #endregion Node access level change

        #endregion Node Connection Management
        #endregion Model Events

        /// <summary>
        /// The value is set only in the constructor, so it does not follow later changes to the
        /// node.
        /// </summary>
        public bool IsIp { get; private set; }
        public IParamShadowVM EstopDecel { get; }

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

        public void SaveChanges()
        {
            // The OK command calls this; it is public, so a caller can also commit without closing
            // the dialog.
            EstopDecel.CommitValue();
        }

        #region Dialog Support

        /// <summary>
        /// Once disposed, both command properties return null, so a binding gets no command to run.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd;

        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

        /// <summary>
        /// The value stays null until OK or Cancel runs and then holds true or false; SetProperty
        /// raises PropertyChanged only on an actual change.
        /// </summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }
        #endregion Dialog Support
        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Each removal mirrors the subscription made in the constructor, again
                    // skipping fields that were not found.
                    m_stopStyle?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_outSrcNodeStop?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_stopOnInputA?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_stopOnInputB?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_stopOnNotInputA?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_stopOnNotInputB?.ValueChanged.RemoveHandler(NodeStopRamp_ValueChanged);
                    m_limitRampStop?.ValueChanged.RemoveHandler(LimitStopRamp_ValueChanged);
                    m_limitMode?.ValueChanged.RemoveHandler(LimitStopRamp_ValueChanged);

                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

                    // The shadow is disposed last, after no handler can touch the view model any
                    // more.
                    EstopDecel.Dispose();
                }

                // The flag is set even when called with false, so later calls do nothing and the
                // command properties return null.
                m_disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
