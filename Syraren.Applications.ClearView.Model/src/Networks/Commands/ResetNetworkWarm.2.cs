/*
 * Performs a warm restart of a network by cancelling its poller, restarting its port warm and then
 * restarting the poller. ICommand.Execute(object) runs each restart on a thread-pool task, under a
 * lock, so only one restart is in flight at a time. Executing and Executed weak events bracket
 * every attempt. Exceptions are added to the shared event collection instead of propagating. After
 * Dispose, CanExecute returns false and Execute does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Networks.Commands
{
    public class ResetNetworkWarm : IRelayCommand
    {
        private readonly INetwork m_network;

        private readonly IEventCollection m_events;
        private bool m_disposed;

        private Task m_task;
        private readonly CancellationTokenSource m_cancelTokenSource;
        public event EventHandler CanExecuteChanged;

        public ResetNetworkWarm(INetwork network)
        {
            m_network = network;
            // Failures go to the shared EventCollection.Instance, so every command writes to the
            // same collection.
            m_events = EventCollection.Instance;
            // Its token is passed to each background run, so Dispose can stop a run that has been
            // queued but not yet started.
            m_cancelTokenSource = new CancellationTokenSource();
        }

        public void NotifyCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public IWeakEvent<EventArgs> Executing => m_executing;
        public IWeakEvent<EventArgs> Executed => m_executed;

        public bool CanExecute()
        {
            if (m_disposed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread; the ICommand overload wraps it in a task.
        /// </summary>
        public void Execute()
        {
            if (m_disposed)
            {
                return;
            }

            if (CanExecute())
            {
                OnExecuting();
                try
                {
                    // The poller is cancelled before the port restarts and restarted only
                    // afterwards, so polling stays stopped during the restart. If any step throws,
                    // the later steps are skipped, the exception is logged and Executed still
                    // fires. With a null network, only the two events fire.
                    if (m_network != null)
                    {
                        m_network.Poller.Cancel();
                        m_network.GetCliIPort().RestartWarm();
                        m_network.Poller.Restart();
                    }
                }
                catch (Exception inner)
                {
                    m_events.Add(new ExceptionEvent(inner));
                }

                OnExecuted();
            }
        }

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

        #region ICommand

        public void Execute(object parameter)
        {
            // The lock makes check-and-start atomic, so two quick calls cannot both start a
            // restart. A call made while a run is still going is dropped, not queued.
            lock (m_lock)
            {
                if (m_disposed || ((m_task != null) && !m_task.IsCompleted))
                {
                    return;
                }

                m_task = Task.Run(() =>
                {
                    try
                    {
                        if (this != null)
                        {
                            Execute();
                        }
                    }
                    catch (Exception inner)
                    {
                        // Catches exceptions that escape Execute, such as ones thrown by Executing
                        // or Executed handlers, which the inner try does not cover.
                        m_events.Add(new ExceptionEvent(inner));
                    }
                }, m_cancelTokenSource.Token);
            }
        }

        public bool CanExecute(object parameter)
        {
            if (this == null)
            {
                return false;
            }

            return CanExecute();
        }

        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executing = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private readonly object m_lock = new object();

        #endregion

        #region IDisposable

        /// <summary>
        /// Cancelling before disposing the token source keeps a queued run from starting. The
        /// m_disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_canExecuteChanged.Dispose();
                    m_executing.Dispose();
                    m_executed.Dispose();
                    m_cancelTokenSource.Cancel();
                    m_cancelTokenSource.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
