/*
 * Builds a read-only status register that latches bits. It follows the drive's status switches
 * accumulator parameter, found by its ParameterKey in the collection passed in, and ORs each new
 * reading into its own byte array, so a bit once set stays set until a reset. The bytes and their
 * hex string form are kept together under one lock; after each change every field from
 * CpmStatusRegFields is refreshed and ValueChanged is raised. The only write is ValueSetRequest
 * with "0", which reloads the array from the source's current value, or zeroes it when no source
 * was found; WriteField and ReloadDefault throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class StatusSwAccumReg : IBitFieldParam
    {
        /// <summary>
        /// Latched register bytes, sized once from the source parameter's Size; ReadField reads
        /// them as 4-byte words, lowest byte first.
        /// </summary>
        private readonly byte[] m_value;
        private string m_valueStr;

        private readonly object m_valueLock = new object();
        private readonly IDictionary<string, IParamField> m_fieldDictionary = new Dictionary<string, IParamField>();

        private readonly IBitFieldParam m_statusAccumReg = null;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public StatusSwAccumReg(IReadOnlyCollection<IParameterBase> parameters)
        {
            // If no parameter has this key, the source stays null, Size becomes 0 and the byte
            // array is empty.
            m_statusAccumReg = (IBitFieldParam)parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.HardwareVerificationDriveStatusSwitchesStatusRegisterAccumulator);
            Size = m_statusAccumReg?.Size ?? 0;
            m_value = new byte[Size];
            m_valueStr = m_value.BufferToString();

            var defaultStatusRegs = new CpmStatusRegFields();
            foreach (FieldDefinition fieldDefinition in defaultStatusRegs.GetFields())
            {
                // Field names come from the definitions; a repeated name would make Dictionary.Add
                // throw.
                m_fieldDictionary.Add(fieldDefinition.Name, new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex, fieldDefinition.Section, fieldDefinition.States));
            }

            m_statusAccumReg?.ValueChanged.AddHandler(StatusAccumChanged);
            // Setting "0" loads the source's current bits, or zeroes when there is no source, and
            // raises the first ValueChanged after the fields exist.
            Value = "0";
        }

        private void StatusAccumChanged(object sender, ValueChangedEventArgs<string> args)
        {
            bool valueChanged = false;
            string newValue = string.Empty;
            // Append any new value to our value string
            byte[] newBitArray = (m_statusAccumReg?.Value).HexToByteArray();
            lock (m_valueLock)
            {
                for (int i = 0; i < m_value.Length; i++)
                {
                    byte existingBit = m_value[i];

                    // Clear any bits in the latest value that we already have
                    if ((newBitArray[i] & ~existingBit) != 0)
                    {
                        valueChanged = true;
                        existingBit |= newBitArray[i];
                        m_value[i] = existingBit; //store back
                    }
                }

                // The string is rebuilt only when a byte gained bits, and the event is raised
                // after the lock is released.
                if (valueChanged)
                {
                    newValue = m_value.BufferToString();
                    m_valueStr = newValue;
                }
            }
            if (valueChanged)
            {
                OnValueChanged(newValue);
            }
        }

        public string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_valueStr;
                }
            }
            private set
            {
                // Any value other than "0" is ignored, so ValueSetRequest can only reset. With a
                // source, the reset copies the source's current value rather than clearing, so
                // bits still set there stay set.
                if (value == "0")
                {
                    string newValue;
                    lock (m_valueLock)
                    {
                        if (m_statusAccumReg == null)
                        {
                            Array.Clear(m_value, 0, m_value.Length);
                            m_valueStr = m_value.BufferToString();
                        }
                        else
                        {
                            m_valueStr = m_statusAccumReg.Value;
                            // Copies exactly Size bytes from the parsed hex string into the
                            // existing array, whose length never changes.
                            Array.Copy(m_valueStr.HexToByteArray(), m_value, m_value.Length);
                        }
                        newValue = m_valueStr;
                    }
                    OnValueChanged(newValue);
                }
            }
        }

        protected virtual void OnValueChanged(string newValue)
        {
            // Both the accumulate path and the reset path come through here, so every field is
            // refreshed on each change before the register's own ValueChanged is raised.
            foreach (KeyValuePair<string, IParamField> paramField in m_fieldDictionary)
            {
                paramField.Value.Refresh();
            }
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<string>(newValue, null));
        }

        public IWeakEvent<ValueChangedEventArgs<string>> ValueChanged => m_valueChanged;

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }
        protected void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        public string Key => "StatSW";

        public ParameterKeys ParameterKey => ParameterKeys.HardwareVerificationDriveStatusSwitches;

        public ParamGroups ParamGroup => ParamGroups.Status;

        public ParamTypes ParamType => ParamTypes.EtherCATObject;

        public uint Size { get; }

        public bool WriteAccess => false;

        public cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.BACiSecurity;

        public bool NonVolatile => false;

        public bool WriteNonVolatile { get; set; }

        public cliUnitTypes CliUnitTypes => cliUnitTypes.BinHex;

        /// <summary>
        /// Also counts watchers of any field, since the fields are refreshed whenever this register
        /// changes.
        /// </summary>
        public bool HasValueWatchers => ValueChanged.HasHandlers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);

        public ushort DriveParamIndex()
        {
            return ushort.MaxValue;  //invalid
        }

        public IReadOnlyCollection<IParamField> GetAllFields()
        {
            return (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        }

        public uint ReadField(ushort wordIndex, BitVector32.Section section)
        {
            ValidateWordIndex(wordIndex);
            var sectionMask = ValidateMask(section);

            lock (m_valueLock)
            {
                // Stitch our word array together into an unsigned 32-bit integer value
                uint value = 0;
                // Word wordIndex covers bytes wordIndex*4 to wordIndex*4+3, lowest byte first;
                // e.g. bytes 0x34, 0x12, 0x00, 0x00 give 0x1234. In a register shorter than a full
                // word, the missing high bytes stay zero.
                for (int i = 0, j = (wordIndex * 4); j < m_value.Length && i < 4; i++, j++)
                {
                    value |= (uint)m_value[j] << (i * 8);
                }
                // Example: mask 0xF at offset 8 gives sectionMask 0xF00, so a word of 0x1234
                // yields 0x2.
                return ((value & sectionMask) >> section.Offset);
            }
        }

        /// <summary>
        /// Nothing to read here: the value changes only through the source's ValueChanged and the
        /// "0" reset.
        /// </summary>
        public void Refresh()
        {
        }

        public void ReloadDefault()
        {
            throw new NotSupportedException();
        }

        public bool TryGetField(string key, [NotNullWhen(true)] out IParamField field)
        {
            return m_fieldDictionary.TryGetValue(key, out field);
        }

        public void WriteField(ushort m_wordIndex, BitVector32.Section m_section, uint value)
        {
            throw new NotSupportedException();
        }

        public void ValueSetRequest(string value)
        {
            this.Value = value;
        }

        private void ValidateWordIndex(ushort wordIndex)
        {
            // Validate that are index is within our array bounds
            if ((wordIndex * 4) >= m_value.Length)
            { // The word index is not accessible in our 32-bit register
                throw new IndexOutOfRangeException(nameof(wordIndex));
            }
        }

        private uint ValidateMask(BitVector32.Section section)
        {
            // If the mask is out of bounds, it will be shifted off the end of the number
            // Mask could be greater than 32 bits if the data read from CLI is bigger than what we could allocate
            long sectionMask = (long)section.Mask << section.Offset;
            // Example: mask 0xFF at offset 28 gives 0xFF0000000, which is above uint.MaxValue.
            if (sectionMask > uint.MaxValue)
            { // Masked range is crossing the 32-bit boundary
                throw new IndexOutOfRangeException("Bit Field cannot cross the 32-bit boundary");
            }
            // Log2(Mask + 1) is the field width for a mask of contiguous low bits. Example: in a
            // 2-byte register, mask 0xFF at offset 12 needs bits up to 20, past 16, and throws.
            if (section.Offset + (int)System.Math.Log2(section.Mask + 1) > m_value.Length * 8)
            {
                throw new IndexOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} is outside bound of register with {m_value.Length} bytes");
            }
            return (uint)sectionMask;
        }


        /// <summary>
        /// No-op: NonVolatile is false and no remembered value is kept to restore.
        /// </summary>
        public void RestoreNvmValue()
        {
        }
    }
}
