/*
 * Builds the field layout of a 96-bit alert register for one node as a list of FieldDefinition
 * entries. Each entry gives a name, a starting bit, a bit width, a predicate and a FieldStatesEnum
 * member. The node passed to the constructor is kept and read only in GetFields, where its
 * hardware platform picks the name of one bit. GetFields passes a single section value through the
 * IRegisterFields helpers: CreateInitialField opens it at bits 0, 32 and 64, and each following
 * CreateField receives it by reference, so every entry depends on the ones listed before it.
 */
using System;
using System.Collections.Generic;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Implements IRegisterFields for the alert register and holds no state beyond the node, so
    /// GetFields can be called repeatedly and rebuilds the whole list each time.
    /// </summary>
    internal class AlertRegFields : IRegisterFields
    {
        /// <summary>
        /// The platform of this node is queried on every GetFields call, not once at construction,
        /// so the name chosen for bit 57 follows the platform reported at the time of the call.
        /// </summary>
        private readonly cliINode m_node;

        /// <summary>
        /// Stores the node as given without checking it; a null node is not rejected here and only
        /// surfaces when GetFields dereferences m_node.Info, which throws NullReferenceException.
        /// </summary>
        internal AlertRegFields(cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Returns a new predicate that is true for any nonzero value and false only for 0, so for
        /// a one-bit field an input of 1 passes and 0 does not. Every entry in GetFields gets this
        /// predicate, including the unnamed ones.
        /// </summary>
        private Predicate<uint> ShowIfNonZero()
        {
            // Captures neither a local nor a field, so the same test applies to every field, and
            // because the input is a uint no negative value can reach it.
            return value => value != 0;
        }

        /// <summary>
        /// Produces 88 entries whose literal offsets and widths cover bits 0 through 95 without
        /// gaps or overlaps, each offset equal to the previous offset plus its width. For example,
        /// the unnamed entry at bit 7 spans 4 bits, so HwPowerProblem starts at 11; the unnamed
        /// 5-bit entry at 19 ends at 23, so NetVoltageLow starts at 24. Entries with a null name
        /// still take up their bits, which keeps every later offset in place, and nothing here
        /// computes offsets, so removing an entry means shifting the following ones by hand.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // True only when the node reports the ML hardware platform. It changes nothing but the
            // name of bit 57, which reads MLError on ML and MtrCommBadState on every other
            // platform, while that entry's offset, width, predicate and states stay the same.
            bool isMl = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_ML;

            // The collection initializer adds entries in written order, and that order matters.
            // section is assigned by the out argument of CreateInitialField and then passed by ref
            // to each following CreateField, so moving an entry across one of the restarts at bits
            // 32 and 64 would change the section value it receives. The three CreateInitialField
            // calls split the 96 bits into groups 0 to 31, 32 to 63 and 64 to 95. The first
            // declares section with out var and the later two reuse it with plain out.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "FwSelfTest", 0, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwNetBufferOverrun", 1, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwError0", 2, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwError1", 3, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwStackOverrun", 4, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwWatchdogRestarted", 5, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwInvalidConfiguration", 6, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 7, 4, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwPowerProblem", 11, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwClockProblem", 12, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwEEPROMdead", 13, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwFlashCorrupt", 14, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwFlashChanged", 15, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwRAM", 16, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwADC", 17, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwADCsat", 18, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 19, 5, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NetVoltageLow", 24, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NetWatchdog", 25, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 26, 2, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "EStopped", 28, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ConfigOutOfDate", 29, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "RunTimeErr", 30, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 31, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateInitialField(out section, "FwBadDataAcqState", 32, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwMoveGenMisc", 33, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwMoveGenOffTarget", 34, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwMoveGenRange", 35, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "JrkLimRequestBad", 36, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MoveBufUnderrun", 37, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "JrkLimVelRequestBad", 38, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MoveSpecAltered", 39, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "PhaseSensorFailed", 40, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "LimSwitchActivated", 41, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "SoftLimitExceeded", 42, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FwMoveBufOverrunLockdown", 43, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Io5VSupplyOverload", 44, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Mv2SwMaxIndexWarn", 45, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoGPO0overload", 46, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoGPO1overload", 47, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoGPOdetector", 48, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoGPOoverload", 49, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoInvalidInputs", 50, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IoInvalidInputsLkdn", 51, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ACPowerLost", 52, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ACPhaseLost", 53, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IEXlinkMultiGlitch", 54, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrTempLow", 55, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrCommBadSeq", 56, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, isMl ? "MLError" : "MtrCommBadState", 57, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrVectorBad", 58, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrVectorCrit", 59, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrEncGlitch", 60, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrEncOverspeed", 61, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "LdEncGlitch", 62, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "LdEncOverspeed", 63, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateInitialField(out section, "MtrPhaseOverload", 64, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrThermalOverload", 65, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrBadSetupParams", 66, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HardStopBrokeFree", 67, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "SvoTracking", 68, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "TrackingShutdown", 69, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "RMSOverload", 70, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "RMSOverloadShutdown", 71, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "SvoCoupling", 72, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "SvoStepNoise", 73, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusVoltSat", 74, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "TrqSat", 75, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoCommSweepFailed", 76, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoCommSweepReversed", 77, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoCommFailed", 78, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IndexCountZeroWarn", 79, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "DriveTempHigh", 80, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "StatorTempHigh", 81, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusOverCurrent", 82, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusOverVoltage", 83, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusVoltageLow", 84, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusRMSOverload", 85, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "FanSpeedLow", 86, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrEncIndexMissing", 87, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "BusVoltageUnderOperatingV", 88, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoCommBusLow", 89, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoCommSetupErr", 90, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HomeLimLockdown", 91, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "TravelLimLockdown", 92, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrEncIndexMisplaced", 93, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "StepsDuringPosnRecovery", 94, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "AbsPosnIndexErr", 95, 1, ShowIfNonZero(), FieldStatesEnum.OnOff),
            };
        }
    }
}
