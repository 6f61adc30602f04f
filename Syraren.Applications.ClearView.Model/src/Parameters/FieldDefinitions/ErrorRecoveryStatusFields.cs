/*
 * Lays out the error recovery status register: one enable flag for each of M0 to M3 at bits 0 to
 * 3, then unnamed spans of 12 and 15 bits. These spans end at bit 30, leaving bit 31 without a
 * field, and the layout is the same for every node.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class ErrorRecoveryStatusFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "M0RecoveryEnabled", 0, 1, null, FieldState.OnOff),
                CreateField(ref temp, "M1RecoveryEnabled", 1, 1, null, FieldState.OnOff),
                CreateField(ref temp, "M2RecoveryEnabled", 2, 1, null, FieldState.OnOff),
                CreateField(ref temp, "M3RecoveryEnabled", 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 4, 12, null, FieldState.OnOff),
                CreateField(ref temp, null, 16, 15, null, FieldState.OnOff),
            };
        }
    }
}
