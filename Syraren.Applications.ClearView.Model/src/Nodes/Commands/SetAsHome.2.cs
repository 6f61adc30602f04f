/*
 * Shifts the position through the simple-motion object by the negation of the measured value, so
 * the current point reads as zero. The FeedbackActual parameter is looked up once at construction,
 * and without it CanExecute is false and Execute does nothing. Access-level changes are relayed as
 * CanExecuteChanged through a handler method that Dispose detaches, while availability itself
 * checks only disposal and the parameter.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    //Command to zero the measured position.
    internal class SetAsHome : INodeCommand
    {
        private readonly ISimpleMotion                                      m_simpleMotion;
        /// <summary>
        /// Null when the collection had no FeedbackActual parameter; because the field is readonly,
        /// that outcome is fixed for each instance.
        /// </summary>
        private readonly IParameter<int>                                    m_posnMeasured;
        private readonly INodeAccessLevel                                   m_nodeAccessLevel;

        private readonly WeakEvent<EventArgs>						        m_canExecuteChanged			    = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs>						        m_executed					    = new WeakEvent<EventArgs>();

        private bool                                                        m_disposed;

        //------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------
        public SetAsHome(IParamCollection paramCollection,
                         ISimpleMotion simpleMotion,
                         INodeAccessLevel    accessLevel)
        {
            m_simpleMotion                  = simpleMotion;
            m_nodeAccessLevel               = accessLevel;

            // The lookup's result is ignored; a miss leaves m_posnMeasured null, which both
            // CanExecute and Execute test.
            paramCollection.TryGetParam(ParameterKeys.FeedbackActual, out m_posnMeasured);

            // A method group is used in both AddHandler and RemoveHandler; the two delegates
            // compare equal, so the removal in Dispose matches.
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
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
            // The access level is not part of this test, so relayed access-level changes prompt
            // listeners to re-query a result that depends only on disposal and the parameter.
            return !m_disposed
                   && m_posnMeasured != null;
        }

        public void Dispose()
        {
            m_disposed = true;
            m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
        }

        public void Execute()
        {
            // Tests the same conditions as CanExecute, written inline; a blocked call raises no
            // Executed.
            if (m_disposed || m_posnMeasured == null)
                return;

            // Value is read once here. For example, a measured value of 2500 passes -2500, which
            // brings the reading to 0; an int.MinValue reading negates to itself in an unchecked
            // context.
            m_simpleMotion.AddToPosition(-m_posnMeasured.Value);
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

        //------------------------------------------------------------------------
        // Event Listeners
        //------------------------------------------------------------------------
        private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
        {
            // Relays each access-level change regardless of the new level.
            OnCanExecuteChanged();
        }
    }
}
