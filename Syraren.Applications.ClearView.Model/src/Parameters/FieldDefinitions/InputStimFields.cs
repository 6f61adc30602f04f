/*
 * Lays out a 16-bit input override register: two 2-bit override fields for inputs A and B,
 * labelled through InputOverride, followed by a 12-bit unnamed block at 4, which FieldDefinition
 * names "Bits #4-15".
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class InputStimFields : IRegisterFields
    {
        internal InputStimFields() { }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "InA Override", 0, 2, null, FieldState.InputOverride),
                IRegisterFields.CreateField(ref section, "InB Override", 2, 2, null, FieldState.InputOverride),
                IRegisterFields.CreateField(ref section, null, 4, 12, null, FieldState.OnOff), // Reserved
            };
        }
    }
}
