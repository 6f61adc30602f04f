/*
 * Issues an emergency stop through the shared ISimpleMotion with a chosen EStopTypeEnum,
 * defaulting to Ramp when called without an argument. Unlike the access-gated commands, it
 * consults no access level, so it stays executable until disposed. It raises Executed after each
 * stop request.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class EStop : INodeCommand<EStopTypeEnum>
    {
        /// <summary>
        /// Stop type used by the parameterless Execute.
        /// </summary>
        private const EStopTypeEnum STOP_TYPE_DEFAULT = EStopTypeEnum.Ramp;

        private readonly ISimpleMotion m_simpleMotion;

        private bool m_disposed;

        #region Constructor

        internal EStop(ISimpleMotion simpleMotion)
        {
            m_simpleMotion = simpleMotion;
        }

        #endregion

        #region INodeCommand implementation

        /// <inheritdoc />
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;
        /// <inheritdoc />

        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        public IWeakEvent<EventArgs> Executed => m_executed;
        #endregion

        #region Implementation of INodeCommand
        /// <inheritdoc />
        public bool CanExecute()
        {
            return !m_disposed;
        }
        #endregion

        public bool CanExecute(EStopTypeEnum input)
        {
            // Any stop type is accepted; only disposal is checked.
            return !m_disposed;
        }

        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            // Only the flag changes here, because the constructor subscribes to nothing.
            m_disposed = true;
        }

        #endregion

        #region Implementation of ICommand
        /// <inheritdoc />
        public void Execute()
        {
            // Delegates to the typed overload so both paths share the disposal check and the
            // Executed event.
            Execute(STOP_TYPE_DEFAULT);
        }
        #endregion

        #region Implementation of INodeCommand<in EStopTypeEnum>

        /// <inheritdoc />
        public void Execute(EStopTypeEnum stopType)
        {
            // Disposal is the only guard; no access level or state check comes before the stop
            // request.
            if (m_disposed)
            {
                return;
            }

            m_simpleMotion.EStop(stopType);

            OnExecuted();
        }
        #endregion

        #region Events raising methods

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }
        #endregion

    }
}
