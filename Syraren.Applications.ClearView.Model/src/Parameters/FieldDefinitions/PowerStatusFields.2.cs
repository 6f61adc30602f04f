/*
 * Lays out a 16-bit power status register. It has three groups, each a 3-bit AcPhaseActive value
 * followed by a 1-bit AcPhaseDir value, at bits 0, 4 and 8 for the current, Last and Accum
 * readings. Four NoYes flags follow at bits 12 to 15. Every field is named, so every field gets
 * the always-true default predicate.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class PowerStatusFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Each group spans four bits: a 3-bit field has mask 7, so AcPhaseActive at 0 ends at
            // 3 and AcPhaseDir follows at 3. For a low nibble of 1011 in binary, bits 0 to 2 give
            // 3, listed as Single Phase, and bit 3 gives 1, listed as REV.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: "AcPhaseActive",
                    lsb:0,
                    width: 3,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseActive),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AcPhaseDir",
                    lsb:3,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseDir),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AcPhaseActiveLast",
                    lsb:4,
                    width: 3,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseActive),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AcPhaseDirLast",
                    lsb:7,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseDir),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AcPhaseActiveAccum",
                    lsb:8,
                    width: 3,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseActive),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AcPhaseDirAccum",
                    lsb:11,
                    fieldStatesEnum: FieldStatesEnum.AcPhaseDir),
                IRegisterFields.CreateField(ref runningSection,
                    name: "InBusLoss",
                    lsb:12,
                    fieldStatesEnum: FieldStatesEnum.NoYes),
                IRegisterFields.CreateField(ref runningSection,
                    name: "InWiringError",
                    lsb:13,
                    fieldStatesEnum: FieldStatesEnum.NoYes),
                IRegisterFields.CreateField(ref runningSection,
                    name: "LogicPwrSupply",
                    lsb:14,
                    fieldStatesEnum: FieldStatesEnum.NoYes),
                IRegisterFields.CreateField(ref runningSection,
                    name: "InUnderOperV",
                    lsb:15,
                    fieldStatesEnum: FieldStatesEnum.NoYes),
            };
        }
    }
}
