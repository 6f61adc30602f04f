/*
 * Describes a 16-bit feature register as one-bit OnOff fields in a single contiguous chain. Three
 * of the names depend on whether HelperFunctions.IsAdvanced reports the node as advanced. That
 * decision uses the node's ID and node type and is made afresh on every GetFields call. Bits
 * without a name keep their place in the list, so the layout's offsets are the same for every
 * node.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class XpsFeatFields : IRegisterFields
    {
        /// <summary>
        /// Read only to decide, on each call, whether the node counts as advanced.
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
            // When this is false, the fields at bits 3, 4 and 12 get null names. They keep their
            // offsets, so every other field stays where it is.
            var isAdvanced = HelperFunctions.IsAdvanced(m_node.Info.Ex.NodeID, m_node.Info.NodeType());
            
            BitVector32.Section bits;
            // All sixteen entries are one bit wide and contiguous from 0 to 15, and bits 10 and 11
            // are always unnamed. Bits 6 to 9 hold Input A, Input B, Not Input A and Not Input B
            // in that order.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out bits, "Node Stopped",    0, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Move Done",       1, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Out Of Range",    2, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isAdvanced ? "B From End" : null,    3, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isAdvanced ? "> Position" : null,   4, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        "At Target Vel",   5, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        "Input A",         6, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Input B",         7, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Not Input A",     8, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Not Input B",     9, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        null,              10, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,              11, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isAdvanced   ? "A From Start" : null,    12, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Command Negative",13, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Disabled",        14, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Timer Expired",   15, bitSize: 1, state: FieldState.OnOff),
            };
        }
    }
}
