/*
 * Lays out a 16-bit input mapping register. It starts with a 2-bit source field and a one-bit
 * inverted flag for each of the negative limit, positive limit, home sensor and interlock inputs,
 * then has one-bit fields at 12 to 15. Only the IO A and IO B state bits use Input/Output labels.
 * All the others use OnOff, which labels only 0 and 1, so the 2-bit source fields have no label
 * for values 2 and 3.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class InputMapRegisterFields : IRegisterFields
    {
        internal InputMapRegisterFields() { }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Bits 8 and 12 pass no name, so FieldDefinition gives them generated names such as
            // "Bit #8".
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "NegLimSwitchSrc", 0, 2, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "NegLimSwitchSrcIsInverted", 2, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "PosLimSwitchSrc", 3, 2, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "PosLimSwitchSrcIsInverted", 5, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "HomeSensorSrc", 6, 2, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 8, 1, null, FieldState.OnOff), // HomeSensorSrcIsInverted
                IRegisterFields.CreateField(ref section, "InterlockSrc", 9, 2, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "InterlockSrcIsInverted", 11, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 12, 1, null, FieldState.OnOff), // Reserved
                IRegisterFields.CreateField(ref section, "IO A State", 13, 1, null, FieldState.InputOutput),
                IRegisterFields.CreateField(ref section, "IO B State", 14, 1, null, FieldState.InputOutput),
                IRegisterFields.CreateField(ref section, "AutoBrake", 15, 1, null, FieldState.OnOff)
            };
        }
    }
}
