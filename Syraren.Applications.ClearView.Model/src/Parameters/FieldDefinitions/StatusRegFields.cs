/*
 * Builds the list of named bit fields that describes a drive's status register, choosing one of
 * two layouts from the node's ID. Each layout is a single list expression. CreateInitialField
 * starts a chain of BitVector32 sections in the shared bits variable, and each following
 * CreateField receives that variable by ref, so the entries must stay in ascending bit order. Each
 * entry gives a field name, its starting bit, its width and the FieldState used to show its value.
 * The node is read only for its ID, and every call builds a new list.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Register description for the status register; the layout depends on the node given at
    /// construction.
    /// </summary>
    internal class StatusRegFields : IRegisterFields
    {
        /// <summary>
        /// Node whose ID picks the layout; it is read on each GetFields call rather than cached, so
        /// the choice follows the node's current info.
        /// </summary>
        private readonly cliINode m_node;

        /// <summary>
        /// The node is stored as given with no null check, so a null node fails only when GetFields
        /// reads its info.
        /// </summary>
        internal StatusRegFields(cliINode node) => m_node = node;

        /// <summary>
        /// Returns a new list on each call. Within each chain the offsets are contiguous: every
        /// entry starts at the previous start plus the previous bitSize. Widening one field
        /// therefore means shifting the offset of every later entry in that chain.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Holds the section state for a chain. CreateInitialField assigns it through out and
            // each CreateField takes it by ref, so the calls depend on the left-to-right
            // evaluation order of the list initializer.
            BitVector32.Section bits;

            // Note that TEKSM statues is the same on 934 as XPSMC (sFND) and TPIO
            if (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB)
            {
                // The I/O hub gets a 40-bit layout with OnOff flags and four 2-bit MotorStatus
                // fields. A BitVector32 holds only 32 bits, so bits 0–31 form the first chain, and
                // the entry at bit 32 restarts with CreateInitialField for the link error and
                // timeout flags at 32–39. Each motor status field holds 0 to 3. For example,
                // Mtr1Status starts at 23 and covers 23–24, so Mtr2Status starts at 25. Mtr3Status
                // ends at 28, which puts CommandActive at 29. The null-named entries at 16, 18, 20
                // and 31 still take up their bits, so later offsets stay aligned.
                return new List<FieldDefinition>
                {
                    IRegisterFields.CreateInitialField(out bits, "VSupplyOverVoltage",      0, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "VSupplyUnderVoltage",     1, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "OutputDriverOverload",    2, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "OutputDriverReset",       3, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Overloaded5V",            4, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "OutputOverloaded",        5, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EipConnectionActive",     6, bitSize: 1, state: FieldState.OnOff),

                    IRegisterFields.CreateField(ref bits,        "AdcCalInvalid",           7, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "AdcTimeout",              8, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EthernetDisconnect",      9, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EthernetRemoteFault",     10, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EthernetPhyInitFailed",   11, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "DhcpSuccess",             12, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EncInIndex",              13, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "EncInQuadError",          14, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "DacCalInvalid",           15, bitSize: 1, state: FieldState.OnOff),

                    IRegisterFields.CreateField(ref bits,        null,                      16, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "LinkAUp",                 17, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        null,                      18, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "LinkBUp",                 19, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        null,                      20, bitSize: 1, state: FieldState.OnOff),

                    IRegisterFields.CreateField(ref bits,        "Mtr0Status",              21, bitSize: 2, state: FieldState.MotorStatus),
                    IRegisterFields.CreateField(ref bits,        "Mtr1Status",              23, bitSize: 2, state: FieldState.MotorStatus),
                    IRegisterFields.CreateField(ref bits,        "Mtr2Status",              25, bitSize: 2, state: FieldState.MotorStatus),
                    IRegisterFields.CreateField(ref bits,        "Mtr3Status",              27, bitSize: 2, state: FieldState.MotorStatus),

                    IRegisterFields.CreateField(ref bits,        "CommandActive",           29, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "CsmActive",               30, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        null,                      31, bitSize: 1, state: FieldState.OnOff),

                    IRegisterFields.CreateInitialField(out bits, "Mtr0LinkError",           32, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr0LinkTimeout",         33, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr1LinkError",           34, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr1LinkTimeout",         35, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr2LinkError",           36, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr2LinkTimeout",         37, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr3LinkError",           38, bitSize: 1, state: FieldState.OnOff),
                    IRegisterFields.CreateField(ref bits,        "Mtr3LinkTimeout",         39, bitSize: 1, state: FieldState.OnOff),
                };
            }
            else // sFND or TPIO
            {
                // Every other node ID gets this 48-bit layout, shown with ZeroOne state except
                // WasHomed (HomingPerformed) and InMotion (InMotion). As in the hub's branch, the
                // entry at bit 32 restarts the section chain because bits 0–31 already fill a
                // BitVector32. The only multi-bit fields are InMotion at 32–33 and ShutdownState
                // at 40–41. That is why InDisableStop starts at 34 and HwFailure at 42. The null
                // entries at 7, 26, 27 and 36 reserve their bits so the named fields keep their
                // positions.
                return new List<FieldDefinition>
                {
                    IRegisterFields.CreateInitialField(out bits, "Warning",         0, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "UserAlert",       1, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "NotReady",        2, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "MoveBufAvail",    3, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "Ready",           4, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "PowerEvent",      5, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "AlertPresent",    6, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        null,              7, bitSize: 1, state: FieldState.ZeroOne),

                    IRegisterFields.CreateField(ref bits,        "InPosLimit",      8, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InNegLimit",      9, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "MotionBlocked",   10, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "WasHomed",        11, bitSize: 1, state: FieldState.HomingPerformed), // XPS and sFND ONLY!
                    IRegisterFields.CreateField(ref bits,        "Homing",          12, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "GoingDisabled",   13, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "StatusEvent",     14, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "Enabled",         15, bitSize: 1, state: FieldState.ZeroOne),

                    IRegisterFields.CreateField(ref bits,        "MoveCancelled",   16, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "MoveDone",        17, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "OutOfRange",      18, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "BFromEnd",        19, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "AbovePosn",       20, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "AtTargetVel",     21, bitSize: 1, state: FieldState.ZeroOne),

                    IRegisterFields.CreateField(ref bits,        "InA",             22, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InB",             23, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InvInA",          24, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InvInB",          25, bitSize: 1, state: FieldState.ZeroOne),

                    IRegisterFields.CreateField(ref bits,        null,              26, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        null,              27, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "AFromStart",      28, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "MoveCmdNeg",      29, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "Disabled",        30, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "TimerExpired",    31, bitSize: 1, state: FieldState.ZeroOne),

                    IRegisterFields.CreateInitialField(out bits, "InMotion",        32, bitSize: 2, state: FieldState.InMotion),
                    IRegisterFields.CreateField(ref bits,        "InDisableStop",   34, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InControlledStop",35, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        null,              36, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "VectorSearch",    37, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "MoveCmdComplete", 38, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "InHardStop",      39, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "ShutdownState",   40, bitSize: 2, state: FieldState.ZeroOne),

                    IRegisterFields.CreateField(ref bits,        "HwFailure",       42, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "TriggerArmed",    43, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "StepsActive",     44, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "IndexMtr",        45, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "SoftwareInputs",  46, bitSize: 1, state: FieldState.ZeroOne),
                    IRegisterFields.CreateField(ref bits,        "RefiningVector",  47, bitSize: 1, state: FieldState.ZeroOne),
                };
            }
        }
    }
}
