/*
 * Describes the fixed layout of a 16-bit control word as one section opened at bit 0, with every
 * entry tagged OnOff and given no predicate; no node or platform is checked, so every call returns
 * the same layout.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class ControlWordFields : IRegisterFields
    {
        /// <summary>
        /// Takes no arguments and stores nothing, since the layout depends on no node.
        /// </summary>
        internal ControlWordFields()
        {
        }

        /// <summary>
        /// Offsets are contiguous. Bit 10 is an unnamed one-bit entry that keeps the 5-bit
        /// manufacturer specific field at bit 11, ending at bit 15, for 16 bits in total.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "switch on", 0, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "enable voltage", 1, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "quick stop", 2, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "enable operation", 3, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "operating mode specific bit 4", 4, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "operating mode specific bit 5", 5, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "operating mode specific bit 6", 6, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "fault reset", 7, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "halt", 8, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "operating mode specific bit 9", 9, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 10, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "manufacturer specific", 11, 5, null, FieldStatesEnum.OnOff),
            };
        }
    }
}
