/*
 * Describes a 96-position shutdown mask as three groups of 32, one per BitVector32 word,
 * restarting the section chain with CreateInitialField at 0, 32 and 64. Only three positions can
 * receive labels, and only when conditions read from the node hold. ACPowerLost and ACPhaseLost at
 * 52 and 53 need both the ClearView hardware platform and a firmware version code of at least
 * 5639, while BusVoltageUnderOperatingV at 88 needs only the firmware condition. Every other entry
 * is unnamed and carries the AlwaysFalse predicate, whereas the three conditional entries pass
 * null for visibility. The node is supplied at construction and read again on each GetFields call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class EventShutdownMaskFields : IRegisterFields
    {
        /// <summary>
        /// The node is stored without checking it. A null node is accepted here, but the first
        /// GetFields call then throws NullReferenceException when it reads m_node.Info.
        /// </summary>
        internal EventShutdownMaskFields(sFndCLIWrapper.cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Returns a predicate that rejects every value, so both 0 and 1 yield false. Every entry
        /// except the three conditional labels at 52, 53 and 88 uses it.
        /// </summary>
        private Predicate<uint> AlwaysFalse()
        {
            return value => false;
        }

        /// <summary>
        /// Reads both node conditions once at the start of each call, before building the list. The
        /// labels therefore reflect the node information as it stands at that call, and two calls
        /// can differ if that information differs.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // True only when the node's extended info reports the ClearView hardware platform. It
            // has effect only when combined with providesAcPowerFaultsMask at positions 52 and 53,
            // and it does not affect position 88.
            var hasDcDrivePowerInFlagsReg = m_node.Info.Ex.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.ClearView;

            // Compares the numeric firmware version code against 5639 inclusive: 5639 or above
            // gives true, and 5638 gives false. As worked cases, a ClearView node with a code of
            // 5700 gets all three labels. A node on another platform with the same code gets only
            // BusVoltageUnderOperatingV. Any node with a code of 5000 gets none of the three.
            var providesAcPowerFaultsMask = m_node.Info.FirmwareVersionCode.Value() >= 5639u;

            // A BitVector32 holds 32 bits, so one section chain cannot reach past position 31. The
            // chain is restarted with CreateInitialField at 32 and at 64, and each restart
            // replaces section through out.
            BitVector32.Section section;
            // The first group covers 0 to 31 in 24 entries, using wider ranges at 7 (width 4,
            // through 10), 19 (width 5, through 23) and 26 (width 2, through 27). The second and
            // third groups are 32 one-wide entries each, giving 88 entries in all. Within a group,
            // entries are listed in ascending position, and each receives the section left by the
            // entry before it. When a condition fails, the name of 52, 53 or 88 becomes null, but
            // its visibility stays null rather than switching to AlwaysFalse.
            var definitions = new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out section, null, 0, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 1, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 2, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 3, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 4, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 5, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 6, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 7, 4, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 11, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 12, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 13, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 14, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 15, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 16, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 17, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 18, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 19, 5, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 24, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 25, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 26, 2, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 28, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 29, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 30, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 31, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateInitialField(out section, null, 32, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 33, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 34, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 35, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 36, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 37, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 38, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 39, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 40, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 41, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 42, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 43, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 44, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 45, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 46, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 47, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 48, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 49, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 50, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 51, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, providesAcPowerFaultsMask && hasDcDrivePowerInFlagsReg ? "ACPowerLost" : null, 52, 1,
                    null, FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, providesAcPowerFaultsMask && hasDcDrivePowerInFlagsReg ? "ACPhaseLost" : null, 53, 1,
                    null, FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 54, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 55, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 56, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 57, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 58, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 59, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 60, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 61, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 62, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 63, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateInitialField(out section, null, 64, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 65, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 66, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 67, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 68, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 69, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 70, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 71, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 72, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 73, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 74, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 75, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 76, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 77, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 78, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 79, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 80, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 81, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 82, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 83, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 84, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 85, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 86, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 87, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, providesAcPowerFaultsMask ? "BusVoltageUnderOperatingV" : null, 88, 1,
                    null, FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 89, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 90, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 91, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 92, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 93, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 94, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown),
                IRegisterFields.CreateField(ref section, null, 95, 1, AlwaysFalse(), FieldStatesEnum.WarningShutdown)
            };
            // Returned as built. Every entry uses FieldStatesEnum.WarningShutdown, whether
            // labelled or not.
            return definitions;
        }

        /// <summary>
        /// Set once in the constructor and read only in GetFields, which uses it for the hardware
        /// platform and firmware version code that decide the conditional labels.
        /// </summary>
        private readonly sFndCLIWrapper.cliINode m_node;
    }
}
