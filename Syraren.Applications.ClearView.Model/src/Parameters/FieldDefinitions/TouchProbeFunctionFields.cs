/*
 * Describes the 16-bit touch-probe function register as a fixed list of one-bit OnOff fields that
 * is the same for every drive, since no node is consulted. Probe 1 occupies the low byte and probe
 * 2 the high byte with the same arrangement shifted up by 8. Unused bits are listed with null
 * names so the chain covers every bit and each named bit keeps its position.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TouchProbeFunctionFields : IRegisterFields
    {        
        /// <summary>
        /// Takes no arguments because the layout does not depend on the node.
        /// </summary>
        internal TouchProbeFunctionFields() { }
                
        public IReadOnlyList<FieldDefinition> GetFields() 
        {
            BitVector32.Section bits;
            // Within each probe's byte, enable, continuous and use-index come first, then a null
            // entry, then the positive- and negative-edge enables, and two null entries at the
            // top. For example, TP2 Enable Pos Edge is at 4 + 8 = 12, matching TP1's at 4. A
            // change to one probe's layout should be mirrored in the other byte to keep the two
            // symmetric.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out bits, "TP1 Enable",                      0, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Continuous",                  1, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Use Index",                   2, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              3, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Enable Pos Edge",             4, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Enable Neg Edge",             5, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              6, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              7, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        "TP2 Enable",                      8, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Continuous",                  9, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Use Index",                   10, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              11, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Enable Pos Edge",             12, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Enable Neg Edge",             13, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              14, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              15, bitSize: 1, state: FieldState.OnOff),
            };
        }
    }
}
