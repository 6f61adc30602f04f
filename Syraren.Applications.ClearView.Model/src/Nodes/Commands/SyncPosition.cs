/*
 * Gates and runs a position-sync request on a drive. The constructor looks up the mode field, the
 * measured position and the motor type in the parameter table. It also subscribes to mode and
 * access-level changes so listeners to CanExecuteChanged can query CanExecute again. Execute
 * checks CanExecute once more, passes the request to the motion object and raises Executed.
 * Dispose removes both subscriptions and disposes the events, after which CanExecute returns
 * false.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.DisposableLocks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class SyncPosition : INodeCommand, IDisposable
    {
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed          = new WeakEvent<EventArgs>();

        private readonly bool                               m_isEtherDrive;
        private readonly INodeAccessLevel                   m_accessLevel;
        private readonly ISimpleMotion                      m_simpleMotion;
        private readonly IParamField                        m_opMode;
        private readonly IParameter<int>                    m_posnMeasured;

        private bool m_disposed;

        public SyncPosition(IParameterTable paramTable, ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_accessLevel  = accessLevel;
            // The mode field may be missing; m_opMode then stays null, and only the drive flag can
            // make the command available.
            if (paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigApp, "Mode", out m_opMode))
            {
                // A mode change uses the same handler as an access change, because either one can
                // flip CanExecute.
                m_opMode.ValueChanged.AddHandler(Node_AccessLevelChanged);
            }
            paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.PositionMeas, out m_posnMeasured);
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.DEV_ID, out IParameter<double> motorTypeParam))
            {
                var motorType = (uint)motorTypeParam.Value;
                // Only the bits above the low eight are compared. For example, 0x1005 shifts to
                // 0x10 and sets the flag; if the type parameter is missing, the flag keeps its
                // default of false.
                m_isEtherDrive = (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_EC || (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE || (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_IP;
            }
        }

        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        public IWeakEvent<EventArgs> Executing => throw new NotSupportedException();

        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <summary>
        /// Requires a measured-position parameter and at least Diagnostic access. Beyond that,
        /// either the mode field must read Disabled or the drive flag must be set, and when the
        /// flag is set the mode value does not matter.
        /// </summary>
        public bool CanExecute() =>
            !m_disposed && m_posnMeasured != null && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE &&
            (m_opMode != null || m_isEtherDrive) &&
            (m_opMode?.Value == (uint)sFndCLIWrapper.cliMotorModes.Disabled || m_isEtherDrive);

        public void Execute()
        {
            // The check is repeated because the command can be invoked after its state has
            // changed; a refusal is reported through the helper and nothing is sent.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError($"{nameof(SyncPosition)} command cannot execute.");
                return;
            }

            m_simpleMotion.SyncPosition();
            OnExecuted();
        }

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_opMode?.ValueChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
