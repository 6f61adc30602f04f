/*
 * Lays out the 8-bit stop register: a 3-bit Stop Style at bits 0 to 2, Move Lock at bit 4 and
 * Disable at bit 7, with unnamed fields at bit 3 and bits 5 to 6. No node is involved, so every
 * model gets the same layout.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class CpmStopFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            BitVector32.Section temp;
            return new List<FieldDefinition>()
            {
                CreateInitialField(out temp, "Stop Style", 0, 3, null, FieldState.StopStyle),
                CreateField(ref temp, null, 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Move Lock", 4, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 5, 2, null, FieldState.OnOff),
                CreateField(ref temp, "Disable", 7, 1, null, FieldState.OnOff)
            };
        }
    }
}
