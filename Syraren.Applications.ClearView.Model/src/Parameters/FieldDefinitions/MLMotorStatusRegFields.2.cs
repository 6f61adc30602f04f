/*
 * Lays out a 32-bit motor status register whose status bits get names only on the HighPower
 * hardware platform. GetFields first queries firmware and node-type information on the node, then
 * reads the hardware platform, and uses the result to name or blank every status bit. On any other
 * platform every field gets a null name and therefore the always-false default predicate. Unnamed
 * multi-bit entries at bits 5 to 7, 18 to 19 and 22 to 31 keep the chain aligned between the
 * status bits.
 */
using System.Collections.Generic;
using System.Text;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class MLMotorStatusRegFields : IRegisterFields
    {
        /// <summary>
        /// The node is captured at construction and read on every GetFields call, so the returned
        /// layout follows whatever platform the node reports at that moment.
        /// </summary>
        private readonly sFndCLIWrapper.cliINode m_node;

        /// <summary>
        /// The node is stored without a check. GetFields dereferences it first, so a null node
        /// surfaces there as a NullReferenceException.
        /// </summary>
        internal MLMotorStatusRegFields(sFndCLIWrapper.cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The following references are used to ensure firmware version information.
            m_node.Info.FirmwareVersionCode.Value();
            m_node.Info.FirmwareVersionCode.Value();

            // The results of these calls are discarded. They run before HardwarePlatform is read
            // below.
            m_node.Info.NodeType();

            // Only the HighPower member sets isHp. Every other platform value leaves every field
            // name null.
            bool isHp = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_HighPower;

            // The layout fills the word exactly: the last unnamed entry starts at 22 with width 10
            // and mask 1023, so it ends at 22 + 10 = 32. Widening any field so the chain passes
            // bit 32 makes BitVector32.CreateSection throw InvalidOperationException. The unnamed
            // entries omit fieldStatesEnum, so they get the OnOff table.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: isHp ? "Encoder Count Error" : null,
                    lsb:0,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Backwards Rotation" : null,
                    lsb:1,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Encoder Count Mismatch" : null,
                    lsb: 2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Encoder 5V Overload" : null,
                    lsb: 3,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "No 5V Load Detected" : null,
                    lsb:4,
                    fieldStatesEnum: FieldStatesEnum.OnOff), 
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:5,
                    width:3),

                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Motor Phase Error" : null,
                    lsb:8,
                    fieldStatesEnum: FieldStatesEnum.OnOff), 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Three Phase Connected" : null,
                    lsb:9,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Stepper Motor Connected" : null,
                    lsb:10,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Brush Motor Connected" : null,
                    lsb:11,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Phase U Connected" : null,
                    lsb:12,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Phase T Connected" : null,
                    lsb:13,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Phase S Connected" : null,
                    lsb:14,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Phase R Connected" : null,
                    lsb:15,
                    fieldStatesEnum: FieldStatesEnum.OnOff), 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Wiring Error" : null,
                    lsb:16,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Phase Resistance Mismatch" : null,
                    lsb:17,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:18,
                    width:2),
 
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "Motor Not Commissioned" : null,
                    lsb:20,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "RO Mismatch" : null,
                    lsb:21,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:22,
                    width:10)
            };
        }
    }
}
