/*
 * View model for the two soft position limits of an EtherCAT node. It wraps subindexes 1 and 2 of
 * object 0x607D as parameter view models, or as empty placeholders when the node lacks them. It
 * also reads 0x607C, kept as m_homingOffset, and a field choosing whether that offset is the
 * reference point. Any change to these four raises a change for ShowSoftLimitWarning, and an
 * access-level change raises one for HasFullAccess. Dispose detaches every handler.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using Param = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcSoftLimitsVM : ObservableObject, IRebindToActiveNode
    {
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly IEcParameter<double> m_homingOffset;

        private readonly IFieldVM m_useHomeOffsetInSoftLims;

        public EcSoftLimitsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance) { }

        public EcSoftLimitsVM(INode node, IFieldVMFactory fieldFactory)
        {
            // A non-EtherCAT node is rejected with the same ArgumentNullException as a null one.
            if (node == null || node.HardwarePlatform != sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MN_OPTREG_HWPLAT_ETHERCAT)
                throw new ArgumentNullException(nameof(node));

            ((IEcParamCollection)node).TryGetParam(0x607D, 1, out IEcParameter<double> posn1);
            ((IEcParamCollection)node).TryGetParam(0x607D, 2, out IEcParameter<double> posn2);

            // The placeholder keeps SoftLimitPosn1 and SoftLimitPosn2 non-null, so handler setup
            // and Dispose need no null checks for them.
            SoftLimitPosn1 = posn1 == null ? (IEcParameterVM)new EcParamEmptyVM("Position Limit 1 (cnts)") : EcParamVmFactory.Instance.Create(node, posn1, "Position Limit 1");
            SoftLimitPosn2 = posn2 == null ? (IEcParameterVM)new EcParamEmptyVM("Position Limit 2 (cnts)") : EcParamVmFactory.Instance.Create(node, posn2, "Position Limit 2");
            ((IEcParamCollection)node).TryGetParam(0x607C, 0, out m_homingOffset);
            m_useHomeOffsetInSoftLims = fieldFactory.Create(node, Param.EC_SYSTEM_UINT32_OBJECT_8, "UseHomeOffsetInSoftLims");
            SoftLimitPosn1.ValueChanged.AddHandler(Posn_ValueChanged);
            SoftLimitPosn2.ValueChanged.AddHandler(Posn_ValueChanged);
            m_homingOffset?.ValueChanged.AddHandler(Posn_ValueChanged);
            m_useHomeOffsetInSoftLims.ValueChanged.AddHandler(Posn_ValueChanged);
            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);
        }

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        /// <summary>
        /// True for Supervisor and any higher level.
        /// </summary>
        public bool HasFullAccess => m_nodeAccessLevel.Current >= AccessLevel.Supervisor;

        public IEcParameterVM SoftLimitPosn1 { get; }
        public IEcParameterVM SoftLimitPosn2 { get; }

        protected void Posn_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ShowSoftLimitWarning));
        }

        public bool ShowSoftLimitWarning
        {
            get
            {
                // A limit that fails to parse becomes 0, so two unparsed limits compare equal and
                // give no warning.
                bool warn = false;

                double.TryParse(SoftLimitPosn1.Value, out double limit1);
                double.TryParse(SoftLimitPosn2.Value, out double limit2);

                //// No warning if the user is setting an unset field
                if (limit1 == limit2 || double.IsNaN(limit1) || double.IsNaN(limit2))
                {
                    return warn;
                }                

                // When the offset is the reference, a warning is raised only if both limits lie on
                // the same side of it. With offset 100, limits 50 and 200 give no warning, but 150
                // and 200 do. If the flag is set but m_homingOffset is null, neither branch
                // returns early, so the getter returns true.
                if (m_useHomeOffsetInSoftLims.ValueBool && m_homingOffset != null)
                {
                    //// No warning if the user is setting either soft limit to the home offset (so they know what they're doing)
                    //// No warning if the user has good values for homeOffsetAlignment
                    if (limit1 == m_homingOffset.Value || limit2 == m_homingOffset.Value || (limit1 > m_homingOffset.Value ^ limit2 > m_homingOffset.Value))
                    {
                        return warn;
                    }
                }
                else if (!m_useHomeOffsetInSoftLims.ValueBool)
                {
                    //// No warning if the user has good values for zeroAlignment
                    if (limit1 == 0 || limit2 == 0 || (limit1 > 0 ^ limit2 > 0))
                    {
                        return warn;
                    }
                }

                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard ensures handlers are removed and the limit view models disposed
            // only once.
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    SoftLimitPosn1.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    SoftLimitPosn2.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    m_homingOffset?.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    m_useHomeOffsetInSoftLims.ValueChanged.RemoveHandler(Posn_ValueChanged);
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                    SoftLimitPosn1.Dispose();
                    SoftLimitPosn2.Dispose();
                }
            }
        }
    }
}
