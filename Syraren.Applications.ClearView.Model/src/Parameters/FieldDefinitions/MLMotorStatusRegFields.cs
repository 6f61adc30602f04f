/*
 * Describes the motor status register as a full 32-bit layout. Its flags are named only when the
 * connected node reports the IPNATIVE node ID. For any other node every entry gets a null name, so
 * the default predicate hides the whole register, while the chain of sections still covers the
 * same bits.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class MLMotorStatusRegFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal MLMotorStatusRegFields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Read from the node on each call, so the names follow the node ID at the time
            // GetFields runs.
            bool isIpNative = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            // The unnamed multi-bit entries cover bits 5 to 7, 18 to 19 and 22 to 31, so each
            // following flag lands on its stated lsb. The last span ends exactly at bit 32,
            // filling the word.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, isIpNative ? "Encoder Count Error" : null, 0),
                CreateField(ref section, isIpNative ? "Backwards Rotation" : null, 1),
                CreateField(ref section, isIpNative ? "Encoder Count Mismatch" : null, 2),
                CreateField(ref section, isIpNative ? "Encoder 5V Overload" : null, 3),
                CreateField(ref section, isIpNative ? "No 5V Load Detected" : null, 4),
                CreateField(ref section, null, 5, 3),
                CreateField(ref section, isIpNative ? "Motor Phase Error" : null, 8),
                CreateField(ref section, isIpNative ? "Three Phase Connected" : null, 9),
                CreateField(ref section, isIpNative ? "Stepper Motor Connected" : null, 10),
                CreateField(ref section, isIpNative ? "Brush Motor Connected" : null, 11),
                CreateField(ref section, isIpNative ? "Phase U Connected" : null, 12),
                CreateField(ref section, isIpNative ? "Phase T Connected" : null, 13),
                CreateField(ref section, isIpNative ? "Phase S Connected" : null, 14),
                CreateField(ref section, isIpNative ? "Phase R Connected" : null, 15),
                CreateField(ref section, isIpNative ? "Wiring Error" : null, 16),
                CreateField(ref section, isIpNative ? "Phase Resistance Mismatch" : null, 17),
                CreateField(ref section, null, 18, 2),
                CreateField(ref section, isIpNative ? "Motor Not Commissioned" : null, 20),
                CreateField(ref section, isIpNative ? "RO Mismatch" : null, 21),
                CreateField(ref section, null, 22, 10),
            };
        }
    }
}
