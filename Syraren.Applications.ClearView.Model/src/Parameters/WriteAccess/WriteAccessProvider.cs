/*
 * Grants write access when the parameter's required level is not READ_ONLY and the node's current
 * access level is at least that level. It recomputes on every node access level change and raises
 * WriteAccessChanged only when the result flips.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.WriteAccess
{
    internal class WriteAccessProvider : IWriteAccessProvider
    {
        private readonly cliNodeAccessLevel m_paramAccessLevel;
        private bool m_writeAccess;
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        private readonly INodeAccessLevel m_nodeAccessLevel;

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        internal WriteAccessProvider(INodeAccessLevel nodeAccessLevel, cliNodeAccessLevel paramAccessLevel)
        {
            m_paramAccessLevel = paramAccessLevel;
            m_nodeAccessLevel = nodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(NodeAccessLevelChanged);
            // Evaluates once at construction so WriteAccess is correct before any level change
            // arrives.
            NodeAccessLevelChanged(this, EventArgs.Empty);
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
                m_writeAccessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void NodeAccessLevelChanged(object sender, EventArgs e)
        {
            cliNodeAccessLevel accessLevel = m_nodeAccessLevel.Current;
            // Compares the enum values numerically; a READ_ONLY requirement denies writes at every
            // node level.
            WriteAccess =   (m_paramAccessLevel != cliNodeAccessLevel.READ_ONLY) && 
                            ((int)accessLevel >= (int)m_paramAccessLevel);
        }
    }
}
