/*
 * Requests that a parameter field take the value of its mask, which turns on every bit the mask
 * covers. Permission follows the field's write access, plus a minimum node access level when the
 * command is built with the three-argument constructor. Changes to either are re-raised as
 * CanExecuteChanged so bound controls refresh. Execute refuses with a reported command failure
 * when the check fails; otherwise it writes the mask and raises Executed.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command sets any bits that are clear.
    /// </summary>
    public class FieldSet : INodeCommand
    {
        // Private Members
        #region Members

        // Members
        private readonly INodeAccessLevel m_access;
        /// <summary>
        /// Keeps its default value when no access object is given, and is only compared when
        /// m_access is not null.
        /// </summary>
        private readonly cliNodeAccessLevel m_requiredAccess;

        // Disposing Members
        /// <summary>
        /// Used to detect redundant calls.
        /// </summary>
        private bool m_disposed;

        #endregion // Members

        // Public Members
        #region Events
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> Executing { get; } = new WeakEvent<EventArgs>();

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
        /// The field whose mask is written and whose write access gates the command. It is fixed at
        /// construction.
        /// </summary>
        public IParamField Field { get; }

        #endregion

        // Interface
        #region Constructors

        /// <summary>
        /// Constructs a new FieldSet command.
        /// </summary>
        /// <param name="field">Field object on which to operate.</param>
        internal FieldSet(IParamField field)
        {
            Field = field;

            // Attached by both constructors through chaining, and removed again in Dispose.
            Field.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
        }

        internal FieldSet(IParamField field, INodeAccessLevel access, cliNodeAccessLevel requiredAccess) : this(field)
        {
            m_requiredAccess = requiredAccess;
            m_access = access;
            // Routes node access-level changes to the same handler, because either one can change
            // the CanExecute answer.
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
            // Write access is always required. The level comparison is added only when m_access
            // was supplied.
            return m_access == null
                ? !m_disposed && Field.WriteAccess
                : !m_disposed && Field.WriteAccess && m_access.Current >= m_requiredAccess;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            // Check whether the command can execute.
            if (!CanExecute())
            {
                // Includes the field key in the message so the failure can be traced to a
                // parameter. Nothing is written after this.
                HelperFunctions.RaiseCommandFailedError($"FieldSet command for {Field.Key} cannot execute.");
                return;
            }

            // Writes the mask itself instead of OR-ing it with the current value. Example: a value
            // of 0b0100 with a mask of 0b1111 requests 0b1111, and bits outside the mask come out
            // zero.
            Field.ValueSetRequest(Field.Mask);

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

        private void ParamField_WriteAccessChanged(object sender, EventArgs args)
        {
            // Re-raises the event without reading the arguments, because CanExecute recomputes
            // from the current state.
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
                if (disposing)
                {
                    // Remove handlers
                    Field.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
                    m_access?.AccessLevelChanged.RemoveHandler(ParamField_WriteAccessChanged);

                    // Dispose of events
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                // Set whether or not disposing is true, so later Execute calls report a failure.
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
