/*
 * Builds the ordered list of bit fields for a node's alert register and picks one of two layouts
 * from the node's ID: a 16-bit layout for the I/O hub and a 96-bit layout for every other ID.
 * GetFields reads the node given to the constructor each time it runs, so the list follows the
 * node's info at call time. In the long layout, two labels also change for the MicroLoop and the
 * EtherNet/IP native drive.
 * Every entry is a one-bit flag with the OnOff state and its own predicate from ShowIfNonZero,
 * which holds only while the flag is set. All entries pass one BitVector32.Section variable from
 * call to call, so they must stay in bit order.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Fields for AlertRegs (MicroLoop / EtherNet/IP native drive)
    /// </summary>
    internal class AlertRegFields : IRegisterFields
    {
        /// <summary>
        /// Node whose ID picks the layout and the optional labels. GetFields dereferences it on
        /// every call without a check, so it must be non-null before GetFields is used.
        /// </summary>
        private readonly cliINode m_node;
        /// <summary>
        /// Only stores the node and reads nothing from it. Any change to the node's info before
        /// GetFields runs is therefore reflected in the returned list.
        /// </summary>
        internal AlertRegFields(cliINode node) { m_node = node; }

        /// <summary>
        /// Static because it uses no instance state. It returns a new delegate on each call, so
        /// every entry gets its own predicate object, even though all of them test the same thing.
        /// </summary>
        private static Predicate<uint> ShowIfNonZero()
        {
            // Tests the whole field value, which for these one-bit fields is only ever 0 or 1. A
            // flag read as 1 passes and a flag read as 0 fails, and nothing about the node is
            // captured.
            return (value => value != 0);
        }

        /// <summary>
        /// Gets the fields for an AlertRegs register
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Used only in the long layout. There the MicroLoop gets the label MLError at bit 57 in
            // place of MtrCommBadState, and every other node keeps MtrCommBadState.
            bool isML = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP;
            // Used only in the long layout. The EtherNet/IP native drive gets a HomingError label
            // at bit 31, and every other node leaves that bit with a null label.
            bool isCPX = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;

            // Left unassigned here. The first entry's CreateInitialField fills it through out
            // before any CreateField reads it through ref. The language requires that order, and
            // it holds because collection initializer entries are evaluated top to bottom, so the
            // initial call must stay first in each list.
            BitVector32.Section section;
            // The I/O hub's ID selects sixteen flags at bits 0 to 15, and any other ID, those two
            // drives included, gets flags 0 to 95. The same index means different things in the two
            // layouts: bit 0 is UnitRequiresRepair for the hub but FwSelfTest otherwise. Any reading
            // of a flag by position must therefore know which list the node received. The long
            // list calls CreateInitialField again at bits 32 and 64. This starts a fresh section
            // chain for each 32-bit word, since a BitVector32 holds only 32 bits.
            return (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB)
                // I/O hub
                ? new List<FieldDefinition>()
                {
                    IRegisterFields.CreateInitialField(out section, "UnitRequiresRepair", 0, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwProblemNeedsReset", 1, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwProblemNeedsClear", 2, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 3, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 4, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "ConfigLoadRequired", 5, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "EncoderNoise", 6, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "ADCOvervoltage", 7, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "EncoderConnectorOverloaded", 8, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "OutputOverloaded", 9, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "VSupplyVoltsTooLow", 10, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "VSupplyVoltsTooHigh", 11, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 12, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 13, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 14, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 15, 1, ShowIfNonZero(), FieldState.OnOff)
                }
                // Others
                : new List<FieldDefinition>()
                {
                    IRegisterFields.CreateInitialField(out section, "FwSelfTest", 0, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwNetBufferOverrun", 1, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwError0", 2, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwError1", 3, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwStackOverrun", 4, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwWatchdogRestarted", 5, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwInvalidConfiguration", 6, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 7, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "EscEepromOutOfDate", 8, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 9, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 10, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwPowerProblem", 11, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwClockProblem", 12, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwEEPROMdead", 13, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwFlashCorrupt", 14, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwFlashChanged", 15, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwRAM", 16, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwADC", 17, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HwADCsat", 18, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 19, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 20, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 21, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 22, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 23, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NetVoltageLow", 24, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NetWatchdog", 25, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 26, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, null, 27, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "EStopped", 28, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "ConfigOutOfDate", 29, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "RunTimeErr", 30, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, isCPX ? "HomingError" : null, 31, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateInitialField(out section, "FwBadDataAcqState", 32, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwMoveGenMisc", 33, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwMoveGenOffTarget", 34, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwMoveGenRange", 35, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "JrkLimRequestBad", 36, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MoveBufUnderrun", 37, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "JrkLimVelRequestBad", 38, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MoveSpecAltered", 39, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "PhaseSensorFailed", 40, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "LimSwitchActivated", 41, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "SoftLimitExceeded", 42, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FwMoveBufOverrunLockdown", 43, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "Io5VSupplyOverload", 44, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "Mv2SwMaxIndexWarn", 45, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoGPO0overload", 46, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoGPO1overload", 47, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoGPOdetector", 48, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoGPOoverload", 49, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoInvalidInputs", 50, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IoInvalidInputsLkdn", 51, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "ACPowerLost", 52, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "ACPhaseLost", 53, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IEXlinkMultiGlitch", 54, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrTempLow", 55, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrCommBadSeq", 56, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, isML ? "MLError" : "MtrCommBadState", 57, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrVectorBad", 58, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrVectorCrit", 59, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrEncGlitch", 60, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrEncOverspeed", 61, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "LdEncGlitch", 62, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "LdEncOverspeed", 63, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateInitialField(out section, "MtrPhaseOverload", 64, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrThermalOverload", 65, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrBadSetupParams", 66, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HardStopBrokeFree", 67, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "SvoTracking", 68, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "TrackingShutdown", 69, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "RMSOverload", 70, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "RMSOverloadShutdown", 71, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "SvoCoupling", 72, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "SvoStepNoise", 73, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusVoltSat", 74, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "TrqSat", 75, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NoCommSweepFailed", 76, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NoCommSweepReversed", 77, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NoCommFailed", 78, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "IndexCountZeroWarn", 79, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "DriveTempHigh", 80, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "StatorTempHigh", 81, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusOverCurrent", 82, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusOverVoltage", 83, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusVoltageLow", 84, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusRMSOverload", 85, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "FanSpeedLow", 86, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrEncIndexMissing", 87, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "BusVoltageUnderOperatingV", 88, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NoCommBusLow", 89, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "NoCommSetupErr", 90, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "HomeLimLockdown", 91, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "TravelLimLockdown", 92, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "MtrEncIndexMisplaced", 93, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "StepsDuringPosnRecovery", 94, 1, ShowIfNonZero(), FieldState.OnOff),
                    IRegisterFields.CreateField(ref section, "AbsPosnIndexErr", 95, 1, ShowIfNonZero(), FieldState.OnOff)
                };
        }
    }
}
