/*
 * Builds the view-model behind the two soft position limits of an EtherCAT or native IP node,
 * reading the limits and the homing offset from the node when it is constructed. Every change to a
 * limit, the offset or the offset-usage flag raises a property change for ShowSoftLimitWarning, so
 * the view re-reads the getter, which checks whether both limits fall on the same side of home.
 * Access-level changes are forwarded as HasFullAccess notifications in the same way. Dispose must
 * run to detach these handlers and to dispose both limit view-models.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// View-Model class for adding Soft Limit support for EtherCAT nodes.
    /// Native IP has no soft limits. Any other node type will throw.
    /// </summary>
    public class EtherSoftLimitsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Taken from the node once at construction and watched for changes until Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Null when the node has no homing-offset parameter; every use of it checks for that.
        /// </summary>
        private readonly IParameterBase m_homingOffset;
        /// <summary>
        /// When its bool value is true, the limits are compared against zero instead of against the
        /// homing offset.
        /// </summary>
        private readonly IFieldVM m_useHomeOffsetInSoftLims;

        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Defaulting constructor to enable designer support
        /// </summary>
        public EtherSoftLimitsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        /// <summary>
        /// Standard constructor, dependency injection enabled
        /// </summary>
        /// <param name="node"></param>
        /// <param name="paramVmFactory"></param>
        /// <param name="fieldVmFactory"></param>
        public EtherSoftLimitsVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // Each node kind looks up its parameters by its own keys, but both branches fill the
            // same properties and fields.
            if (node is IEcNode ecNode)
            {
                // Positions as int
                ecNode.TryGetParamBase(0x607D, 1, out IParameterBase param1);
                ecNode.TryGetParamBase(0x607D, 2, out IParameterBase param2);

                // use to validate soft limits (and show warnings, if any)
                ecNode.TryGetParamBase(0x607C, 0, out m_homingOffset);

                // A missing parameter becomes a placeholder view-model, so the handler wiring
                // below never meets a null limit.
                SoftLimitPosn1 = param1 == null
                                     ? new ParamEmptyVM("Position Limit 1 (cnts)")
                                     : paramVmFactory.Create(node, (IEcParameterBase)param1, "Position Limit 1");

                SoftLimitPosn2 = param2 == null
                                     ? new ParamEmptyVM("Position Limit 2 (cnts)")
                                     : paramVmFactory.Create(node, (IEcParameterBase)param2, "Position Limit 2");
            }
            else if (node is IIpNativeNode ipNode)
            {
                // Positions as int
                ipNode.TryGetParamBase(ParameterKeys.SoftLimitPosition1, out IParameterBase param1);
                ipNode.TryGetParamBase(ParameterKeys.SoftLimitPosition2, out IParameterBase param2);

                // use to validate soft limits (and show warnings, if any)
                ipNode.TryGetParamBase(ParameterKeys.HomingOffset, out m_homingOffset);

                // The same placeholder rule applies here, but the parameter view-models are
                // created with the long display name format.
                SoftLimitPosn1 = param1 == null
                                     ? new ParamEmptyVM("Position Limit 1 (cnts)")
                                     : paramVmFactory.Create(node, (INodeParameterBase)param1, "Position Limit 1", null, null, null, ParamNameFormat.DisplayLong);

                SoftLimitPosn2 = param2 == null
                                     ? new ParamEmptyVM("Position Limit 2 (cnts)")
                                     : paramVmFactory.Create(node, (INodeParameterBase)param2, "Position Limit 2", null, null, null, ParamNameFormat.DisplayLong);
            }
            else
            {
                // Only argument null exceptions should come from trying to get an EtherSoftLimitsVM for an actual null or plain IP node
                // That throw should come from the HardwareVMFactory but this serves as a failsafe
                if (node != null && node.NodeID == cliNodeIds.NODEID_IP)
                {
                    // Reached only by a node that is neither an EtherCAT node nor an IIpNativeNode
                    // but whose ID is NODEID_IP (a plain IP node).
                    throw new QuietLogException("Motor is an IP node and is ignored by EtherSoftLimitsVM.");
                }

                // Any other node ends here, null or not, so the lines below always have a non-null
                // node.
                throw new ArgumentNullException(nameof(node));
            }

            m_useHomeOffsetInSoftLims = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "UseHomeOffsetInSoftLims");

            // All four sources share one handler, so a change to any of them makes the view
            // re-evaluate the warning.
            SoftLimitPosn1.ValueChanged.AddHandler(ShowSoftLimitWarning_ValueChanged);
            SoftLimitPosn2.ValueChanged.AddHandler(ShowSoftLimitWarning_ValueChanged);
            // The homing offset may be absent, so it is only subscribed when it was found.
            m_homingOffset?.ValueChanged.AddHandler(ShowSoftLimitWarning_ValueChanged);
            m_useHomeOffsetInSoftLims.ValueChanged.AddHandler(ShowSoftLimitWarning_ValueChanged);

            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        /// <summary>
        /// The collection of the IDs of allowed nodes. EtherSoftLimitsVM only supports these
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE
        };

        /// <summary>
        /// HasFullAccess has no backing field, so this notification is the only way the view learns
        /// that it changed.
        /// </summary>
        private void Node_AccessLevelChanged(object s, EventArgs e) => OnPropertyChanged(nameof(HasFullAccess));

        /// <summary>
        /// True if the node has Full access
        /// </summary>
        public bool HasFullAccess => m_accessLevel.Current >= cliNodeAccessLevel.FULL;

        /// <summary>
        /// Soft Limit 1 as IParameterVM
        /// </summary>
        public IParameterVM SoftLimitPosn1 { get; }

        /// <summary>
        /// Soft Limit 2 as IParameterVM
        /// </summary>
        public IParameterVM SoftLimitPosn2 { get; }

        protected void ShowSoftLimitWarning_ValueChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(ShowSoftLimitWarning));

        /// <summary>
        /// Returns the homing offset as a whole number of counts, whether the parameter holds an
        /// int or a double.
        /// </summary>
        private int GetHomingOffset()
        {
            if (m_homingOffset is IParameter<int> intParam)
            {
                return intParam.Value;
            }

            if (m_homingOffset is IParameter<double> doubleParam)
            {
                // The cast truncates toward zero, so 12.7 becomes 12 and -12.7 becomes -12.
                return (int)doubleParam.Value;
            }

            // Used when the offset is missing or has another type.
            return 0;
        }

        /// <summary>
        /// True if the soft limits are invalid (and a warning should be shown). False otherwise
        /// </summary>
        public bool ShowSoftLimitWarning
        {
            get
            {
                // parse both soft limits
                double.TryParse(SoftLimitPosn1.Value,
                                out var posLimit1);
                double.TryParse(SoftLimitPosn2.Value,
                                out var posLimit2);

                // Equal limits never warn; this includes both limits failing to parse, which gives
                // 0 and 0.
                if (posLimit1 == posLimit2 || Double.IsNaN(posLimit1) || Double.IsNaN(posLimit2))
                {
                    return false;
                }

                var showWarning = true;
                var homeOffsetValue = GetHomingOffset();

                // With the flag off, the limits are judged against the offset. For example, limits
                // 1000 and -500 with offset 200 give true XOR false, so there is no warning.
                // Limits 1000 and 500 with offset 200 are both above it, so the warning stays on.
                // With the flag off and no offset parameter, any two different limits warn.
                if (!m_useHomeOffsetInSoftLims.ValueBool && m_homingOffset != null)
                {
                    if (posLimit1 == homeOffsetValue || posLimit2 == homeOffsetValue ||
                        posLimit1 > homeOffsetValue ^ posLimit2 > homeOffsetValue)
                    {
                        showWarning = false;
                    }
                }

                if (m_useHomeOffsetInSoftLims.ValueBool)
                {
                    // With the flag on, zero stands for home. For example, limits 300 and -300 lie
                    // on opposite sides and clear the warning, while 300 and 50 do not.
                    if (posLimit1 == 0 || posLimit2 == 0 || (posLimit1 > 0) ^ (posLimit2 > 0))
                    {
                        showWarning = false;
                    }
                }

                return showWarning;
            }
        }

        /// <summary>
        /// Removes every handler added in the constructor, because the node's objects would
        /// otherwise keep referencing this view-model after it is discarded.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    SoftLimitPosn1.ValueChanged.RemoveHandler(ShowSoftLimitWarning_ValueChanged);
                    SoftLimitPosn2.ValueChanged.RemoveHandler(ShowSoftLimitWarning_ValueChanged);
                    m_homingOffset?.ValueChanged.RemoveHandler(ShowSoftLimitWarning_ValueChanged);
                    m_useHomeOffsetInSoftLims.ValueChanged.RemoveHandler(ShowSoftLimitWarning_ValueChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    // Both limit view-models are owned here, whether they were made by the factory
                    // or are placeholders, so they are disposed together with this object.
                    SoftLimitPosn1.Dispose();
                    SoftLimitPosn2.Dispose();
                }
                // Set even when disposing is false, so no cleanup is attempted twice.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Part of the standard dispose pattern; it tells the runtime that finalization is not
            // needed once cleanup has run.
            GC.SuppressFinalize(this);
        }
    }
}
