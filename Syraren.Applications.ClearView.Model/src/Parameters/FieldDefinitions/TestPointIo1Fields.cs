/*
 * Describes a 13-bit test-point register as named fields, where some names depend on the node
 * model. The node ID is compared with three known IDs. Bits a model does not report get a null
 * name but stay in the list, so the offsets of every later field are the same for all models.
 */
using System.Collections.Generic;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TestPointIo1Fields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal TestPointIo1Fields(cliINode node) => m_node = node;

        /// <summary>
        /// Each call reads the node ID and builds a new list.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields() 
        {
            // All model checks use the node ID only. A node that matches none of them still gets
            // all thirteen entries, with null names for the model-specific bits.
            var isClosedLoop = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP;
            var isZdhc = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC;
            var isVbadhc = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            // Both the EtherCAT and the EtherNet/IP native drive name the port link-activity
            // fields, but only the EtherCAT drive names the field at bit 11.
            var hasLinkInfo = isZdhc || isVbadhc;

            // One chain from bit 0 to 12. The two link-activity fields are 2 bits wide (7–8 and
            // 9–10), so the field at bit 11 follows them and CSMActive sits at 12. Sealed is the
            // only field with its own Tpio1Sealed state.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var bits, "usingIntOsc",                 0, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "DrvWarm",                     1, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "EncCold",                     2, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "EncHeatOn",                   3, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "DrvHeatOn",                   4, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "Sealed",                      5, bitSize: 1, state: FieldState.Tpio1Sealed),
                IRegisterFields.CreateField(ref bits,            isClosedLoop ? "Motor Disconnected" : null, 6, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            hasLinkInfo ? "Port A Link Activity" : null, 7, bitSize: 2, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            hasLinkInfo ? "Port B Link Activity" : null, 9, bitSize: 2, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            isZdhc ? "EC Master Connected" : null, 11, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,            "CSMActive",                   12, bitSize: 1, state: FieldState.OnOff),
            };
        }
    }
}
