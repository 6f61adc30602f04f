/*
 * Executes by reloading the default value of the parameter that the collection holds under
 * ClearCurrentRootMeanSquareAndPeak. The parameter is looked up once in the constructor, and if
 * the lookup fails the field stays null and Execute later does nothing. There is no access-level
 * subscription, so CanExecute depends on disposal alone.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class ResetRmsPeak : INodeCommand
    {
        /// <summary>
        /// Null when the collection had no such parameter at construction; because the field is
        /// readonly, that outcome holds for the instance's whole life.
        /// </summary>
        private readonly IParameterBase                                 m_rmsPeak;

        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        private bool                                                    m_disposed;


        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        public ResetRmsPeak(IParamCollection paramCollection)
        {
            // The lookup's success result is discarded, so the out field is the only record of
            // whether the parameter was found.
            paramCollection.TryGetParamBase(ParameterKeys.ClearCurrentRootMeanSquareAndPeak, out m_rmsPeak);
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
            // This doesn't consider whether the parameter was found, so it can be true while
            // Execute does nothing.
            return !m_disposed;
        }

        public void Dispose()
        {
            m_disposed = true;
        }

        public void Execute()
        {
            // Returns without raising Executed both after disposal and when no parameter was
            // found.
            if (m_disposed || m_rmsPeak == null)
                return;

            // The reload comes first, so listeners get Executed only after ReloadDefault has
            // returned.
            m_rmsPeak.ReloadDefault();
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
