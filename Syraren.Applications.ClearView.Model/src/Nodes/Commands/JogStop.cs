/*
 * Ends a jog by asking ISimpleMotion for a stop of type NodeStopType.Abrupt, provided the command is
 * not disposed and the node's access level is Msp or above. It listens to access-level changes
 * from construction until Dispose and re-raises them as CanExecuteChanged so bound controls query
 * CanExecute again. A refused Execute reports a command failure and sends no request.
 */
using System;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;

using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Class command that stops a jog.
    /// </summary>
    public class JogStop : INodeCommand
    {
        /// <summary>
        /// Read on each CanExecute. Its change event is subscribed in the constructor and released
        /// in Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Receives the stop request and is fixed at construction.
        /// </summary>
        private readonly ISimpleMotion m_simpleMotion;

        #region Disposing

        /// <summary>
        /// Used to skip Dispose logic after first call.
        /// </summary>
        private bool m_disposed;
        #endregion

        #region Events

        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> Executing { get; } = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs when some aspect of the command's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs after the command executes.
        /// </summary>
        public IWeakEvent<EventArgs> Executed => m_executed;

        #endregion // Events
        #region Constructors

        /// <summary>
        /// Constructs a new JogStop comand.
        /// </summary>
        /// <param name="accessLevel">The interface that stores the node's access level.</param>
        /// <param name="simpleMotion">Class with a stop function.</param>
        internal JogStop(INodeAccessLevel accessLevel, ISimpleMotion simpleMotion)
        {
            m_accessLevel = accessLevel;
            m_simpleMotion = simpleMotion;

            // Without this subscription, a control bound to the command would not re-enable when
            // access rises to Msp.
            m_accessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Returns whether the commmand can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // Only disposal and access level are checked, and any level below Msp refuses the
            // command.
            return !m_disposed && m_accessLevel.Current >= cliNodeAccessLevel.TUNE;
        }

        /// <summary>
        /// Requests a stop of the node's motion.
        /// </summary>
        public void Execute()
        {
            if (!CanExecute())
            {
                // No stop is sent and Executed is not raised after this.
                HelperFunctions.RaiseCommandFailedError("JogStop command cannot execute.");
                return;
            }

            // Stop the node's motion.
            m_simpleMotion.StopRequest(NodeStopType.Abrupt);

            // Signals that the request went out, not that motion has ended.
            OnExecuted();
        }
        #endregion

        #region NotifyOnPropertyChanges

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
        /// The arguments are unused; the handler only prompts listeners to call CanExecute again.
        /// </summary>
        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            OnCanExecuteChanged();
        }
        #endregion // Notify On Property Changes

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
                    m_accessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);

                    // Dispose of events
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                // Set once on the first Dispose, and from then on CanExecute is false.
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
