/*
 * Defines one flag at bit 0 of the move options register, shown through the queued/immediate state
 * set. It is named only when IsAdvanced accepts the node's ID and type; otherwise its null name
 * hides it.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Helpers;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class MoveOptionsFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal MoveOptionsFields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            bool isAdvanced = HelperFunctions.IsAdvanced(m_node.Info.Ex.NodeID, m_node.Info.NodeType());
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, isAdvanced ? "Move Dispatching" : null, 0, 1, null, FieldState.QueuedImmediate),
            };
        }
    }
}
