/*
 * Holds a multi-word bit-field register from the drive as a raw byte buffer and lets named fields
 * read and write slices of it. A field write copies the buffer and replaces the masked bits of one
 * 32-bit word. Only if a byte differs does it send the whole buffer through ValueSetRequest, which
 * writes the drive, mirrors the non-volatile copy and refreshes. Refresh pads short drive replies
 * with zeros and compares byte by byte. On a change it updates the buffer, refreshes every field
 * and then raises the parameter's change event. The non-volatile mirror is on from construction,
 * and m_fakeNvmValue serves the restore path for parameters without a stored copy.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class NodeBitFieldParam : NodeParameterBase, INodeBitFieldParam
    {
        private readonly cliIInfoEx m_cliIInfoEx;

        /// <summary>
        /// The actual raw buffer containing the combined word field(s)
        /// </summary>
        protected byte[] m_valueRaw;

        /// <summary>
        /// A fake NVM value for parameters that don't support NVM sync.
        /// Used to reset to the last known NVM for the Reset to power-up-values button
        /// </summary>
        private byte[] m_fakeNvmValue;

        /// <summary>
        /// The list of parameter fields represented as individual WORDs
        /// </summary>
        protected readonly IDictionary<String, IParamField> m_fieldDictionary = new Dictionary<string, IParamField>();

        public NodeBitFieldParam(cliIInfoEx cliIInfoEx, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider, IDictionary<string, IParamField> fieldDictionary)
            : base(paramInfo, writeAccessProvider)
        {
            m_cliIInfoEx = cliIInfoEx;
            // Force the parameter buffer->string refresh
            m_valueRaw = m_cliIInfoEx.ParameterRaw(m_paramIndex);
            // Array.Resize pads a short reply with zeros or trims a long one to the declared Size,
            // so m_valueRaw always has exactly Size bytes.
            Array.Resize(ref m_valueRaw, (int)this.Size);
            // Keeps a separate copy of the buffer.
            m_fakeNvmValue = m_valueRaw.ToArray();

            m_fieldDictionary = fieldDictionary;
            // This parameter implicitly syncs to NVM on all value changes
            m_writeNonVolatile = true;

            // The buffer already holds the drive value, so this Refresh normally finds no change
            // and raises no event. It runs after the fields are set, so any change found still
            // reaches them.
            this.VerifyParameter();
        }

        private void VerifyParameter()
        {
            try
            {
                this.Refresh();
            }
            catch (cnException e)
            {
                // Only CNET_OUT_OF_RANGE and CNET_INVALID_NODE_PARAM become an ArgumentException;
                // other drive errors are rethrown. Oversized data from Refresh arrives as
                // ArgumentOutOfRangeException and is not caught here.
                switch (e.ErrorCode)
                {
                    case cliCNErrCode.MN_ERR_PARAM_RANGE:
                    case cliCNErrCode.MN_ERR_PARAM_NOT_INIT:
                        throw new ArgumentException(string.Format("Unsupported parameter #{0}",
                            m_paramIndex), this.GetType().Name, e);
                }
                throw;
            }
        }

        protected override void OnValueChanged(byte[] newValue)
        {
            // Inform the parameter fields

            foreach (var field in m_fieldDictionary)
            {
                // Fields are refreshed before the base event fires, so handlers of the parameter
                // event see the fields already up to date.
                field.Value.Refresh();
            }

            // Notify the parameter value changed.
            base.OnValueChanged(newValue);
        }


        /// <summary>
        /// Sets or sets the raw value of the parameter. The raw value is the 
        /// original data that is passed along to the drive
        /// </summary>
        public override byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Returns a copy, so callers cannot change the buffer outside the lock.
                    return m_valueRaw.ToArray();
                }
            }
        }

        public override void ValueSetRequest(byte[] value)
        {
            // Without write access the request is dropped, with no refresh.
            if (!WriteAccess)
            {
                return;
            }

            lock (m_valueLock)
            {
                try
                {
                    // Resizes to Size bytes, zero padded, before the drive write.
                    value = ValueValidate(value);
                    m_cliIInfoEx.ParameterRaw(m_paramIndex, value);
                    // Runs only after the live write succeeds; if that write throws, the
                    // non-volatile copy is left untouched.
                    SyncNvmValue(value);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {m_paramIndex}({this.Description}) with exception: {e.Message}", memberName: nameof(ValueSetRequest));
                    MessageWindowLogger.LogMessage(e);
                }
            }

            // Runs outside the lock. Reading back makes the buffer and fields follow what the
            // drive holds, even after a failed write.
            this.Refresh();
        }

        /// <summary>
        /// Refreshes the internal state of the bit field parameter
        /// </summary>
        public override void Refresh()
        {
            byte[] rawValue;
            try
            {
                rawValue = m_cliIInfoEx.ParameterRaw(m_paramIndex);
            }
            catch (Exception)
            {
                // A failed read is ignored: the old buffer stays and no event fires.
                return;
            }

            // Drive may return fewer bytes than the node buffer
            byte[] newValue;
            // Example: with Size 8 and a 4-byte reply, delta is 4, so bytes 4–7 of newValue are
            // zero. A reply longer than the buffer is an error.
            int bufferSizeDelta = m_valueRaw.Length - rawValue.Length;
            if (bufferSizeDelta < 0)
            {
                throw new ArgumentOutOfRangeException($"Node data too large. Expected: {m_valueRaw.Length} Received: {rawValue.Length}");
            }
            else if (bufferSizeDelta > 0)
            {
                newValue = new byte[m_valueRaw.Length];
                Array.Clear(newValue, 0, m_valueRaw.Length);
                Array.Copy(rawValue, 0, newValue, 0, Math.Min(m_valueRaw.Length, rawValue.Length));
            }
            else
            {
                // Same length: the drive's array is used directly, and it is copied into
                // m_valueRaw below rather than kept.
                newValue = rawValue;
            }

            lock (m_valueLock)
            {
                var changed = false;
                for (int i = 0; i < this.m_valueRaw.Length; i++)
                {
                    changed |= (newValue[i] != this.m_valueRaw[i]);
                }

                // No change means no field refresh and no event.
                if (!changed)
                    return;

                // Update the fake NVM value first to avoid reentrancy when value changed events are raised.
                if (WriteNonVolatile)
                {
                    m_fakeNvmValue = newValue.ToArray();
                }
                // Copies into the existing array, so its length stays Size.
                Array.Copy(newValue, this.m_valueRaw, m_valueRaw.Length);
            }

            // Refresh the fields and valuechange event dispatch
            OnValueChanged(newValue);
        }

        /// <summary>
        /// True if the parameter event or any field's event has a handler. It hides the base
        /// member, so a caller holding a NodeParameterBase reference gets only the base test.
        /// </summary>
        public bool HasValueWatchers => base.HasValueWatchers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);

        /// <summary>
        /// Determines if the parameter also writes to NVM when setting the Parameter value
        /// </summary>
        public override bool WriteNonVolatile
        {
            get => m_writeNonVolatile;
            set
            {
                // Writes only on a real change; turning the flag off writes nothing because the
                // sync helper checks it.
                if (m_writeNonVolatile != value)
                {
                    m_writeNonVolatile = value;
                    // If we're setting to true, write the NVM value to match
                    this.SyncNvmValue(this.ValueRaw);
                    if (value)
                    {
                        m_fakeNvmValue = this.ValueRaw;
                    }
                }
            }
        }

        private void SyncNvmValue(byte[] data)
        {
            // The stored copy sits at the parameter index plus 128. Write failures are logged, not
            // thrown.
            if (this.NonVolatile && m_writeNonVolatile)
            {
                try
                {
                    m_cliIInfoEx.ParameterRaw(m_paramIndex + 128u, data);
                }
                catch (Exception e)
                {
                    TekLogger.LogWarn($"Failed to sync NVM value for parameter {m_paramIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }
        }

        /// <summary>
        /// Reloads this parameter's value back to factory settings.
        /// This will NOT change the value present in non-volatile memory. 
        /// </summary>
        public override void ReloadDefault()
        {
            try
            {
                // Asks the drive to reload its own default. Errors are logged, and the Refresh
                // below still runs.
                m_cliIInfoEx.ParameterReloadDefault(m_paramIndex);
            }
            catch (Exception e)
            {
                TekLogger.LogWarn($"Failed to restore default value for parameter {m_paramIndex} with exception: {e.Message}");
                MessageWindowLogger.LogMessage(e);
            }

            Refresh();
        }

        public override void RestoreNvmValue()
        {
            if (this.NonVolatile)
            {
                if (this.NonVolatile)
                {
                    // Reading the stored copy is outside the try, so a read failure reaches the
                    // caller.
                    var nvmIndex = (ushort)(m_paramIndex + 128);
                    var nvmValue = m_cliIInfoEx.ParameterRaw(nvmIndex);
                    try
                    {
                        m_cliIInfoEx.ParameterRaw(m_paramIndex, nvmValue);
                        this.Refresh();
                    }
                    catch (Exception e)
                    {
                        TekLogger.LogWarn($"Failed to restore NVM for parameter {m_paramIndex} with exception: {e.Message}");
                        MessageWindowLogger.LogMessage(e);
                    }
                }
            }
            else
            {
                // Without a stored copy on the drive, the remembered buffer is written back
                // through the normal path, which needs write access.
                this.ValueSetRequest(m_fakeNvmValue);
            }
        }

        ///////////////////////////////////////////////////
        // IBitFieldParam implementation
        ///////////////////////////////////////////////////

        public bool TryGetField(String key, [NotNullWhen(true)] out IParamField? field)
        {
            return m_fieldDictionary.TryGetValue(key, out field);
        }

        public uint ReadField(ushort wordIndex, BitVector32.Section section)
        {
            // Throws when the word starts beyond the buffer.
            this.ValidateWordIndex(wordIndex);

            uint mask = ValidateMask(section);

            lock (m_valueLock)
            {
                // Convert byte array to value_type

                uint value = 0;
                // Assembles up to four bytes little-endian from byte wordIndex*4. A word cut off
                // by the buffer end reads its missing high bytes as zero.
                for (int i = 0, j = (wordIndex*4); j < m_valueRaw.Length && i < 4; i++, j++)
                {
                    value |= (((uint)m_valueRaw[j]) << (i * 8));
                }
                
                // Example: bytes 34 12 00 00 give 0x1234. With Mask 0xF and Offset 4 the shifted
                // mask is 0xF0, so the result is (0x1234 & 0xF0) >> 4 = 3.
                return ((value & mask) >> section.Offset);
            }
        }

        public void WriteField(ushort wordIndex, BitVector32.Section section, uint value)
        {
            this.ValidateWordIndex(wordIndex);

            // The shifted mask in byte form, so it can be applied byte by byte below.
            byte[] maskBytes = BitConverter.GetBytes(ValidateMask(section));
            bool changed = false;

            byte[] newValueBytes;
            lock (m_valueLock)
            {
                // Works on a copy; m_valueRaw changes only when the drive write is read back by
                // Refresh.
                newValueBytes = m_valueRaw.ToArray();

                // Example: with Mask 0xF, a value of 20 is stored as 15 rather than rejected.
                if (value > section.Mask)
                {
                    // Quietly cap the value at the mask
                    value = (uint)section.Mask;
                }
                byte[] shiftedValue = BitConverter.GetBytes((uint)(value & section.Mask) << section.Offset);

                // Set the new value and retain all other bits within the field
                for (int i = (wordIndex*4), j = 0; j < shiftedValue.Length & i < newValueBytes.Length; i++, j++)
                {
                    //  Clear any bits set in the corresponding mask byte in order 
                    //  to preserve all bits we're not trying to change, and then 
                    //  set any necessary bits.
                    newValueBytes[i] &= (byte)~maskBytes[j];
                    // Example: word 0 is 0x1234, Mask 0xF, Offset 4, value 7. Byte 0 becomes (0x34
                    // & 0x0F) | 0x70 = 0x74, giving 0x1274.
                    newValueBytes[i] |=  shiftedValue[j];
                    // changed ends true only if a byte actually differs, so writing a field's
                    // current value sends nothing to the drive.
                    changed |= (newValueBytes[i] != m_valueRaw[i]);
                }         
            }

            if (changed)
            {
                // Called after the lock is released; it takes the lock again, checks write access
                // and writes the whole buffer.
                this.ValueSetRequest(newValueBytes);
            }
        }


        /// <summary>
        /// Validates a mask based on a requested section
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private uint ValidateMask(BitVector32.Section section)
        {
            // Mask is the unshifted field width, so it is shifted into place here; widening to
            // long keeps the overflow test meaningful. Example: Mask 0xFF with Offset 28 reaches
            // bit 35 and throws.
            long maskL = (long)section.Mask << section.Offset;
            if (maskL > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(maskL), "Bit Field cannot cross the 32-bit boundary");
            }

            // Convert the section mask to an unsigned interface 
            if ((section.Offset + (int)Math.Log2(section.Mask+1))  > (m_valueRaw.Length*8))
            {
                // Log2(Mask + 1) counts the field's bits for a mask of contiguous ones, e.g. 4 for
                // 0xF. Offset 4 then needs at least 8 bits, one byte.
                throw new ArgumentOutOfRangeException(
                    $"Field with mask 0x{section.Mask:X} and offset {section.Offset} is outside bound of register with {m_valueRaw.Length} bytes");
            }

            // The 32-bit check above ensures this cast loses no bits.
            return (uint)maskL;
        }

        private void ValidateWordIndex(ushort wordIndex)
        {
            // Validate the start (inclusive)
            if ((wordIndex * 4) >= m_valueRaw.Length)
            {
                // Example: a 6-byte buffer allows words 0 and 1, with word 1 covering only bytes 4
                // and 5.
                throw new ArgumentOutOfRangeException(nameof(wordIndex));
            }
        }

        public IReadOnlyCollection<IParamField> GetAllFields()
        {
            // Returns the dictionary's Values collection itself; nothing is copied here.
            return (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        }

        public override string ToString()
        {
            return Description + ": " + HexHelper.BufferToString(m_valueRaw, true, "0x");
        }
    }
}
