/*
 * Wraps one EtherCAT object-dictionary entry and keeps a local copy of its bytes that is always
 * resized to the entry's Size. Writes go through ValueSetRequest, which fixes the length, writes
 * to the entry and then calls Refresh to read the value back. Only that read-back updates the
 * local copy, and ValueChanged fires only when the bytes actually differ. Write-access changes
 * from the shared provider are re-raised as this object's own event, and the streaming flag can
 * change only for RxPdo entries.
 */
using System;
using System.Linq;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Utilities.DisposableLocks;
using Syraren.Utilities.Logging;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    internal class EcParameterBase : IEcParameterBase
    {
        #region Fields

        protected readonly cliIEtherCatParameter m_parameter;

        private readonly IWriteAccessProvider m_writeAccessProvider;

        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();

        private readonly WeakEvent<ValueChangedEventArgs<bool>> m_isStreamingChanged = new WeakEvent<ValueChangedEventArgs<bool>>();

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        private bool m_isStreaming;

        /// <summary>
        /// Local bytes of the entry, kept at length Size by the constructor and the ValueRaw
        /// setter; a subclass that assigns it directly should hold m_valueLock and keep that
        /// length.
        /// </summary>
        protected byte[] m_valueRaw;
        
        /// <summary>
        /// Guards m_valueRaw and also serialises device writes in ValueSetRequest; it is protected
        /// so derived classes can share it.
        /// </summary>
        protected readonly object m_valueLock = new object();

        private readonly object m_streamingLock = new object();

        #endregion Fields

        public EcParameterBase(cliIEtherCatParameter param, IWriteAccessProvider writeAccessProvider, 
            string desc, PdoOptions pdoMapping = PdoOptions.None, string parentDesc = null, IUnit unit = null)
        {
            m_parameter = param;
            m_writeAccessProvider = writeAccessProvider;
            // The subscription is made first, so a null provider fails here before any other state
            // is set.
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProvider_WriteAccessChanged);

            Description = desc;
            PdoMapping = pdoMapping;
            ParentDesc = parentDesc;
            m_isStreaming = false;
            Size = m_parameter.Size;
            m_valueRaw = m_parameter.Value.ToArray();
            // Pads with zeros or truncates to Size; with Size 4, an entry value of {1, 2} is
            // stored as {1, 2, 0, 0}.
            Array.Resize(ref m_valueRaw, (int)Size);

            UnitType = unit ?? Prefix.None;
        }

        /// <summary>
        /// The handler added in the constructor is removed only here, at finalization, together
        /// with disposal of the three events.
        /// </summary>
        ~EcParameterBase()
        {
            m_writeAccessProvider.WriteAccessChanged.RemoveHandler(AccessProvider_WriteAccessChanged);
            m_valueChanged.Dispose();
            m_isStreamingChanged.Dispose();
            m_writeAccessChanged.Dispose();
        }

        #region IParameterBase

        public uint Size { get; }

        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

        protected virtual void OnValueChanged(byte[] newValue)
        {
            m_valueChanged?.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }

        public byte[] ValueRaw
        {
            get
            {
                // Returns a copy so callers cannot alter the stored bytes without going through
                // the setter.
                lock (m_valueLock)
                    return m_valueRaw.ToArray();
            }
            protected set
            {
                lock (m_valueLock)
                {
                    // The incoming value is resized before the comparison. With Size 2, {5, 0, 9}
                    // becomes {5, 0}, so a value that differs only beyond Size counts as unchanged
                    // and raises no event.
                    Array.Resize(ref value, (int)Size);
                    if (m_valueRaw.SequenceEqual(value))
                        return;
                    m_valueRaw = value;
                }
                // Raised after the lock is released, with a fresh copy from the getter, so
                // handlers receive bytes that are not the stored array.
                OnValueChanged(ValueRaw);
            }
        }

        public void ValueSetRequest(byte[] value)
        {
            lock (m_valueLock)
            {
                try
                {
                    // The write happens under m_valueLock, so it cannot interleave with another
                    // ValueSetRequest or a ValueRaw update.
                    m_parameter.Value = ValueValidate(value);
                }
                catch (Exception e)
                {
                    // A failed write is logged and swallowed, and the caller sees no exception.
                    TekLogger.LogWarn($"Failed to write to parameter {Index} {SubIndex} with exception: {e.Message}");
                    MessageWindowLogger.LogMessage(e);
                }
            }
            // Runs outside the lock whether or not the write succeeded, so the local value and
            // ValueChanged follow what the entry reports rather than what was requested.
            Refresh();
        }

        /// <summary>
        /// Validation only fixes the length to Size; the byte contents are not checked.
        /// </summary>
        public byte[] ValueValidate(byte[] value)
        {
            Array.Resize(ref value, (int)Size);
            return value;
        }

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        private void AccessProvider_WriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        private void OnWriteAccessChanged()
        {
            m_writeAccessChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool WriteAccess => m_writeAccessProvider.WriteAccess;

        /// <summary>
        /// Reloads the entry and stores its value through the ValueRaw setter, which raises
        /// ValueChanged only when the resized bytes differ.
        /// </summary>
        public void Refresh()
        {
            m_parameter.Refresh();
            ValueRaw = m_parameter.Value.ToArray();
        }

        public bool HasValueWatchers => m_valueChanged.HasHandlers;

        public string ReportValue => HexHelper.BufferToString(ValueRaw);

        #endregion
        #region EcParameterBase

        /// <summary>
        /// The object index.
        /// </summary>
        public uint Index => m_parameter.Index;

        /// <summary>
        /// The object subindex.
        /// </summary>
        public uint SubIndex => m_parameter.Subindex;

        public string Description { get; }

        public string ParentDesc { get; }

        public PdoOptions PdoMapping { get; }

        public IWeakEvent<ValueChangedEventArgs<bool>> IsStreamingChanged => m_isStreamingChanged;

        protected virtual void OnIsStreamingChanged(bool newValue)
        {
            m_isStreamingChanged?.Invoke(this, new ValueChangedEventArgs<bool>(newValue));
        }

        public bool IsStreaming
        {
            get
            {
                lock (m_streamingLock)
                    return m_isStreaming;
            }
            set
            {
                // For any mapping other than RxPdo the assignment is silently ignored and no event
                // fires.
                if (PdoMapping != PdoOptions.RxPdo)
                    return;

                lock (m_streamingLock)
                {
                    // Assigning the current value again does nothing and raises no event.
                    if (value == m_isStreaming)
                        return;
                    m_isStreaming = value;
                }
                OnIsStreamingChanged(value);
            }
        }

        public IUnit UnitType { get; }

        #endregion
    }
}
