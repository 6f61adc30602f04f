/*
 * Lists the one-bit fields of a 32-bit input action register, and labels all of them with OnOff
 * and a null visibility predicate. The named entries bind input A (bits 2 to 15) and input B (bits
 * 18 to 30) to actions such as enable, trigger, node stop, timer reset, attention, home sensor,
 * torque limiter and limit sensor. Positions without a name, whether marked as status, reserved or
 * neither, get generated names such as "Bit #19" from FieldDefinition. The layout is fixed and
 * needs no node.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Has no state, so each GetFields call returns a new list with the same content.
    /// </summary>
    class InputActionsFields : IRegisterFields
    {
        /// <summary>
        /// Input B's named actions sit exactly 16 bits above input A's: enable at 2 and 18, trigger
        /// at 4 and 20, home sensor at 11 and 27, torque limiter at 12 and 28, and limit sensor at
        /// 14 and 30. An action added to one block breaks this pairing unless it is mirrored in the
        /// other.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The list ends at bit 30, so bit 31 has no entry.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, null, 0, 1, null, FieldState.OnOff), // MASTER ENABLE
                IRegisterFields.CreateField(ref section, null, 1, 1, null, FieldState.OnOff), // Input A Configuration/Status
                IRegisterFields.CreateField(ref section, "Input A as Enable", 2, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 3, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, "Input A as Trigger", 4, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input A as Node Stop", 5, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input A as Timer Reset", 6, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input A as Attention", 7, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 8, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, null, 9, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, null, 10, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, "Input A as Home Sensor", 11, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input A as Torque Limiter", 12, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 13, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, "Input A as Limit Sensor", 14, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 15, 1, null, FieldState.OnOff), // Input A Reserved
                IRegisterFields.CreateField(ref section, null, 16, 1, null, FieldState.OnOff), // Input B Configuration/Status
                IRegisterFields.CreateField(ref section, null, 17, 1, null, FieldState.OnOff), // Input B Reserved
                IRegisterFields.CreateField(ref section, "Input B as Enable", 18, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 19, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input B as Trigger", 20, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input B as Node Stop", 21, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input B as Timer Reset", 22, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input B as Attention", 23, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 24, 1, null, FieldState.OnOff), // Input B Reserved
                IRegisterFields.CreateField(ref section, null, 25, 1, null, FieldState.OnOff), // Input B Reserved
                IRegisterFields.CreateField(ref section, null, 26, 1, null, FieldState.OnOff), // Input B Reserved
                IRegisterFields.CreateField(ref section, "Input B as Home Sensor", 27, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, "Input B as Torque Limiter", 28, 1, null, FieldState.OnOff),
                IRegisterFields.CreateField(ref section, null, 29, 1, null, FieldState.OnOff), // Input B Reserved
                IRegisterFields.CreateField(ref section, "Input B as Limit Sensor", 30, 1, null, FieldState.OnOff),
            };
        }
    }
}
