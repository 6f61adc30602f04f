/*
 * Reloads the default value of the RMS peak parameter through the parameter-table entry found at
 * construction. The lookup happens once, and if the table has no such entry the command can never
 * execute. Execute checks CanExecute again, calls ReloadDefault on the entry and then raises
 * Executed.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Command to reset RMS peak parameter access functions
    /// </summary>
    internal class ResetRmsPeak : INodeCommand
    {
        /// <summary>
        /// Null when the table lookup failed; it is readonly, so that outcome holds for the life of
        /// the instance.
        /// </summary>
        private readonly INodeParameterBase? m_rmsPeak;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;

        /// <summary>
        /// Initializes all needed parameters
        /// </summary>
        /// <param name="paramTable">Parameter table for getting required values for this command.</param>
        public ResetRmsPeak(IParameterTable paramTable)
        {
            // The boolean result is discarded; success is read later from whether m_rmsPeak ended
            // up non-null.
            paramTable.TryGetParamBase(sFnd.ParameterKeys.RmsPeak, out m_rmsPeak);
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
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(m_rmsPeak))]
        public bool CanExecute()
        {
            // The MemberNotNullWhen attribute above tells the compiler that m_rmsPeak is non-null
            // whenever this returns true, which lets Execute dereference it without a null check.
            return !m_disposed && m_rmsPeak is not null;
        }

        /// <summary>
        /// Executes the attempt to reset rms peak parameter to its default value
        /// </summary>
        public void Execute()
        {
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("ResetRmsPeak command cannot execute.");
                return;
            }

            // Non-null here because CanExecute has just returned true.
            m_rmsPeak.ReloadDefault();
            OnExecuted();
        }

        /// <summary>
        /// Performs operations to update CanExecute state
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Performs operation when execute command is fired.
        /// </summary>
        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Only the weak events are disposed; the constructor attached no handlers, so there is
            // nothing to remove.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose state (managed) objects.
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
