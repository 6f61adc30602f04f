/*
 * Describes the 16-bit touch-probe status register as a fixed list of one-bit OnOff fields,
 * identical for every drive since no node is used. Probe 1 fills the low byte and probe 2 the high
 * byte with the same arrangement offset by 8. Unused bits stay in the list with null names so the
 * chain is continuous.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TouchProbeStatusFields : IRegisterFields
    {
        /// <summary>
        /// No node is needed because the layout never varies.
        /// </summary>
        internal TouchProbeStatusFields() { }
              
        public IReadOnlyList<FieldDefinition> GetFields() 
        {
            BitVector32.Section bits;
            // Each probe's byte holds enabled, then positive- and negative-edge-stored, then four
            // null bits, and finally the signal state in its top bit. For example, TP1 Signal
            // State is at 7 and TP2 Signal State at 7 + 8 = 15. Changes to one probe's byte should
            // be mirrored in the other.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out bits, "TP1 Enabled",                     0, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Pos Edge Stored",             1, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Neg Edge Stored",             2, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              3, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              4, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              5, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              6, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP1 Signal State",                7, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        "TP2 Enabled",                     8, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Pos Edge Stored",             9, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Neg Edge Stored",             10, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              11, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              12, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              13, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              14, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "TP2 Signal State",                15, bitSize: 1, state: FieldState.OnOff),
            };
        }
    }
}
