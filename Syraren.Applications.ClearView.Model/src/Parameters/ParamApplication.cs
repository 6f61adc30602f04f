/*
 * Base for parameters the application holds itself rather than reading from a drive register. It
 * stores a typed value with optional min/max bounds and raises weak events when the value, bounds,
 * write access or units change. Writes come in as raw bytes or typed values and pass through size
 * fitting and clamping before they reach the Value setter, which raises ValueChanged only on a
 * real change. Derived classes compute values from other parameters through ValueInitialize, which
 * skips write access and clamping, and override Refresh, ValueChanged and ValueSetRequest to
 * change how values flow. A wrapping constructor copies and follows another parameter's bounds.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Represents an application-level parameter.  Could be directly wrapping an EC parameter (which will extend this class to add
    /// the caching etc.) or define some other application behavior
    /// </summary>
    public class ParamApplication<T> : INodeParameter<T> where T : IConvertible, IComparable
    {
        private cliUnitTypes m_unitType;
        /// <summary>
        /// Set only by the wrapping constructor; null for every other instance, and
        /// MinValue_Changed and MaxValue_Changed then do nothing.
        /// </summary>
        private readonly IParameter<T> m_param;
        private T m_value;
        private T m_minValue;
        private T m_maxValue;
        private bool m_writeAccess = true;

        /// <summary>
        /// One lock guards m_value, m_minValue and m_maxValue; Monitor locks are reentrant, so
        /// getters called inside a locked section do not block the same thread.
        /// </summary>
        private readonly object m_valueLock = new object();
        /// <summary>
        /// Created with no handler-count callback; ScaledParam sets one through its Callback
        /// property, and RmsPeak hides this wrapper behind its own.
        /// </summary>
        private readonly WeakEventWrapper<ValueChangedEventArgs<byte[]>> m_valueChanged =
            new WeakEventWrapper<ValueChangedEventArgs<byte[]>>(null);
        private readonly WeakEvent<ValueChangedEventArgs<T>> m_minValueChanged =
            new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<ValueChangedEventArgs<T>> m_maxValueChanged =
            new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged =
            new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_unitsChanged =
            new WeakEvent<EventArgs>();

        internal ParamApplication(string key, uint size, cliUnitTypes unitType, bool writeAccess = true)
        {
            Description = key;
            Size = size;
            m_unitType = unitType;
            // m_writeAccess starts true, so passing false here changes it and raises
            // WriteAccessChanged during construction, before anyone can have subscribed.
            WriteAccess = writeAccess;
        }

        /// <summary>
        /// Without an explicit key, the enum name becomes the Description used in log messages.
        /// </summary>
        internal ParamApplication(ParameterKeys paramKey, uint size, cliUnitTypes unitType,
            ParamGroups group = ParamGroups.Null, string key = null, bool writeAccess = true)
            : this(key ?? paramKey.ToString(), size, unitType, writeAccess)
        {
            ParamKey = paramKey;

            // Setup default bounds if applicable
            UseMinMax = ParamDefaultBounds.SetupParamBounds(this);

            ParamGroup = group;
        }

        /// <summary>
        /// Bounds are copied once now and then refreshed from param whenever its MinValueChanged or
        /// MaxValueChanged fires; the value itself is not copied.
        /// </summary>
        internal ParamApplication(INodeParameter<T> param, string key = null)
            : this(param.ParamKey, param.Size, param.CliUnitTypes, ParamGroups.Null, key)
        {
            m_param = param;

            MinValue = m_param.MinValue;
            MaxValue = m_param.MaxValue;

            m_param.MinValueChanged.AddHandler(MinValue_Changed);
            m_param.MaxValueChanged.AddHandler(MaxValue_Changed);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ParamApplication()
        {
            m_param?.MinValueChanged.RemoveHandler(MinValue_Changed);
            m_param?.MaxValueChanged.RemoveHandler(MaxValue_Changed);
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
            m_writeAccessChanged.Dispose();
            m_unitsChanged.Dispose();
        }

        #region INodeParameterBase

        /// <summary>
        /// Event for value watchers
        /// </summary>
        public virtual IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged { get => m_valueChanged; }
        
        /// <summary>
        /// Call on Value Watchers, really only useful for derived classes.
        /// </summary>
        /// <param name="newValue">type of byte[]</param>
        protected virtual void OnValueChanged(byte[] newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }

        /// <summary>
        /// Converts the current value to bytes under the lock.
        /// </summary>
        public byte[] ValueRaw
        {
            get
            {
                lock (m_valueLock)
                {
                    return TConverter.GetAsBytes(Value);
                }
            }
        }

        /// <summary>
        /// Call this to hand the setter event the normal type for this parameter.
        /// This should be the entry point that watchers call for setting parameters.
        /// It calls Value_SetRequest with the proper byte[] type.
        /// </summary>
        /// <param name="value"></param>
        public void ValueSetRequest(byte[] value)
        {
            lock (m_valueLock)
            {
                try
                {
                    // Force byte array to be the same length as its size
                    value = ValueValidate(value);
                    ValueSetRequest(TConverter.GetAsT<T>(value));
                }
                catch (Exception ex)
                {
                    TekLogger.LogWarn($"Failed to write to parameter {DriveParamIndex()}({Description}) with exception: {ex.Message}");
                    MessageWindowLogger.LogMessage(ex);
                }
            }

            Refresh();
        }

        public byte[] ValueValidate(byte[] value)
        {
            // When the length already equals Size the same array is returned; otherwise
            // Array.Resize copies into a new array, leaving the caller's array untouched.
            Array.Resize(ref value, (int)Size);
            return value;
        }

        public virtual IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        public virtual bool WriteAccess
        {
            get => m_writeAccess;
            internal set
            {
                // The event is raised only on a real change.
                if (m_writeAccess != value)
                {
                    m_writeAccess = value;
                    m_writeAccessChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Called after every ValueSetRequest; derived classes override it to recompute or re-read
        /// their value.
        /// </summary>
        public virtual void Refresh()
        {
        }

        public bool HasValueWatchers => ValueChanged.HasHandlers;

        public string Description { get; }

        public virtual ParameterKeys ParamKey { get; }

        public virtual ParamGroups ParamGroup { get; }

        public virtual ParamTypes ParamType => ParamTypes.None;

        public uint Size { get; }

        public virtual cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.READ_ONLY;

        public bool NonVolatile => false;

        /// <summary>
        /// Wether to write this parameter to the drive's non volatile memory after setting it. 
        /// Once hooked in, should always be set to false.
        /// </summary>
        public bool WriteNonVolatile { get; set; }

        public IWeakEvent<EventArgs> UnitsChanged => m_unitsChanged;

        public cliUnitTypes CliUnitTypes
        {
            get => m_unitType;
            set
            {
                if (m_unitType != value)
                {
                    m_unitType = value;
                    m_unitsChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only used in the warning messages written when a set request fails.
        /// </summary>
        public virtual ushort DriveParamIndex()
        {
            return 0xFFFF;
        }

        /// <summary>
        /// The CLI wrapper cannot easily support this functionality, may be possible if CLI updated to properly handle writing defaults to the drive
        /// </summary>
        public virtual void ReloadDefault()
        {
            // Derived classes that can compute a default, such as RmsPeak, override this.
            throw new NotSupportedException(); // NOTE: CLI Wrapper cannot support this
        }

        /// <summary>
        /// The CLI wrapper cannot easily support this functionality, may be possible if CLI updated to properly handle writing defaults to the drive
        /// </summary>
        public void RestoreNvmValue()
        {
            // NOTE: CLI Wrapper cannot support this
        }

        #endregion

        #region INodeParameter<T>

        /// <summary>
        /// Value get -> Ex: int, uint, etc.
        /// </summary>
        public T Value
        {
            get
            {
                lock (m_valueLock) return m_value;
            }

            // Handlers on ValueChanged get the new value converted to bytes.
            protected set
            {
                // For value types T the null tests are always false, so this reduces to an Equals
                // check: setting 5 when the value is already 5 raises no event. The check runs
                // outside the lock.
                if (value == null && m_value == null || m_value != null && m_value.Equals(value)) return;

                lock (m_valueLock)
                {
                    m_value = value;
                }

                // When reached from ValueSetRequest, the caller still holds m_valueLock, so
                // ValueChanged handlers run while it is held.
                OnValueChanged(TConverter.GetAsBytes(value));
            }
        }

        public IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged => m_minValueChanged;

        /// <summary>
        /// The args are ignored; the bound is re-read from m_param.
        /// </summary>
        private void MinValue_Changed(object sender, ValueChangedEventArgs<T> args)
        {
            // Only refresh MinValue from m_param, overcomes type mismatch issue with attempting to write to EC parameters (byte[] vs T[])
            if (m_param != null)
            {
                MinValue = m_param.MinValue;
            }
        }

        protected virtual void OnMinValueChanged(T newMinValue)
        {
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMinValue));
        }

        public T MinValue
        {
            get
            {
                lock (m_valueLock) return m_minValue;
            }

            // The comparison and assignment happen under the lock; the event is raised after it is
            // released, and only when the bound actually changed.
            set
            {
                lock (m_valueLock)
                {
                    if (value == null && m_minValue == null || m_minValue != null && m_minValue.Equals(value)) return;

                    m_minValue = value;
                }

                OnMinValueChanged(value);
            }
        }

        public IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged => m_maxValueChanged;

        private void MaxValue_Changed(object sender, ValueChangedEventArgs<T> args)
        {
            // Only refresh MaxValue from m_param, overcomes type mismatch issue with attempting to write to EC parameters (byte[] vs T[])
            if (m_param != null)
            {
                MaxValue = m_param.MaxValue;
            }
        }

        protected virtual void OnMaxValueChanged(T newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMaxValue));
        }

        public T MaxValue
        {
            get
            {
                lock (m_valueLock) return m_maxValue;
            }

            set
            {
                lock (m_valueLock)
                {
                    if (value == null && m_maxValue == null || m_maxValue != null && m_maxValue.Equals(value)) return;

                    m_maxValue = value;
                }

                OnMaxValueChanged(value);
            }
        }

        /// <summary>
        /// Wether or not min and max value checks are used when setting a value
        /// </summary>
        public virtual bool UseMinMax { get; set; }

        /// <summary>
        /// Used for scaled parameters, when the value getter is called it returns param value * scaling factor
        /// </summary>
        public double ScaleFromBase => 1;

        /// <summary>
        /// Sets and caches the new value
        /// </summary>
        /// <param name="value">type of T is the same as Value member above</param>
        public virtual void ValueSetRequest(T value)
        {
            if (m_writeAccess)
            {
                lock (m_valueLock)
                {
                    try
                    {
                        // Check min max before hooking functionality in and throw exceptions (need more info when called to allow throwing exceptions)
                        value = ValueValidate(value);

                        Value = value;
                    }
                    catch (Exception ex)
                    {
                        TekLogger.LogWarn($"Failed to write to parameter {DriveParamIndex()}({Description}) with exception: {ex.Message}");
                        MessageWindowLogger.LogMessage(ex);
                    }
                }

                Refresh();
            }
        }

        /// <summary>
        /// Example with UseMinMax on, MinValue 0 and MaxValue 1: 5 becomes 1, -3 becomes 0 and 1 is
        /// kept. A value below the minimum is never also tested against the maximum.
        /// </summary>
        public virtual T ValueValidate(T value) 
        {
            if (UseMinMax)
            {
                if (MinValue != null && value.CompareTo(MinValue) < 0)
                {
                    value = MinValue;
                }
                else if (MaxValue != null && value.CompareTo(MaxValue) > 0)
                {
                    value = MaxValue;
                }
            }

            return value;
        }

        /// <summary>
        /// Used by derived classes to store computed values: it skips the write-access check,
        /// clamping and Refresh, but still raises ValueChanged through the Value setter when the
        /// value changes.
        /// </summary>
        internal void ValueInitialize(T value)
        {
            // Set value, but don't InvokeSetMethods
            Initializing = true;
            try
            {
                Value = value;
            }
            finally
            {
                Initializing = false;
            }
        }

        /// <summary>
        /// True only while ValueInitialize is assigning Value, so ValueChanged handlers invoked by
        /// that assignment see it as true.
        /// </summary>
        internal bool Initializing { get; private set; }

        #endregion
    }
}
