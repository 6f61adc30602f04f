/*
 * Lays out the digital output register as two unnamed 8-bit spans over bits 0 to 15, then Output A
 * at bit 16 and Output B at bit 17. No node is needed, and nothing above bit 17 is defined.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class DigitalOutputRegisterFields : IRegisterFields
    {
        internal DigitalOutputRegisterFields()
        {
        }


        public IReadOnlyList<FieldDefinition> GetFields()
        {
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, null, 0, 8, null, FieldState.OnOff),
                CreateField(ref temp, null, 8, 8, null, FieldState.OnOff),
                CreateField(ref temp, "Output A", 16, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Output B", 17, 1, null, FieldState.OnOff),
            };
        }
    }
}
