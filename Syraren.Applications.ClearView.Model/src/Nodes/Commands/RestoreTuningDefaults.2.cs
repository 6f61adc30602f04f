/*
 * Restores the node's tuning defaults when the command is undisposed and the access level is at
 * least AssemblyMode. The constructor attaches a stored handler that relays every access-level
 * change as CanExecuteChanged, and Dispose removes that same handler. Execute re-checks
 * CanExecute, calls RestoreTuningDefaults on the node and then raises Executed.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class RestoreTuningDefaults : INodeCommand
    {
        private readonly cliINode                                       m_cliNode;
        private readonly INodeAccessLevel                               m_accessLevel;

        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        private bool                                                    m_disposed;
        /// <summary>
        /// Stored so the delegate removed in Dispose is the same instance that was added in the
        /// constructor.
        /// </summary>
        private readonly IWeakEvent<EventArgs>.EventHandler             m_accessLevelChangedHandler;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        internal RestoreTuningDefaults(cliINode node, INodeAccessLevel accessLevel)
        {
            m_cliNode                           = node;
            m_accessLevel                       = accessLevel;

            // Fires CanExecuteChanged on any level change, so bound controls re-evaluate the
            // AssemblyMode test.
            m_accessLevelChangedHandler         = (s, e) => OnCanExecuteChanged();
            m_accessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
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
            // Both conditions must hold, so after Dispose the result is false at every access
            // level.
            return !m_disposed
                   && m_accessLevel.Current >= cliNodeAccessLevel.AssemblyMode;
        }

        public void Dispose()
        {
            m_disposed = true;
            // After this, access-level changes no longer reach this instance.
            m_accessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        public void Execute()
        {
            // Blocks on access level as well as disposal, and a blocked call raises no Executed.
            if (!CanExecute())
                return;

            // Unlike ResetNet and ResetNode, this doesn't capture or re-request the access level
            // around the node call, and any result of the call is not examined before Executed.
            m_cliNode.RestoreTuningDefaults();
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
