/*
 * Lays out a register with one field, bit 0, read through the Queued/Immediate table. The field is
 * named only when the node type is Node_AMP or the hardware platform is ML_EC. Otherwise its null
 * name gives it the always-false default predicate.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class MoveOptionsFIelds : IRegisterFields
    {
        private readonly sFndCLIWrapper.cliINode m_node;

        internal MoveOptionsFIelds(sFndCLIWrapper.cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            bool isDroveOrRMO = ((m_node.Info.NodeType() == sFndCLIWrapper.cliIInfo._nodeTypes.Node_AMP) ||
                (m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_ML_EC));

            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: isDroveOrRMO ? "Move Dispatching" : null,
                    lsb:0,
                    fieldStatesEnum: FieldStatesEnum.QueuedImmediate)
            };
        }
    }
}
