/*
 * Lays out a 16-bit flags register whose fields differ in their visibility predicates and, for the
 * top bits, in their names by hardware platform. GetFields compares the node's hardware platform
 * with three members: it names bits 12 and 13 only on HighPower, bit 14 only on LowPower and bit
 * 15 only on ML_EC. Most flags carry a ShowIfNonZero predicate. The three Volts-Q flags at bits 5
 * to 7 take the name-based always-true default, and the unnamed span at bits 2 to 4 gets the
 * always-false default.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class RuntimeFlagsFields : IRegisterFields
    {
        /// <summary>
        /// The node is captured at construction, and its platform is read on each GetFields call.
        /// </summary>
        private readonly sFndCLIWrapper.cliINode m_node;

        internal RuntimeFlagsFields(sFndCLIWrapper.cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// The predicate is true for any argument except 0, and each call builds a new one.
        /// </summary>
        private Predicate<uint> ShowIfNonZero()
        {
            return new Predicate<uint>(value => value != 0);
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // HardwarePlatform is read once per comparison, three times in all. Each flag is true
            // only when the platform equals that flag's member.
            bool isHp = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_HighPower;
            bool isLp = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_LowPower;
            bool isEc = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.MNHardwareVersion_ML_EC;

            // The platform-gated entries pass ShowIfNonZero, so the null-name default never
            // applies to them. When the name is null on another platform, the predicate is still
            // ShowIfNonZero, not always-false. The unnamed width-3 entry takes bits 2 to 4 with
            // mask 7, so Volts-Q Cmd Mode must start at 5.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: "UseSwPwmIn",
                    lsb:0,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "UseSwInputs",
                    lsb:1,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: null,
                    lsb:2,
                    width:3),

                IRegisterFields.CreateField(ref runningSection,
                    name: "Volts-Q Cmd Mode",
                    lsb:5,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Volts-Q Cmd Mode When Negative",
                    lsb:6,
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "Volts-Q Cmd Mode When Positive",
                    lsb:7,
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "ReverseInductiveVector",
                    lsb:8,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "DisPhaseOver",
                    lsb:9,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: "ForceMagAlign",
                    lsb:10,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: "DynamicBrakeOvr",
                    lsb:11,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "ShowPhasesOnStripChart" : null,
                    lsb:12,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref runningSection,
                    name: isHp ? "ShowPhasesFiltOnStripChart" : null,
                    lsb:13,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: isLp ? "HoldZeroOffset" : null,
                    lsb:14,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff),

                IRegisterFields.CreateField(ref runningSection,
                    name: isEc ? "ECDummyDrive" : null,
                    lsb:15,
                    visOverride: ShowIfNonZero(),
                    fieldStatesEnum: FieldStatesEnum.OnOff)
            };
        }
    }
}
