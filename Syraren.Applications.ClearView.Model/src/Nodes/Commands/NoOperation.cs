/*
 * Provides two placeholder node commands that send nothing to a node: one takes an argument of
 * type T and the other takes none. Each Execute only raises the Executed weak event, and only
 * while the instance hasn't been disposed. CanExecute reports true until Dispose sets the disposed
 * flag and false after it. The generic overloads forward to the parameterless ones, so the
 * argument is never read. Neither class subscribes to anything, so Dispose has nothing to detach
 * and only sets the flag.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Generic variant that fills the INodeCommand&lt;T&gt; role for callers expecting an
    /// argument-taking command, while behaving the same as the non-generic NoOperation below.
    /// </summary>
    internal class NoOperation<T> : INodeCommand<T>
    {
        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        /// <summary>
        /// Set once by Dispose and never cleared; every CanExecute and Execute path in this class
        /// checks it.
        /// </summary>
        private bool                                                    m_disposed;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        public NoOperation()
        {
        }

        //------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        public IWeakEvent<EventArgs> Executing
        {
            get { throw new NotImplementedException(); }
        }

        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        //------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------

        public bool	CanExecute()
        {
            // Availability depends solely on disposal: true from construction, false for good
            // after Dispose.
            return !m_disposed;
        }

        public bool CanExecute(T    arg)
        {
            // The argument is ignored, so availability is the same for every value of T.
            return CanExecute();
        }

        public void Dispose()
        {
            // Repeated calls are harmless because they only set the same flag again.
            m_disposed = true;
        }

        public void Execute()
        {
            // After disposal Execute returns without raising Executed, so listeners see nothing.
            if (m_disposed)
                return;
            
            // No work is done before this; the event is the only observable effect of executing.
            OnExecuted();
        }

        public void Execute(T input)
        {
            // Forwards to the parameterless Execute and discards input.
            Execute();
        }

        //------------------------------------------------------------------------
        // Event methods
        //------------------------------------------------------------------------

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Non-generic variant with the same disposal flag and Executed-only behaviour, for callers of
    /// the plain INodeCommand.
    /// </summary>
    internal class NoOperation : INodeCommand
    {
        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        private bool                                                    m_disposed;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        public NoOperation()
        {
        }

        //------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        public IWeakEvent<EventArgs> Executing
        {
            get { throw new NotImplementedException(); }
        }

        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        //------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------

        public bool	CanExecute()
        {
            // True until Dispose, with no other condition.
            return !m_disposed;
        }

        public void Dispose()
        {
            m_disposed = true;
        }

        public void Execute()
        {
            if (m_disposed)
                return;
            
            // Raised only while not disposed; on a disposed instance Execute is a silent no-op.
            OnExecuted();
        }

        //------------------------------------------------------------------------
        // Event methods
        //------------------------------------------------------------------------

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
