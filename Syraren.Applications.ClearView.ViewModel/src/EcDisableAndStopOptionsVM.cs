/*
 * Backs the EtherCAT disable and stop options page for a CPM2 node. The constructor looks up five
 * object-dictionary parameters. It wraps the delay timer and the quick stop time in parameter view
 * models. It keeps the three option-code parameters so they can be exposed as enums. Option
 * setters only send a set request, and the property change is raised later, when the parameter
 * reports ValueChanged. The write-access flags follow each option code's WriteAccessChanged the
 * same way, and Dispose detaches all six handlers.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcDisableAndStopOptionsVM : ObservableObject, IRebindToActiveNode
    {
        private readonly IEcParameter<double> m_disableOperationOptionCode;
        private readonly IEcParameter<double> m_quickStopOptionCode;
        private readonly IEcParameter<double> m_haltOptionCode;

        public EcDisableAndStopOptionsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance) { }

        public EcDisableAndStopOptionsVM(INode node, IParamVMFactory paramVMFactory)
        {
            // A null node and a node whose hardware platform is not PLATFORM_CPM2 both end in
            // ArgumentNullException. The node is then cast to IEcParamCollection, which throws
            // InvalidCastException if the node does not implement it.
            if (node == null || node.HardwarePlatform != cliMNOptionReg._hwPlatforms.PLATFORM_CPM2)
                throw new ArgumentNullException(nameof(node));

            // Each lookup uses subindex 0, and the chain stops at the first index not found and
            // throws. Because of this, a constructed instance always holds all five parameters,
            // and later members need no null checks.
            if (!((IEcParamCollection)node).TryGetParam(0x2170u, 0u, out IEcParameter<double> delayTimer) ||
                !((IEcParamCollection)node).TryGetParam(0x6085u, 0u, out IEcParameter<double> quickStopTime) ||
                !((IEcParamCollection)node).TryGetParam(0x605Cu, 0u, out IEcParameter<double> disableOperationOptionCode) ||
                !((IEcParamCollection)node).TryGetParam(0x605Au, 0u, out IEcParameter<double> quickStopOptionCode) ||
                !((IEcParamCollection)node).TryGetParam(0x605Du, 0u, out IEcParameter<double> haltOptionCode))
                throw new Exception("Required parameters are not present");

            // The delay and quick stop time are edited through view models from
            // EcParamVmFactory.Instance, while the option codes stay as raw parameters.
            DelayToDisable = EcParamVmFactory.Instance.Create(node, delayTimer);
            QuickStopDecel = EcParamVmFactory.Instance.Create(node, quickStopTime);
            m_disableOperationOptionCode = disableOperationOptionCode;
            m_quickStopOptionCode = quickStopOptionCode;
            m_haltOptionCode = haltOptionCode;

            // Each option code gets one handler for its value and one for its write access, and
            // Dispose removes the same six handlers.
            m_disableOperationOptionCode.ValueChanged.AddHandler(DisableOperationChanged);
            m_quickStopOptionCode.ValueChanged.AddHandler(QuickStopOperationChanged);
            m_haltOptionCode.ValueChanged.AddHandler(HaltOperationChanged);
            m_disableOperationOptionCode.WriteAccessChanged.AddHandler(DisableWriteAccessChanged);
            m_quickStopOptionCode.WriteAccessChanged.AddHandler(QuickStopWriteAccessChanged);
            m_haltOptionCode.WriteAccessChanged.AddHandler(HaltWriteAccessChanged);
        }

        /// <summary>Quick stop deceleration ramp</summary>
        public IEcParameterVM QuickStopDecel { get; }
        /// <summary>Delay before disabling</summary>
        public IEcParameterVM DelayToDisable { get; }

        #region Disable Actions
        private void DisableOperationChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(DisableOption));

        /// <summary>
        /// A read casts the parameter's double to the enum, which drops any fractional part. A
        /// write converts the enum back, so a member with underlying value 2 requests 2.0. The
        /// setter raises no notification itself; DisableOperationChanged raises it once the
        /// parameter reports the new value.
        /// </summary>
        public DisableOperationOptionCodeEnum DisableOption
        {
            get => (DisableOperationOptionCodeEnum)m_disableOperationOptionCode.Value;
            set => m_disableOperationOptionCode.ValueSetRequest((double)value);
        }
        #endregion

        #region Quick Stop
        private void QuickStopOperationChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(QuickStopOption));

        /// <summary>
        /// This follows the same read, write and notification path as DisableOption, using the
        /// quick stop option code.
        /// </summary>
        public QuickStopOptionCodeEnum QuickStopOption
        {
            get => (QuickStopOptionCodeEnum)m_quickStopOptionCode.Value;
            set => m_quickStopOptionCode.ValueSetRequest((double)value);
        }
        #endregion

        #region Halt
        private void HaltOperationChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(HaltOption));

        /// <summary>
        /// This follows the same read, write and notification path as DisableOption, using the halt
        /// option code.
        /// </summary>
        public HaltOptionCodeEnum HaltOption
        {
            get => (HaltOptionCodeEnum)m_haltOptionCode.Value;
            set => m_haltOptionCode.ValueSetRequest((double)value);
        }
        #endregion

        #region Read-Only enalbes

        private void DisableWriteAccessChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(DisableWriteAccess));

        /// <summary>
        /// The value is read live from the parameter on each get, and the handler above raises the
        /// notification when it changes.
        /// </summary>
        public bool DisableWriteAccess => m_disableOperationOptionCode.WriteAccess;

        private void QuickStopWriteAccessChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(QuickStopWriteAccess));

        public bool QuickStopWriteAccess => m_quickStopOptionCode.WriteAccess;

        private void HaltWriteAccessChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(HaltWriteAccess));

        public bool HaltWriteAccess => m_haltOptionCode.WriteAccess;

        #endregion

        /// <summary>
        /// Only the two view models created in the constructor are disposed. The option-code
        /// parameters came from the node and are only unsubscribed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_disableOperationOptionCode.ValueChanged.RemoveHandler(DisableOperationChanged);
                    m_quickStopOptionCode.ValueChanged.RemoveHandler(QuickStopOperationChanged);
                    m_haltOptionCode.ValueChanged.RemoveHandler(HaltOperationChanged);
                    m_disableOperationOptionCode.WriteAccessChanged.RemoveHandler(DisableWriteAccessChanged);
                    m_quickStopOptionCode.WriteAccessChanged.RemoveHandler(QuickStopWriteAccessChanged);
                    m_haltOptionCode.WriteAccessChanged.RemoveHandler(HaltWriteAccessChanged);

                    QuickStopDecel.Dispose();
                    DelayToDisable.Dispose();
                }
            }
        }
    }
}
