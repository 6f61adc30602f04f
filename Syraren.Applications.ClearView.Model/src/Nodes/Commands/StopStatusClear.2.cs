/*
 * Command that clears the node's stop status through the motion interface's NodeStopClear. It is
 * enabled only while it is not disposed and the node's current access level is at least Diag, and
 * it re-raises CanExecuteChanged whenever the access level changes. Execute repeats the CanExecute
 * test, so a call on a disposed command or at too low a level does nothing and raises no events.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Clears any active Position, Velocity, and Stim StopStatus bits.
    /// </summary>
    public class StopStatusClear : INodeCommand
    {
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executing = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        private readonly cliIMotion m_cliMotion;
        private readonly INodeAccessLevel m_accessLevel;
        private bool m_disposed;
        private readonly IWeakEvent<EventArgs>.EventHandler m_accessLevelChangedHandler;

        #region Constructor
        /// <summary>
        /// Internal, so only this assembly can build one even though the class is public; the
        /// handler subscribed here stays attached until Dispose.
        /// </summary>
        internal StopStatusClear(cliIMotion iCliMotion, INodeAccessLevel accessLevel)
        {
            m_cliMotion = iCliMotion;
            m_accessLevel = accessLevel;

            m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
            m_accessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
        }
        #endregion

        #region INodeCommand Implementation
        /// <inheritdoc/>
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executing => m_executing;

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executed => m_executed;
        #endregion

        /// <inheritdoc/>
        public bool CanExecute()
        {
            if (m_disposed)
            {
                return false;
            }

            // Current already reflects the net the node is reached through, so the same node may
            // be allowed on one net and refused on another.
            return m_accessLevel.Current >= cliNodeAccessLevel.Diag;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            m_disposed = true;
            m_accessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        /// <inheritdoc/>
        public void Execute()
        {
            if (!CanExecute())
            {
                return;
            }

            // Executing fires only after the check passes; Executed follows NodeStopClear, and an
            // exception from that call would skip it.
            OnExecuting();
            m_cliMotion.NodeStopClear();
            OnExecuted();
        }

        #region Event Invokers
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuting()
        {
            m_executing.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
