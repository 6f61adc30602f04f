/*
 * Lays out a 16-bit status word as sixteen named 1-bit flags, bits 0 through 15, all shown with
 * OnOff. Unlike the control word layout, no bit is left unnamed and none has a predicate, so every
 * bit is always listed. The node plays no part in the layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Helpers;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class EcStatuswordFields : IRegisterFields
    {
        internal EcStatuswordFields()
        {
        }


        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Bits 12 to 14 are labelled only by their bit number, so their shown names stay the
            // same whatever operating mode the node is in; bit 15 closes the word.
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "Ready To Switch On", 0, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Switch On", 1, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Operation Enabled", 2, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Fault", 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Voltage Enabled", 4, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Quick Stop Inactive", 5, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Switch On Disabled", 6, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Warning", 7, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Has Homed", 8, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Remote", 9, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Target Reached", 10, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Internal Limit Active", 11, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Operating Mode Specific Bit 12", 12, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Operating Mode Specific Bit 13", 13, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Operating Mode Specific Bit 14", 14, 1, null, FieldState.OnOff),
                CreateField(ref temp, "In Range", 15, 1, null, FieldState.OnOff)
            };
        }
    }
}
