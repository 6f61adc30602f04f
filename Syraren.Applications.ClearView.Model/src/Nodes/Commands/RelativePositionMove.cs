/*
 * Sends a relative move of a caller-given distance to the node's motion component, gated on the
 * node's access level. The constructor subscribes to access-level changes and forwards each one as
 * CanExecuteChanged. Only the int overload of Execute does any work: it checks CanExecute again,
 * passes the distance unchanged to RelativePositionMoveRequest and then raises Executed. After
 * Dispose the access subscription is removed and CanExecute stays false.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Provides command for moving the node a relative distance.
    /// </summary>
    internal class RelativePositionMove : INodeCommand<int>
    {
        /// <summary>
        /// Receives the move request; the distance is passed through with no scaling or range
        /// check.
        /// </summary>
        private readonly ISimpleMotion m_simpleMotion;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;

        /// <summary>
        /// Initializes all required fields.
        /// </summary>
        /// <param name="simpleMotion">Node motion component</param>
        /// <param name="accessLevel">The access level of the node.</param>
        public RelativePositionMove (ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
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
        /// Determines whether this command can execute for a given distance. Overloaded method to accommodate
        /// INodeCommand contract
        /// </summary>
        /// <param name="distance">Relative distance to move.</param>
        /// <returns>Value indicating whether this instance can execute.</returns>
        public bool CanExecute(int distance)
        {
            // The distance is not consulted, so any value, including zero or a negative one, is
            // accepted whenever the access check passes.
            return CanExecute();
        }

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <returns>Value indicating whether this instance can execute.</returns>
        public bool CanExecute ()
        {
            // Passes only at ACCESS_LEVEL_2_COMPROMISED or above, judged by the enum's underlying
            // order; disposal overrides any level.
            return !m_disposed && m_accessLevel.Current >= sFnd.cliNodeAccessLevel.FULL;
        }

        /// <inheritdoc/>
        /// <remarks>Relative distance to move specified by value.</remarks>
        public void Execute(int distance)
        {

            // Checked again here because the access level may have dropped since a caller last
            // queried CanExecute; a refusal raises the failure error and skips Executed.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("RelativePositionMove command cannot execute.");
                return;
            }

            // Forwarded exactly as given; for example, -200 stays -200.
            m_simpleMotion.RelativePositionMoveRequest(distance, false);
            OnExecuted();

        }

        /// <summary>
        /// Overloaded function to fit the INodeCommand interface. Not implemented.
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public void Execute ()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises the CanExecuteChanged event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Executed event.
        /// </summary>
        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every access-level change is forwarded, even when the result of CanExecute stays the
        /// same.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribing first stops the access object from calling into this instance after
            // disposal.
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
