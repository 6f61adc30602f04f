/*
 * Builds the ordered bit-field list for a node's application configuration register. It chooses
 * between two 32-bit layouts by node ID: one shared by the EtherCAT and the EtherNet/IP native
 * drive, and one for every other ID. Within a layout, some labels are kept or set to null by the
 * firmware version code and by MicroLoop, EtherCAT and advanced-model checks. All of these are
 * computed fresh from the node on each GetFields call. Each entry gives a label, a start bit, a
 * width, no visibility predicate and a FieldState kind, and the entries are chained through one
 * BitVector32.Section in bit order.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for CPMAppConfig registers (IM/CPM/DPM/AMP/IPM/PPX)
    /// </summary>
    internal class CpmAppConfigFields : IRegisterFields
    {
        /// <summary>
        /// Node whose ID and firmware version decide the layout and labels. GetFields dereferences
        /// it on every call without a check, so it must be non-null.
        /// </summary>
        private readonly cliINode m_node;
        /// <summary>
        /// Only stores the node; every decision is made later, inside GetFields.
        /// </summary>
        internal CpmAppConfigFields(cliINode node) { m_node = node; }

        /// <summary>
        /// Gets the field definitions for a CPMAppConfig register
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Compared as a plain integer. A version code of 0x1600 is below the threshold and
            // leaves bits 20 to 22 with a null label in the default layout. A code of
            // 0x1601 or higher labels them DisableAction.
            bool hasDisableAction = m_node.Info.FirmwareVersionCode.Value() >= 0x1601;     // 1.6.1 added DisableAction bits 20-22 in Mode register (Homing E-Stop feature); was Reserved before that.
            // Used only in the default layout, to label bit 15.
            bool hasMode4Options = m_node.Info.FirmwareVersionCode.Value() >= 0x2000;      // 2.0.0 added LimitMode Mode 4 options, StrictSync, DisablePrecisionHoming, LimitRampStop
            // Either this or isCPX selects the first layout. isPPX then also decides whether bit
            // 25 is labelled StatusLedMode, so the EtherNet/IP native drive gets the same layout
            // with that bit unnamed.
            bool isPPX = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_EC;
            bool isCPX = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            // Only affects the default layout, where it decides whether the two-bit field at bits
            // 6 and 7 carries the TriggerGroup label.
            bool isAdvanced = HelperFunctions.IsAdvanced(m_node.Info.Ex.NodeID, m_node.Info.NodeType());
            // Checked inside the default layout to label bits 17 and 18.
            bool isML = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP;

            // Unassigned until the first entry's CreateInitialField sets it through out. Later
            // entries read and pass it by ref in initializer order.
            BitVector32.Section section;
            // Every layout covers exactly 32 bits because each start equals the previous start
            // plus its width. In the first layout 1 + 4 = 5, 5 + 6 = 11 and 13 + 10 = 23, ending
            // with 28 + 4 = 32. The same setting can sit at different bits per layout:
            // FoldbackMoveDone is at bit 23 for the two drives but at bit 26 elsewhere. Unlabelled
            // multi-bit fields, such as bits 1 to 4 and 13 to 22 here, still hold their place in
            // the chain.
            return (isPPX || isCPX)
                // Interact+
                ? new List<FieldDefinition>()
                {
                    /* 0 */ IRegisterFields.CreateInitialField(out section, "TrqThrottleDuringTrkErr", 0, 1, null, FieldState.OnOff),
                    /* 1 */ IRegisterFields.CreateField(ref section, null, 1, 4, null, FieldState.OnOff),
                    /* 5 */ IRegisterFields.CreateField(ref section, null, 5, 6, null, FieldState.OnOff),
                    /* 11 */ IRegisterFields.CreateField(ref section, "RampIntoSoftLimits", 11, 1, null, FieldState.OnOff),
                    /* 12 */ IRegisterFields.CreateField(ref section, "RampAfterHardLimits", 12, 1, null, FieldState.OnOff),
                    /* 13 */ IRegisterFields.CreateField(ref section, null, 13, 10, null, FieldState.OnOff),
                    /* 23 */ IRegisterFields.CreateField(ref section, "FoldbackMoveDone", 23, 1, null, FieldState.DisableEnable),
                    /* 24 */ IRegisterFields.CreateField(ref section, "UseHomeOffsetInSoftLims", 24, 1, null, FieldState.EnableDisable),
                    /* 25 */ IRegisterFields.CreateField(ref section, isPPX ? "StatusLedMode" : null, 25, 1, null, FieldState.DisableEnable),
                    /* 26 */ IRegisterFields.CreateField(ref section, null, 26, 1, null, FieldState.OnOff),
                    /* 27 */ IRegisterFields.CreateField(ref section, "KeepDynamicBrakeOn", 27, 1, null, FieldState.OnOff),
                    /* 28 */ IRegisterFields.CreateField(ref section, null, 28, 4, null, FieldState.OnOff)
                }
                // Others
                : new List<FieldDefinition>()
                {
                    /* 0 */ IRegisterFields.CreateInitialField(out section, "Mode", 0, 6, null, FieldState.AppMode),
                    /* 6 */ IRegisterFields.CreateField(ref section, isAdvanced ? "TriggerGroup" : null, 6, 2, null, FieldState.TriggerGroup),
                    /* 8 */ IRegisterFields.CreateField(ref section, "LimitMode", 8, 3, null, FieldState.LimitMode),
                    /* 11 */ IRegisterFields.CreateField(ref section, "LimitRampStop", 11, 1, null, FieldState.LimitStopType),
                    /* 12 */ IRegisterFields.CreateField(ref section, null, 12, 2, null, FieldState.OnOff),
                    /* 14 */ IRegisterFields.CreateField(ref section, "DirInputReverse", 14, 1, null, FieldState.InvertDirection),
                    /* 15 */ IRegisterFields.CreateField(ref section, hasMode4Options ? "DisablePrecisionHoming" : null, 15, 1, null, FieldState.EnableDisable),
                    /* 16 */ IRegisterFields.CreateField(ref section, "OffsetMoveInHomeDir", 16, 1, null, FieldState.OffsetDirection),
                    /* 17 */ IRegisterFields.CreateField(ref section, isML ? "MagAlignDRefine" : null, 17, 1, null, FieldState.DisableEnable),
                    /* 18 */ IRegisterFields.CreateField(ref section, isML ? "Check5VLoad" : null, 18, 1, null, FieldState.DisableEnable),
                    /* 19 */ IRegisterFields.CreateField(ref section, "HomingDirection", 19, 1, null, FieldState.HomingDirection),
                    /* 20 */ IRegisterFields.CreateField(ref section, hasDisableAction ? "DisableAction" : null, 20, 3, null , FieldState.DisableAction),
                    /* 23 */ IRegisterFields.CreateField(ref section, null, 23, 3, null , FieldState.OnOff),
                    /* 26 */ IRegisterFields.CreateField(ref section, "FoldbackMoveDone", 26, 1, null, FieldState.DisableEnable),
                    /* 27 */ IRegisterFields.CreateField(ref section, "KeepDynamicBrakeOn", 27, 1, null, FieldState.OnOff),
                    /* 28 */ IRegisterFields.CreateField(ref section, null, 28, 2, null, FieldState.OnOff),
                    /* 30 */ IRegisterFields.CreateField(ref section, "HomingStyle", 30, 1, null, FieldState.HomingStyle),
                    /* 31 */ IRegisterFields.CreateField(ref section, null, 31, 1, null, FieldState.OnOff)
                };
        }
    }
}
