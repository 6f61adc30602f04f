/*
 * Exposes clearing of a node's alerts as a command that calls AlertsClear on the wrapped status
 * object. It is gated by disposal and by an access level of Operator or higher. Access level
 * changes are forwarded as CanExecuteChanged, and a completed call raises Executed. The same
 * instance is also wrapped by ExceptionsClear, so its guard applies there too.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class AlertsClear : INodeCommand
    {
        private readonly sFndCLIWrapper.cliIStatus m_cliStatus;
        private readonly INodeAccessLevel m_accessLevel;
        private bool m_disposed;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        /// <summary>
        /// Held so the exact delegate can be removed in Dispose.
        /// </summary>
        private readonly IWeakEvent<EventArgs>.EventHandler m_accessLevelChangedHandler;

        internal AlertsClear(sFndCLIWrapper.cliIStatus status, INodeAccessLevel accessLevel)
        {
            m_cliStatus = status;
            m_accessLevel = accessLevel;

            m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
            m_accessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
        }

        #region INodeCommand implementation

        /// <inheritdoc />
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <inheritdoc />
        public bool CanExecute()
        {
            if (m_disposed)
                return false;

            // A level below Operator yields false, which also makes any CompoundCommand containing
            // this command report false.
            return m_accessLevel.Current >= AccessLevelsEnum.Operator;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            m_disposed = true;
            m_accessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        /// <inheritdoc />
        public void Execute()
        {
            // Failing the guard returns without touching the device and without raising Executed.
            if (!CanExecute())
                return;

            m_cliStatus.AlertsClear();

            OnExecuted();
        }

        #endregion

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }
    }
}
