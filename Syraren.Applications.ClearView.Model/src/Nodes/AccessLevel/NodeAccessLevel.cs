/*
 * Tracks a node's access level as seen from the network the node is reached through, and asks the
 * node to change it. Refresh reads the network source and the application and diagnostic levels
 * from the node, and Current picks one of those levels by the source.
 * RequestSetDiagnosticAccessLevel sends a command over the node's port and then calls Refresh, so
 * the stored levels always come from the node. AccessLevelChanged fires only when Current differs
 * after a refresh.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Proprietary.CommandProtocol;
using Syraren.Utilities.DisposableLocks;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using CommandAccessLevel = Syraren.Proprietary.CommandProtocol.AccessLevel;

namespace Syraren.Applications.ClearView.Model.Nodes.AccessLevel
{
    internal class NodeAccessLevel : INodeAccessLevel
    {
        private readonly WeakEvent<EventArgs> m_accessLevelChanged = new WeakEvent<EventArgs>();

        private readonly cliINode m_node;
        private readonly NodeAddress m_address;

        /// <summary>
        /// Starts as NET_SOURCE_NONE, so Current reports ACCESS_NONE until a read succeeds.
        /// </summary>
        private cliNodeNetSource m_networkSource;

        internal NodeAccessLevel(cliINode node, NodeAddress address)
        {
            m_node = node;
            m_address = address;
            m_networkSource = cliNodeNetSource.UNKNOWN_NET;

            // This first read runs before any handler can subscribe, so a change it detects
            // reaches no listener.
            Refresh();
        }

        ~NodeAccessLevel()
        {
            m_accessLevelChanged.Dispose();
        }

        public IWeakEvent<EventArgs> AccessLevelChanged => m_accessLevelChanged;

        public cliNodeAccessLevel Application { get; private set; }

        public cliNodeAccessLevel Diagnostic { get; private set; }

        public cliNodeAccessLevel Current
        {
            get
            {
                switch (m_networkSource)
                {
                    case cliNodeNetSource.APP_NET:
                        return Application;
                    case cliNodeNetSource.DIAG_NET:
                        return Diagnostic;
                    default:
                        return cliNodeAccessLevel.READ_ONLY;
                }
            }
        }

        internal static SetAccessLevelCommand CreateCommand(cliNodeAccessLevel accessLevel)
        {
            CommandAccessLevel app;
            CommandAccessLevel diag;

            // Every requested level becomes an application and diagnostic pair; any level other
            // than READ_ONLY and FULL falls into the last branch.
            if (accessLevel == cliNodeAccessLevel.READ_ONLY)
            {
                app = CommandAccessLevel.TUNE;
                diag = CommandAccessLevel.READ_ONLY;
            }
            else if (accessLevel == cliNodeAccessLevel.FULL)
            {
                app = CommandAccessLevel.TUNE;
                diag = CommandAccessLevel.FULL;
            }
            else
            {
                app = CommandAccessLevel.TUNE;
                diag = (CommandAccessLevel)accessLevel;
            }

            return new SetAccessLevelCommand(app, diag);
        }

        public void RequestSetDiagnosticAccessLevel(cliNodeAccessLevel accessLevel)
        {
            // Requests are refused while the node is reached over the application network; the
            // attempt is only logged.
            if (m_networkSource == cliNodeNetSource.APP_NET)
            {
                TekLogger.LogWarn($"{nameof(NodeAccessLevel)}: Ignored trying to set the access level to {accessLevel} from the application net.");
                return;
            }

            var command = CreateCommand(accessLevel);

            List<byte> resp;
            try
            {
                // The node number is narrowed to a byte for the command. A communication failure
                // is logged and skips the refresh.
                resp = m_node.Port.RunCommand(command.CreateCommand((byte)m_address.Node));
            }
            catch (cnException ex)
            {
                MessageWindowLogger.LogMessage(ex, m_address);
                return;
            }

            var result = command.GetResponse(resp);

            // A successful response triggers a fresh read; an error response is only logged and
            // leaves the cached levels as they were.
            result.Match(
                response => Refresh(),
                error => TekLogger.LogWarn($"{nameof(NodeAccessLevel)}: Failed to set the diagnostic access level to the given value {accessLevel}."));
        }

        protected virtual void OnAccessLevelChanged()
        {
            m_accessLevelChanged.Invoke(this, EventArgs.Empty);
        }

        public void Refresh()
        {
            // The effective level is captured before the read so the event fires only on a change.
            // For example, a diagnostic change while the source is the application net leaves
            // Current unchanged and raises nothing.
            cliNodeAccessLevel oldAccessLevel = Current;

            try
            {
                var accessInfo = m_node.GetNodeAccessInfo();
                m_networkSource = (cliNodeNetSource)accessInfo.NetSource;
                Application     = (cliNodeAccessLevel)accessInfo.AppAccess;
                Diagnostic      = (cliNodeAccessLevel)accessInfo.DiagAccess;
            }
            catch (cnException ex)
            {
                // A failed read clears all three values, so Current drops to ACCESS_NONE and the
                // event fires if it held any other level before.
                MessageWindowLogger.LogMessage(ex, m_address);
                m_networkSource = cliNodeNetSource.UNKNOWN_NET;
                Application     = cliNodeAccessLevel.READ_ONLY;
                Diagnostic = cliNodeAccessLevel.READ_ONLY; 
            }

            cliNodeAccessLevel nowAccessLevel = Current;
            if (oldAccessLevel != nowAccessLevel)
            {
                OnAccessLevelChanged();
            }
        }
    }
}
