/*
 * Describes the 32-bit application configuration register of a node, choosing between two layouts
 * by hardware platform and naming some bits only when the node's firmware version code or node
 * type allows it. The node is read again on every GetFields call. An MN node gets a short layout
 * at once, and every other node gets the detailed one. In the detailed layout, a bit whose
 * condition fails keeps its offset and width but has a null name.
 */
using System.Collections.Generic;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class CpmAppConfigFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal CpmAppConfigFields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Version thresholds are inclusive, and because 8192 exceeds 5633, any node with
            // hasMlP12 also has hasSeViiK5.
            bool hasSeViiK5 = m_node.Info.FirmwareVersionCode.Value() >= 5633;
            bool hasMlP12 = m_node.Info.FirmwareVersionCode.Value() >= 8192;
            bool isMn = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_MN;
            bool isCus = m_node.Info.NodeType() == cliIInfo._nodeTypes.naCPM_INT;
            bool isMl = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_ML;

            // The MN layout names only bits 23 and 24; the unnamed entries of 10, 13 and 7 bits
            // fill bits 0 to 22 and 25 to 31, so the widths still sum to 32.
            if (isMn)
            {
                return new List<FieldDefinition>
                {
                    IRegisterFields.CreateInitialField(out var mnSection, null, 0, 10, null, FieldStatesEnum.OnOff),
                    IRegisterFields.CreateField(ref mnSection, null, 10, 13, null, FieldStatesEnum.OnOff),
                    IRegisterFields.CreateField(ref mnSection, "FoldbackMoveDone", 23, 1, null, FieldStatesEnum.DisableEnable),
                    IRegisterFields.CreateField(ref mnSection, "UseHomeOffsetInSoftLims", 24, 1, null, FieldStatesEnum.EnableDisable),
                    IRegisterFields.CreateField(ref mnSection, null, 25, 7, null, FieldStatesEnum.OnOff)
                };
            }

            // Worked case: a naCPM_INT node on a non-ML platform with version code 6000 gets
            // TriggerGroup at bits 6 to 7 and DisableAction at bits 20 to 22. Bits 15, 17 and 18
            // stay unnamed because 6000 is below 8192, and bit 18 would also need the ML platform.
            // Widths run contiguously from 0 and end at bit 31.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "Mode", 0, 6, null, FieldStatesEnum.AppMode),
                IRegisterFields.CreateField(ref section, isCus ? "TriggerGroup" : null, 6, 2, null, FieldStatesEnum.TriggerGroup),
                IRegisterFields.CreateField(ref section, "LimitMode", 8, 3, null, FieldStatesEnum.LimitMode),
                IRegisterFields.CreateField(ref section, "LimitRampStop", 11, 1, null, FieldStatesEnum.LimitStopType),
                IRegisterFields.CreateField(ref section, null, 12, 2, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "DirInputReverse", 14, 1, null, FieldStatesEnum.InvertDirection),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "DisablePrecisionHoming" : null, 15, 1, null, FieldStatesEnum.EnableDisable),
                IRegisterFields.CreateField(ref section, "OffsetMoveInHomeDir", 16, 1, null, FieldStatesEnum.OffsetDirection),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "UseVectorRefinement" : null, 17, 1, null, FieldStatesEnum.DisableEnable),
                IRegisterFields.CreateField(ref section, hasMlP12 && isMl ? "Check5VLoad" : null, 18, 1, null, FieldStatesEnum.DisableEnable),
                IRegisterFields.CreateField(ref section, "HomingDirection", 19, 1, null, FieldStatesEnum.HomingDirection),
                IRegisterFields.CreateField(ref section, hasSeViiK5 ? "DisableAction" : null, 20, 3, null, FieldStatesEnum.DisableAction),
                IRegisterFields.CreateField(ref section, null, 23, 7, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, isMn ? null : "HomingStyle", 30, 1, null, FieldStatesEnum.HomingStyle),
                IRegisterFields.CreateField(ref section, null, 31, 1, null, FieldStatesEnum.OnOff)
            };
        }
    }
}
