/*
 * Keeps a local copy of the node's status software accumulating register in which bits, once seen
 * set, stay set until ValueSetRequest overwrites the buffer with the node's current bytes. The
 * constructor finds the node's PK_StatusSwAccumReg parameter, sizes the local buffer from it and
 * subscribes to its ValueChanged. Each notification ORs the node's bytes into the buffer; when a
 * new bit appears, every named field is refreshed and this object's own ValueChanged is raised.
 * Fields read their bits back through ReadField, which assembles one 32-bit word from the buffer
 * and masks it. All reads and writes of the buffer hold m_valueLock, while WriteField and
 * ReloadDefault throw and WriteAccess is always false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Status Software Accumulating Register Locally accumulates the bits in the StatusSwAccumReg parameter on the node.
    /// It can not be written directly, instead call ClearStatusSwAccumReg to clear the value on the node. This object
    /// is synced with that value.
    /// </summary>
    internal class StatusSwAccumReg : INodeBitFieldParam
    {

        #region Private Fields
        /// <summary>
        /// Guards m_valueRaw; ReadField, the ValueRaw accessors and the accumulate handler all take
        /// it before touching the bytes.
        /// </summary>
        private readonly object m_valueLock = new object();
        // This is a member so that the events for each field stay alive.
        private readonly IDictionary<string, IParamField> m_fieldDictionary = new Dictionary<string, IParamField>();
        /// <summary>
        /// Raised by OnValueChanged only after every field has been refreshed.
        /// </summary>
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        /// <summary>
        /// Accumulated bytes, fixed at Size bytes for the object's lifetime; it has zero length
        /// when the node has no PK_StatusSwAccumReg parameter, which makes every ReadField call
        /// throw.
        /// </summary>
        private readonly byte[] m_valueRaw;
        
        /// <summary>
        /// The node's register whose bits are accumulated; null when the parameter set lacks it.
        /// </summary>
        private readonly INodeBitFieldParam m_statusAccumReg;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusSwAccumReg"/> class.
        /// </summary>
        /// <param name="node">The node to which the parameter belongs</param>
        /// <param name="parameters">The set of parameters for the parent node</param>
        public StatusSwAccumReg(cliINode node, IEnumerable<INodeParameterBase> parameters)
        {
            // Takes the first parameter with the accumulating key; one that exists but is not an
            // INodeBitFieldParam makes the cast throw InvalidCastException.
            m_statusAccumReg = (INodeBitFieldParam) parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.Status1SwAccum);
            Size = m_statusAccumReg?.Size ?? 0;
            m_valueRaw = new byte[Size];

            var fieldDefinitions = new StatusRegFields(node);
            foreach (var fieldDefinition in fieldDefinitions.GetFields())
            {
                // Dictionary.Add throws ArgumentException if two field definitions share a name,
                // so the names from StatusRegFields must be unique.
                m_fieldDictionary.Add(fieldDefinition.Name,
                    new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex, fieldDefinition.Section,
                        fieldDefinition.States));
            }

            // Without the node register nothing ever ORs bits in, so the buffer stays all zero.
            if (m_statusAccumReg != null)
                m_statusAccumReg.ValueChanged.AddHandler(StatusAccum_ValueChanged);
        }

        /// <summary>
        /// Detaches from the node register so it stops calling back into this object, then disposes
        /// both events.
        /// </summary>
        ~StatusSwAccumReg()
        {
            m_statusAccumReg?.ValueChanged.RemoveHandler(StatusAccum_ValueChanged);
            m_valueChanged.Dispose();
            m_writeAccessChanged.Dispose();
        }

        private void StatusAccum_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            // Reads the node register's current bytes rather than the event arguments, and returns
            // when none are available.
            var otherValue = m_statusAccumReg?.ValueRaw;
            if (otherValue is null)
            {
                return;
            }

            var changedBits = false;
            lock (m_valueLock)
            {
                for (int i = 0; i < m_valueRaw.Length; i++)
                {
                    // Only bits set in the node value but not yet in the buffer count: for stored
                    // 0x01 and incoming 0x06 this gives 0x06, the byte becomes 0x07 and
                    // changedBits is set, while an incoming 0x01 changes nothing. Bits are only
                    // added here, never cleared.
                    if ((otherValue[i] & ~m_valueRaw[i]) != 0)
                    {
                        changedBits = true;
                        m_valueRaw[i] |= otherValue[i];
                    }
                }
            }

            // Notifies after the lock is released, so handlers that read ValueRaw or ReadField
            // don't run inside it; no event fires when the node reports only bits already held.
            if (changedBits)
            {
                OnValueChanged(m_valueRaw);
            }
        }

        #region Implementation of IParameterBase

        /// <summary>
        /// Gets a weak event that clients can monitor for value changes.
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

        /// <summary>
        /// Updates all registered watchers with the passed value in <paramref name="newValue"/>.
        /// Clients extending this class may use this method to manually push updates out to registered watchers
        /// if they bypass ValueRaw with "private" methods.
        /// </summary>
        /// <param name="newValue">The current value</param>
        protected virtual void OnValueChanged(byte[] newValue)
        {
            // Fields refresh before the register event, so listeners of the register see fields
            // already in step.
            foreach (var field in m_fieldDictionary)
            {
                field.Value.Refresh();
            }
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue, null));
        }


        #endregion

        #region Implementation of IParameter<byte[]>

        /// <inheritdoc cref="IParameter{T}.ValueRaw" />
        public byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    // Hands out the buffer itself, not a copy, so later accumulation shows up in
                    // the returned array.
                    return m_valueRaw;
                }
            }
            private set
            {
                lock (m_valueLock)
                {
                    // The buffer does not take the incoming bytes: it is zeroed when there is no
                    // node register, otherwise overwritten with the node's current bytes, which
                    // drops accumulated bits the node no longer reports.
                    if (m_statusAccumReg is null)
                    {
                        Array.Clear(m_valueRaw,0, m_valueRaw.Length);

                    }
                    else
                    {
                        Array.Copy(m_statusAccumReg.ValueRaw, m_valueRaw, m_valueRaw.Length);
                    }
                }
                // Runs outside the lock and passes on the bytes now held, as the accumulate
                // handler does.
                OnValueChanged(m_valueRaw);
            }
        }

        /// <inheritdoc cref="IParameter{T}.ValueSetRequest" />
        public void ValueSetRequest(byte[] value)
        {
            value = ValueValidate(value);
            ValueRaw = value;
        }

        /// <summary>
        /// Ensures that the <paramref name="value"/> provided to <see cref="ValueSetRequest"/> is a valid value for
        /// the corresponding <see cref="ValueRaw"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public byte[] ValueValidate(byte[] value)
        {
            // Pads with zero bytes or truncates to exactly Size bytes; a null value yields a new
            // all-zero array of that size.
            Array.Resize(ref value, (int)Size);
            return value;
        }

        /// <inheritdoc cref="IParameter{T}.WriteAccessChanged"/>
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        /// <summary>
        /// Updates all registered WriteAccessChanged watchers when the current write access state has changed.
        /// </summary>
        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates this objects internal write access logic.
        /// This method is provided as a way of the owning node to control remote write operations.
        /// </summary>
        /// <remarks>
        /// This is a stopgap until the CLI provides local write access control.
        /// </remarks>
        protected void AccessProvider_WriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        /// <inheritdoc cref="IParameter{T}.WriteAccess" />
        public bool WriteAccess => false;

        #endregion

        #region Implementation of INotifyValues

        /// <inheritdoc cref="INotifyValues.Refresh" />
        public void Refresh()
        {
            // Nothing to do
        }

        /// <inheritdoc />
        public bool HasValueWatchers => ValueChanged.HasHandlers || m_fieldDictionary.Values.Any(f => f.ValueChanged.HasHandlers);

        #endregion

        #region Implementation of IParameterBase

        /// <inheritdoc cref="INodeParameterBase.Description" />
        public string Description => "StatSW";

        /// <inheritdoc cref="INodeParameterBase.ParamKey" />
        public ParameterKeys ParamKey => ParameterKeys.PK_StatusSwClearReg;

        /// <inheritdoc cref="INodeParameterBase" />
        public ParamGroups ParamGroup => ParamGroups.StatusInfo;

        /// <inheritdoc cref="INodeParameterBase.ParamType" />
        public ParamTypes ParamType => ParamTypes.None;

        /// <inheritdoc cref="INodeParameterBase.Size" />
        public uint Size { get; }

        /// <inheritdoc cref="INodeParameterBase.AccessLevel" />
        public cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.FULL;

        /// <inheritdoc cref="INodeParameterBase.NonVolatile" />
        public bool NonVolatile => false;

        /// <inheritdoc cref="INodeParameterBase.WriteNonVolatile" />
        public bool WriteNonVolatile { get; set; }

        /// <inheritdoc cref="INodeParameterBase.CliUnitTypes"/>
        public cliUnitTypes CliUnitTypes => cliUnitTypes.NO_UNIT;

        /// <inheritdoc cref="INodeParameterBase.DriveParamIndex" />
        public ushort DriveParamIndex()
        {
            return 0xFFFF; // CLI_DRVPARAM_INVALID
        }

        /// <inheritdoc cref="IBitFieldParam.GetAllFields"/>
        public IReadOnlyCollection<IParamField> GetAllFields()
        {
            // Returns the dictionary's live value collection, which already implements
            // IReadOnlyCollection, holding the fields built in the constructor.
            return (IReadOnlyCollection<IParamField>)m_fieldDictionary.Values;
        }

        /// <inheritdoc cref="INodeParameterBase.ReloadDefault" />
        public void ReloadDefault()
        {
            throw new NotSupportedException("The accumulated status register has no default value.");
        }

        /// <inheritdoc cref="INodeParameterBase.RestoreNvmValue" />
        public void RestoreNvmValue()
        {
            // Nothing to do
        }

        #endregion

        /// <inheritdoc cref="IBitFieldParam.TryGetField"/>
        public bool TryGetField(string key, [NotNullWhen(true)] out IParamField field)
        {
            return m_fieldDictionary.TryGetValue(key, out field);
        }

        /// <inheritdoc cref="IBitFieldParam.ReadField"/>
        public uint ReadField(ushort wordIndex, BitVector32.Section section)
        {
            // Both checks run before the lock and throw ArgumentOutOfRangeException for a word or
            // field that lies outside the buffer.
            ValidateWordIndex(wordIndex);
            var mask = ValidateMask(section);

            lock (m_valueLock)
            {
                uint word = 0;
                // Builds the word little-endian from the four bytes at wordIndex * 4, stopping at
                // the end of the buffer so missing bytes read as zero; word 1 of a 6-byte buffer
                // uses bytes 4 and 5 only.
                for (int i = 0, j = wordIndex * 4; j < m_valueRaw.Length && i < 4; i++, j++)
                {
                    word |= (uint)m_valueRaw[j] << (i * 8);
                }

                // With Mask 0x3 and Offset 4 the mask is 0x30, so a word of 0x25 gives (0x25 &
                // 0x30) >> 4 = 2.
                return (word & mask) >> section.Offset;
            }
        }

        /// <inheritdoc cref="IBitFieldParam.WriteField"/>
        public void WriteField(ushort wordIndex, BitVector32.Section section, uint value)
        {
            throw new NotSupportedException("The accumulated status register cannot be written directly.");
        }

        private uint ValidateMask(BitVector32.Section section)
        {
            // Widens to long before shifting so a field reaching past bit 31 can be detected; Mask
            // 0xFF at Offset 28 gives 0xFF0000000, which exceeds 32 bits and throws.
            long maskL = (long)section.Mask << section.Offset;
            if ((ulong) maskL > 0xFFFF_FFFF)
            {
                throw new ArgumentOutOfRangeException(nameof(maskL), "Bit Field cannot cross the 32-bit boundary");
            }

            // Log2(Mask + 1) is the field width for a contiguous mask; in a 2-byte register, Mask
            // 0xF at Offset 14 needs 14 + 4 = 18 bits, more than 16, and throws.
            if (section.Offset + (int) Math.Log2(section.Mask + 1) > m_valueRaw.Length * 8)
            {
                throw new ArgumentOutOfRangeException($"Field with mask 0x{section.Mask:X} and offset {section.Offset} is outside bound of register with {m_valueRaw.Length} bytes");
            }

            return (uint) maskL;
        }

        private void ValidateWordIndex(ushort wordIndex)
        {
            // With an 8-byte buffer words 0 and 1 pass and word 2 throws; a zero-length buffer
            // rejects every index.
            if (wordIndex * 4 >= m_valueRaw.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(wordIndex));
            }
        }
    }
}
