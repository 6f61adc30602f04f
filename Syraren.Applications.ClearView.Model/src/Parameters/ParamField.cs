/*
 * Exposes one bit range of a multi-word register parameter as an unsigned value. Reads go through
 * the owning parameter's ReadField with the stored word index and BitVector32 section, and the
 * result is cached in m_value. Writes go through WriteField and are then read back, so Value
 * reflects what the owner reports rather than the number requested. Write access comes from the
 * owner, and its WriteAccessChanged events are raised again to this field's own subscribers.
 */
using System;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    class ParamField : IParamField
    {
        private readonly IBitFieldParam m_baseParam;
        private uint m_value;
        /// <summary>
        /// Decides Visible from the current field value. The shorter constructor supplies a
        /// predicate that always returns true.
        /// </summary>
        private readonly Predicate<uint> m_visibility;
        private readonly int m_wordIndex;
        private readonly BitVector32.Section m_section;
        public string Key { get; private set; }

        // WeakEvent object ValueChanged updated when m_value is changed.
        private readonly object m_valueLock = new object();
        private readonly WeakEvent<ValueChangedEventArgs<uint>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<uint>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        // Implementation of IParamField
        public IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged
        {
            get { return m_valueChanged; }
        }

        public IWeakEvent<EventArgs> WriteAccessChanged
        {
            get { return m_writeAccessChanged; }
        }

        internal ParamField(IBitFieldParam baseParam, string key, int wordIndex, BitVector32.Section section, IFieldStates states) :
            this(baseParam, key, wordIndex, section, states, value => true)
        {

        }

        internal ParamField(IBitFieldParam baseParam, string key, int wordIndex, BitVector32.Section section, IFieldStates states, Predicate<uint> visibility)
        {
            States = states;
            m_baseParam = baseParam;
            m_wordIndex = wordIndex;
            m_section = section;
            m_visibility = visibility;
            Key = key;
            // The handler is attached before the first Refresh. Refresh then seeds m_value and,
            // because m_value starts at zero, raises ValueChanged only if the field reads nonzero.
            baseParam.WriteAccessChanged.AddHandler(AccessProvider_WriteAccessChanged);
            Refresh();
        }

        ~ParamField()
        {
            m_baseParam.WriteAccessChanged.RemoveHandler(AccessProvider_WriteAccessChanged);
            m_valueChanged.Dispose();
            m_writeAccessChanged.Dispose();
        }

        public void Refresh()
        {
            Value = m_baseParam.ReadField((ushort)m_wordIndex, m_section);
        }

        public uint Value
        {
            get { lock (m_valueLock) return m_value; }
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

        /// <summary>
        /// BitVector32.Section.Mask is unshifted, so a 4-bit field reports 15 whatever its offset.
        /// This is also the largest value the field can hold.
        /// </summary>
        public uint Mask
        {
            get { return (uint)m_section.Mask; }
        }

        /// <summary>
        /// Without write access, the request is dropped silently. Otherwise the read-back in
        /// Refresh replaces Value with whatever the owner now reports and raises ValueChanged only
        /// if that differs.
        /// </summary>
        public void ValueSetRequest(uint value)
        {
            if (WriteAccess)
            {
                lock (m_valueLock)
                {
                    m_baseParam.WriteField((ushort)m_wordIndex, m_section, value);
                }
                Refresh();
            }
            return;
        }

        public bool WriteAccess
        {
            get { return m_baseParam.WriteAccess; }
        }

        public cliNodeAccessLevel AccessLevel
        {
            // Uses the owner's own access level when the owner is a node parameter. Otherwise the
            // level is full access or read-only, following the owner's current write access.
            get { return m_baseParam is INodeParameterBase param ? param.AccessLevel : (m_baseParam.WriteAccess ? cliNodeAccessLevel.FULL : cliNodeAccessLevel.READ_ONLY); }
        }

        public bool NonVolatile
        {
            get { return m_baseParam is INodeParameterBase param && param.NonVolatile; }
        }

        private void OnValueChanged(uint newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<uint>(newValue));
        }

        private void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        private void AccessProvider_WriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        /// <summary>
        /// Gives the absolute bit position across 32-bit words. For example, word 1 with section
        /// offset 8 gives 40.
        /// </summary>
        public int LeastSignificantBit
        {
            get { return m_wordIndex * 32 + m_section.Offset; }
        }

        public IFieldStates States { get; }

        public bool Visible { get { return m_visibility(Value); } }

        /// <summary>
        /// A field at bit 40 holding 5 prints as its key followed by "[40]: 101".
        /// </summary>
        public override string ToString()
        {
            return $"{Key}[{LeastSignificantBit}]: {Convert.ToString(Value, 2)}";
        }
        /// <summary>
        /// When the field is writable, values beyond the section's range are clamped to Mask, so 20
        /// becomes 15 for a 4-bit field. When it is not writable, the current value is returned, so
        /// any edit leaves the field as it was.
        /// </summary>
        public uint ValueValidate(uint value)
        {
            if (m_baseParam.WriteAccess)
            {
                if (value > m_section.Mask)
                    return (uint)m_section.Mask;
                return value;
            }
            return m_value;
        }
    }
}
