/*
 * Lays out a register whose bits 0 to 30 are each a one-bit OnOff field, built as one section
 * chain in ascending bit order. Bits 16 to 30 repeat the layout of bits 0 to 14, named for Input B
 * instead of Input A, so each named Input B bit sits 16 above its Input A partner, such as Trigger
 * at 4 and 20. Entries with a null name get the always-false default predicate, but they still
 * occupy their bit so that the chain reaches each named field at its lsb. Bit 31 gets no field.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class InputActionsFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The collection initializer adds elements in the order written. This lets
            // runningSection, declared by out var in the first element, carry each section into
            // the next CreateField call. Moving an entry out of lsb order, or deleting an unnamed
            // placeholder, puts the chain at the wrong position, and the check throws
            // ArgumentException. Each call builds a new list. Every lsb is below 32, so every
            // field gets word index 0.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection, null, lsb: 0, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 1, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Enable", lsb: 2, fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection, null, lsb: 3, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Trigger", lsb: 4, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Node Stop", lsb: 5, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Timer Reset", lsb: 6, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Attention", lsb: 7, fieldStatesEnum: FieldStatesEnum.OnOff),
 
                IRegisterFields.CreateField(ref runningSection, null, lsb: 8, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 9, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 10, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Home Sensor", lsb: 11, fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection, "Input A as Torque Limiter", lsb: 12, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 13, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input A as Limit Sensor", lsb: 14, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 15, fieldStatesEnum: FieldStatesEnum.OnOff),

                //2nd 16 bits
                IRegisterFields.CreateField(ref runningSection, null, lsb: 16, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 17, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Enable", lsb: 18, fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection, null, lsb: 19, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Trigger", lsb: 20, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Node Stop", lsb: 21, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Timer Reset", lsb: 22, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Attention", lsb: 23, fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection, null, lsb: 24, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 25, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 26, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Home Sensor", lsb: 27, fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection, "Input B as Torque Limiter", lsb: 28, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, null, lsb: 29, fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection, "Input B as Limit Sensor", lsb: 30, fieldStatesEnum: FieldStatesEnum.OnOff),
            };
        }
    }
}
