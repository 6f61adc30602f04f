/*
 * Lays out a 16-bit control word as named 1-bit command flags at bits 0 to 9, an unnamed bit 10
 * and a 5-bit manufacturer specific field at bits 11 to 15. No node is involved, so every model
 * gets the same layout.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Helpers;
using sFndCLIWrapper;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class EcControlWordFields : IRegisterFields
    {
        internal EcControlWordFields()
        {
        }


        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The last field is 5 bits wide yet uses OnOff like the 1-bit flags; it starts at 11
            // and, with width 5, ends at bit 15, the top of the 16-bit word.
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "switch on", 0, 1, null, FieldState.OnOff),
                CreateField(ref temp, "enable voltage", 1, 1, null, FieldState.OnOff),
                CreateField(ref temp, "quick stop", 2, 1, null, FieldState.OnOff),
                CreateField(ref temp, "enable operation", 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, "operating mode specific bit 4", 4, 1, null, FieldState.OnOff),
                CreateField(ref temp, "operating mode specific bit 5", 5, 1, null, FieldState.OnOff),
                CreateField(ref temp, "operating mode specific bit 6", 6, 1, null, FieldState.OnOff),
                CreateField(ref temp, "fault reset", 7, 1, null, FieldState.OnOff),
                CreateField(ref temp, "halt", 8, 1, null, FieldState.OnOff),
                CreateField(ref temp, "operating mode specific bit 9", 9, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 10, 1, null, FieldState.OnOff),
                CreateField(ref temp, "manufacturer specific", 11, 5, null, FieldState.OnOff)
            };
        }
    }
}
