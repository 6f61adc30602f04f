/*
 * Turns an integer distance into a relative position move request on the node's simple-motion
 * object. Availability requires the command to be undisposed and the node access level to be at
 * least AssemblyMode, and every access-level change is forwarded as CanExecuteChanged.
 * Execute(int) re-checks CanExecute itself, then passes the distance with three false flags to
 * RelativePositionMoveRequest and raises Executed. Dispose detaches the access-level handler that
 * the constructor attached.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class RelativePositionMove : INodeCommand<int>
    {
        private readonly ISimpleMotion                                          m_simpleMotion;
        private readonly INodeAccessLevel                                       m_nodeAccessLevel;
        
        private readonly WeakEvent<EventArgs>						            m_canExecuteChanged			        = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						            m_executed					        = new WeakEvent<EventArgs>();

        private bool                                                            m_disposed;
        /// <summary>
        /// Holds the exact delegate registered in the constructor so Dispose can remove that same
        /// instance; writing a fresh lambda in Dispose would create a different delegate that
        /// wouldn't match.
        /// </summary>
        private readonly IWeakEvent<EventArgs>.EventHandler                     m_accessLevelChangedHandler;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        public RelativePositionMove(ISimpleMotion simpleMotion,
            INodeAccessLevel    accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_nodeAccessLevel = accessLevel;
            // The lambda captures this instance, so access-level changes reach OnCanExecuteChanged
            // on the command that registered it.
            m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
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

        public bool CanExecute(int   distance)
        {
            // The distance is ignored, so any value, including zero or a negative one, gets the
            // same answer.
            return CanExecute();
        }

        public bool	CanExecute()
        {
            // Both parts must hold, so after Dispose the result is false whatever the access
            // level.
            return !m_disposed
                   && m_nodeAccessLevel.Current >= cliNodeAccessLevel.AssemblyMode;
        }

        public void Dispose()
        {
            m_disposed = true;
            m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
        }

        public void Execute(int distance)
        {
            // This blocks the move on a low access level as well as on disposal, and no Executed
            // event is raised when it returns early.
            if (!CanExecute())
                return;

            // The distance is passed through unchanged, and the three false arguments are the same
            // for every move this command requests.
            m_simpleMotion.RelativePositionMoveRequest(distance, false, false, false);
            OnExecuted();
        }

        public void Execute()
        {
            throw new NotImplementedException();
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
