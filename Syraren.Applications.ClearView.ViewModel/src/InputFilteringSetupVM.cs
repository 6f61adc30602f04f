/*
 * Backs a dialog that edits the input A and input B filter times on SC drives. Both values are
 * held in shadow view models that do not write to the node as they change. OK commits both and
 * sets DialogResult to true. Cancel only sets DialogResult to false, so pending edits are dropped.
 * HasFullAccess follows the node's access level through an event subscription that Dispose
 * removes.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using INode = Syraren.Applications.ClearView.Model.Nodes.INode;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class InputFilteringSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;
        private readonly Model.Nodes.AccessLevel.INodeAccessLevel m_accessLevel;

        private bool? m_dialogResult;
        private bool m_disposed;

        public InputFilteringSetupVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        { }

        public InputFilteringSetupVM(INode node, IParamVMFactory paramVmFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // A plain IP root node is rejected even though null was already handled above; only
            // the SC node kinds listed in AllowedNodes are meant for this window.
            if (node.NodeID == cliNodeIds.NODEID_IP)
                throw new NotSupportedException("Window not supported for non-SC motors.");

            m_okCmd = new RelayCommandWrapper(() =>
            {
                this.SaveChanges();
                this.DialogResult = true;
            });

            m_cancelCmd = new RelayCommandWrapper(() =>
            {
                this.DialogResult = false;
            });

            (_, InputA) = paramVmFactory.TryCreateShadow(node, ParameterKeys.In1Tc, 
                ParamNameFormat.DisplayLong);

            (_, InputB) = paramVmFactory.TryCreateShadow(node, ParameterKeys.In1In2Tc, 
                ParamNameFormat.DisplayLong);

            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
            new List<cliNodeIds>()
            {
                cliNodeIds.NODEID_CS,
                cliNodeIds.NODEID_CP,
                cliNodeIds.NODEID_EC,
                cliNodeIds.NODEID_IP_NATIVE,
            };

        private void Node_AccessLevelChanged(object s, EventArgs e) => this.OnPropertyChanged(nameof(HasFullAccess));

        public bool HasFullAccess => m_accessLevel.Current >= cliNodeAccessLevel.FULL;

        public IParamShadowVM InputA { get; }

        public IParamShadowVM InputB { get; }

        /// <summary>
        /// Commits input A and then input B.
        /// </summary>
        public void SaveChanges()
        {
            this.InputA.CommitValue();
            this.InputB.CommitValue();
        }

        /// <summary>
        /// After disposal both commands read as null, so bound buttons lose their command.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd;

        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

        /// <summary>
        /// SetProperty raises a change notification only when the value actually changes.
        /// </summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => this.SetProperty(ref m_dialogResult, value);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    this.InputA.Dispose();
                    this.InputB.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
