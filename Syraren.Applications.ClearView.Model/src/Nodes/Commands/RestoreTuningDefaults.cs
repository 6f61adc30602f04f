/*
 * Asks the node to restore its tuning defaults, which is allowed only at
 * ACCESS_LEVEL_2_COMPROMISED or higher. The constructor subscribes to access-level changes and
 * forwards each one as CanExecuteChanged. Execute checks CanExecute again, calls the node's
 * restore and then raises Executed. Dispose removes the subscription and leaves CanExecute false
 * from then on.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class RestoreTuningDefaults : INodeCommand
    {
        /// <summary>
        /// Node handle whose RestoreTuningDefaults does the work.
        /// </summary>
        private readonly sFnd.cliINode m_cliNode;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;

        /// <summary>
        /// Initializes all fields necessary for performing the task of restoring the Tuning Defaults
        /// </summary>
        /// <param name="node">Node that contains the needed API access</param>
        /// <param name="accessLevel">The access level of the node.</param>
        internal RestoreTuningDefaults(sFnd.cliINode node, INodeAccessLevel accessLevel)
        {
            m_cliNode = node;
            m_accessLevel = accessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executing
        {
            // ReSharper disable once HeapView.PossibleBoxingAllocation   
            get { throw new NotImplementedException(); }
        }

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <returns>
        /// Value indicating whether the node access level is sufficient.
        /// Returns false if object is disposed.
        /// </returns>
        public bool CanExecute()
        {
            // Compares by the access enum's underlying order; disposal overrides any level.
            return !m_disposed && m_accessLevel.Current >= sFnd.cliNodeAccessLevel.FULL;
        }

        /// <summary>
        /// Executes the attempt to restore the tuning default of the node
        /// </summary>
        public void Execute()
        {
            // Checked again because the level can change between a caller's query and this call; a
            // refusal raises the failure error instead of throwing.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("RestoreTuningDefaults command cannot execute.");
                return;
            }

            // Executed follows as soon as this call returns without throwing.
            m_cliNode.RestoreTuningDefaults();
            OnExecuted();
        }

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Performs operation when execute command is fired.
        /// </summary>
        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any access-level change may flip the result of CanExecute, so each one is forwarded.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing; m_disposed then keeps CanExecute
            // false.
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
