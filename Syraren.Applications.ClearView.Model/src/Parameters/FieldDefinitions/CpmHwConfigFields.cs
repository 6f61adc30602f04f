/*
 * Builds the ordered bit-field list for a node's hardware configuration register: one 32-bit
 * layout for every ID. Most labels depend on firmware version thresholds and on MicroLoop and
 * advanced-model checks. The two power-source bits also carry a visibility predicate built from
 * the node's hardware platform, and all entries are chained through one BitVector32.Section in
 * bit order.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for CPMHwConfig Registers (IM/CPM/DPM/AMP/IPM/PPX)
    /// </summary>
    internal class CpmHwConfigFields : IRegisterFields
    {
        /// <summary>
        /// Node whose ID, firmware version and hardware platform drive every choice in GetFields.
        /// It is dereferenced without a check, so it must be non-null.
        /// </summary>
        private readonly cliINode m_node;
        /// <summary>
        /// Only stores the node; nothing is read until GetFields or the predicate helper runs.
        /// </summary>
        internal CpmHwConfigFields(cliINode node) { m_node = node; }

        // Visibility helper for the bus power fields below
        private Predicate<uint> IsACGreenOrValIsNonZero()
        {
            // Read once, when the predicate is built during GetFields. The returned lambda keeps
            // this result even if the node's info changes afterwards, and each of bits 16 and 17
            // gets its own capture.
            bool isAcGreen = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN;
            // On AC Green hardware the test holds for any value, 0 included. Elsewhere it holds
            // only for a nonzero value, so a bit read as 0 fails and a bit read as 1 passes.
            return (value => isAcGreen || value != 0);
        }


        /// <summary>
        /// Gets the fields for the CpmHwConfig register
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // With a version code of 0x1600 this is true but the power-source check below is
            // false. The layout then labels bits 7, 8 and 15 but leaves bits 16 and 17
            // with null labels.
            bool isVrsModeSettingPresent = m_node.Info.FirmwareVersionCode.Value() >= 0x1600;            //1.6.0 added VRS mode setting
            // Gates only the labels of bits 16 and 17. Their predicate is
            // attached whether or not the label is present.
            bool isPowerSourceSettingPresent = m_node.Info.FirmwareVersionCode.Value() >= 0x1601;        //1.6.1 added Bus Power Source setting
            // Gates the most labels. It controls bits 9, 19, 24 and 31 on
            // its own, and bits 0, 18 and 27 to 29 together with isML. A MicroLoop with a code
            // below 0x2000 therefore leaves those bits unnamed as well.
            bool hasPrecisionHomingOption = m_node.Info.FirmwareVersionCode.Value() >= 0x2000;    //2.0.0 added Homing Extended (extra setting) and Precision homing options
            // Used for the capture-source labels at bits 4 to 6 and
            // the capture-trigger labels at bits 10 and 11.
            bool isAdvanced = HelperFunctions.IsAdvanced(m_node.Info.Ex.NodeID, m_node.Info.NodeType());
            // Combined with the precision-homing threshold.
            bool isML = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP;

            // Unassigned until the first entry's CreateInitialField sets it through out. Each
            // following CreateField then receives it by ref in order.
            BitVector32.Section section;
            // The widths sum to 32: single bits up to 19, then 20 + 4 = 24, then 24 + 3 = 27, then
            // single bits 27 to 31.
            return new List<FieldDefinition>()
                {
                    /* 0 */ IRegisterFields.CreateInitialField(out section, hasPrecisionHomingOption && isML ? "MotorType" : null, 0, 4, null, FieldState.MotorType),
                    /* 4 */ IRegisterFields.CreateField(ref section, isAdvanced ? "A After Start Source" : null, 4, 1, null, FieldState.CommandedMeasured),
                    /* 5 */ IRegisterFields.CreateField(ref section, isAdvanced ? "B Before End Source" : null, 5, 1, null, FieldState.CommandedMeasured),
                    /* 6 */ IRegisterFields.CreateField(ref section, isAdvanced ? "At Position Capture Source" : null, 6, 1, null, FieldState.CommandedMeasured),
                    /* 7 */ IRegisterFields.CreateField(ref section, isVrsModeSettingPresent ? "VRSEnable" : null, 7, 1, null, FieldState.OnOff),
                    /* 8 */ IRegisterFields.CreateField(ref section, isVrsModeSettingPresent ? "VectorValidation" : null, 8, 1, null, FieldState.OnOff),
                    /* 9 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption ? "Drive Heater Enable" : null, 9, 1, null, FieldState.HeaterDisableEnable),
                    /* 10 */ IRegisterFields.CreateField(ref section, isAdvanced ? "Capture position when Input A..." : null, 10, 1, null, FieldState.TurnsOffOn),
                    /* 11 */ IRegisterFields.CreateField(ref section, isAdvanced ? "Capture position when Input B..." : null, 11, 1, null, FieldState.TurnsOffOn),
                    /* 12 */ IRegisterFields.CreateField(ref section, "Scope Sampling", 12, 1, null, FieldState.Oversampling),
                    /* 13 */ IRegisterFields.CreateField(ref section, "CommutationInitiation", 13, 1, null, FieldState.CommutationInitiation),
                    /* 14 */ IRegisterFields.CreateField(ref section, "HomingType", 14, 1, null, FieldState.HomingType),
                    /* 15 */ IRegisterFields.CreateField(ref section, isVrsModeSettingPresent ? "Step Position Format" : null, 15, 1, null, FieldState.StepDirQuad),
                    /* 16 */ IRegisterFields.CreateField(ref section, isPowerSourceSettingPresent ? "Bus Power Source" : null, 16, 1, IsACGreenOrValIsNonZero(), FieldState.ACPower),
                    /* 17 */ IRegisterFields.CreateField(ref section, isPowerSourceSettingPresent ? "AC Source Type" : null, 17, 1, IsACGreenOrValIsNonZero(), FieldState.ACPhase),
                    /* 18 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption && isML ? "IndexAvailable" : null, 18, 1, null, FieldState.NoYes),
                    /* 19 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption ? "Encoder Heater" : null, 19, 1, null, FieldState.HeaterDisableEnable),
                    /* 20 */ IRegisterFields.CreateField(ref section, "CommutationModes", 20, 4, null, FieldState.CommutationModes),
                    /* 24 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption ? "HomingExtended" : null, 24, 3, null, FieldState.HomingExtended),
                    /* 27 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption && isML ? "IndexVectorRefinement" : null, 27, 1, null, FieldState.OnOff),
                    /* 28 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption && isML ? "EncoderDirSwap" : null, 28, 1, null, FieldState.OnOff),
                    /* 29 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption && isML ? "PhaseDirSwap" : null, 29, 1, null, FieldState.OnOff),
                    /* 30 */ IRegisterFields.CreateField(ref section, "UsingBlower", 30, 1, null, FieldState.NoYes),
                    /* 31 */ IRegisterFields.CreateField(ref section, hasPrecisionHomingOption ? "Input Filter" : null, 31, 1, null, FieldState.NormalLowSpeed)
                 };
        }
    }
}
