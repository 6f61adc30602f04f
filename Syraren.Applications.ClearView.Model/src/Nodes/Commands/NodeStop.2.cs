/*
 * Wraps a motion stop request as a node command whose availability follows the node's access
 * level. The constructor subscribes to the access-level object's AccessLevelChanged event, and
 * each change is re-announced as CanExecuteChanged so bound controls re-query CanExecute.
 * CanExecute requires an access level of at least AssemblyMode. Execute hands a stop type to the
 * simple-motion object's StopRequest and then raises Executed. Dispose detaches the access-level
 * handler once, and after it CanExecute is false and Execute does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class NodeStop : INodeCommand<NodeStopTypeEnum>
    {
        /// <summary>
        /// Names Ramp as the default stop type; the parameterless Execute requests Ramp by writing
        /// the enum value directly.
        /// </summary>
        private const NodeStopTypeEnum	 STOP_TYPE_DEFAULT	= NodeStopTypeEnum.Ramp;

        private readonly AccessLevel.INodeAccessLevel				    m_accessLevel;
        private readonly Commands.SimpleMotions.ISimpleMotion		    m_simpleMotion;
    
        private readonly WeakEvent<EventArgs>						    m_canExecuteChanged			= new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						    m_executed					= new WeakEvent<EventArgs>();

        private bool                                                    m_disposed;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        internal NodeStop(AccessLevel.INodeAccessLevel	accessLevel,
                          ISimpleMotion                simpleMotion)
        {
            m_accessLevel						= accessLevel;
            m_simpleMotion                      = simpleMotion;

            // The method group is passed here and again in Dispose, and both produce delegates
            // with the same target and method, so RemoveHandler can match the one added.
            m_accessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
        }

        //------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------
        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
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
            // Both conditions must hold: a node whose access level is below AssemblyMode gives
            // false even before disposal.
            return !m_disposed
                && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.AssemblyMode;
        }

        public bool	CanExecute(NodeStopTypeEnum	stopType)
        {
            // The requested stop type plays no part in availability.
            return CanExecute();
        }

        public void Dispose()
        {
            // Guards against a second Dispose removing the handler again.
            if (m_disposed)
                return;
            m_disposed = true;
            m_accessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
        }

        public void Execute()
        {
            // Only disposal blocks the request here; the access-level test lives in CanExecute
            // alone, so callers should consult it first.
            if (m_disposed)
                return;
            m_simpleMotion.StopRequest(NodeStopTypeEnum.Ramp);
            OnExecuted();
        }

        public void Execute(NodeStopTypeEnum	stopType)
        {
            if (m_disposed)
                return;
            // The caller's stop type is passed through unchanged, and Executed is raised once
            // StopRequest returns, without waiting on any motion state.
            m_simpleMotion.StopRequest(stopType);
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

        //============================================================================
        //------------------------------------------------------------------------
        // Event Listeners
        //------------------------------------------------------------------------

        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            // Turns every access-level change into a CanExecuteChanged notification, whatever the
            // new level is.
            OnCanExecuteChanged();
        }
    }
}
