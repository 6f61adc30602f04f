/*
 * Decides whether one EtherCAT parameter may be written, from the node's current access level, the
 * parameter's writeable flags and the value of the m_esmState parameter. The access level the
 * parameter needs is fixed once in the constructor. The answer is recomputed whenever the node
 * access level or m_esmState changes, and WriteAccessChanged fires only when it flips.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.WriteAccess
{
    internal class EcWriteAccessProvider : IWriteAccessProvider
    {
        #region Fields
        private readonly cliNodeAccessLevel m_paramAccessLevel;
        private readonly INodeAccessLevel m_accessLevel;
        private readonly cliIEtherCatParameter m_parameter;
        private readonly IParameter<uint> m_esmState;
        private bool m_writeAccess;
        #endregion

        #region Events
        #region Implementation of IWriteAccessProvider

        /// <inheritdoc cref="IWriteAccessProvider.WriteAccessChanged"/>
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor's first
        /// WriteAccess_Changed call can raise it.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// An explicit accessLevel overrides the level derived from the parameter's flags.
        /// </summary>
        internal EcWriteAccessProvider(INodeAccessLevel nodeAccessLevel, cliIEtherCatParameter parameter, IParameter<uint> esmState, cliNodeAccessLevel? accessLevel = null)
        {
            m_accessLevel = nodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(WriteAccess_Changed);
            m_parameter = parameter;
            if (accessLevel != null)
            {
                m_paramAccessLevel = accessLevel.Value;
            }
            else // Apply the cli default logic
            {
                // A parameter not writeable in PreOp gets CLI_NONE, which WriteAccess_Changed
                // always rejects; one also writeable in Op whose index is none of the four listed
                // needs CLI_USER, and the rest need CLI_FULL.
                if (!m_parameter.IsWriteablePreOp)
                {
                    m_paramAccessLevel = cliNodeAccessLevel.READ_ONLY;
                }
                else
                {
                    if (m_parameter.IsWriteableOp &&
                        m_parameter.Index != 0x6040 &&
                        m_parameter.Index != 0x6071 &&
                        m_parameter.Index != 0x607A &&
                        m_parameter.Index != 0x60FF)
                    {
                        m_paramAccessLevel = cliNodeAccessLevel.READ_ONLY;
                    }
                    else
                    {
                        m_paramAccessLevel = cliNodeAccessLevel.FULL;
                    }
                }
            }

            m_esmState = esmState;
            m_esmState?.ValueChanged.AddHandler(WriteAccess_Changed);
            // Computes the first answer; m_writeAccess starts false, so an event is raised here
            // only if access is granted.
            WriteAccess_Changed(this, EventArgs.Empty);
        }

        ~EcWriteAccessProvider()
        {
            m_accessLevel.AccessLevelChanged.RemoveHandler(WriteAccess_Changed);
            m_esmState?.ValueChanged.RemoveHandler(WriteAccess_Changed);
            m_writeAccessChanged.Dispose();
        }
        #endregion

        #region Implementation of IWriteAccessProvider

        /// <inheritdoc cref="IWriteAccessProvider.WriteAccess"/>
        public bool WriteAccess
        {
            get => m_writeAccess;
            private set
            {
                // Equal values return early so listeners hear only real changes.
                if (value == m_writeAccess) { return; }
                m_writeAccess = value;
                m_writeAccessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event Handler
        private void WriteAccess_Changed(object sender, EventArgs e)
        {
            var curAccessLevel = m_accessLevel.Current;
            // Access levels compare by enum value, and a null m_esmState always denies. Besides
            // IsWriteable, values 0 and 1 need no phase flag, while 2, 4 and 8 need
            // IsWriteablePreOp, IsWriteableSafeOp or IsWriteableOp respectively; with value 4 and
            // IsWriteableSafeOp false the result is false, as for any other value.
            WriteAccess = m_paramAccessLevel != cliNodeAccessLevel.READ_ONLY && 
                          curAccessLevel >= m_paramAccessLevel &&
                          m_parameter.IsWriteable &&
                          m_esmState != null && (
                              m_esmState.Value == (uint)EsmState.Init ||
                              m_esmState.Value == (uint)EsmState.Unknown ||
                              (m_parameter.IsWriteablePreOp && m_esmState.Value == (uint)EsmState.PreOp) ||
                              (m_parameter.IsWriteableSafeOp && m_esmState.Value == (uint)EsmState.SafeOp) ||
                              (m_parameter.IsWriteableOp && m_esmState.Value == (uint)EsmState.Op)
                          );
        }
        #endregion
    }
}
