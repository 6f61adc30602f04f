/*
 * Describes the bit fields of a test-point IO register for one node: eleven fields over bits 0 to
 * 12. Bits 7–8 and 9–10 are 2-bit fields, and the rest are single bits. Some labels depend on the
 * node's hardware platform, and a field on another platform gets a null name. The
 * BitVector32.Section comes from CreateInitialField and is passed by ref through each later
 * CreateField call in list order.
 */
using sFndCLIWrapper;

using System.Collections.Generic;
using System.Collections.Specialized;

using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.FieldStatesEnum;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TestPointIo1Fields : IRegisterFields
    {
        /// <summary>
        /// Node whose hardware platform chooses which optional labels are set.
        /// </summary>
        private readonly cliINode m_node;

        internal TestPointIo1Fields(cliINode node)
        {
            m_node = node;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Read once per call: the Nexus platform labels bit 6, and the NPB platform labels
            // bits 7 to 11.
            bool nexus = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.NexusHardwarePlatform;
            bool npb = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.NpbHardwarePlatform;

            BitVector32.Section bitVectorSection;

            // Every field uses OnOff states except "Sealed" at bit 5, which uses Tpio1Sealed.
            return new List<FieldDefinition>(12)
            {
                IRegisterFields.CreateInitialField(out bitVectorSection, "usingIntOsc", 0, 1,  null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "DrvWarm",           1, 1,  null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "EncCold",           2, 1,  null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "EncHeatOn",         3, 1,  null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "DrvHeatOn",         4, 1,  null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "Sealed",            5, 1, null,
                    Tpio1Sealed),
                IRegisterFields.CreateField(ref bitVectorSection, nexus ? "Motor Disconnected" : null, 6, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, npb ? "Port A Link Activity" : null, 7, 2, null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, npb ? "Port B Link Activity" : null, 9, 2, null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, npb ? "EC Master Connected" : null, 11, 1, null,
                    OnOff),
                IRegisterFields.CreateField(ref bitVectorSection, "CSMActive",        12, 1, null,
                    OnOff)
            };
        }
    }
}
