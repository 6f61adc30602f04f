/*
 * Resets a single node, with Ctrl+R as its shortcut, through a private command built here instead
 * of one taken from the node's factory. The inner command reports itself runnable while the node's
 * access level is at least FULL. It signals changes through a weak event fed by the node's
 * access-level event, and it asks for the access level back after the reset. The NodeCommand base
 * runs it on the thread pool and owns its disposal.
 */
using System;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetNode : NodeCommand
    {
        /// <summary>
        ///     Key Gesture Property
        /// </summary>
        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.R, ModifierKeys.Control);

        /// <summary>
        ///     Key Gesture Text Property
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        public ResetNode(INode node) : base(node, new ResetNodeCommand(node))
        {
        }

        /// <summary>
        ///     Private class for reset node command.
        /// </summary>
        private class ResetNodeCommand : INodeCommand
        {
            private readonly INode m_node;
            private bool m_disposed;

            private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();

            internal ResetNodeCommand(INode node)
            {
                m_node = node;
                // This subscription drives CanExecuteChanged, and it is removed in Dispose.
                m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            }

            public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

            /// <summary>
            /// Only CanExecuteChanged is supported, so reading Executing or Executed throws.
            /// </summary>
            public IWeakEvent<EventArgs> Executing => throw new NotSupportedException();

            public IWeakEvent<EventArgs> Executed => throw new NotSupportedException();
            
            /// <summary>
            /// Returns false after Dispose, when there is no node, or when access is below
            /// FULL.
            /// </summary>
            public bool CanExecute() => !m_disposed && m_node != null && m_node.NodeAccessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;


            public void Execute()
            {
                // CanExecute is checked again here because access may have changed since the UI
                // enabled the command.
                if (!CanExecute())
                {
                    HelperFunctions.RaiseCommandFailedError("ResetNode command cannot execute.");
                    return;
                }

                // Read before the reset so the same level can be requested again afterwards. If
                // ResetNode throws, that request is skipped and the exception goes to the
                // NodeCommand base, which logs it.
                var initAccessLevel = m_node.NodeAccessLevel.Current;

                m_node.ResetNode();

                // Restore the access level back to what it was before resetting the node.
                m_node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(initAccessLevel);
            }

            protected virtual void OnCanExecuteChanged() => m_canExecuteChanged.Invoke(this, EventArgs.Empty);

            private void Node_AccessLevelChanged(object sender, EventArgs e) => OnCanExecuteChanged();

            #region Implementation of IDisposable

            protected virtual void Dispose(bool disposing)
            {
                if (!m_disposed)
                {
                    if (disposing)
                        m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_disposed = true;
                }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }
    }
}
