/*
 * Clears the node's stop status through its motion interface when the access level is
 * ACCESS_LEVEL_2_COMPROMISED or higher. Access-level changes are forwarded as CanExecuteChanged.
 * Execute checks CanExecute again before calling NodeStopClear and then raises Executed, and
 * Dispose drops the subscription.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class StopStatusClear : INodeCommand
    {
        /// <summary>
        /// Motion interface whose NodeStopClear does the work.
        /// </summary>
        private readonly sFnd.cliIMotion m_cliMotion;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;

        /// <summary>
        /// Initializes all needed fields
        /// </summary>
        /// <param name="iCliMotion">Node Motion Subsystem access</param>
        /// <param name="accessLevel">The access level of the node.</param>
        internal StopStatusClear(sFnd.cliIMotion iCliMotion, INodeAccessLevel accessLevel)
        {
            m_cliMotion = iCliMotion;
            m_accessLevel = accessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executing
        {
            // ReSharper disable once HeapView.PossibleBoxingAllocation
            get { throw new NotImplementedException(); }
        }

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executed => m_executed;

        public bool CanExecute()
        {
            // Compares by the enum's underlying order; once the object is disposed, this is false
            // at any level.
            return !m_disposed && m_accessLevel.Current >= sFnd.cliNodeAccessLevel.FULL;
        }

        public void Execute()
        {
            // A refused call raises the failure error and returns without touching the node or
            // raising Executed.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("StopStatusClear command cannot execute.");
                return;
            }

            m_cliMotion.NodeStopClear();
            OnExecuted();
        }

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each access-level change is forwarded, because the access test in CanExecute depends on
        /// it.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Runs its body once; later calls see m_disposed set and do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose state (managed) objects.
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                m_disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
