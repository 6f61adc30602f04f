/*
 * Names the single-bit flags in bits 0 to 16 of the set flags register. Bits 9 to 15 are unnamed
 * placeholders, and the name of the last flag depends on the node ID.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class SetFlagsFields : IRegisterFields
    {
        private readonly cliINode m_node;
        internal SetFlagsFields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Treats the EtherNet/IP native node ID as digital. For it, bit 16 gets a null name and
            // the default predicate hides it.
            bool isDigital = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            // Bits 9 to 15 must each be declared, named or not, because CreateField checks that
            // every lsb follows the previous section. Dropping them would make bit 16 fail that
            // check.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "Enable Pulse", 0),
                CreateField(ref section, "Set Hard Stopped", 1),
                CreateField(ref section, "Homing Request", 2),
                CreateField(ref section, "Homing Complete", 3),
                CreateField(ref section, "Homing Invalid", 4),
                CreateField(ref section, "Clear Watchdog", 5),
                CreateField(ref section, "Revector", 6),
                CreateField(ref section, "Clear Index Map", 7),
                CreateField(ref section, "Refine Vector", 8),
                // 9 RESERVED
                CreateField(ref section, null, 9),
                // 10 RESERVED
                CreateField(ref section, null, 10),
                CreateField(ref section, null, 11),
                // 12 RESERVED
                CreateField(ref section, null, 12),
                // 13 RESERVED
                CreateField(ref section, null, 13),
                // 14 RESERVED
                CreateField(ref section, null, 14),
                // 15 RESERVED
                CreateField(ref section, null, 15),
                CreateField(ref section, isDigital ? null : "Simulate Home Target", 16),
            };
        }
    }
}
