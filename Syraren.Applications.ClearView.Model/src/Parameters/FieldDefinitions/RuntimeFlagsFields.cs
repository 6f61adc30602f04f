/*
 * Lays out bits 0 to 15 of the runtime flags register. Some flags are named only for one hardware
 * platform or node ID, and many are shown only while their value is nonzero. The three node checks
 * run again on each GetFields call.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class RuntimeFlagsFields : IRegisterFields
    {
        private readonly cliINode m_node;
        internal RuntimeFlagsFields(cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Returns a predicate that is true for any nonzero argument and false for zero.
        /// </summary>
        private static Predicate<uint> ShowIfNonZero() => (value) => value != 0;

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            bool isPulseInOut = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN;
            bool isIpNative = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            bool isEcM = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC;
            // Where the name depends on platform or node ID, ShowIfNonZero is still passed, so a
            // null name there does not fall back to the always-hidden default. The unnamed 3-bit
            // entry at bit 2 spans bits 2 to 4, which keeps Volts-Q Cmd Mode at bit 5.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "UseSwPwmIn", 0, 1, ShowIfNonZero()),
                CreateField(ref section, "UseSwInputs", 1, 1, ShowIfNonZero()),
                // 2 RESERVED
                CreateField(ref section, null, 2, 3),
                CreateField(ref section, "Volts-Q Cmd Mode", 5),
                CreateField(ref section, "Volts-Q Cmd Mode When Negative", 6),
                CreateField(ref section, "Volts-Q Cmd Mode When Positive", 7),

                CreateField(ref section, "ReverseInductiveVector", 8, 1, ShowIfNonZero()),
                CreateField(ref section, "DisPhaseOver", 9, 1, ShowIfNonZero()),
                CreateField(ref section, "ForceMagAlign", 10, 1, ShowIfNonZero()),
                CreateField(ref section, "DynamicBrakeOvr", 11, 1, ShowIfNonZero()),
                CreateField(ref section, isPulseInOut ? "ShowPhasesOnStripChart" : null, 12, 1, ShowIfNonZero()),
                CreateField(ref section, isPulseInOut ? "ShowPhasesFiltOnStripChart" : null, 13, 1, ShowIfNonZero()),
                CreateField(ref section, isIpNative ? "HoldZeroOffset" : null, 14, 1, ShowIfNonZero()),
                CreateField(ref section, isEcM ? "ECDummyDrive" : null, 15, 1, ShowIfNonZero()),
            };
        }
    }
}
