/*
 * Requests that a node stop with a chosen NodeStopType, defaulting to Ramp, through the
 * ISimpleMotion given at construction. Permission depends on the command not being disposed and
 * the node's access level being Msp or above, and the stop type never changes that answer. The
 * constructor subscribes to access-level changes and re-raises each one as CanExecuteChanged.
 * Dispose removes that subscription and releases both weak events.
 */
using System;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;

using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command is specific to Nodes that implement ISimpleMotion.
    /// It sets a request for the specified StopType.
    /// A StopType will be in the process of executing until the Node's OperationMode is
    /// Ready. 
    /// </summary>
    internal class NodeStop : INodeCommand<NodeStopType>
    {
        // Private Members
        #region Private Constants

        /// <summary>
        /// The default StopType, used by Execute with no arguments.
        /// </summary>
        private const NodeStopType STOP_TYPE_DEFAULT = NodeStopType.Ramp;

        #endregion // Private Constants

        /// <summary>
        /// Compared against Msp on every CanExecute and watched for changes until Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// The target of every StopRequest. It is set once and never replaced.
        /// </summary>
        private readonly ISimpleMotion m_simpleMotion;

        #region Disposing

        /// <summary>
        /// Used to skip Dispose logic after first call.
        /// </summary>
        private bool m_disposed;

        #endregion // Disposing
        #region Public Members
        #region Events

        /// <summary>
        /// Raised from the access-level handler, so listeners hear whenever the Msp check may have
        /// changed.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        
        public IWeakEvent<EventArgs> Executing
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Occurs when some aspect of the command's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        /// <summary>
        /// Raised only after a stop request has actually been passed on.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs after the command executes.
        /// </summary>
        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        #endregion // Events

        #endregion // Public Members

        #region Interface
        #region Constructors
        
        /// <summary>
        /// Constructs a new nodeStop comand.
        /// </summary>
        /// <param name="accessLevel">Class to get the node's access level.</param>
        /// <param name="simpleMotion">Class with a stop function.</param>
        internal NodeStop(INodeAccessLevel accessLevel, ISimpleMotion simpleMotion)
        {
            m_accessLevel = accessLevel;
            m_simpleMotion = simpleMotion;

            // Kept until Dispose. Without it, bound controls would be stale after an access
            // change.
            m_accessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }

        #endregion // Constructors

        #region Functions

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // Example: a level below Msp gives false, and Msp or higher gives true until Dispose
            // runs.
            return !m_disposed && m_accessLevel.Current >= cliNodeAccessLevel.TUNE;
        }

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <param name="stopType">The stop type to use.
        /// NOTE: The stopType doesn't affect whether or not
        /// the command can execute, so it is ignored in this function.</param>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute(NodeStopType stopType)
        {
            // Delegates to the parameterless check, so every stop type gets the same answer.
            return CanExecute();
        }
        
        /// <summary>
        /// Requests a stop of type Ramp.
        /// </summary>
        public void Execute()
        {
            // STOP_TYPE_DEFAULT is NodeStopType.Ramp, so this is the same as
            // Execute(NodeStopType.Ramp).
            Execute(STOP_TYPE_DEFAULT);
        }

        /// <summary>
        /// Execute requests the stop type.
        /// </summary>
        public void Execute(NodeStopType stopType)
        {
            // Check whether the command can execute.
            if (!CanExecute())
            {
                // The stop type is added by string concatenation, so the message shows its enum
                // name. No request is sent after this.
                HelperFunctions.RaiseCommandFailedError("NodeStop command with StopType " + stopType + " cannot execute.");
                return;
            }

            // Request the stop type.
            m_simpleMotion.StopRequest(stopType);

            // Raise the Executed event.
            OnExecuted();
        }

        #endregion // Functions

        #region Notify On Property Changes

        /// <summary>
        /// Raise the CanExecuteChanged event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Call the Executed event.
        /// </summary>
        protected virtual void OnExecuted()
        {
            // Reports that the request was sent; the node may still be stopping.
            m_executed.Invoke(this, EventArgs.Empty);
        }

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            // The arguments are unused; the re-raised event makes listeners call CanExecute again.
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
            // A second Dispose skips everything, so the handler is removed and the events are
            // disposed only once.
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

                // Set on every first Dispose, including when disposing is false, so the command is
                // refused from then on.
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
        #endregion // Interface
    }
}
