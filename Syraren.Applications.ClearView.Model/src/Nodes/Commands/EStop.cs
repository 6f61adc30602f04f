/*
 * Wraps an emergency-stop request as a command. Execute passes the chosen EStopType to the
 * ISimpleMotion given at construction and then raises Executed, using Ramp when no type is passed.
 * Whether it can run depends only on the disposed flag, so neither the access level nor the stop
 * type ever blocks it. Once Dispose has run, both weak events are released and every later Execute
 * reports a command failure instead of sending a request.
 */
using System;

using Syraren.Utilities.WeakEvents;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command is specific to Nodes that implement ISimpleMotion.
    /// It sets a request for the specified EStop type.
    /// An EStopType will be in the process of executing until the Node's OperationMode is
    /// Estop.
    /// </summary>
    public class EStop : INodeCommand<EStopType>
    {
        // Private Members
        #region Private Constants

        /// <summary>
        /// The default EStop mode, used by Execute with no arguments.
        /// </summary>
        private const EStopType STOP_TYPE_DEFAULT = EStopType.Ramp;

        #endregion // Private Constants

        /// <summary>
        /// Receives every EStop request. It is set once in the constructor and never replaced, so
        /// all calls on this command go to the same motion object.
        /// </summary>
        private readonly ISimpleMotion m_simpleMotion;

        // Disposing Members
        #region Disposing

        /// <summary>
        /// Used to skip Dispose logic after first call.
        /// </summary>
        private bool m_disposed;

        #endregion // Disposing

        // Public Members
        #region Events

        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        
        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <summary>
        /// Occurs when some aspect of the comand's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        /// <summary>
        /// Invoked by OnExecuted after each request that was actually sent, and never after a
        /// refused one.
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

        // Interface
        #region Constructors
        
        /// <summary>
        /// Constructs a new EStop comand.
        /// </summary>
        /// <param name="simpleMotion">Class with an EStop function.</param>
        internal EStop(ISimpleMotion simpleMotion)
        {
            // No events are subscribed here, so Dispose has nothing to unhook beyond the command's
            // own two events.
            m_simpleMotion = simpleMotion;
        }

        #endregion // Constructors

        #region Functions

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // True until Dispose runs and nothing else is checked, so an emergency stop is never
            // refused for lack of access.
            return !m_disposed;
        }

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <param name="input">The stop type to use.</param>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute(EStopType input)
        {
            // The stop type plays no part here, so every type gives the same answer as the
            // parameterless overload.
            return !m_disposed;
        }
        
        /// <summary>
        /// Requests an EStop of type Ramp.
        /// </summary>
        public void Execute()
        {
            // Uses STOP_TYPE_DEFAULT, so a bare Execute is the same as Execute(EStopType.Ramp).
            Execute(STOP_TYPE_DEFAULT);
        }

        /// <summary>
        /// Execute requests the EStop type.
        /// </summary>
        public void Execute(EStopType stopType)
        {
            // Check whether the command can execute.
            if (!CanExecute())
            {
                // Only reached after Dispose. The message names the requested type, and the method
                // returns without touching the motion object or raising Executed.
                HelperFunctions.RaiseCommandFailedError("Estop command with StopType " + stopType + " cannot execute.");
                return;
            }

            // Request the EStop type.
            m_simpleMotion.EStop(stopType);

            // Raise the Executed event.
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

        /// <summary>
        /// Call the Executed event.
        /// </summary>
        protected virtual void OnExecuted()
        {
            // Subscribers hear that the request was sent, not that the drive has reached its
            // stopped state.
            m_executed.Invoke(this, EventArgs.Empty);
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
            // The flag makes a second Dispose a no-op, so the events are disposed at most once.
            if (!m_disposed)
            {
                if(disposing)
                {
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                // Set even when disposing is false, so CanExecute reports false from this point on
                // either way.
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
