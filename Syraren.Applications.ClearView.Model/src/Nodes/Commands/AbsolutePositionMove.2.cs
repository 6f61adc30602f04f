/*
 * Wraps an absolute position move as a node command. Execute(int) forwards the target to the
 * shared ISimpleMotion and then raises Executed. It does so only while the command is not disposed
 * and the node's access level is at least Operator. Each access level change is relayed as
 * CanExecuteChanged, so bound controls query CanExecute again.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class AbsolutePositionMove : INodeCommand<int>
    {
        private readonly ISimpleMotion m_simpleMotion;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private bool m_disposed;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        /// <summary>
        /// Kept in a field so Dispose can hand RemoveHandler the same delegate instance that the
        /// constructor added.
        /// </summary>
        private readonly IWeakEvent<EventArgs>.EventHandler m_accessLevelChangedHandler;

        public AbsolutePositionMove(ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_nodeAccessLevel = accessLevel;

            m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
        }

        #region Implementation of INodeCommand<in int>

        /// <inheritdoc />
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <inheritdoc />
        public bool CanExecute(int distance)
        {
            // The argument is ignored, so any position is allowed; only disposal and access level
            // decide.
            return CanExecute();
        }

        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // Once set, CanExecute returns false and Execute does nothing from then on. The
            // handler is detached, so access level changes are no longer relayed.
            m_disposed = true;
            m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        #region Implementation of INodeCommand

        /// <inheritdoc />
        public bool CanExecute()
        {
            return !m_disposed && m_nodeAccessLevel.Current >= AccessLevelsEnum.Operator;
        }

        /// <inheritdoc />
        public void Execute(int position)
        {
            // Below Operator the call returns silently, with no motion request and no Executed
            // event.
            if (!CanExecute())
            {
                return;
            }

            m_simpleMotion.AbsolutePositionMoveRequest(position);

            OnExecuted();
        }

        /// <inheritdoc />
        public void Execute()
        {
            throw new NotImplementedException();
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
