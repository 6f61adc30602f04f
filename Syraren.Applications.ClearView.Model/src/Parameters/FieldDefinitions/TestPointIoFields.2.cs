/*
 * Describes the 32-bit test-point IO register of a node as 28 fields that together cover every bit
 * from 0 to 31 exactly once. Most fields are single bits. PWBA (bits 6–7) and Phase PWBA (bits
 * 26–27) take 2 bits each, and AC Phases (bits 20–22) takes 3. Only "Input A", "Input B" and
 * "PWBA" are named on every platform. Five more labels apply only to the motor hardware platform,
 * and every other field gets a null name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using sFndCLIWrapper;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.FieldStatesEnum;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TestPointIoFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal TestPointIoFields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Created by CreateInitialField and then passed by ref through each CreateField call
            // in list order.
            BitVector32.Section section;
            // Chooses whether bits 13, 19, 20–22, 24 and 26–27 get their labels.
            bool isMotorPlatform = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.MotorHardwarePlatform;

            // PWBA and Phase PWBA use their own TpioPwba and TpioPhasePwba states, and AC Phases
            // uses BitValue; all other fields use OnOff.
            return new List<FieldDefinition>(32)
            {
                IRegisterFields.CreateInitialField(out section, null, 0, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, "Input A", 1, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, "Input B", 2, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 3, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 4, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 5, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, "PWBA", 6, 2, null,
                    TpioPwba),
                IRegisterFields.CreateField(ref section, null, 8, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 9, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 10, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 11, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 12, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, isMotorPlatform ? "Motor Hot" : null, 13, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 14, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 15, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 16, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 17, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 18, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, isMotorPlatform ? "Motor Cold" : null, 19, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, isMotorPlatform ? "AC Phases" : null, 20, 3, null,
                    BitValue),
                IRegisterFields.CreateField(ref section, null, 23, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, isMotorPlatform ? "24V Logic Detected" : null, 24, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 25, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, isMotorPlatform ? "Phase PWBA" : null, 26, 2, null,
                    TpioPhasePwba),
                IRegisterFields.CreateField(ref section, null, 28, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 29, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 30, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref section, null, 31, 1, null,
                    OnOff)
            };
        }
    }
}
