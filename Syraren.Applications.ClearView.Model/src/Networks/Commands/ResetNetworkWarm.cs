/*
 * Wraps a warm restart of one network as a UI command. Execute(object) starts at most one
 * background task at a time, and that task runs Execute() to pause the network's poller,
 * warm-restart its port and resume polling. Failures never reach the caller; they are logged to
 * the message window instead. Disposing cancels the shared token, drops all CanExecuteChanged
 * subscribers and makes CanExecute report false from then on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Networks.Commands
{
    /// <summary>
    /// Class ResetNetworkWarm. Implements the <see cref="IRelayCommand" />
    /// </summary>
    /// <seealso cref="IRelayCommand" />
    public class ResetNetworkWarm : IRelayCommand, IDisposable
    {
        /// <summary>
        /// Network to restart; when null, Execute passes its CanExecute check and then does
        /// nothing.
        /// </summary>
        private readonly INetwork m_network;
        private bool m_disposed;
        private readonly object m_lock = new object();
        /// <summary>
        /// Last task started by Execute(object); it is read and replaced only under m_lock, so two
        /// rapid invocations cannot start overlapping restarts.
        /// </summary>
        private Task m_task;
        /// <summary>
        /// Token handed to every Task.Run; once Dispose cancels it, a task that has not started yet
        /// is never run.
        /// </summary>
        private readonly CancellationTokenSource m_cancelTokenSource;

        /// <summary>
        ///     Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetNetworkWarm"/> class.
        /// </summary>
        /// <param name="network">The network.</param>
        public ResetNetworkWarm(INetwork network)
        {
            m_network = network;
            m_cancelTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged" /> event.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Determines whether this instance can execute the specified parameter.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.</returns>
        public bool CanExecute()
        {
            // Only disposal disables the command; the state of the network is not consulted.
            return !m_disposed;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        public void Execute()
        {
            // After disposal this records a command-failed InvalidOperationException in the
            // message window instead of throwing.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("ResetNetworkWarm command cannot execute.");
                return;
            }

            try
            {
                if (m_network != null)
                {
                    // The poller is cancelled before the restart and restarted after it, so
                    // polling is halted while the port restarts; an exception from any step ends
                    // the sequence at that step and is logged rather than thrown.
                    m_network.Poller.Cancel();
                    m_network.GetCliIPort().RestartWarm();
                    m_network.Poller.Restart();
                }
            }
            catch (Exception ex)
            {
                MessageWindowLogger.LogMessage(ex);
            }
        }

        /// <summary>Raises the <see cref="E:CanExecuteChanged"/> event.</summary>
        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            lock (m_lock)
            {
                // A call made while the previous task is still running is dropped, not queued, and
                // the call returns at once in every case.
                if (!m_disposed && (m_task == null || m_task.IsCompleted))
                {
                    m_task = Task.Run(() =>
                    {
                        try
                        {
                            if (this != null)
                            {
                                Execute();
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageWindowLogger.LogMessage(exception);
                        }
                    }, m_cancelTokenSource.Token);
                }
            }
        }


        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns><see langword="true">true</see> if this command can be executed; otherwise, <see langword="false">false</see>.</returns>
        public bool CanExecute(object parameter)
        {
            return this != null && CanExecute();
        }
        
        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (m_lock)
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Cancelling stops a queued restart that has not begun; one already running is
                    // not interrupted, because Execute() never reads the token.
                    m_cancelTokenSource.Cancel();
                    m_cancelTokenSource.Dispose();
                    CanExecuteChanged = null;
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

       
    }
}
