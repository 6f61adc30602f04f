/*
 * Tracks which of a node's parameters are mapped into its receive PDOs and flags them as streaming
 * while the connection allows it. It listens to the master-connected field and to the optional
 * state parameter, and works out the streaming flag again whenever either one changes. When that
 * flag flips, it unflags every parameter it flagged before; if streaming is now on, it walks the
 * 0x1C12 assignments, their mapping objects and each mapped entry to flag the current set. Dispose
 * removes both handlers and unflags everything.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    internal class PdoHandler : IDisposable
    {
        private const uint RPDO_ASSIGNMENT_INDEX = 0x1C12;

        private readonly IEcNode m_node;
        private bool m_disposed;
        private bool m_isStreaming;

        private readonly IParameter<uint> m_esmState;
        private readonly IParamField m_masterConnected;
        private readonly IParameterBase m_assignmentsSize;
        /// <summary>
        /// The parameters currently flagged, kept so they can be unflagged on the next change or on
        /// Dispose.
        /// </summary>
        private readonly IList<IEcParameterBase> m_streamingParams;

        internal PdoHandler(IEcNode node)
        {
            // Throws ArgumentNullException when the master-connected field or 0x1C12:0 is missing.
            // The state parameter is optional: when it is absent, m_esmState is null, each ?.Value
            // comparison sets null against 8 or 4 and so is false, and streaming stays off.
            m_node = node ?? throw new ArgumentNullException(nameof(node));
            if (!m_node.TryGetField(ParameterKeys.TestPointIo1, "EC Master Connected", out var masterconn) ||
                !m_node.TryGetParamBase(RPDO_ASSIGNMENT_INDEX, 0, out IParameterBase assignmentsSize))
            {
                throw new ArgumentNullException(nameof(node), "EC Master Connected or 1C12:0 (RxPDO Assignment) not found.");
            }

            m_node.TryGetParam(ParameterKeys.EsmState, out m_esmState);
            m_esmState?.ValueChanged.AddHandler(Connection_ValueChanged);

            m_masterConnected = masterconn;
            m_masterConnected.ValueChanged.AddHandler(Connection_ValueChanged);
            m_assignmentsSize = assignmentsSize;

            m_streamingParams = new List<IEcParameterBase>();

            // Set through the property so that the mapping walk runs at once when the first result
            // is true; a false result matches the default and does nothing.
            IsStreaming = IsMasterConnected && (m_esmState?.Value == (uint)EsmState.Op || m_esmState?.Value == (uint)EsmState.SafeOp);
        }

        private bool IsMasterConnected => m_masterConnected.Value == 1;

        private bool IsStreaming
        {
            get => m_isStreaming;
            set
            {
                // The list is rebuilt only when the flag actually changes, so repeated events with
                // the same outcome cost nothing.
                if (m_isStreaming != value)
                {
                    m_isStreaming = value;
                    UpdateIsStreaming();
                }
            }
        }

        private void Connection_ValueChanged(object o, EventArgs e)
        {
            // Both events share this handler, so the flag always depends on both inputs: the field
            // must equal 1 and the state must be 8 or 4.
            IsStreaming = IsMasterConnected && (m_esmState?.Value == (uint)EsmState.Op || m_esmState?.Value == (uint)EsmState.SafeOp);
        }

        /// <summary>
        /// The communication cycle has changed. Update which parameters are streaming to the drive
        /// </summary>
        private void UpdateIsStreaming()
        {
            // Clearing first means that leaving the streaming state unflags every parameter, and a
            // rebuild keeps no entries from an older mapping.
            ClearStreamingParams();

            if (IsStreaming)
            {
                // Cycle through all RxPDO assignments 1c12:1 - 1c12:[numassignments].
                // Each assignment holds the index of a PDO mapping object; subindex 0 of that object
                // gives the number of mapped entries, and each entry holds the index and subindex
                // of a parameter being streamed.

                m_assignmentsSize.Refresh();
                // Subindex 0 holds the count in its first byte; the loop starts at subindex 1, so
                // a count of 0 walks nothing.
                var numAssignments = m_assignmentsSize.ValueRaw[0];
                for (uint i = 1; i <= numAssignments; i++)
                {
                    if (m_node.TryGetParamBase(RPDO_ASSIGNMENT_INDEX, i, out IParameterBase mappingValue))
                    {
                        mappingValue.Refresh();
                        // For example, the assignment bytes 00 16 give the mapping object 0x1600.
                        var pdoMapping = GetFirstTwoBytes(mappingValue.ValueRaw);
                        if (m_node.TryGetParamBase(pdoMapping, 0, out IEcParameterBase paramMappingInfo))
                        {
                            paramMappingInfo.Refresh();
                            var numParams = paramMappingInfo.ValueRaw[0];
                            for (uint j = 1; j <= numParams; j++)
                            {
                                // Each entry from subindex 1 up to the count is resolved and
                                // flagged.
                                AddParamIndex(paramMappingInfo.Index, j);
                            }
                        }
                    }
                }
            }
        }

        private void AddParamIndex(uint mapping, uint subindex)
        {
            if (!m_node.TryGetParamBase(mapping, subindex, out IParameterBase paramInfo))
            {
                return;
            }

            paramInfo.Refresh();
            // The entry's last two bytes give the parameter index and its second byte gives the
            // subindex, so the bytes 10 02 40 60 name index 0x6040, subindex 2. Entries that do
            // not resolve to a known parameter are skipped.
            if (!m_node.TryGetParamBase(GetFirstTwoBytes(paramInfo.ValueRaw), paramInfo.ValueRaw[1], out IEcParameterBase ecParam))
            {
                return;
            }

            m_streamingParams.Add(ecParam);
            // IsStreaming is true here, because this path is reached only from the streaming
            // branch of UpdateIsStreaming.
            ecParam.IsStreaming = IsStreaming;
        }

        // The index is held in the last two bytes of the mapping value
        private static uint GetFirstTwoBytes(byte[] mappingVal)
        {
            // Reads the final two bytes as little-endian: for 20 00 7A 60 the result is (0x60 <<
            // 8) + 0x7A = 0x607A.
            return ((uint)mappingVal[mappingVal.Length - 1] << 8) + mappingVal[mappingVal.Length - 2];
        }

        private void ClearStreamingParams()
        {
            foreach (var param in m_streamingParams)
            {
                param.IsStreaming = false;
            }
            m_streamingParams.Clear();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unhooks both handlers and unflags the streamed parameters once; later calls do
            // nothing because of m_disposed.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_masterConnected.ValueChanged.RemoveHandler(Connection_ValueChanged);
                    m_esmState?.ValueChanged.RemoveHandler(Connection_ValueChanged);
                    ClearStreamingParams();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
