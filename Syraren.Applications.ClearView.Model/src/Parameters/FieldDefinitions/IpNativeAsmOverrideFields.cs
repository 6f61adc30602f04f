/*
 * Lays out two 32-bit words of the override register. In word 0, each bit's key is built from the
 * control word's key plus its field name at the same index, so word 0 follows the control
 * word's layout bit for bit. Word 1 holds eight single-bit flags, keyed by their parameter key
 * names. Each GetFields call builds a fresh list. The entries must stay in ascending bit order,
 * because every CreateField checks its lsb against the end of the previous section.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using System.Globalization;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class IpNativeAsmOverrideFields : IRegisterFields
    {
        internal IpNativeAsmOverrideFields()
        {
        }

        /// <summary>
        /// Builds the key for bit idx from the control-word field with the same index. Example: idx
        /// 0 gives the parent key name followed by " (Enable Request)". idx 17 is past the 17
        /// control-word fields, so it gives just "17". That fallback is never empty, so bits with
        /// no control-word counterpart still get the default always-visible predicate.
        /// </summary>
        private static string MakeFldKey(ParameterKeys parent, IReadOnlyList<FieldDefinition> flds, int idx)
        {
            if (flds.Count <= idx)
            {
                // The invariant culture keeps the numeric key the same whatever the current locale
                // is.
                return idx.ToString(CultureInfo.InvariantCulture);
            }
            return parent.ToString() + " (" + flds[idx].Name + ")";
        }
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Comes from the static list, so no control-word instance is needed, and entry i of
            // that list names bit i here.
            var cwFields = IpNativeControlwordFields.GetAllFields();
            // Bits 0 to 31 form one chained run in word 0. The entry at lsb 32 calls
            // CreateInitialField again, which restarts the section chain at offset 0 and gives
            // word index 32 / 32 = 1, because ValidateBitPosition compares only lsb & 31. Calling
            // CreateField there instead would fail that check: the chain would expect position 32,
            // while 32 & 31 is 0.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 0), 0),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 1), 1),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 2), 2),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 3), 3),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 4), 4),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 5), 5),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 6), 6),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 7), 7),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 8), 8),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 9), 9),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 10), 10),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 11), 11),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 12), 12),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 13), 13),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 14), 14),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 15), 15),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 16), 16),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 17), 17),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 18), 18),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 19), 19),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 20), 20),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 21), 21),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 22), 22),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 23), 23),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 24), 24),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 25), 25),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 26), 26),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 27), 27),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 28), 28),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 29), 29),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 30), 30),
                CreateField(ref section, MakeFldKey(ParameterKeys.PNID_IP_CONTROLWORD, cwFields, 31), 31),

                CreateInitialField(out section, ParameterKeys.IP_ASM_OVERRIDE_ASM_INPUT_ENABLE.ToString(), 32),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_SOFTWARE_INPUTS_FEATURE_ENABLE.ToString(), 33),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_STORED_INPUT_0_TO_31.ToString(), 34),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_STORED_INPUT_32_TO_64.ToString(), 35),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_CONTROLWORD_0_TO_31.ToString(), 36),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_STORED_OUTPUT_0_TO_31.ToString(), 37),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_CLEAR_OVERRIDE.ToString(), 38),
                CreateField(ref section, ParameterKeys.IP_ASM_OVERRIDE_CLEAR_SOFTWARE_INPUTS.ToString(), 39),
            };
        }
    }
}
