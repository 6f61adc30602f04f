/*
 * Clears a node's alert log through the wrapped cliINode once the user holds at least Msp access.
 * The constructor subscribes to the access-level object, so every access change is re-raised as
 * CanExecuteChanged and bound controls can query CanExecute again. Dispose removes that
 * subscription before it releases the events. Execute checks CanExecute first and reports a
 * command failure instead of clearing when access is too low or the command is disposed.
 */
using System;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command clears the AlertLog for Nodes that handle this directly from the node.
    /// </summary>
    public class ExceptionHistoryClear : INodeCommand
    {
        // Private Members
        #region Members

        // Members
        private readonly cliINode m_cliNode;
        /// <summary>
        /// Shared with the node. It is read on each CanExecute and watched for changes from
        /// construction until Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;

        // Disposing Members
        /// <summary>
        /// Used to detect redundant calls.
        /// </summary>
        private bool m_disposed;

        #endregion // Members

        // Public Members
        #region Events
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <summary>
        /// Occurs when some aspect of the command's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs after the command executes.
        /// </summary>
        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        #endregion // Events

        // Interface
        #region Constructors
        
        /// <summary>
        /// Constructs a new ExceptionHistoryClear command.
        /// </summary>
        /// <param name="node">cliNode object on which to operate.</param>
        /// <param name="accessLevel">The access level this command requires to execute.</param>
        internal ExceptionHistoryClear( cliINode node, INodeAccessLevel accessLevel)
        {
            m_cliNode = node;
            m_accessLevel = accessLevel;

            // Subscribed for the lifetime of the command. Without it, listeners would not learn
            // that an access change made the command runnable or not.
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        #endregion // Constructors

        #region Functions

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // Both conditions must hold. A disposed command stays refused even at Msp or above,
            // and any level below Msp refuses it.
            return !m_disposed
                   && m_accessLevel.Current >= cliNodeAccessLevel.TUNE;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            // Check whether the command can execute.
            if (!this.CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("ExceptionHistoryClear command cannot execute.");
                return;
            }

            // The only call that touches the device, reached only when the check above passed.
            m_cliNode.AlertLogClear();

            OnExecuted();
        }
        
        #endregion // Functions

        // Events
        #region Notify On Property Changes

        /// <summary>
        /// Raise the CanExecuteChanged event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ignores its arguments and just re-raises the change, because CanExecute reads the
        /// current level itself.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        #endregion // Notify On Property Changes
        
        // Disposing Interface
        #region Disposing

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">Whether to dispose of any unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if(disposing)
                {
                    // Remove handlers
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    // Dispose of events
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                // Set on any first Dispose, whether or not disposing is true, so CanExecute
                // returns false from here on.
                m_disposed = true;
            }
        }
        
        /// <summary>
        /// Release resources when disposed of.
        /// </summary>
        public void Dispose()
        {
            // Called from Consumers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        #endregion // Disposing
    }
}
