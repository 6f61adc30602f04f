/*
 * Grants write access to a parameter whenever the node's current access level reaches the level
 * the parameter needs, recomputing on each access level change and raising WriteAccessChanged only
 * when the answer flips.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.WriteAccess
{
    internal class ScWriteAccessProvider : IWriteAccessProvider
    {
        #region Fields
        private readonly cliNodeAccessLevel m_paramAccessLevel;
        private readonly INodeAccessLevel m_accessLevel;
        private bool m_writeAccess;
        #endregion

        #region Events
        #region Implementation of IWriteAccessProvider

        /// <inheritdoc cref="IWriteAccessProvider.WriteAccessChanged"/>
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor's first
        /// Node_AccessLevelChanged call.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        #endregion


        #endregion

        #region Constructors
        internal ScWriteAccessProvider(INodeAccessLevel nodeAccessLevel, cliNodeAccessLevel paramAccessLevel)
        {
            m_paramAccessLevel = paramAccessLevel;
            m_accessLevel = nodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            // Sets the starting answer; m_writeAccess starts false, so an event fires here only if
            // access is granted.
            Node_AccessLevelChanged(this, EventArgs.Empty);
        }

        ~ScWriteAccessProvider()
        {
            m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
            m_writeAccessChanged.Dispose();
        }

        #endregion

        #region Implementation of IWriteAccessProvider

        /// <inheritdoc cref="IWriteAccessProvider.WriteAccess" />
        public bool WriteAccess
        {
            get => m_writeAccess;
            private set
            {
                // Equal values return early so listeners hear only real changes.
                if (value == m_writeAccess) { return;}
                m_writeAccess = value;
                m_writeAccessChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event Handler

        private void Node_AccessLevelChanged(object sender, EventArgs e)
        {
            var curAccessLevel = m_accessLevel.Current;
            // Compares enum values, so a required CLI_USER is met by CLI_USER or any greater
            // level, while a CLI_NONE requirement denies every level.
            WriteAccess = m_paramAccessLevel != cliNodeAccessLevel.READ_ONLY && curAccessLevel >= m_paramAccessLevel;
        }

        #endregion
    }
}
