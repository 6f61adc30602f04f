/*
 * Splits the register into five 4-bit carrier fields at bits 0, 4, 8, 12 and 16, each shown
 * through the PWM carrier state set. Bits 20 to 31 are not declared.
 */
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class PwmCarrierFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Each field's mask is 15, so the expected lsb moves up by 4 each time. For example,
            // offset 4 plus log2(16) gives 8.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "PWM Carrier 0", 0, 4, state: FieldState.PwmCarrier),
                CreateField(ref section, "PWM Carrier 1", 4, 4, state: FieldState.PwmCarrier),
                CreateField(ref section, "PWM Carrier 2", 8, 4, state: FieldState.PwmCarrier),
                CreateField(ref section, "PWM Carrier 3", 12, 4, state: FieldState.PwmCarrier),
                CreateField(ref section, "PWM Carrier 4", 16, 4, state: FieldState.PwmCarrier),
            };
        }
    }
}
