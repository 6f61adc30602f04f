/*
 * Starts a velocity jog on a node. Execute checks that the node is ready, not homing and at Msp
 * access or above. It then temporarily replaces the acceleration limit with the jog acceleration
 * while it asks ISimpleMotion for a velocity move at the jog velocity times a multiplier.
 * CanExecuteChanged is a WeakEventWrapper that is given a callback taking hasHandlers, and the
 * command subscribes to its five source events through that callback. The parameters are supplied
 * once and read on each call, so checks always see current values.
 */
using System;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// This command handles executing a velocity move from the JogVelocity parameter.
    /// </summary>
    public class JogStart : INodeCommand<int>
    {
        // Private Members
        #region Members

        private readonly WeakEventWrapper<EventArgs> m_canExecuteChanged;

        #endregion // Members
        #region Constants

        /// <summary>
        /// The default JogMultiplier, used by Execute with no arguments.
        /// </summary>
        private const int JOG_MULTIPLIER_DEFAULT = 1;

        #endregion // Private Constants

        #region References

        // Members
        private readonly IParameter<double> m_accelerationLimit;
        /// <summary>
        /// The current level must be Msp or above for the jog to start. Its changes are subscribed
        /// through CanExecuteChangedHandlers_Changed.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Any non-zero value counts as ready in CanExecute.
        /// </summary>
        private readonly IParamField m_ready;
        /// <summary>
        /// Blocks the jog only when its value is exactly 1. Any other value lets it run.
        /// </summary>
        private readonly IParamField m_homingActive;
        private readonly IParamField m_moveBufAvailable;
        /// <summary>
        /// Swapped in as the acceleration limit while the move request is issued.
        /// </summary>
        private readonly IParameter<double> m_jogAcceleration;
        /// <summary>
        /// The base jog speed, multiplied by the jogMultiplier argument on each Execute.
        /// </summary>
        private readonly IParameter<double> m_jogVelocity;
        private readonly IParameter<double> m_velocityCmd;
        private readonly ISimpleMotion m_simpleMotion;

        // Disposing Members

        /// <summary>
        /// Used to skip Dispose logic after first call.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// May be null, because Execute writes it through a null-conditional call.
        /// </summary>
        private readonly IParameter<uint> m_simOpMode;

        #endregion // References

        // Public Members
        #region Events

        public IWeakEvent<EventArgs> Executing { get; } = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs when some aspect of the command's ability to execute changes. 
        /// </summary>
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <summary>
        /// Called by the wrapper and by Dispose, which passes false. True attaches
        /// Invoke_OnCanExecuteChanged to the access level and four parameter value events, and
        /// false detaches the same five. The two lists must stay in step, or a subscription will
        /// outlive the command.
        /// </summary>
        private void CanExecuteChangedHandlers_Changed(bool hasHandlers)
        {
            if (hasHandlers)
            {
                m_accessLevel.AccessLevelChanged.AddHandler(Invoke_OnCanExecuteChanged);
                m_ready.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
                m_homingActive.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
                m_moveBufAvailable.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
                m_velocityCmd.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
            }
            else
            {
                m_accessLevel.AccessLevelChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
                m_ready.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
                m_homingActive.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
                m_moveBufAvailable.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
                m_velocityCmd.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
            }
        }

        /// <summary>
        /// A plain WeakEvent, unlike CanExecuteChanged, so it holds no source subscriptions.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

        /// <summary>
        /// Occurs after the command executes.
        /// </summary>
        public IWeakEvent<EventArgs> Executed => m_executed;

        #endregion // Events
        // Interface
        #region Constructors
        
        /// <summary>
        /// Constructs a new JogStart comand.
        /// </summary>
        /// <param name="accessLevel">Class to get the node's access level.</param>
        /// <param name="simpleMotion">Class with a velocity move function.</param>
        internal JogStart(INodeAccessLevel           accessLevel, 
                          ISimpleMotion              simpleMotion, 
                          IParamField                ready, 
                          IParamField                homingActive, 
                          IParamField                moveBufAvailable,
                          IParameter<double>         accelerationLimit,
                          IParameter<double>         jogAcceleration,
                          IParameter<double>         jogVelocity,
                          IParameter<double>         velocityCmd,
                          IParameter<uint>           simOpMode)
        {
            // The constructor only stores references and subscribes to no source events directly.
            m_accessLevel      = accessLevel;
            m_simpleMotion     = simpleMotion;
            m_ready            = ready; 
            m_homingActive     = homingActive;
            m_moveBufAvailable = moveBufAvailable;
            m_accelerationLimit = accelerationLimit;
            m_jogAcceleration  = jogAcceleration;
            m_jogVelocity      = jogVelocity;
            m_simOpMode        = simOpMode;
            m_velocityCmd      = velocityCmd;

            // Created last, after every field it may subscribe through has been assigned.
            m_canExecuteChanged = new WeakEventWrapper<EventArgs>(CanExecuteChangedHandlers_Changed);
        }

        #endregion // Constructors

        #region Functions

        /// <summary>
        /// Returns whether the command can execute.
        /// </summary>
        /// <returns>Whether the command can execute.</returns>
        public bool CanExecute()
        {
            // Any multiplier gives the same answer, so 1 is passed.
            return CanExecute(1); // Parameter does nothing
        }

        /// <summary>
        /// Determines whether this <see cref="T:System.Windows.Input.ICommand"/> can execute in its current state.
        /// </summary>
        /// <param name="jogMultiplier">
        /// Data used by the command. 
        /// If the command does not require data to be passed, this object can be set to null.
        /// </param>
        /// <returns>true if this command can be executed; otherwise, false.
        /// NOTE: The jogMultiplier doesn't affect whether or not the command can be executed.
        /// </returns>
        public bool CanExecute(int jogMultiplier)
        {
            // Example: ready 1, homing 0 and level Msp give true. Ready 0 or homing 1 gives false
            // at any level, and a disposed command always gives false.
            return !m_disposed 
                   && m_ready.Value != 0u 
                   && m_homingActive.Value != 1u
                   && m_accessLevel.Current >= cliNodeAccessLevel.TUNE;
        }
        
        /// <summary>
        /// Starts a jog with the default multiplier.
        /// </summary>
        public void Execute()
        {
            // JOG_MULTIPLIER_DEFAULT is 1, so the move runs at exactly the jog velocity.
            Execute(JOG_MULTIPLIER_DEFAULT);
        }

        /// <summary>
        /// Execute sets AccelerationLimit to JogAcceleration and then calls simpleMotion.VelocityMoveRequest.
        /// </summary>
        /// <param name="jogMultiplier"></param>
        public void Execute(int jogMultiplier)
        {
            // Check whether the command can execute.
            if (!CanExecute(jogMultiplier))
            {
                // A refusal returns before any parameter is written, so the acceleration limit is
                // left untouched.
                HelperFunctions.RaiseCommandFailedError($"JogStart command with a multiplier of {jogMultiplier} cannot execute.");
                return;
            }

            // Written with 0 before the move when a sim-op-mode parameter was supplied, and
            // skipped when it is null.
            m_simOpMode?.ValueSetRequest(0u);

            // Set Velocity and Acceleration values to jog values
            double prevAccelLimit = m_accelerationLimit.Value;
            // The saved limit is restored right after the move request. The jog acceleration is
            // therefore in place only while VelocityMoveRequest is issued, and later writes see
            // the earlier limit again.
            m_accelerationLimit.ValueSetRequest(m_jogAcceleration.Value);
            // Example: a jog velocity of 50 with a multiplier of 3 requests 150. A multiplier of
            // -1 requests -50, and 0 requests a velocity of 0.
            m_simpleMotion.VelocityMoveRequest(m_jogVelocity.Value*jogMultiplier);
            // Restores the value that was read before the swap.
            m_accelerationLimit.ValueSetRequest(prevAccelLimit);

            // Raise the Executed event.
            OnExecuted();
        }
        
        #endregion // Functions
        
        // Events
        #region Notify On Property Changes

        /// <summary>
        /// Raise the CanExecuteChanged event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Reaches only the handlers attached to the wrapper.
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by all five source events. The arguments are ignored because CanExecute reads
        /// every value again.
        /// </summary>
        private void Invoke_OnCanExecuteChanged(object sender, EventArgs args)
        {
            OnCanExecuteChanged();
        }

        #endregion // Notify On Property Changes
        
        // Disposing Interface
        #region Disposing

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">Whether to dispose of any unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Second calls do nothing, so the source events are detached only once.
            if (!m_disposed)
            {
                if(disposing)
                {
                    // Remove handlers
                    CanExecuteChangedHandlers_Changed(false);

                    // Dispose of events
                    m_executed.Dispose();
                }

                // After this, CanExecute returns false and Execute reports a failure.
                m_disposed = true;
            }
        }
        
        /// <summary>
        /// Release resources when disposed of.
        /// </summary>
        public void Dispose()
        {
            // Called from Consumers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        #endregion // Disposing
    }
}
