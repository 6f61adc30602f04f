/*
 * Provides the shared parts of every drive parameter. These are descriptive properties copied once
 * from the parameter info, the lock subclasses use around their cached value, the raw
 * value-changed event and the write-access event. Write access is read from the provider on every
 * query, and provider changes are forwarded as this object's own WriteAccessChanged. Subclasses
 * supply reading, writing, refreshing and non-volatile handling, and call OnValueChanged to notify
 * listeners.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Base class for node parameters. Implements general funcationality that does not 
    /// need type specific implementations
    /// </summary>
    internal abstract class NodeParameterBase : INodeParameterBase
    {
        /// <summary>
        /// Shared with subclasses; they guard their cached value with it and raise events outside
        /// it.
        /// </summary>
        protected readonly object m_valueLock = new object();
        protected readonly cliIParamInfo m_paramInfo;
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        private readonly IWriteAccessProvider m_writeAccessProvider;
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        protected readonly uint m_paramIndex;
        /// <summary>
        /// Subclasses read this in their non-volatile sync; when false, writes reach only the live
        /// parameter.
        /// </summary>
        protected bool m_writeNonVolatile = false;

        public NodeParameterBase(cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            m_paramInfo = paramInfo;
            // Used as the drive index for reads and writes; subclasses place the non-volatile copy
            // at this index plus 128.
            m_paramIndex = m_paramInfo.ParamNum;


            Size = m_paramInfo.Size;
            Description = m_paramInfo.ParamKey;
            ParamKey = m_paramInfo.Key;
            ParamGroup = m_paramInfo.ParamGroup;
            ParamType = m_paramInfo.ParamType;
            AccessLevel = m_paramInfo.WriteAccessLevel;
            NonVolatile = paramInfo.NonVolatile;
            m_writeAccessProvider = writeAccessProvider;

            // NOTE: Hold a weak reference so the parameter can be GC'ed
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProvider_WriteAccessChanged);
        }

        ~NodeParameterBase()
        {
            // Unsubscribes from the provider and disposes both events when the object is
            // collected.
            m_writeAccessProvider.WriteAccessChanged.RemoveHandler(AccessProvider_WriteAccessChanged);
            m_valueChanged.Dispose();
            m_writeAccessChanged.Dispose();
        }

        /// <summary>
        /// Handles the value changed event
        /// </summary>
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

        /// <summary>
        /// Notifies the value changed event.
        /// NodeBitParam and NodeCommand overrides this to notify min/max/value changed
        /// Node fixed point parameters override to notify min/max/value en-mass
        /// </summary>
        protected virtual void OnValueChanged(byte[] newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }

        /// <summary>
        /// Validates a raw parameter array and resizes based on the known data size in bytes for the parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public byte[] ValueValidate(byte[] value)
        {
            // Pads with zeros or trims to Size. Example: Size 4 and input 01 02 gives 01 02 00 00,
            // while a 6-byte input loses its last two bytes.
            Array.Resize(ref value, (int)Size);
            return value;
        }

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;
        
        protected void AccessProvider_WriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read from the provider each time, not cached.
        /// </summary>
        public bool WriteAccess => m_writeAccessProvider.WriteAccess;
        public abstract byte[] ValueRaw { get; }
        public abstract void ValueSetRequest(byte[] value);
        /// <summary>
        /// Checks only the raw event; NodeBitFieldParam adds its fields.
        /// </summary>
        public bool HasValueWatchers => m_valueChanged.HasHandlers;
        public string Description { get; }
        public ParameterKeys ParamKey { get; }
        public ParamGroups ParamGroup { get; }
        public ParamTypes ParamType { get; }
        public uint Size { get; }
        public cliNodeAccessLevel AccessLevel { get; }

        public bool NonVolatile { get; }
        public abstract bool WriteNonVolatile { get; set; }
        public cliUnitTypes CliUnitTypes => m_paramInfo.UnitType;
        public abstract void Refresh();
        public abstract void ReloadDefault();
        public abstract void RestoreNvmValue();
        /// <summary>
        /// Truncates the index to 16 bits.
        /// </summary>
        public ushort DriveParamIndex() => (ushort)m_paramIndex;

    }
}
