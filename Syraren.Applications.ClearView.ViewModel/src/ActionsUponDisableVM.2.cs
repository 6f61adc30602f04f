/*
 * Backs a dialog that edits a node's post-move delay before disabling and its disable action. The
 * constructor builds shadow view models for both values from the given node. OK commits them
 * through SaveChanges and then sets DialogResult to true. Cancel only sets DialogResult to false
 * and commits nothing. HasFullAccess follows the node's access level through a subscribed handler
 * that Dispose removes.
 */
using System;
using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ActionsUponDisableVM : ObservableObject, IRebindToActiveNode
    {
        private readonly RelayCommand m_okCmd;
        private readonly RelayCommand m_cancelCmd;
        private bool? m_dialogResult;
        private readonly INodeAccessLevel m_nodeAccessLevel;

        /// <summary>
        /// The parameterless form binds to the application's currently active node and the shared
        /// factory instances.
        /// </summary>
        public ActionsUponDisableVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        { }

        public ActionsUponDisableVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            // SaveChanges runs before DialogResult becomes true, so a view that reacts to that
            // change finds both values already committed.
            m_okCmd = new RelayCommand(() =>
            {
                SaveChanges();
                DialogResult = true;
            });
            m_cancelCmd = new RelayCommand(() => DialogResult = false);
            // Only the shadow from the returned pair is kept, and the boolean first item is
            // ignored.
            DelayToDisable = paramVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.PK_kMNMoveMaxPostMoveDelay, ParamNameFormatEnum.Long, null, string.Empty).Item2;
            DisableAction = fieldVmFactory.CreateShadow(node, sFndCLIWrapper.ParameterKeys.PK_kMNMNDisableAction, "DisableAction");

            m_nodeAccessLevel = node.NodeAccessLevel;
            // This subscription keeps the view model attached to the node's access level until
            // Dispose removes it.
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);
        }

        private void AccessLevelChanged(object s, EventArgs e) => OnPropertyChanged(nameof(HasFullAccess));

        /// <summary>
        /// The level is read on each get, so the notification from AccessLevelChanged is enough for
        /// bindings to refresh.
        /// </summary>
        public bool HasFullAccess => m_nodeAccessLevel.Current >= AccessEnum.Full;

        public IParamShadowVM DelayToDisable { get; }

        public IFieldShadowVM DisableAction { get; }

        public void SaveChanges()
        {
            DelayToDisable.CommitValue();
            DisableAction.CommitValue();
        }

        /// <summary>
        /// After disposal both command properties return null, so a bound control has no command to
        /// run.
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
            // The IsDisposed guard makes a second call a no-op, so handlers are not removed twice
            // and the shadows and commands are not disposed twice.
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
                    DelayToDisable.Dispose();
                    DisableAction.Dispose();
                    m_okCmd.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }


    }
}
