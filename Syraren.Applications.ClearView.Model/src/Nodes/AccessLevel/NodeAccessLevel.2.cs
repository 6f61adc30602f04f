/*
 * Tracks a node's application and diagnostic access levels as last read from the node, and exposes
 * whichever one applies to the net the node is reached through. Refresh reads the node's access
 * info, caches it, and raises AccessLevelChanged only when the effective level changes; the
 * constructor calls it so the cache starts filled. A set request builds a two-part command, runs
 * it on the node's port and refreshes on success. Communication failures are logged and recorded
 * in the shared event collection as ExceptionEvents, never rethrown.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.AccessLevel
{
    using Syraren.Proprietary.CommandProtocol;

    internal class NodeAccessLevel : INodeAccessLevel
    {
        private readonly ILogger<NodeAccessLevel> m_logger = LoggerFactorySingleton.Instance.CreateLogger<NodeAccessLevel>();
        private readonly WeakEvent<EventArgs> m_accessLevelChanged = new WeakEvent<EventArgs>();

        private readonly cliINode m_node;
        private readonly NodeAddress m_address;
        private readonly IEventCollection m_events = EventCollection.Instance;

        /// <summary>
        /// Which net the node is reached through; it selects whether Current reports Application,
        /// Diagnostic or None.
        /// </summary>
        private cliNodeNetSource m_networkSource;
        
        internal NodeAccessLevel(cliINode node, NodeAddress address)
        {
            m_node = node;
            m_address = address;
            m_networkSource = cliNodeNetSource.None;
            Refresh();
        }

        #region INodeAccessLevel Implementation
        /// <inheritdoc/>
        public IWeakEvent<EventArgs> AccessLevelChanged => m_accessLevelChanged;

        /// <inheritdoc/>
        public cliNodeAccessLevel Application { get; private set; }

        /// <inheritdoc/>
        public cliNodeAccessLevel Diagnostic { get; private set; }

        /// <inheritdoc/>
        public cliNodeAccessLevel Current
        {
            // Reads only cached values and never queries the node, so it is only as fresh as the
            // last Refresh.
            get
            {
                if (m_networkSource == cliNodeNetSource.Application)
                {
                    return Application;
                }
                if (m_networkSource == cliNodeNetSource.Diagnostic)
                {
                    return Diagnostic;
                }
                return cliNodeAccessLevel.None;
            }
        }
        #endregion

        internal SetAccessLevelCommand CreateCommand(cliNodeAccessLevel accessLevel)
        {
            AccessLevel applicationValue;
            AccessLevel diagnosticValue;

            // Maps one requested level to the pair sent in the command: None gives Leave for
            // application and Full for diagnostic, a level strictly between None and Diag gives
            // Leave and Diagnostic, and any other level, such as Diag or higher, gives Full and
            // Leave.
            if (accessLevel == cliNodeAccessLevel.None)
            {
                applicationValue = AccessLevel.Leave;
                diagnosticValue = AccessLevel.Full;
            }
            else if (accessLevel > cliNodeAccessLevel.None && accessLevel < cliNodeAccessLevel.Diag)
            {
                applicationValue = AccessLevel.Leave;
                diagnosticValue = AccessLevel.Diagnostic;
            }
            else
            {
                applicationValue = AccessLevel.Full;
                diagnosticValue = AccessLevel.Leave;
            }

            return new SetAccessLevelCommand(applicationValue, diagnosticValue);
        }

        #region Event Invokers
        /// <inheritdoc/>
        public void RequestSetDiagnosticAccessLevel(cliNodeAccessLevel accessLevel)
        {
            // Requests are dropped with a warning while the node is on the application net; with a
            // source of None or Diagnostic the command is still sent.
            if (m_networkSource == cliNodeNetSource.Application)
            {
                m_logger.LogWarning($"{nameof(NodeAccessLevel)}: Ignored trying to set the access level to {accessLevel} from the application net.");
                return;
            }

            var command = CreateCommand(accessLevel);
            // Run as a command to use adaptive link to force the timeout. .SetAccessLevel(...) and .RequestAccessLevel(...) just use the default SFND timeout.
            System.Collections.Generic.List<byte> response;
            try
            {
                // The node's address is narrowed to a byte to target the command; a cnException
                // here ends the request without a Refresh.
                response = m_node.Port.RunCommand(command.CreateCommand((byte)m_address.Node));
            }
            catch (cnException e)
            {
                m_logger.LogWarning($"{nameof(NodeAccessLevel)}: Failed to run command. {e}");
                m_events.Add(new ExceptionEvent(e, m_address));
                return;
            }
            // On success the cache is refreshed, which can raise AccessLevelChanged; a failed
            // response only logs and leaves the cache as it was.
            command.GetResponse(response).Match(
                c => { Refresh(); },
                e => { m_logger.LogWarning($"{nameof(NodeAccessLevel)}: Failed to set the diagnostic access level to the given value {accessLevel}."); }
            );
        }
        #endregion

        protected virtual void OnAccessLevelChanged()
        {
            m_accessLevelChanged.Invoke(this, EventArgs.Empty);
        }
        
        /// <inheritdoc/>
        public void Refresh()
        {
            // Captured before reading so the test compares effective levels; a change in the level
            // for the inactive net alone raises no event.
            var oldValue = Current;

            try
            {
                var accessInfo = m_node.GetNodeAccessInfo();
                m_networkSource = (cliNodeNetSource) accessInfo.NetSource;
                Application = (cliNodeAccessLevel) accessInfo.AppAccess;
                Diagnostic = (cliNodeAccessLevel)accessInfo.DiagAccess;
            }
            catch (cnException e)
            {
                m_logger.LogWarning(e.ToString());
                m_events.Add(new ExceptionEvent(e, m_address));
                // On failure everything falls back to None, so Current becomes None and the event
                // fires if it was anything else before.
                m_networkSource = cliNodeNetSource.None;
                Application = cliNodeAccessLevel.None;
                Diagnostic = cliNodeAccessLevel.None;
            }

            var newValue = Current;
            if (oldValue != newValue)
            {
                OnAccessLevelChanged();
            }
        }
    }
}
