/*
 * Tracks whether a node's global torque limit is currently being overridden and exposes this as
 * TorqueLimitOverrideActive. It watches five sources: two alert bits for positive and negative
 * torque foldback, the homing power-output bit, the global torque-limit parameter and the homing
 * torque-limit parameter. It recomputes the flag with GlobalTorqueLimitOverridden whenever any of
 * them changes. It also re-raises HasFullAccess when the node's access level changes. Dispose
 * removes every handler before disposing the field and parameter view models it created.
 */
using System;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;

using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class TorqueLimitControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// These three fields read single named bits; their ValueBool feeds the override
        /// calculation.
        /// </summary>
        private readonly IFieldVM m_positiveTorqueField;
        private readonly IFieldVM m_negativeTorqueField;
        private readonly IFieldVM m_homingField;
        private readonly IParameterVM m_homingTorqueLimit;
        /// <summary>
        /// Kept so HasFullAccess can be read later and so the handler can be removed in Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_nodeAccessLevel;

        private bool m_torqueLimitOverrideActive;
        private bool m_isEtherCat;

        public TorqueLimitControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }
        /// <summary>
        /// A null node throws ArgumentNullException before any view model is created.
        /// </summary>
        public TorqueLimitControlVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            (_, TorqueLimit) = paramViewModelFactory.TryCreate(node, ParameterKeys.CLEARVIEW_TORQUE_LIMIT, ParamNameFormatEnum.Long, null, s_labelNameTorqueLimit, null, null);
            // The positive and negative fields are bits of the same alerts parameter, selected by
            // field name.
            m_positiveTorqueField = fieldViewModelFactory.Create(node, ParameterKeys.PUBLIC_ALERTS, "StartPosTrqFldBk");
            m_negativeTorqueField = fieldViewModelFactory.Create(node, ParameterKeys.PUBLIC_ALERTS, "StartNegTrqFldBk");
            m_homingField = fieldViewModelFactory.Create(node, ParameterKeys.PUBLIC_POWER_OUTPUT, "Homing");
            (_, m_homingTorqueLimit) = paramViewModelFactory.TryCreate(node, ParameterKeys.PUBLIC_HOMING_TORQUE_LIMIT, ParamNameFormatEnum.Long, null, null, null, null);

            // UpdateTorqueLimit is not called here, so TorqueLimitOverrideActive stays false until
            // one of the five sources raises ValueChanged.
            m_positiveTorqueField.ValueChanged.AddHandler(UpdateTorqueLimit);
            m_negativeTorqueField.ValueChanged.AddHandler(UpdateTorqueLimit);
            m_homingField.ValueChanged.AddHandler(UpdateTorqueLimit);
            TorqueLimit.ValueChanged.AddHandler(UpdateTorqueLimit);
            m_homingTorqueLimit.ValueChanged.AddHandler(UpdateTorqueLimit);

            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            IsEtherCat = node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.ETHERCAT;
        }

        private void UpdateTorqueLimit(object sender, EventArgs e)
        {
            TorqueLimitOverrideActive = GlobalTorqueLimitOverridden(
                m_positiveTorqueField.ValueBool,
                m_negativeTorqueField.ValueBool,
                m_homingField.ValueBool,
                TorqueLimit.Value,
                m_homingTorqueLimit.Value);
        }

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFullAccess));
        }

        /// <summary>
        /// Static and read only when TorqueLimit is created, so a change affects only instances
        /// constructed afterwards.
        /// </summary>
        internal static string s_labelNameTorqueLimit = string.Empty;

        public bool HasFullAccess { get { return m_nodeAccessLevel.Current >= AccessLevelEnum.FULL; } }
        public IParameterVM TorqueLimit { get; private set; }
        public bool IsEtherCat { get { return m_isEtherCat; } private set { SetProperty(ref m_isEtherCat, value); } }
        public bool TorqueLimitOverrideActive { get { return m_torqueLimitOverrideActive; } private set { SetProperty(ref m_torqueLimitOverrideActive, value); } }

        /// <summary>
        /// The result is true when either foldback bit is set, or when homing with a homing limit
        /// that differs from the global one. For example, homing with "50" and "40" gives true,
        /// while homing with "50" and "50" gives false. The limits are compared as display strings
        /// with ordinal equality, so "50" and "50.0" count as different.
        /// </summary>
        internal static bool GlobalTorqueLimitOverridden(bool positiveTorqueLimitActive, bool negativeTorqueLimitActive, bool activelyHoming,
                                                 string globalTorqueLimit, string homingTorqueLimit)
        {
            return (positiveTorqueLimitActive || negativeTorqueLimitActive) ||
                (activelyHoming && globalTorqueLimit != homingTorqueLimit);
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // All five value handlers and the access-level handler are detached before the
                    // view models are disposed, so no late event calls UpdateTorqueLimit on
                    // disposed fields.
                    m_positiveTorqueField.ValueChanged.RemoveHandler(UpdateTorqueLimit);
                    m_negativeTorqueField.ValueChanged.RemoveHandler(UpdateTorqueLimit);
                    m_homingField.ValueChanged.RemoveHandler(UpdateTorqueLimit);
                    TorqueLimit.ValueChanged.RemoveHandler(UpdateTorqueLimit);
                    m_homingTorqueLimit.ValueChanged.RemoveHandler(UpdateTorqueLimit);
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

                    m_positiveTorqueField.Dispose();
                    m_negativeTorqueField.Dispose();
                    m_homingField.Dispose();
                    m_homingTorqueLimit.Dispose();
                    TorqueLimit.Dispose();
                }
            }
        }
    }
}
