/*
 * Gates and runs a command that makes a drive's measured position read zero. The constructor reads
 * the mode field, the measured position and the motor type, and listens for mode and access-level
 * changes so it can raise CanExecuteChanged. The motor type yields two flags, and either one lifts
 * the requirement that the mode be Disabled. Execute checks availability again, offsets the
 * position by the negated reading and then raises Executed.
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
    internal class ZeroPosition : INodeCommand, IDisposable
    {
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed          = new WeakEvent<EventArgs>();

        private readonly bool                               m_isEtherDrive;
        private readonly bool                               m_isIpDrive;
        private readonly INodeAccessLevel                   m_accessLevel;
        private readonly ISimpleMotion                      m_simpleMotion;
        private readonly IParamField                        m_opMode;
        private readonly IParameter<int>                    m_posnMeasured;
        
        private bool m_disposed;

        public ZeroPosition(IParameterTable paramTable, ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
        {
            m_simpleMotion = simpleMotion;
            m_accessLevel  = accessLevel;
            if (paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.ConfigApp, "Mode", out m_opMode))
            {
                m_opMode.ValueChanged.AddHandler(Node_AccessLevelChanged);
            }
            paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.PositionMeas, out m_posnMeasured);
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            if (paramTable.TryGetParam(sFndCLIWrapper.ParameterKeys.DEV_ID, out IParameter<double> motorTypeParam))
            {
                var motorType = (uint)motorTypeParam.Value;
                m_isEtherDrive = (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_EC || (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE;
                // Both flags come from the bits above the low eight. A type of 0x1203 gives 0x12
                // and sets only m_isIpDrive, while 0x0F or 0x10 set only m_isEtherDrive.
                m_isIpDrive = (motorType >> 8) == (uint)sFndCLIWrapper.cliNodeIds.NODEID_IP;
            }
            else
            {
                m_isEtherDrive = m_isIpDrive = false;
            }
        }

        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <summary>
        /// Executing is never raised; reading this property throws NotSupportedException.
        /// </summary>
        public IWeakEvent<EventArgs> Executing => throw new NotSupportedException();

        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <summary>
        /// The attribute tells the compiler that m_posnMeasured is non-null whenever this returns
        /// true, which lets Execute read its value without a null check.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(m_posnMeasured))]
        public bool CanExecute() =>
            !m_disposed && m_posnMeasured != null 
                        && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE &&
            (m_opMode != null || m_isEtherDrive || m_isIpDrive) &&
            (m_opMode?.Value == (int)sFndCLIWrapper.cliMotorModes.Disabled || m_isEtherDrive || m_isIpDrive);

        public void Execute()
        {
            // A refusal is reported through the helper and leaves the position untouched.
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError($"{nameof(ZeroPosition)} command cannot execute.");
                return;
            }

            // The current reading is negated and added, so a reading of 1500 receives -1500 and
            // ends at zero; the int reading widens to the double parameter.
            m_simpleMotion.AddToPosition(-m_posnMeasured.Value);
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

        /// <summary>
        /// The m_disposed guard makes repeated calls do nothing; once it is set, CanExecute stays
        /// false.
        /// </summary>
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
