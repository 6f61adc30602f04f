/*
 * Relay commands for view models. Execute and CanExecute are handed to a CommunityToolkit
 * RelayCommand, so the wrapper is an IRelayCommand wherever one is expected. CanExecuteChanged is
 * raised on the thread that built the command: view models build their commands on the UI thread
 * and call NotifyCanExecuteChanged from worker threads, while the bound controls may only be
 * touched from the UI thread.
 */
using System;
using System.Threading;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// A parameterless relay command whose CanExecuteChanged reaches its listeners on the thread
    /// that created it.
    /// </summary>
    public class RelayCommandWrapper : IRelayCommand
    {
        #region Private Members

        private readonly RelayCommand m_command;

        private readonly CanExecuteChangedRaiser m_raiser;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Creates a command that can always execute.
        /// </summary>
        /// <param name="execute">The action run by Execute</param>
        public RelayCommandWrapper(Action execute)
        {
            m_command = new RelayCommand(execute);
            m_raiser = new CanExecuteChangedRaiser(this);
        }

        /// <summary>
        /// Creates a command whose availability is asked of canExecute every time CanExecute runs.
        /// </summary>
        /// <param name="execute">The action run by Execute</param>
        /// <param name="canExecute">Tells whether the command can run now</param>
        public RelayCommandWrapper(Action execute, Func<bool> canExecute)
        {
            m_command = new RelayCommand(execute, canExecute);
            m_raiser = new CanExecuteChangedRaiser(this);
        }

        #endregion

        #region Events

        /// <inheritdoc/>
        public event EventHandler CanExecuteChanged
        {
            add => m_raiser.Add(value);
            remove => m_raiser.Remove(value);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => m_command.CanExecute(parameter);

        /// <inheritdoc/>
        public void Execute(object parameter) => m_command.Execute(parameter);

        /// <inheritdoc/>
        public void NotifyCanExecuteChanged() => m_raiser.Raise();

        #endregion
    }

    /// <summary>
    /// A relay command taking a parameter of type T, whose CanExecuteChanged reaches its listeners
    /// on the thread that created it.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter</typeparam>
    public class RelayCommandWrapper<T> : IRelayCommand<T>
    {
        #region Private Members

        private readonly RelayCommand<T> m_command;

        private readonly CanExecuteChangedRaiser m_raiser;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Creates a command that can always execute.
        /// </summary>
        /// <param name="execute">The action run by Execute</param>
        public RelayCommandWrapper(Action<T> execute)
        {
            m_command = new RelayCommand<T>(execute);
            m_raiser = new CanExecuteChangedRaiser(this);
        }

        /// <summary>
        /// Creates a command whose availability is asked of canExecute every time CanExecute runs.
        /// </summary>
        /// <param name="execute">The action run by Execute</param>
        /// <param name="canExecute">Tells whether the command can run now for a parameter</param>
        public RelayCommandWrapper(Action<T> execute, Predicate<T> canExecute)
        {
            m_command = new RelayCommand<T>(execute, canExecute);
            m_raiser = new CanExecuteChangedRaiser(this);
        }

        #endregion

        #region Events

        /// <inheritdoc/>
        public event EventHandler CanExecuteChanged
        {
            add => m_raiser.Add(value);
            remove => m_raiser.Remove(value);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public bool CanExecute(T parameter) => m_command.CanExecute(parameter);

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => m_command.CanExecute(parameter);

        /// <inheritdoc/>
        public void Execute(T parameter) => m_command.Execute(parameter);

        /// <inheritdoc/>
        public void Execute(object parameter) => m_command.Execute(parameter);

        /// <inheritdoc/>
        public void NotifyCanExecuteChanged() => m_raiser.Raise();

        #endregion
    }

    /// <summary>
    /// Holds the CanExecuteChanged handlers of one command and raises them on the thread that
    /// created the command, posting through that thread's synchronization context when raised
    /// from another thread.
    /// </summary>
    internal sealed class CanExecuteChangedRaiser
    {
        #region Private Members

        private readonly object m_sender;

        private readonly SynchronizationContext m_context = SynchronizationContext.Current;

        private readonly int m_threadId = Environment.CurrentManagedThreadId;

        private EventHandler m_handlers;

        #endregion

        #region Constructors and Destructors

        public CanExecuteChangedRaiser(object sender)
        {
            m_sender = sender;
        }

        #endregion

        #region Public Methods

        public void Add(EventHandler handler) => m_handlers += handler;

        public void Remove(EventHandler handler) => m_handlers -= handler;

        public void Raise()
        {
            if (m_context == null || Environment.CurrentManagedThreadId == m_threadId)
            {
                m_handlers?.Invoke(m_sender, EventArgs.Empty);
            }
            else
            {
                m_context.Post(_ => m_handlers?.Invoke(m_sender, EventArgs.Empty), null);
            }
        }

        #endregion
    }
}
