/*
 * Packs named bit fields into the raw byte buffer of one EtherCAT parameter, and reads and writes
 * them as 32-bit words built with the least significant byte first. A read pulls a field straight
 * from the current bytes under the shared value lock. A write builds a modified copy under that
 * lock and sends it through ValueSetRequest only if some byte differs. Both field accessors first
 * check that the word lies inside the buffer and that the section fits both the 32-bit word and
 * the register width. When the parameter's bytes change, every field in the dictionary is
 * refreshed before the base change handling runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes.Parameters.EtherCAT
{
    /// <summary>
    /// Handles the management of bit field parameters and the individual fields they contain.
    /// </summary>
    internal class EcBitFieldParam : EcParameterBase, IEcBitFieldParam
    {
        /// <summary>
        /// The constructor replaces this empty dictionary with its argument, so the caller fills
        /// the field set.
        /// </summary>
        protected readonly IDictionary<string, IParamField> m_fieldDictionary = new Dictionary<string, IParamField>();

        public EcBitFieldParam(IDictionary<string, IParamField> fieldDictionary, cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider,
            string desc, PdoOptions pdoMapping = PdoOptions.None, string parentDesc = null, IUnit unit = null)
            : base(param, writeAccessProvider, desc, pdoMapping, parentDesc, unit)
        {
            m_fieldDictionary = fieldDictionary;
        }

        protected override void OnValueChanged(byte[] newValue)
        {
            foreach (var entry in m_fieldDictionary)
            {
                entry.Value.Refresh();
            }

            base.OnValueChanged(newValue);
        }

        /// <summary>
        /// True when anyone listens to the whole parameter or to any single field, so a listener on
        /// one field alone still counts as a watcher.
        /// </summary>
        public bool HasValueWatchers => base.HasValueWatchers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);

        public bool TryGetField(string key, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)]out IParamField field)
        {
            return m_fieldDictionary.TryGetValue(key, out field);
        }

        public uint ReadField(UInt16 wordIndex, BitVector32.Section section)
        {
            ValidateWordIndex(wordIndex);
            uint mask = ValidateMask(section);

            lock (m_valueLock)
            {
                uint word = 0;

                // Builds a word from up to four bytes starting at wordIndex*4. For a 6-byte
                // register with wordIndex 1, only bytes 4 and 5 exist, so the upper half of the
                // word reads as zero.
                for (int i = 0, j = wordIndex * 4; j < m_valueRaw.Length && i < 4; ++i, ++j)
                {
                    word |= (uint)m_valueRaw[j] << (i * 8);
                }

                // Example: mask 0x7 at offset 4 gives mask 0x70. A word of 0xA5 then yields (0xA5
                // & 0x70) >> 4 = 2.
                return (word & mask) >> section.Offset;
            }
        }

        public void WriteField(UInt16 wordIndex, BitVector32.Section section, uint value)
        {
            ValidateWordIndex(wordIndex);
            // Get the mask in vector form so bitwise operations are easier
            var maskArray = BitConverter.GetBytes(ValidateMask(section));

            // Get the value as an array and bit-shift it
            bool hasChanged = false;
            byte[] newValue;

            lock (m_valueLock)
            {
                // Works on a copy, so the stored bytes stay as they were and the loop below can
                // compare each new byte with the old one.
                newValue = m_valueRaw.ToArray();

                // Oversized values saturate instead of wrapping: with a 3-bit section, writing 9
                // stores 7.
                if (value > section.Mask)
                {
                    value = (uint)section.Mask;
                }

                var maskedValueArray = BitConverter.GetBytes((uint)((long)value & section.Mask) << section.Offset);

                // For each byte of the word, clears the field's bits with the inverted mask and
                // ORs in the shifted value, which leaves neighbouring fields untouched. The loop
                // stops at the end of the buffer when the last word is partial.
                for (int j = wordIndex * 4, i = 0; i < maskedValueArray.Length & j < newValue.Length; ++j, ++i)
                {
                    newValue[j] &= (byte)~maskArray[i];
                    newValue[j] |= maskedValueArray[i];

                    hasChanged |= (newValue[j] != m_valueRaw[j]);
                }
            }

            // If the new value is different than the old value, set the value as a request
            if (hasChanged)
            {
                // Runs after the lock is released, and only when at least one byte actually
                // differs.
                ValueSetRequest(newValue);
            }
        }

        public IReadOnlyCollection<IParamField> GetAllFields()
        {
            return (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        }

        private uint ValidateMask(BitVector32.Section section)
        {
            // Example: mask 0xFF at offset 28 gives 0xFF0000000, which needs more than 32 bits and
            // is rejected.
            long maskL = (long)section.Mask << section.Offset;
            if ((ulong)maskL > 0xFFFFFFFF)
            {
                throw new ArgumentOutOfRangeException($"maskL", "Bit Field cannot cross the 32-bit boundary");
            }

            // Compares the field's top bit with the register size. A 2-byte register rejects mask
            // 0xFF at offset 12, since 12 + 8 = 20 > 16.
            if (section.Offset + (int)Math.Log2(section.Mask + 1) > m_valueRaw.Length * 8)
            {
                throw new ArgumentOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} is outside bound of register with {m_valueRaw.Length} bytes");
            }

            return (uint)maskL;
        }

        private void ValidateWordIndex(UInt16 wordIndex)
        {
            // A word is valid if its first byte exists. With 6 bytes, index 1 (byte 4) passes and
            // index 2 (byte 8) throws.
            if ((wordIndex * 4) >= m_valueRaw.Length)
            {
                throw new ArgumentOutOfRangeException("wordIndex");
            }
        }
    }
}
