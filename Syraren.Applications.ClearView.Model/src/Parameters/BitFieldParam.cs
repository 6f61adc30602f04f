/*
 * Exposes a node parameter whose raw bytes hold packed bit fields: the raw value is kept both as a
 * byte buffer and as hex text, and named sub-fields are reachable through a dictionary. Reads come
 * from the data provider in Refresh, which pads short data, compares it byte by byte and raises
 * ValueChanged only on a difference, after refreshing every field. Writes build a full new buffer
 * and send it through WriteToNode, which then calls Refresh, so the local copy always comes from a
 * read-back and not from what was sent. ReadField and WriteField address 32-bit words by index and
 * a BitVector32.Section inside that word. All access to the buffer and its text is serialized on
 * m_valueLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using static sFndCLIWrapper.ParamTypes;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class BitFieldParam : IBitFieldParam
    {
        /// <summary>
        /// Sized once to the parameter's byte count; Refresh copies into it in place and never
        /// replaces it.
        /// </summary>
        private readonly byte[] m_value;
        private readonly ICliBitFieldProvider m_dataProvider;
        private readonly cliIParamInfo m_paramInfo;
        private readonly IWriteAccessProvider m_writeAccessProvider;

        private string m_valueStr;
        /// <summary>
        /// Hex text that RestoreNvmValue writes back for a parameter that is not non-volatile;
        /// Refresh updates it only while WriteNonVolatile is true, so otherwise it keeps the text
        /// of the zeroed starting buffer.
        /// </summary>
        private string m_fakeNvmValue;

        /// <summary>
        /// The initializer's empty dictionary is replaced by the one passed to the constructor.
        /// </summary>
        protected readonly IDictionary<string, IParamField> m_fieldDictionary =
            new Dictionary<string, IParamField>();
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        private readonly object m_valueLock = new object();

        public BitFieldParam(ICliBitFieldProvider paramProvider, cliIParamInfo paramInfo,
            IDictionary<string, IParamField> fieldDictionary, IWriteAccessProvider writeAccessProvider)
        {
            m_dataProvider = paramProvider;
            // Starts zero-filled, so the Refresh inside VerifyParameter raises ValueChanged only
            // if the node reports a non-zero value.
            m_value = new byte[paramInfo.Size];
            m_valueStr = HexHelper.BufferToString(m_value);
            m_fakeNvmValue = m_valueStr;
            m_paramInfo = paramInfo;
            m_fieldDictionary = fieldDictionary;
            m_writeAccessProvider = writeAccessProvider;

            // Registered before VerifyParameter, so if verification throws, the handler stays
            // attached to the provider's event.
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);
            VerifyParameter();
        }

        /// <summary>
        /// Does the first read from the node; UnknownParam and ParamOutOfRange become an
        /// ArgumentException naming the parameter number, and any other cnException is rethrown
        /// unchanged.
        /// </summary>
        private void VerifyParameter()
        {
            try
            {
                Refresh();
            }
            catch (cnException ex)
            {
                switch (ex.ErrorCode)
                {
                    case cliCNErrCode.UnknownParam:
                    case cliCNErrCode.ParamOutOfRange:
                        throw new ArgumentException(string.Format("Unsupported parameter #{0}", m_paramInfo.ParamNum), GetType().Name, ex);
                    default:
                        throw;
                }
            }
        }

        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        public string Key => m_paramInfo.ParamKey;
        public ParameterKeys ParameterKey => m_paramInfo.Key;
        public ParamGroups ParamGroup => m_paramInfo.ParamGroup;
        public sFndCLIWrapper.ParamTypes ParamType => m_paramInfo.ParamType;
        public uint Size => m_paramInfo.Size;
        public bool WriteAccess => m_writeAccessProvider.WriteAccess;
        public cliNodeAccessLevel AccessLevel => m_paramInfo.WriteAccessLevel;

        public bool NonVolatile => m_paramInfo.NonVolatile;

        public bool WriteNonVolatile
        {
            get { return m_dataProvider.WriteNonVolatile; }
            set { m_dataProvider.WriteNonVolatile = value; }
        }

        public cliUnitTypes CliUnitTypes => m_paramInfo.UnitType;

        public virtual string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_valueStr;
                }
            }

            protected set
            {
                // The comparison ignores case, so "0A" and "0a" count as equal and nothing is
                // written; any other text is parsed as hex and sent as the whole buffer.
                if (string.Compare(value, m_valueStr, true) != 0)
                {
                    var newValue = HexHelper.HexToByteArray(value);
                    WriteToNode(newValue);
                }
            }
        }

        public bool HasValueWatchers
        {
            // True when anything listens to this parameter or to any of its fields, since field
            // values are refreshed from this one.
            get { return ValueChanged.HasHandlers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers); }
        }

        /// <summary>
        /// Builds a little-endian uint from the 4 bytes of the word and returns the masked bits
        /// shifted down. Example with 8 bytes, wordIndex 1 and a Section with Mask 0x7, Offset 4:
        /// bytes 4..7 read as 0x12345678, the mask is 0x70, and (0x12345678 &amp; 0x70) &gt;&gt; 4
        /// = 7.
        /// </summary>
        public uint ReadField(ushort wordIndex, BitVector32.Section section)
        {
            ValidateWordIndex(wordIndex);
            var mask = ValidateMask(section);
            lock (m_valueLock)
            {
                // Grab everything before we crop it
                uint rawValue = 0;
                // Stops at the end of the buffer, so a last word shorter than 4 bytes reads its
                // missing high bytes as zero.
                for (int b = 0, i = wordIndex * 4; i < m_value.Length && b < 4; b++, i++)
                {
                    rawValue |= (uint)(m_value[i] << (b * 8));
                }
                // Crop everything (or nothing) depending on the Section
                return (rawValue & mask) >> section.Offset;
            }
        }

        public void Refresh()
        {
            var newValueBytes = m_dataProvider.ParameterRaw();
            byte[] newValue;

            // Data longer than the buffer throws; shorter data is copied to the front of a zeroed
            // buffer so the byte comparison below always covers the full length.
            var extraBytes = m_value.Length - newValueBytes.Length;
            if (extraBytes < 0)
            {
                throw new IndexOutOfRangeException($"Node data too large. Expected: {m_value.Length} Received: {newValueBytes.Length}");
            }
            else if (extraBytes > 0)
            {
                newValue = new byte[m_value.Length];
                Array.Clear(newValue, 0, m_value.Length);
                Array.Copy(newValueBytes, 0, newValue, 0, newValueBytes.Length);
            }
            else
            {
                newValue = newValueBytes;
            }

            string newValueStr;
            lock (m_valueLock)
            {
                var valueChanged = false;
                // Every byte is checked; no early exit is taken.
                for (var i = 0; i < m_value.Length; i++)
                {
                    valueChanged |= newValue[i] != m_value[i];
                }

                if (!valueChanged)
                {
                    // No important changes
                    return;
                }

                newValueStr = HexHelper.BufferToString(newValue);
                m_valueStr = newValueStr;
                // Keeps the restore copy in step only while writes also go to non-volatile memory.
                if (WriteNonVolatile)
                {
                    m_fakeNvmValue = m_valueStr;
                }
                Array.Copy(newValue, m_value, m_value.Length);
            }

            // Raised outside the lock, so handlers can read Value or call into this object without
            // blocking on m_valueLock.
            OnValueChanged(newValueStr);
        }

        public bool TryGetField(string key, [NotNullWhen(true)] out IParamField field)
        {
            return m_fieldDictionary.TryGetValue(key, out field);
        }

        /// <summary>
        /// Changes only the bits of the section inside a copy of the current buffer, and sends the
        /// whole copy to the node only if a byte actually differs.
        /// </summary>
        public void WriteField(ushort wordIndex, BitVector32.Section section, uint value)
        {
            ValidateWordIndex(wordIndex);
            var maskBytes = BitConverter.GetBytes(ValidateMask(section));
            byte[] dataBytes;
            bool valueChanged;
            
            lock (m_valueLock)
            {
                dataBytes = new byte[m_value.Length];
                Array.Copy(m_value, dataBytes, m_value.Length);
                valueChanged = false;
                // A value too wide for the section is clamped to the largest it can hold: with
                // Mask 0x7, a value of 9 is written as 7.
                if (value > section.Mask)
                {
                    value = (uint)section.Mask;
                }

                var fieldBytes = BitConverter.GetBytes(((uint)(value & section.Mask) << section.Offset));
                // For each byte of the word, the section bits are cleared with the inverted mask
                // byte and then filled from the shifted value; like ReadField, it stops at the end
                // of the buffer for a short last word.
                for (int b = wordIndex * 4, i = 0; (i < fieldBytes.Length) & (b < dataBytes.Length); b++, i++)
                {
                    dataBytes[b] &= (byte)~maskBytes[i];
                    dataBytes[b] |= fieldBytes[i];
                    valueChanged |= dataBytes[b] != m_value[b];
                }
            }

            if (valueChanged)
            {
                // Runs after the lock is released; WriteToNode takes the lock again for the write
                // and then refreshes.
                WriteToNode(dataBytes);
            }
        }

        public void ValueSetRequest(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Fields are refreshed before the parameter's own event fires, so handlers see field
        /// values that match the new raw value.
        /// </summary>
        protected virtual void OnValueChanged(string newValue)
        {
            foreach (var field in m_fieldDictionary)
            {
                field.Value.Refresh();
            }
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(newValue));
        }

        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        protected void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        /// <summary>
        /// Without write access, the request is dropped with no exception and no event.
        /// Array.Resize pads a short buffer with zeros or cuts a long one to the parameter size
        /// before the whole buffer is written.
        /// </summary>
        private void WriteToNode(byte[] value)
        {
            if (!WriteAccess)
            {
                // If no writes are allowed, there is nothing for us to do here
                return;
            }

            lock (m_valueLock)
            {
                // If the byte array being passed is too small to compare, resize it.
                if (value.Length != m_value.Length)
                {
                    Array.Resize(ref value, m_value.Length);
                }
                // Write the entirety of the updated array to the node
                m_dataProvider.ParameterRaw(value);
            }

            // A full refresh will update any other fields
            Refresh();
        }

        /// <summary>
        /// Returns the section mask shifted into place. Example: Mask 0xFF at Offset 28 gives
        /// 0xFF0000000, which is above uint.MaxValue and throws.
        /// </summary>
        private uint ValidateMask(BitVector32.Section section)
        {
            var sectionMask = (long)section.Mask << section.Offset;
            if (sectionMask > uint.MaxValue)
            {
                // 32-bit boundary crossed
                throw new IndexOutOfRangeException("Bit Field cannot cross the 32-bit boundary");
            }
            // The bit width is taken as log2(Mask + 1): Mask 0x7 is 3 bits, so at Offset 6 the
            // field ends at bit 9, which throws for a 1-byte parameter (8 bits).
            if ((section.Offset + (int)Math.Log2(section.Mask + 1)) > m_value.Length * 8)
            {
                // End of section is past the end of the data
                throw new IndexOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} is outside bound of register with {m_value.Length} bytes");
            }

            return (uint)sectionMask;
        }

        /// <summary>
        /// The word's first byte must lie inside the buffer: with 6 bytes, word 1 (byte 4) passes
        /// and word 2 (byte 8) throws.
        /// </summary>
        private void ValidateWordIndex(ushort wordIndex)
        {
            var sectionByteIndex = wordIndex * 4;
            if (sectionByteIndex >= m_value.Length)
            {
                throw new IndexOutOfRangeException(nameof(wordIndex));
            }
        }

        public ushort DriveParamIndex() => m_paramInfo.ParamNum;

        public void ReloadDefault()
        {
            throw new NotSupportedException();
        }

        public IReadOnlyCollection<IParamField> GetAllFields()
        {
            return (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        }

        public override string ToString()
        {
            return Key + ": " + m_valueStr;
        }

        /// <summary>
        /// Non-volatile parameters are restored by the provider from the node; others get the
        /// stored hex text, which goes through the same write path as any Value change.
        /// </summary>
        public void RestoreNvmValue() {
            if (NonVolatile) {
                m_dataProvider.RestoreNvmValue();
            } else {
                ValueSetRequest(m_fakeNvmValue);
            }
        }
    }
}
