/*
 * Represents one bit section of a word in a bit-field parameter and keeps a cached copy of its
 * value. Reads and writes go through the owning parameter's ReadField and WriteField using the
 * stored word index and BitVector32.Section. After every write the field re-reads itself, and
 * ValueChanged fires only when the cached value actually changes. Write access, access level and
 * non-volatility come from the owner, whose WriteAccessChanged event is forwarded.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    using System;
    using System.Collections.Specialized;
    using sFndCLIWrapper;
    using Events;
    using FieldDefinitions;
    using Syraren.Utilities.WeakEvents;

    internal class ParamField : IParamField
    {
        private readonly IBitFieldParam m_baseParam;
        private readonly object m_valueLock = new object();
        private uint m_value;
        private readonly Predicate<uint> m_visibility;

        private readonly WeakEvent<ValueChangedEventArgs<uint>> m_valueChanged =
            new WeakEvent<ValueChangedEventArgs<uint>>();

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public string Key { get; private set; }

        public IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged => m_valueChanged;
        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        private readonly int m_wordIndex;

        private readonly BitVector32.Section m_section;

        private readonly IFieldStates m_states;

        /// <summary>
        /// Without a visibility predicate the field is always visible.
        /// </summary>
        internal ParamField(IBitFieldParam baseParam, string key, int wordIndex, BitVector32.Section section, IFieldStates states)
            : this(baseParam, key, wordIndex, section, states, value => true)
        {
        }

        internal ParamField(IBitFieldParam baseParam, string key, int wordIndex, BitVector32.Section section, IFieldStates states,
            Predicate<uint> visibility)
        {
            m_states = states;
            m_baseParam = baseParam;
            m_wordIndex = wordIndex;
            m_section = section;
            m_visibility = visibility;
            Key = key;

            // The field subscribes to the owner and reads its section at once, so the owner must
            // already answer ReadField when a field is built. m_value starts at 0, so a first read
            // of 0 raises no event.
            baseParam.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);
            Refresh();
        }

        public void Refresh()
        {
            Value = m_baseParam.ReadField((ushort)m_wordIndex, m_section);
        }

        public uint Value
        {
            get { lock (m_valueLock) { return m_value; } }
            // The compare and store happen under the lock, but the event is raised after the lock
            // is released.
            protected set
            {
                lock (m_valueLock)
                {
                    if (m_value.Equals(value))
                        return;
                    m_value = value;
                }

                OnValueChanged(value);
            }
        }

        public uint Mask => (uint)m_section.Mask;

        /// <summary>
        /// Ignored silently without write access. Otherwise the write is followed by a Refresh, so
        /// Value reflects what the owner now holds.
        /// </summary>
        public void ValueSetRequest(uint value)
        {
            if(WriteAccess)
            {
                lock(m_valueLock)
                {
                    m_baseParam.WriteField((ushort)m_wordIndex, m_section, value);
                }
                Refresh();
            }
        }

        private void ParamValueChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        public bool WriteAccess => m_baseParam.WriteAccess;

        public cliNodeAccessLevel AccessLevel => m_baseParam.AccessLevel;

        public bool NonVolatile => m_baseParam.NonVolatile;

        private void OnValueChanged(uint newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<uint>(newValue));
        }

        private void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        private void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        /// <summary>
        /// Bit position counted across 32-bit words: word 1 with section offset 8 gives 1 * 4 * 8 +
        /// 8 = 40.
        /// </summary>
        public int LeastSignificantBit => m_wordIndex * sizeof(uint) * 8 + m_section.Offset;

        public IFieldStates States { get { return m_states; } }

        public bool Visible => m_visibility(Value);

        public override string ToString()
        {
            // Shows the value in binary, e.g. Minor[8]: 101 for value 5 at bit 8.
            return $"{Key}[{LeastSignificantBit}]: {Convert.ToString(Value, 2)}";
        }

        /// <summary>
        /// With write access, values above Mask are clamped to Mask (Mask 15 and input 20 give 15).
        /// Without it, every input is answered with the current Value.
        /// </summary>
        public uint ValueValidate(uint value)
        {
            if (m_baseParam.WriteAccess)
            {
                if (value > Mask)
                    return Mask;
                return value;
            }
            return Value;
        }
    }
}
