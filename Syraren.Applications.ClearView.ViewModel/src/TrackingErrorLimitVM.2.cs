using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using System;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Contains the data used in the tracking error limit dialog
    /// </summary>
    public class TrackingErrorLimitVM : ObservableObject, IRebindToActiveNode
    {
        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        // Node status
        private readonly INodeAccessLevel m_nodeAccessLevel;

        private bool? m_dialogResult;

        public TrackingErrorLimitVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {
        }

        public TrackingErrorLimitVM(INode node, IParamVMFactory paramViewModelFactory)
        {
            if (node is null)
                throw new ArgumentNullException(nameof(node));

            m_okCmd = new RelayCommand(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommand(() => DialogResult = false);

            // Tune access for editing properties
            m_nodeAccessLevel = node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            (_, TrackingErrorLimit) = paramViewModelFactory.TryCreateShadow(node, ParameterKeys.kParmKey_TrackingLimit, ParamNameFormatEnum.Long);
        }

        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasTuneAccess));
        }

        /// <summary>
        /// Whether the user has appropriate access for editing
        /// </summary>
        public bool HasTuneAccess => m_nodeAccessLevel.Current >= AccessLevel.Tune;

        public IParamShadowVM TrackingErrorLimit { get; }

        /// <summary>
        /// Writes any shadow parameter changes to the motor control drive.
        /// </summary>
        public void SaveChanges()
        {
            TrackingErrorLimit.CommitValue();
        }

        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;

        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        public bool? DialogResult { get => m_dialogResult; private set => SetProperty(ref m_dialogResult, value); }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                    TrackingErrorLimit.Dispose();
                    // If this window doesn't get closed properly (i.e. doesn't call the dtor), commands could still be callable
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
