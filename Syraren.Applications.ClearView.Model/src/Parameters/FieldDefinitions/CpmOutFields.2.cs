/*
 * Describes the 16-bit output register of a node as a single section from bit 0 to 15, with every
 * entry one bit wide and tagged OnOff. Five entries (Trigger, XPSattn0, XPSattn1, StartPosTrqFldBk
 * and StartNegTrqFldBk) carry a predicate from ShowIfIsAdvanced, and the rest carry none. Bits 0,
 * 1, 3, 9 and 10 are unnamed but still hold their places.
 */
using System;
using System.Collections.Generic;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class CpmOutFields : IRegisterFields
    {
        /// <summary>
        /// Read only inside the predicates and never in GetFields itself, so building the list does
        /// not touch the node.
        /// </summary>
        private readonly cliINode m_node;

        internal CpmOutFields(cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// The returned predicate ignores its value argument and queries the node each time it is
        /// invoked, not when it is created. It returns true for every value on a naCPM_INT node or
        /// an MN-platform node, and false for every value otherwise.
        /// </summary>
        private Predicate<uint> ShowIfIsAdvanced()
        {
            return value => m_node.Info.NodeType() == cliIInfo._nodeTypes.naCPM_INT || m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_MN;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, null, 0, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 1, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "EnableReq", 2, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 3, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Trigger", 4, 1, ShowIfIsAdvanced(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NodeStop", 5, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ResetTimer", 6, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "XPSattn0", 7, 1, ShowIfIsAdvanced(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "XPSattn1", 8, 1, ShowIfIsAdvanced(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 9, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 10, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "TerminateHomeMove", 11, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "StartPosTrqFldBk", 12, 1, ShowIfIsAdvanced(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "StartNegTrqFldBk", 13, 1, ShowIfIsAdvanced(), FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "PosLimitHit", 14, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NegLimitHit", 15, 1, null, FieldStatesEnum.OnOff)
            };
        }
    }
}
