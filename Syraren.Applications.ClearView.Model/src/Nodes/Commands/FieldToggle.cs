/*
 * Flips the bits of a parameter field that lie inside its mask by writing the bitwise inverse of
 * the current value, masked to the field. Permission needs the field's write access and, with the
 * three-argument constructor, a minimum node access level. Changes to either are re-raised as
 * CanExecuteChanged. Execute reports a command failure instead of writing when it is not
 * permitted, and raises Executed after a write.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// A command over one IParamField whose bits inside Field.Mask are inverted on every successful
    /// Execute.
    /// </summary>
    public class FieldToggle : INodeCommand
    {
        // Private Members
        #region Members

        // Members
        private readonly INodeAccessLevel m_access;
        /// <summary>
        /// Left at its default when no access object is given, and read only when m_access is set.
        /// </summary>
        private readonly cliNodeAccessLevel m_requiredAccess;

        // Disposing Members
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
        /// Read for its current value and then written with the toggled value in Execute.
        /// </summary>
        public IParamField Field { get; }

        #endregion // Properties

        // Interface
        #region Constructors
        
        /// <summary>
        /// Constructs a new FieldToggle command.
        /// </summary>
        /// <param name="field">Field object on which to operate.</param>
        internal FieldToggle(IParamField field)
        {
            Field = field;

            // Attached for the command's whole life and removed in Dispose.
            Field.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
        }

        internal FieldToggle(IParamField field, INodeAccessLevel access, cliNodeAccessLevel requiredAccess) : this(field)
        {
            m_requiredAccess = requiredAccess;
            m_access = access;
            // Access-level changes share the write-access handler, because both only call for a
            // new CanExecute check.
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
            // Both branches need the command to be undisposed and the field to have write access.
            // The access-level comparison applies only when m_access is not null.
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
                // Nothing is written when the command is refused, and Executed is not raised.
                Helpers.HelperFunctions.RaiseCommandFailedError($"FieldToggle command for {Field.Key} cannot execute.");
                return;
            }

            // Set inverse of bits within mask.
            // If value = ...01100 and mask = ...01111, ~value & mask = ...00011
            Field.ValueSetRequest(~Field.Value & Field.Mask);

            // Raised only after the write request, and that request keeps only mask bits. For
            // example, a value of 0b1010 with a mask of 0b0011 requests 0b0001, and toggling that
            // result requests 0b0010.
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
            // The arguments are ignored; the handler only causes listeners to query CanExecute
            // again.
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

                // Set on any first Dispose, so CanExecute is false from now on.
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
