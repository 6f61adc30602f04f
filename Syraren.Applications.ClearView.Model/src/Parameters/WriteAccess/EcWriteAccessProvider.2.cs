/*
 * Decides whether an EtherCAT parameter may be written. It combines the node's current access
 * level, the level the parameter requires, the parameter's writeability flags and the state value
 * read from esmState. The answer is recomputed whenever the node access level or esmState changes,
 * and WriteAccessChanged is raised only when the answer flips.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters.WriteAccess
{
    internal class EcWriteAccessProvider : IWriteAccessProvider
    {
        private readonly cliNodeAccessLevel m_paramAccessLevel;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly cliIEtherCatParameter m_parameter;
        private readonly IParameter<uint> m_esmState;
        private bool m_writeAccess;
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        internal EcWriteAccessProvider(INodeAccessLevel nodeAccessLevel, cliIEtherCatParameter parameter, IParameter<uint> esmState, cliNodeAccessLevel? accessLevel = null)
        {
            m_nodeAccessLevel = nodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(UpdateWriteAccess);
            m_parameter = parameter;
            // An explicit access level overrides the derivation below. Otherwise a parameter not
            // writeable in PreOp gets None and is never writeable. One writeable in Op and not at
            // one of the listed indices needs PartsAssembler, and everything else needs
            // BACiSecurity.
            if (accessLevel != null)
            {
                m_paramAccessLevel = accessLevel.Value;
            }
            else
            {
                if (!m_parameter.IsWriteablePreOp)
                {
                    m_paramAccessLevel = cliNodeAccessLevel.None;
                }
                else if (   m_parameter.IsWriteableOp && 
                            m_parameter.Index != 0x6040 && 
                            m_parameter.Index != 0x6071 && 
                            m_parameter.Index != 0x607a && 
                            m_parameter.Index != 0x60ff)
                {
                    m_paramAccessLevel = cliNodeAccessLevel.PartsAssembler;
                }
                else
                {
                    m_paramAccessLevel = cliNodeAccessLevel.BACiSecurity;
                }
            }
            m_esmState = esmState;
            m_esmState?.ValueChanged.AddHandler(UpdateWriteAccess);

            // Computes the starting value; m_writeAccess begins false, so the event fires here
            // only if access starts out granted.
            UpdateWriteAccess(this, EventArgs.Empty);
        }

        public bool WriteAccess
        {
            get => m_writeAccess;
            private set
            {
                if (value == m_writeAccess)
                {
                    return;
                }
                m_writeAccess = value;
                // Raised only on a real change, because equal values return early above.
                m_writeAccessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateWriteAccess(object sender, EventArgs e)
        {
            cliNodeAccessLevel accessLevel = m_nodeAccessLevel.Current;
            // Example: with esmState 4 the parameter is writeable only if IsWriteableSafeOp is
            // set, while with 0 or 1 the per-state flags are not consulted. A null esmState always
            // gives false. The level check relies on the numeric order of cliNodeAccessLevel.
            WriteAccess =   (m_paramAccessLevel != cliNodeAccessLevel.None) && 
                            ((int)accessLevel >= (int)m_paramAccessLevel) &&
                            m_parameter.IsWriteable &&
                            m_esmState != null &&
                            (
                                m_esmState.Value == 1u ||
                                m_esmState.Value == 0u ||
                                (m_parameter.IsWriteablePreOp && m_esmState.Value == 2u) ||
                                (m_parameter.IsWriteableSafeOp && m_esmState.Value == 4u) ||
                                (m_parameter.IsWriteableOp && m_esmState.Value == 8u)
                            );
        }
    }
}
