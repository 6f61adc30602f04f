/*
 * Command that zeroes the node's reported position by adding the negated measured position through
 * the simple motion interface. It shares SyncPosition's enabling rule: not disposed, the
 * measured-position parameter present, access level at least TUNE, and either ratiometric feedback
 * op mode or a ClearLink EC platform. Subscriptions to op mode and access level changes raise
 * CanExecuteChanged, and Dispose removes them. Execute raises Executing before the motion call and
 * Executed after it.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions
{
    internal class ZeroPosition : INodeCommand
    {
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executing = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        private readonly ISimpleMotion m_simpleMotion;
        private readonly IParamField m_opMode;
        private readonly IParameter<int> m_posnMeasured;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly bool m_isEc;
        private bool m_disposed;
        /// <summary>
        /// Stored so Dispose removes exactly the delegates the constructor added.
        /// </summary>
        private readonly IWeakEvent<ValueChangedEventArgs<uint>>.EventHandler m_opModeChangedHandler;
        private readonly IWeakEvent<EventArgs>.EventHandler m_accessLevelChangedHandler;
        
        public ZeroPosition(IParamCollection paramCollection, ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_nodeAccessLevel = accessLevel;

            paramCollection.TryGetField(ParameterKeys.OpModeSelection, "Mode", out m_opMode);
            m_opModeChangedHandler = (s, e) => OnCanExecuteChanged();
            m_opMode?.ValueChanged.AddHandler(m_opModeChangedHandler);

            // Unlike in SyncPosition, this parameter's value is read at execution time, so its
            // absence blocks both CanExecute and Execute.
            paramCollection.TryGetParam(ParameterKeys.PosnMeasured_counts, out m_posnMeasured);

            m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);

            // Evaluated once; the platform field is not consulted again later.
            m_isEc = paramCollection.TryGetField(ParameterKeys.HwPlaformRegister, "HwPlatform", out var platformField)
                     && platformField.Value == (uint)cliNodePlatforms.ClearLinkEc; // Some HW doesn't have op mode
        }

        #region ICommand Implementation
        /// <inheritdoc/>
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executing => m_executing;

        /// <inheritdoc/>
        public IWeakEvent<EventArgs> Executed => m_executed;
        #endregion

        #region INodeCommand Implementation 
        /// <inheritdoc/>
        public bool CanExecute()
        {
            if (m_posnMeasured == null ||
                m_disposed ||
                m_nodeAccessLevel.Current < cliNodeAccessLevel.TUNE ||
                (m_opMode == null && !m_isEc))
            {
                return false;
            }

            // With an op mode field and a platform other than EC, any mode other than ratiometric
            // feedback yields false.
            return m_opMode?.Value == (uint)cliOperationMode.RatiometricFeedbackMode || m_isEc;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            m_disposed = true;
            m_opMode?.ValueChanged.RemoveHandler(m_opModeChangedHandler);
            m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        /// <inheritdoc/>
        public void Execute()
        {
            if (m_disposed)
            {
                return;
            }
            // Execute rechecks only disposal and the parameter's presence; the access level and op
            // mode are left to CanExecute.
            if (m_posnMeasured == null)
            {
                return; // State changed since this command was tested for validity
            }

            OnExecuting();
            // Example: a reading of 1500 counts passes -1500, the offset that brings that reading
            // to zero; the value is taken at this moment, not when CanExecute ran.
            m_simpleMotion.AddToPosition(-m_posnMeasured.Value);

            OnExecuted();
        }
        #endregion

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
