/*
 * Two view models for software position limits. SoftLimitsVM holds live and shadow view models for
 * the two limit positions and for the LimitMode field; OK commits the shadows and sets
 * DialogResult to true, while Cancel sets false without committing. It also keeps a
 * note-or-warning message in step with the shadow positions and reports whether the user has
 * Advanced access. SoftwareLimitWarningVM computes whether to warn that limits apply while the
 * axis is not homed, with a separate rule for the ECAT_STEPoIP platform, and re-notifies whenever
 * a watched value changes.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Provides the SoftLimits dialog with data from the parameters it needs
    /// </summary>
    public class SoftLimitsVM : ObservableObject, IRebindToActiveNode
    {
        // Internal states for SoftLimits
        internal const uint SOFT_LIMITS_MASK = 0x04;

        private readonly IFieldVM m_limitMode;
        /// <summary>
        /// Editable copy of LimitMode; SaveChanges commits it, and Cancel leaves it uncommitted.
        /// </summary>
        private readonly IFieldShadowVM m_limitModeShadow;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly RelayCommand m_okCmd, m_cancelCmd;
        private bool? m_dialogResult;

        // * * * * * * * * * * Bound view parameters * * * * * * * * * * //

        // Positional soft limit parameters
        public IParameterVM SoftLimitPosn1 { get; }
        public IParameterVM SoftLimitPosn2 { get; }

        // Positional soft limit shadow versions of the above parameters
        public IParamShadowVM SoftLimitPosn1Shadow { get; }
        public IParamShadowVM SoftLimitPosn2Shadow { get; }

        // Read and write bindings for the shadow copy of the start-up enable flag
        public bool EnableSoftLimitsShadow
        {
            // A missing shadow field reads as enabled; otherwise only bit 0x04 is tested, so other
            // LimitMode bits do not matter.
            get
            {
                var fvm = m_limitModeShadow;
                return fvm is null || (fvm.ValueUInt & SOFT_LIMITS_MASK) != 0;
            }
            // Sets or clears only the soft-limit bit and keeps the rest: 0x01 becomes 0x05 when
            // enabled, and 0x05 becomes 0x01 when disabled.
            set { m_limitModeShadow.ValueUInt = value ? (m_limitModeShadow.ValueUInt | SOFT_LIMITS_MASK) : (m_limitModeShadow.ValueUInt & ~SOFT_LIMITS_MASK); }
        }

        /// <summary>
        /// Same bit logic as the shadow property, applied to the live LimitMode field.
        /// </summary>
        public bool EnableSoftLimits
        {
            get
            {
                var fvm = m_limitMode;
                return fvm is null || (fvm.ValueUInt & SOFT_LIMITS_MASK) != 0;
            }
            set { m_limitMode.ValueUInt = value ? (m_limitMode.ValueUInt | SOFT_LIMITS_MASK) : (m_limitMode.ValueUInt & ~SOFT_LIMITS_MASK); }
        }

        /// <summary>
        /// Wired to both the live and the shadow field, so a change to either refreshes both
        /// bindings.
        /// </summary>
        private void LimitMode_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(EnableSoftLimits));
            OnPropertyChanged(nameof(EnableSoftLimitsShadow));
        }

        internal const string SOFT_LIMIT_MSG_NOTE = "Note: Your position after homing (after the offset move) will be = 0.";

        internal const string SOFT_LIMIT_MSG_COLOR_NOTE = "Black";
        internal const string SOFT_LIMIT_MSG_WARN = "Warning: The home position is outside the area set by the soft limits.";
        internal const string SOFT_LIMIT_MSG_COLOR_WARN = "Red";
        private string m_softLimitMessage;
        private string m_softLimitMessageColor;

        /// <summary>
        /// Hooked only to the shadow positions, so the message follows the values being edited, not
        /// the live ones.
        /// </summary>
        protected void Posn_ValueChanged(object sender, EventArgs args)
        {
            UpdateSoftLimitMessage();
        }

        protected void UpdateSoftLimitMessage()
        {
            bool showWarning;

            // A null shadow or text that is not an integer leaves the value 0, which falls into
            // the no-warning branch.
            int.TryParse(SoftLimitPosn1Shadow?.Value, out int soft1Posn);
            int.TryParse(SoftLimitPosn2Shadow?.Value, out int soft2Posn);

            // If the soft limits and the home position are not in the same direction, notify the user
            if (soft1Posn == 0 || soft2Posn == 0)
            {
                showWarning = false; // no warning
            }
            else if (soft1Posn > 0 ^ soft2Posn > 0)
            {
                // Limits on opposite sides of zero bracket the home position 0; e.g. -100 and 200
                // give true ^ false, so no warning.
                showWarning = false;
            }
            else
            {
                // Both nonzero and on the same side, e.g. 100 and 500 or -20 and -5, so position 0
                // after homing lies outside the range and the warning is shown.
                showWarning = true;
            }

            if (showWarning)
            {
                SoftLimitMessage = SOFT_LIMIT_MSG_WARN;
                SoftLimitMessageColor = SOFT_LIMIT_MSG_COLOR_WARN;
            }
            else
            {
                SoftLimitMessage = SOFT_LIMIT_MSG_NOTE;
                SoftLimitMessageColor = SOFT_LIMIT_MSG_COLOR_NOTE;
            }
        }

        public string SoftLimitMessage
        {
            get => m_softLimitMessage;
            private set => SetProperty(ref m_softLimitMessage, value);
        }

        public string SoftLimitMessageColor
        {
            get => m_softLimitMessageColor;
            private set => SetProperty(ref m_softLimitMessageColor, value);
        }

        /// <summary>
        /// Commits the three shadow values in turn: LimitMode first, then position 1 and position
        /// 2. Only the OK command calls this, and the live view models are not written here.
        /// </summary>
        public void SaveChanges()
        {
            m_limitModeShadow.CommitValue();
            SoftLimitPosn1Shadow.CommitValue();
            SoftLimitPosn2Shadow.CommitValue();
        }

        public SoftLimitsVM() :
            this( // Default to active node
                ClearView.Instance.NetworkTree.ActiveNode,
                ParamVMFactory.Instance, // singleton
                FieldVMFactory.Instance) // singleton
        {
        }
        public SoftLimitsVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            // Rejects a null node and also any node on the ECAT_STEPoIP platform; both throw
            // before any view model or handler is created.
            if (node is null || node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ECAT_STEPoIP)
                throw new ArgumentNullException(nameof(node));

            // Create commands
            m_okCmd = new RelayCommand(() =>
            {
                // Commit happens before DialogResult is set, so the values are saved before the
                // result is published.
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommand(() => DialogResult = false);

            // Create bindable properties from embedded parameters
            var tryResult = paramViewModelFactory.TryCreate(node, ParameterKeys.LIMIT_POSN_1, ParamNameFormatEnum.Long);
            SoftLimitPosn1 = tryResult.Item2;
            tryResult = paramViewModelFactory.TryCreate(node, ParameterKeys.LIMIT_POSN_2, ParamNameFormatEnum.Long);
            SoftLimitPosn2 = tryResult.Item2;

            // Shadow copies are made for the same two keys; these are what the message check reads
            // and what SaveChanges commits.
            var tryShadowResult = paramViewModelFactory.TryCreateShadow(node, ParameterKeys.LIMIT_POSN_1, ParamNameFormatEnum.Long);
            SoftLimitPosn1Shadow = tryShadowResult.Item2;
            tryShadowResult = paramViewModelFactory.TryCreateShadow(node, ParameterKeys.LIMIT_POSN_2, ParamNameFormatEnum.Long);
            SoftLimitPosn2Shadow = tryShadowResult.Item2;

            m_limitMode = fieldViewModelFactory.Create(node, ParameterKeys.LIMIT_MODE, "LimitMode", "Enable Software Limits");
            m_limitMode.ValueChanged.AddHandler(LimitMode_ValueChanged);
            m_limitModeShadow = fieldViewModelFactory.CreateShadow(node, ParameterKeys.LIMIT_MODE, "LimitMode", "Enable Software Limits");
            m_limitModeShadow.ValueChanged.AddHandler(LimitMode_ValueChanged);

            // Add an event to check the soft limit range
            SoftLimitPosn1Shadow.ValueChanged.AddHandler(Posn_ValueChanged);
            SoftLimitPosn2Shadow.ValueChanged.AddHandler(Posn_ValueChanged);

            // Kept so HasFullAccess can be read on demand and the handler removed in Dispose.
            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            // Handlers fire only on later changes, so the message is computed once here from the
            // starting shadow values.
            UpdateSoftLimitMessage();
        }

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        /// <summary>
        /// Read on each access: Advanced or any higher level counts as full access.
        /// </summary>
        public bool HasFullAccess => m_nodeAccessLevel.Current >= cliNodeAccessLevel.Advanced;

        /// <summary>
        /// After disposal both command properties return null instead of the disposed commands.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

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
                    // Unhook event handler(s)
                    m_limitMode.ValueChanged.RemoveHandler(LimitMode_ValueChanged);
                    m_limitModeShadow.ValueChanged.RemoveHandler(LimitMode_ValueChanged);
                    SoftLimitPosn1Shadow.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    SoftLimitPosn2Shadow.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

                    // Release disposable assets
                    m_limitModeShadow.Dispose();
                    SoftLimitPosn1Shadow.Dispose();
                    SoftLimitPosn2Shadow.Dispose();
                    SoftLimitPosn1.Dispose();
                    SoftLimitPosn2.Dispose();
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Provides the software limit warning with data from the parameters it needs
    /// </summary>
    public class SoftwareLimitWarningVM : ObservableObject, IRebindToActiveNode
    {
        // EtherCAT has a fixed variable to show in the window
        private readonly cliMNOptionReg._hwPlatforms m_hwPlatform;

        /// <summary>
        /// Any of these four may stay null when the node lacks the item; each use checks for null.
        /// </summary>
        private readonly Model.Parameters.IParamField m_wasHomed;
        private readonly Model.Parameters.IParamField m_limitMode;
        private readonly Model.Parameters.EtherCAT.IEcParameter<double> m_ecSwLimit1;
        private readonly Model.Parameters.EtherCAT.IEcParameter<double> m_ecSwLimit2;

        public bool ShowWarning
        {
            get
            {
                // Without a WasHomed field there is never a warning, on either platform.
                if (m_wasHomed is null)
                    return false;

                if (m_hwPlatform == cliMNOptionReg._hwPlatforms.ECAT_STEPoIP)
                {
                    // If the values are different when the home state is reset, the value we show
                    // is actually set by the user and must be a valid stored home point
                    if (m_ecSwLimit1 is null || m_ecSwLimit2 is null)
                        return false;
                    // On ECAT_STEPoIP, warn only when not homed (WasHomed 0) and the two limits
                    // differ; e.g. 0.0 and 0.0 gives false, -10.5 and 10.5 gives true. Once homed,
                    // the result is false.
                    if (m_wasHomed.Value == 0)
                        return !m_ecSwLimit1.Value.Equals(m_ecSwLimit2.Value);
                    return false;
                }
                else
                {
                    // Other platforms warn when the LimitMode field exists with the same 0x04 bit
                    // used by SoftLimitsVM set, and WasHomed is 0.
                    if (m_limitMode is null)
                        return false;

                    // Return true if soft limits are enabled and the WasHomed flag is false
                    return (m_limitMode.Value & 0x04) != 0 && m_wasHomed.Value == 0;
                }
            }
        }

        /// <summary>
        /// Binds to whichever node is active when the view model is constructed.
        /// </summary>
        public SoftwareLimitWarningVM() : this(ClearView.Instance.NetworkTree.ActiveNode) { }
        internal SoftwareLimitWarningVM(INode node)
        {
            if (node is null)
                throw new ArgumentNullException(nameof(node));

            // Captured once; it picks the branch in ShowWarning.
            m_hwPlatform = node.HardwarePlatform;
            node.TryGetField(ParameterKeys.WAS_HOMED, "WasHomed", out m_wasHomed);
            node.TryGetField(ParameterKeys.LIMIT_MODE, "LimitMode", out m_limitMode);
            // Parameters 0x607D/1 and 0x607D/2 are fetched as doubles, and ShowWarning only
            // compares them with each other.
            node.TryGetParam(0x607Du, 1u, out m_ecSwLimit1);
            node.TryGetParam(0x607Du, 2u, out m_ecSwLimit2);

            // Watch for these values to change and update the UI call
            m_wasHomed?.ValueChanged.AddHandler(UpdateSWLimWarning);
            m_limitMode?.ValueChanged.AddHandler(UpdateSWLimWarning);
            m_ecSwLimit1?.ValueChanged.AddHandler(UpdateSWLimWarning);
            m_ecSwLimit2?.ValueChanged.AddHandler(UpdateSWLimWarning);
        }

        /// <summary>
        /// ShowWarning holds no state, so a change to any of the four watched values just asks
        /// bindings to read it again.
        /// </summary>
        private void UpdateSWLimWarning(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ShowWarning));
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_wasHomed?.ValueChanged.RemoveHandler(UpdateSWLimWarning);
                    m_limitMode?.ValueChanged.RemoveHandler(UpdateSWLimWarning);
                    m_ecSwLimit1?.ValueChanged.RemoveHandler(UpdateSWLimWarning);
                    m_ecSwLimit2?.ValueChanged.RemoveHandler(UpdateSWLimWarning);
                }
            }
        }
    }
}
