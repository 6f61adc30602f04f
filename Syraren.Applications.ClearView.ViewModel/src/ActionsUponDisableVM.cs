/*
 * Builds the view model for a dialog that edits what a motor node does when it is disabled: a
 * delay parameter and an action field, both made from the node by the injected factories. The
 * constructor checks the node type first and throws for unsupported types. It then attaches a weak
 * handler to the node's access level, so that HasFullAccess is announced again whenever that level
 * changes. Dispose detaches the handler and disposes both child view models, so it should run once
 * the dialog is done with them.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ActionsUponDisableVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Private Data
        private bool m_disposed = false;
        private readonly INodeAccessLevel m_accessLevel;
        #endregion Private Data
        #region Construction
        /// <summary>
        /// Default constructor. Creates this view model with the app's Active node
        /// and a default factory
        /// </summary>
#pragma warning disable PC001 // API not supported on all platforms - The App's singleton instance is always valid
        public ActionsUponDisableVM() :
            this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }
#pragma warning restore PC001

        /// <summary>
        /// Constructor that allows creation of this VM with a custom factory
        /// </summary>
        public ActionsUponDisableVM(
            INode node,
            IParamVMFactory paramVmFactory,
            IFieldVMFactory fieldVmFactory)
        {
            // A null node throws at once, before either factory is called.
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // This is the node type gate. The two SC hub motor types open the dialog only when the
            // application settings report software-developer mode, the IP motor always opens it,
            // and any other ID throws NotSupportedException.
            switch (node.NodeID)

            {
                case sFndCLIWrapper.cliNodeIds.NODEID_CS:
                case sFndCLIWrapper.cliNodeIds.NODEID_CP:
#pragma warning disable PC001 // API not supported on all platforms - ClearView.Instance's ctor and singleton initializer are not thread safe
                    if (!ClearView.Instance.Settings.SoftwareDeveloper())
                        throw new NotSupportedException("Window is not supported for non-IP");
#pragma warning restore PC001
                    break;

                case sFndCLIWrapper.cliNodeIds.NODEID_IP:
                    break;

                default:
                    throw new NotSupportedException("Window is not supported for non-IP");
            }

            // Delay to Disable
            var (_, delay) =
                paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.DelayToDisable,
                    ParamNameFormat.DisplayLong, null, string.Empty, null, null);
            // The first element of the tuple from TryCreate is discarded, so DelayToDisable holds
            // whatever the factory returns as its second value.
            DelayToDisable = delay;

            // The action field is looked up by the ConfigApp parameter key together with the
            // field name DisableAction.
            DisableAction = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.ConfigApp, "DisableAction");

            // The access level object is kept so that HasFullAccess reads the live level and
            // Dispose can remove the same handler it added.
            m_accessLevel = node.NodeAccessLevel;

            // Watch for changes to the Access Level
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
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
        #region Model Events
        #region Node access level change
        /// <summary>
        /// Event handler called when the node's access level changes
        /// </summary>
        /// <param name="s">The Model which raised the event</param>
        /// <param name="e">The event arguments</param>
        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            // HasFullAccess is computed and has no backing field, so raising the change by name is
            // the only way bindings learn to re-read it.
            OnPropertyChanged("HasFullAccess");
        }

        /// <summary>
        /// This is true at Advanced or any higher level and false for every lower level.
        /// </summary>
        public bool HasFullAccess => m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
        #endregion Node access level change
        #endregion Model Events

        public IParameterVM DelayToDisable { get; }

        public IFieldVM DisableAction { get; }
        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns every Dispose call after the first into a no-op.
            if (!m_disposed)
            {
                if (disposing)
                {

                    // The handler is detached before the children are disposed, so no access level
                    // event reaches a view model that is partly torn down.
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    DelayToDisable.Dispose();
                    DisableAction.Dispose();
                }

                m_disposed = true;
            }
        }
                // This code added to correctly implement the disposable pattern.
                public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Cleanup has already run in Dispose(true), so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
