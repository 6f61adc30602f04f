/*
 * Splits the low 16 bits of the power status register into three groups of AC phase data, each a
 * 3-bit active-phase field followed by a 1-bit direction flag. Bits 12 to 15 hold four yes/no
 * flags.
 */
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class PowerStatusFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Each group must keep widths 3 then 1. After the 3-bit field at offset 0 the chain
            // expects lsb 3, and after the direction bit it expects 4.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "AcPhaseActive", 0, 3, state: FieldState.AcPhaseActive),
                CreateField(ref section, "AcPhaseDir", 3, state: FieldState.AcPhaseDir),
                CreateField(ref section, "AcPhaseActiveLast", 4, 3, state: FieldState.AcPhaseActive),
                CreateField(ref section, "AcPhaseDirLast", 7, state: FieldState.AcPhaseDir),
                CreateField(ref section, "AcPhaseActiveAccum", 8, 3, state: FieldState.AcPhaseActive),
                CreateField(ref section, "AcPhaseDirAccum", 11, state: FieldState.AcPhaseDir),
                CreateField(ref section, "InBusLoss", 12, state: FieldState.NoYes),
                CreateField(ref section, "InWiringError", 13, state: FieldState.NoYes),
                CreateField(ref section, "LogicPwrSupply", 14, state: FieldState.NoYes),
                CreateField(ref section, "InUnderOperV", 15, state: FieldState.NoYes),
            };
        }
    }
}
