/*
 * Makes the node's current measured position read as zero by adding the negative of that position
 * through the motion component. The measured-position parameter is looked up once at construction,
 * and without it the command can never run. Execute checks CanExecute again, applies the offset
 * and raises Executed. The constructor also subscribes to access-level changes, which are
 * forwarded as CanExecuteChanged.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class SetAsHome : INodeCommand
    {
        private readonly ISimpleMotion m_simpleMotion;
        /// <summary>
        /// Null when the table has no measured-position entry; it is readonly, so that outcome is
        /// permanent for the instance.
        /// </summary>
        private readonly IParameter<int>? m_posnMeasured;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;

        /// <summary>
        /// Initializes all fields necessary for performing the task of setting the current position to home.
        /// </summary>
        /// <param name="paramTable">Parameter table for obtaining needed parameter values to process this command.</param>
        /// <param name="simpleMotion">Node motion component</param>
        /// <param name="accessLevel">The access level of the node.</param>
        public SetAsHome(IParameterTable paramTable, ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_accessLevel = accessLevel;
            // The lookup result is discarded; CanExecute tests the field for null instead.
            paramTable.TryGetParam(sFnd.ParameterKeys.PositionMeas, out m_posnMeasured);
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
        /// Determines whether this instance can execute.
        /// </summary>
        /// <returns>
        /// Value indicating whether the parameter table has the needed parameter current state.
        /// Returns false if object is disposed.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(m_posnMeasured))]
        public bool CanExecute()
        {
            // The attribute above lets Execute read m_posnMeasured.Value without a null check once
            // this returns true. The access level is not part of this test.
            return !m_disposed && m_posnMeasured is not null;
        }

        /// <summary>
        /// Executes the attempt to set current position to 0.
        /// </summary>
        public void Execute()
        {
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("SetAsHome command cannot execute.");
                return;
            }

            // Adds the negated measured position. A reading of 1500 gives an offset of -1500,
            // which lands on 0 if the position has not moved in between; a reading of -300 gives
            // +300.
            m_simpleMotion.AddToPosition(-m_posnMeasured.Value);
            OnExecuted();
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
        /// Forwards each access-level change as CanExecuteChanged.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribes before disposing the weak events; m_disposed then keeps CanExecute
            // false.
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
