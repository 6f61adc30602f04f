/*
 * Lays out a register of seventeen one-bit OnOff fields at bits 0 to 16. Bits 0 to 8 carry names
 * and get the always-true default predicate. Bits 9 to 15 are unnamed and get the always-false
 * one. Bit 16 is named only when the node's hardware platform is ML_EC. The platform is read on
 * each GetFields call, so the layout follows the node's platform at that time.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class SetFlagsFields : IRegisterFields
    {
        /// <summary>
        /// The node is used only to read its hardware platform.
        /// </summary>
        private readonly sFndCLIWrapper.cliINode m_node;

        /// <summary>
        /// The node is stored without a check. A null node surfaces as a NullReferenceException
        /// when GetFields reads the platform.
        /// </summary>
        internal SetFlagsFields(sFndCLIWrapper.cliINode node)
        {
            m_node = node;
        }
        public IReadOnlyList<FieldDefinition> GetFields()
        {

            bool isEc = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_ML_EC;
            // The seven unnamed entries at bits 9 to 15 carry the chain to bit 16. After bit 15
            // the chain has reached 16, so the ML_EC field passes the position check. Removing any
            // of them leaves the chain one bit short, and CreateField throws ArgumentException. On
            // other platforms the bit 16 field still exists, but with a null name and the
            // always-false predicate.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: "Enable Pulse",
                    lsb:0,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Set Hard Stopped",
                    lsb:1,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "Homing Request",
                    lsb:2,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Homing Complete",
                    lsb:3,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "Homing Invalid",
                    lsb:4,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Clear Watchdog",
                    lsb:5,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "Revector",
                    lsb:6,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Clear Index Map",
                    lsb:7,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "Refine Vector",
                    lsb:8,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb: 9,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:10,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:11,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:12,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:13,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:14,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:15,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: isEc ? "Simulate Home Target" : null,
                    lsb:16,
                    fieldStatesEnum: FieldStatesEnum.OnOff)
            };
        }
    }
}
