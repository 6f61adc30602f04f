/*
 * Builds the field list for a 96-bit fault shutdown mask, and labels every entry with the
 * WarningShutdown states (0 Warning, 1 Shutdown). The list is built in three runs, which start
 * with CreateInitialField at bits 0, 32 and 64. Inside a run, each CreateField call gets the
 * previous call's section through out/ref. GetFields reads the node's hardware platform and
 * firmware version code on every call. Those two values decide only whether bits 52, 53 and 88 get
 * fixed names. Every other entry passes a null name, so FieldDefinition generates a "Bit #n" or
 * "Bits #a-b" name for it.
 */
using System;
using System.Collections.Generic;
using static sFndCLIWrapper.cliMNOptionReg;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Keeps the node it was built with and caches nothing. Each GetFields call builds a new list
    /// from the node's info as it is at that moment.
    /// </summary>
    class EventShutdownMaskFields : IRegisterFields
    {
        /// <summary>
        /// The node is stored without a check. GetFields dereferences m_node.Info, so a null node
        /// fails there and not here.
        /// </summary>
        internal EventShutdownMaskFields(sFndCLIWrapper.cliINode node)
        {
            this.m_node = node;
        }

        /// <summary>
        /// Returns a new predicate that ignores its argument and yields false for every uint. Every
        /// entry except bits 52, 53 and 88 gets one of these. Those three pass null instead, so
        /// their Visibility property is null rather than a delegate.
        /// </summary>
        private static Predicate<uint> AlwaysFalse()
        {
            return delegate(uint value)
            {
                bool result = false;
                return result;
            };
        }

        /// <summary>
        /// Returns 88 entries that cover bit positions 0 to 95. Because the two checks below are
        /// evaluated on each call, two calls can return different names for bits 52, 53 and 88 if
        /// the node's info changes in between.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // True only when the node's HardwarePlatform is HW_AC_GREEN.
            // Together with is526OrLater, it gates only the names of bits 52 and 53. When it is
            // false, those bits keep generated names.
            var isAcGreenPlatform = m_node.Info.Ex.HardwarePlatform == _hwPlatforms.HW_AC_GREEN;
            // Compares the node's firmware version code, as a number, against 5639; any code of
            // 5639 or more passes. On its own it gates the name of bit 88, and together with the
            // platform check it gates the names of bits 52 and 53. When the check fails, bit 88's
            // field (offset 24 in word index 2) is named "Bit #88", because 24 + 2 * 32 = 88.
            var is526OrLater = m_node.Info.FirmwareVersionCode.Value() >= 5639;
            // A width above 1 gives a multi-bit section, which FieldDefinition names as a range.
            // The 4-bit field at 7 has mask 15, so Log2(16) = 4, and at offset 7 of word 0 it
            // becomes "Bits #7-10". In the same way, the 5-bit field at 19 becomes "Bits #19-23"
            // and the 2-bit field at 26 becomes "Bits #26-27". The first run holds 21 one-bit
            // fields plus widths 4, 5 and 2, which fill exactly 32 bits. The second and third runs
            // hold 32 one-bit fields each.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, null, 0, 1, AlwaysFalse(), FieldState.WarningShutdown), // MASTER ENABLE
                IRegisterFields.CreateField(ref section, null, 1, 1, AlwaysFalse(), FieldState.WarningShutdown), // PreEnable Failure
                IRegisterFields.CreateField(ref section, null, 2, 1, AlwaysFalse(), FieldState.WarningShutdown), // General Power Failure
                IRegisterFields.CreateField(ref section, null, 3, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Temperature Warning/Fault
                IRegisterFields.CreateField(ref section, null, 4, 1, AlwaysFalse(), FieldState.WarningShutdown), // FOLDBACK
                IRegisterFields.CreateField(ref section, null, 5, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverVoltage Warning/Fault
                IRegisterFields.CreateField(ref section, null, 6, 1, AlwaysFalse(), FieldState.WarningShutdown), // Under Voltage Warning/Fault
                IRegisterFields.CreateField(ref section, null, 7, 4, AlwaysFalse(), FieldState.WarningShutdown), // Analog FuseA Current Warning/Fault
                IRegisterFields.CreateField(ref section, null, 11, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Current Excessive Regeneration
                IRegisterFields.CreateField(ref section, null, 12, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Regeneration Power Warning/Fault
                IRegisterFields.CreateField(ref section, null, 13, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Current Static Overcurrent Warning/Fault
                IRegisterFields.CreateField(ref section, null, 14, 1, AlwaysFalse(), FieldState.WarningShutdown), // Dynamic Fault/Warning
                IRegisterFields.CreateField(ref section, null, 15, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverSpeed Warning/Fault
                IRegisterFields.CreateField(ref section, null, 16, 1, AlwaysFalse(), FieldState.WarningShutdown), // Following Error
                IRegisterFields.CreateField(ref section, null, 17, 1, AlwaysFalse(), FieldState.WarningShutdown), // Value 0 or not used at this time
                IRegisterFields.CreateField(ref section, null, 18, 1, AlwaysFalse(), FieldState.WarningShutdown), // Application Warning/Fault
                IRegisterFields.CreateField(ref section, null, 19, 5, AlwaysFalse(), FieldState.WarningShutdown), // Analog FuseA Current Fault/Warning
                IRegisterFields.CreateField(ref section, null, 24, 1, AlwaysFalse(), FieldState.WarningShutdown), // Runaway Warning/Fault
                IRegisterFields.CreateField(ref section, null, 25, 1, AlwaysFalse(), FieldState.WarningShutdown), // MotorShorted Warning/Fault
                IRegisterFields.CreateField(ref section, null, 26, 2, AlwaysFalse(), FieldState.WarningShutdown), // Motor Phase A-B Open
                IRegisterFields.CreateField(ref section, null, 28, 1, AlwaysFalse(), FieldState.WarningShutdown), // Hardware Fault
                IRegisterFields.CreateField(ref section, null, 29, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Regeneration Fault
                IRegisterFields.CreateField(ref section, null, 30, 1, AlwaysFalse(), FieldState.WarningShutdown), // PositionLimitExceeded Warning/Fault
                IRegisterFields.CreateField(ref section, null, 31, 1, AlwaysFalse(), FieldState.WarningShutdown), // Safty Input Fault

                IRegisterFields.CreateInitialField(out section, null, 32, 1, AlwaysFalse(), FieldState.WarningShutdown), // Cyclic Fault
                IRegisterFields.CreateField(ref section, null, 33, 1, AlwaysFalse(), FieldState.WarningShutdown), // Encoder Related
                IRegisterFields.CreateField(ref section, null, 34, 1, AlwaysFalse(), FieldState.WarningShutdown), // Command Related
                IRegisterFields.CreateField(ref section, null, 35, 1, AlwaysFalse(), FieldState.WarningShutdown), // HwFeedbackMismatch
                IRegisterFields.CreateField(ref section, null, 36, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverCurrent Fault
                IRegisterFields.CreateField(ref section, null, 37, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverTemp Fault
                IRegisterFields.CreateField(ref section, null, 38, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverVoltage Fault
                IRegisterFields.CreateField(ref section, null, 39, 1, AlwaysFalse(), FieldState.WarningShutdown), // Under Voltage Fault
                IRegisterFields.CreateField(ref section, null, 40, 1, AlwaysFalse(), FieldState.WarningShutdown), // MotorShortCircuit Fault
                IRegisterFields.CreateField(ref section, null, 41, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Current Regeneration Fault
                IRegisterFields.CreateField(ref section, null, 42, 1, AlwaysFalse(), FieldState.WarningShutdown), // FuseA Current Fault
                IRegisterFields.CreateField(ref section, null, 43, 1, AlwaysFalse(), FieldState.WarningShutdown), // FollowingError Fault
                IRegisterFields.CreateField(ref section, null, 44, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverSpeed fault
                IRegisterFields.CreateField(ref section, null, 45, 1, AlwaysFalse(), FieldState.WarningShutdown), // Other Faults
                IRegisterFields.CreateField(ref section, null, 46, 1, AlwaysFalse(), FieldState.WarningShutdown), // HwFeedback Fault
                IRegisterFields.CreateField(ref section, null, 47, 1, AlwaysFalse(), FieldState.WarningShutdown), // BLDC - COMMUTATION FAULT
                IRegisterFields.CreateField(ref section, null, 48, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Fault
                IRegisterFields.CreateField(ref section, null, 49, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Temp
                IRegisterFields.CreateField(ref section, null, 50, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Short
                IRegisterFields.CreateField(ref section, null, 51, 1, AlwaysFalse(), FieldState.WarningShutdown), // Position Limit
                IRegisterFields.CreateField(ref section, isAcGreenPlatform && is526OrLater ? "ACPowerLost" : null, 52, 1, null, FieldState.WarningShutdown), // AC Power Missing on EtherCAT
                IRegisterFields.CreateField(ref section, isAcGreenPlatform && is526OrLater ? "ACPhaseLost" : null, 53, 1, null, FieldState.WarningShutdown), // Possible AC loss of a phase
                IRegisterFields.CreateField(ref section, null, 54, 1, AlwaysFalse(), FieldState.WarningShutdown), // Brake Current Fault
                IRegisterFields.CreateField(ref section, null, 55, 1, AlwaysFalse(), FieldState.WarningShutdown), // Motor Configuration Fault
                IRegisterFields.CreateField(ref section, null, 56, 1, AlwaysFalse(), FieldState.WarningShutdown), // Post-Move Position Error
                IRegisterFields.CreateField(ref section, null, 57, 1, AlwaysFalse(), FieldState.WarningShutdown), // Step rate fault
                IRegisterFields.CreateField(ref section, null, 58, 1, AlwaysFalse(), FieldState.WarningShutdown), // AmpEnableFail
                IRegisterFields.CreateField(ref section, null, 59, 1, AlwaysFalse(), FieldState.WarningShutdown), // Reserved
                IRegisterFields.CreateField(ref section, null, 60, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bus Comms Missing
                IRegisterFields.CreateField(ref section, null, 61, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bus Frequency Missing
                IRegisterFields.CreateField(ref section, null, 62, 1, AlwaysFalse(), FieldState.WarningShutdown), // Cyclic Amp Enable
                IRegisterFields.CreateField(ref section, null, 63, 1, AlwaysFalse(), FieldState.WarningShutdown), // Control Loop Overflow

                // Non Cyclic Fault/Warning 
                IRegisterFields.CreateInitialField(out section, null, 64, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverVoltage Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 65, 1, AlwaysFalse(), FieldState.WarningShutdown), // Under Voltage Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 66, 1, AlwaysFalse(), FieldState.WarningShutdown), // Dynamic Non Cyclic  Warning/Fault
                IRegisterFields.CreateField(ref section, null, 67, 1, AlwaysFalse(), FieldState.WarningShutdown), // Running Away Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 68, 1, AlwaysFalse(), FieldState.WarningShutdown), // OverSpeed Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 69, 1, AlwaysFalse(), FieldState.WarningShutdown), // Following Error Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 70, 1, AlwaysFalse(), FieldState.WarningShutdown), // Value 0 or not used at this time
                IRegisterFields.CreateField(ref section, null, 71, 1, AlwaysFalse(), FieldState.WarningShutdown), // Application Non Cyclic Warning/Faul
                IRegisterFields.CreateField(ref section, null, 72, 1, AlwaysFalse(), FieldState.WarningShutdown), // Analog FuseA Current Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 73, 1, AlwaysFalse(), FieldState.WarningShutdown), // MotorShorted Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 74, 1, AlwaysFalse(), FieldState.WarningShutdown), // Motor Phase A-B Open NonCyclic
                IRegisterFields.CreateField(ref section, null, 75, 1, AlwaysFalse(), FieldState.WarningShutdown), // Safty Input Fault
                IRegisterFields.CreateField(ref section, null, 76, 1, AlwaysFalse(), FieldState.WarningShutdown), // Hardware Fault
                IRegisterFields.CreateField(ref section, null, 77, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Regeneration Fault
                IRegisterFields.CreateField(ref section, null, 78, 1, AlwaysFalse(), FieldState.WarningShutdown), // Brownout NonCyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 79, 1, AlwaysFalse(), FieldState.WarningShutdown), // PositionLimitExceeded NonCyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 80, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Temperature Non Cyclic
                IRegisterFields.CreateField(ref section, null, 81, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Regeneration Power NonCyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 82, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Current Static Overcurrent Non Cyclic Warning/Fault
                IRegisterFields.CreateField(ref section, null, 83, 1, AlwaysFalse(), FieldState.WarningShutdown), // Over Current Excessive Regeneration Non Cyclic
                IRegisterFields.CreateField(ref section, null, 84, 1, AlwaysFalse(), FieldState.WarningShutdown), // Analog FuseA Current Fault Non Cyclic
                IRegisterFields.CreateField(ref section, null, 85, 1, AlwaysFalse(), FieldState.WarningShutdown), // FOLDBACK Non Cyclic
                IRegisterFields.CreateField(ref section, null, 86, 1, AlwaysFalse(), FieldState.WarningShutdown), // General Power Failure NonCyclic
                IRegisterFields.CreateField(ref section, null, 87, 1, AlwaysFalse(), FieldState.WarningShutdown), // PreEnable Failure NonCyclic
                IRegisterFields.CreateField(ref section, is526OrLater ? "BusVoltageUnderOperatingV" : null, 88, 1, null, FieldState.WarningShutdown), // Bus Voltage is under the allowed operating voltage
                IRegisterFields.CreateField(ref section, null, 89, 1, AlwaysFalse(), FieldState.WarningShutdown), // BLDC - COMMUTATION FAULT
                IRegisterFields.CreateField(ref section, null, 90, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Fault
                IRegisterFields.CreateField(ref section, null, 91, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Temp
                IRegisterFields.CreateField(ref section, null, 92, 1, AlwaysFalse(), FieldState.WarningShutdown), // Bridge Short
                IRegisterFields.CreateField(ref section, null, 93, 1, AlwaysFalse(), FieldState.WarningShutdown), // Position Limit
                IRegisterFields.CreateField(ref section, null, 94, 1, AlwaysFalse(), FieldState.WarningShutdown), // Encoder Non Cyclic
                IRegisterFields.CreateField(ref section, null, 95, 1, AlwaysFalse(), FieldState.WarningShutdown) // Command Non Cyclic
            };
        }

        /// <summary>
        /// Set once in the constructor and only read in GetFields, for the platform and firmware
        /// checks.
        /// </summary>
        private readonly sFndCLIWrapper.cliINode m_node;
    }
}
