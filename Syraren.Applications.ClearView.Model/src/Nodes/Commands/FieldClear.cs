/*
 * Requests that a parameter field's value be set to zero, which clears every bit it holds.
 * CanExecute always needs the field's write access, and with the three-argument constructor it
 * also needs a minimum node access level. Changes to the field's write access, and in that case to
 * the access level, are passed on as CanExecuteChanged. Execute checks again and reports a failure
 * instead of writing when the check fails.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command clears any bits that are set.
    /// </summary>
    public class FieldClear : INodeCommand
    {
        // Private Members
        #region Members

        // Members
        private readonly INodeAccessLevel m_access;
        /// <summary>
        /// Compared only when m_access is set. With the one-argument constructor it keeps its
        /// default value and is never read.
        /// </summary>
        private readonly cliNodeAccessLevel m_requiredAccess;

        // Disposing Members
        private bool m_disposed;

        #endregion // Members

        // Public Members
        #region Events
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        /// <summary>
        /// Occurs when some aspect of the command's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs after the command executes.
        /// </summary>
        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        #endregion // Events

        #region Properties

        /// <summary>
        /// The field that Execute writes and whose write access gates the command. It is fixed at
        /// construction.
        /// </summary>
        public IParamField Field { get; }

        #endregion // Properties

        // Interface
        #region Constructors
        
        internal FieldClear(IParamField field)
        {
            Field = field;

            // Subscribed by both constructors, because the three-argument one chains to this one
            // first.
            Field.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
        }

        /// <summary>
        /// Adds an access-level requirement on top of write access. The field handler is already
        /// attached by the chained constructor when this body runs.
        /// </summary>
        internal FieldClear(IParamField field, INodeAccessLevel access, cliNodeAccessLevel requiredAccess) : this(field)
        {
            m_requiredAccess = requiredAccess;
            m_access = access;

            // Access changes reuse the write-access handler, because both only mean that
            // CanExecute should be asked again.
            m_access.AccessLevelChanged.AddHandler(ParamField_WriteAccessChanged);
        }
        #endregion // Constructors
        
        #region Functions

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // A null m_access selects the field-only check. Example: with write access true and
            // the current level below m_requiredAccess, the result is false for the three-argument
            // constructor but true for the one-argument one.
            return m_access == null 
                ? !m_disposed && Field.WriteAccess
                : !m_disposed 
                  && Field.WriteAccess
                  && m_access.Current >= m_requiredAccess;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            // Check whether the command can execute.
            if (!CanExecute())
            {
                Helpers.HelperFunctions.RaiseCommandFailedError($"FieldClear command for {Field.Key} cannot execute.");
                return;
            }

            // Writing zero clears all bits at once. For a current value of 0b0110 the request is
            // 0, whatever the mask.
            Field.ValueSetRequest(0);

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

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The arguments are unused. The handler only re-raises the event so that listeners query
        /// CanExecute again.
        /// </summary>
        private void ParamField_WriteAccessChanged(object sender, EventArgs args)
        {
            OnCanExecuteChanged();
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
            if (!m_disposed)
            {
                if(disposing)
                {
                    // Remove handlers
                    Field.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
                    m_access?.AccessLevelChanged.RemoveHandler(ParamField_WriteAccessChanged);

                    // Dispose of events
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                // Set on every first Dispose, so CanExecute turns false even when disposing is
                // false.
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
