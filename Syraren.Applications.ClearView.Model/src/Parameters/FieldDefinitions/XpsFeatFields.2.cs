/*
 * Describes the 16 single-bit fields of a node's feature status register. Some labels appear only
 * on Nexus nodes or on the NPB hardware platform, and other fields in those positions get a null
 * name. The BitVector32.Section comes from CreateInitialField and is passed by ref through each
 * later CreateField call in list order.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using sFndCLIWrapper;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.FieldStatesEnum;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class XpsFeatFields : IRegisterFields
    {
        /// <summary>
        /// Node whose type and hardware platform choose which optional labels are set.
        /// </summary>
        private readonly cliINode m_node;
        private readonly bool m_hasHiddenFields;

        internal XpsFeatFields(cliINode node, bool hasHiddenFields)
        {
            m_node = node;
            m_hasHiddenFields = hasHiddenFields;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // True for a Nexus node type or for the NPB hardware platform, and in either case bits
            // 3, 4 and 12 get their labels.
            bool nexus = m_node.Info.NodeType() == cliIInfo._nodeTypes.Nexus
                         || m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.NpbHardwarePlatform;

            BitVector32.Section section;

            // Bits 0 to 15 each get one OnOff field, and bits 10 and 11 are never named.
            return new List<FieldDefinition>(16)
            {
                IRegisterFields.CreateInitialField(out section, "Node Stopped",   0, 1,  null, OnOff),
                IRegisterFields.CreateField(ref section, "Move Done",     1, 1,  null, OnOff),
                IRegisterFields.CreateField(ref section, "Out Of Range", 2, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, nexus ? "B From End" : null, 3, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, nexus ? "> Position" : null, 4, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, "At Target Vel",  5, 1,  null, OnOff),
                IRegisterFields.CreateField(ref section, "Input A", 6, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, "Input B", 7, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, "Not Input A", 8, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, "Not Input B", 9, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, null, 10, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, null, 11, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, nexus ? "A From Start" : null, 12, 1, null, OnOff),
                IRegisterFields.CreateField(ref section, "Command Negative",    13, 1,  null, OnOff),
                IRegisterFields.CreateField(ref section, "Disabled",  14, 1,  null, OnOff),
                IRegisterFields.CreateField(ref section, "Timer Expired",   15, 1,  null, OnOff)
            };
        }
    }
}
