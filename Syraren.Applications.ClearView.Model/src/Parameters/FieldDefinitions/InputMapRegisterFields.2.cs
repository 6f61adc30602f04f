/*
 * Lays out a 16-bit register of input source selections: 2-bit negative limit, positive limit and
 * interlock sources, each followed by a one-bit inversion flag, and a 2-bit home source. These are
 * followed by two bits using the InputOutput table and an AutoBrake flag. Unnamed one-bit entries
 * at bits 8 and 12 get the always-false default predicate and hold those positions in the chain.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class InputMapRegisterFields : IRegisterFields
    {
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create instances. The
        /// class keeps no state.
        /// </summary>
        internal InputMapRegisterFields() { }
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Each 2-bit field advances the chain by two. For example, HomeSwitchSrc at 6 with
            // mask 3 ends at 8, which is why the unnamed entry sits at 8 and InterlockSrc starts
            // at 9. Dropping either unnamed entry shifts every later expected position, and
            // CreateField throws ArgumentException.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: "NegLimSwitchSrc",
                    lsb:0,
                    width: 2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "NegLimSwitchSrcIsInverted",
                    lsb:2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "PosLimSwitchSrc",
                    lsb:3,
                    width: 2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "PosLimSwitchSrcIsInverted",
                    lsb:5,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "HomeSwitchSrc",
                    lsb:6,
                    width: 2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:8,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "InterlockSrc",
                    lsb:9,
                    width: 2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "InterlockSrcIsInverted",
                    lsb:11,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb: 12,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "IO A State",
                    lsb:13,
                    fieldStatesEnum: FieldStatesEnum.InputOutput),
                IRegisterFields.CreateField(ref runningSection,
                    name: "IO B State",
                    lsb:14,
                    fieldStatesEnum: FieldStatesEnum.InputOutput),
                IRegisterFields.CreateField(ref runningSection,
                    name: "AutoBrake",
                    lsb:15,
                    fieldStatesEnum: FieldStatesEnum.OnOff)
            };
        }
    }

    
}
