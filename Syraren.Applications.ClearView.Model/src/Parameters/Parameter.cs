/*
 * Caches the value of one typed drive parameter read through an ICliNodeParam, guards it and its
 * min and max bounds with one lock, and publishes changes through weak events. Writes go through
 * ValueSetRequest: it drops the request without write access, clamps to MinValue and MaxValue when
 * UseMinMax is set, writes to the node and then calls Refresh. Refresh reads the value back
 * through the Value setter, which updates the cache and raises ValueChanged only when the value
 * differs. Write access comes from the IWriteAccessProvider, whose change event is forwarded as
 * WriteAccessChanged. A remembered copy of the value lets RestoreNvmValue put a value back for
 * parameters the node does not keep in non-volatile memory.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class Parameter<T> : IParameter<T> where T : IConvertible, IComparable
    {
        /// <summary>
        /// Single lock shared by Value, MinValue, MaxValue and the clamping in ValueSetRequest and
        /// ValueValidate. Those methods call the bound getters while already holding it, which
        /// works because a C# lock is re-entrant on the same thread.
        /// </summary>
        private readonly object m_valueLock = new object();
        private readonly ICliNodeParam<T> m_cliValue;
        private readonly IWriteAccessProvider m_writeAccessProvider;
        private readonly cliIParamInfo m_paramInfo;
        private readonly ushort m_driveParamNumber;
        /// <summary>
        /// Last value cached while WriteNonVolatile was on; RestoreNvmValue writes it back for
        /// parameters whose NonVolatile flag is false.
        /// </summary>
        private T m_fakeNvmValue;

        [MaybeNull]
        private T m_value;
        private T m_minValue;
        private T m_maxValue;
        private readonly T m_baseMinValue;
        private readonly T m_baseMaxValue;
        /// <summary>
        /// When true, MinValue can never go below m_baseMinValue and MaxValue can never go above
        /// m_baseMaxValue.
        /// </summary>
        private readonly bool m_useBaseMinMax;

        private readonly WeakEvent<ValueChangedEventArgs<T>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<ValueChangedEventArgs<T>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<ValueChangedEventArgs<T>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<T>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<ValueChangedEventArgs<T>> ValueChanged => m_valueChanged;

        public IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged => m_minValueChanged;

        public IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged => m_maxValueChanged;

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        public Parameter(ICliNodeParam<T> cliValue, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            m_cliValue = cliValue;
            m_writeAccessProvider = writeAccessProvider;
            m_paramInfo = paramInfo;
            m_driveParamNumber = m_paramInfo.ParamNum;
            // Every change of the provider's access is re-raised as this parameter's
            // WriteAccessChanged.
            m_writeAccessProvider.WriteAccessChanged.AddHandler(AccessProviderWriteAccessChanged);
            if (cliValue is CliNodeParam<T> cliNodeParam)
            {
                // The assignment inside the condition sets m_useBaseMinMax first, so the MinValue
                // and MaxValue setters below already clamp against the base bounds just stored.
                if (m_useBaseMinMax = cliNodeParam.UseBaseMinMax)
                {
                    m_baseMinValue = cliNodeParam.BaseMinValue;
                    m_baseMaxValue = cliNodeParam.BaseMaxValue;
                    this.UseMinMax = true;
                    this.MinValue = m_baseMinValue;
                    this.MaxValue = m_baseMaxValue;
                }
            }
            // The OR keeps UseMinMax true if the base bounds already turned it on, whatever
            // SetupParamBounds returns.
            this.UseMinMax |= ParamDefaultBounds.SetupParamBounds(this);

            // Initialize our fake NVM value to the current value so we don't set it to it's initialized value of 0
            m_fakeNvmValue = this.Value;
        }

        [MaybeNull]
        public T Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_value;
                }
            }
            protected set
            {
                // Equal values return early so no event fires. The null checks cover reference
                // types; for value types m_value is never null and Equals decides.
                if (m_value == null && value == null || 
                    (m_value != null && m_value.Equals(value)))
                {
                    return;
                }
                lock (m_valueLock)
                {
                    m_value = value;
                    // While WriteNonVolatile is on, each new cached value also becomes the value
                    // RestoreNvmValue would restore.
                    if (WriteNonVolatile)
                    {
                        m_fakeNvmValue = m_value;
                    }
                }
                // Raised after the lock is released, so handlers run without holding it.
                OnValueChanged(value);
            }
        }

        public T MinValue
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_minValue;
                }
            }
            set
            {
                lock (m_valueLock)
                {
                    if (m_useBaseMinMax)
                    {
                        // Example: with base min 10, setting 5 stores 10. Only the lower base
                        // bound is checked here; the value is not compared with MaxValue.
                        if (value.CompareTo(m_baseMinValue) < 0)
                        {
                            value = m_baseMinValue;
                        }
                    }
                    if (m_minValue.Equals(value))
                    {
                        return;
                    }
                    m_minValue = value;
                }
                OnMinValueChanged(value);
            }
        }

        public T MaxValue
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_maxValue;
                }
            }
            set
            {
                lock (m_valueLock)
                {
                    if (m_useBaseMinMax)
                    {
                        // Example: with base max 100, setting 250 stores 100.
                        if (value.CompareTo(m_baseMaxValue) > 0)
                        {
                            value = m_baseMaxValue;
                        }
                    }
                    if (m_maxValue.Equals(value))
                    {
                        return;
                    }
                    m_maxValue = value;
                }
                OnMaxValueChanged(value);
            }
        }

        public bool UseMinMax { get; set; }

        public bool WriteAccess => m_writeAccessProvider.WriteAccess;

        public cliNodeAccessLevel AccessLevel => m_paramInfo.WriteAccessLevel;

        public bool NonVolatile => m_paramInfo.NonVolatile;

        public cliUnitTypes CliUnitTypes => m_paramInfo.UnitType;

        public string Key => m_paramInfo.ParamKey;

        public uint Size => m_paramInfo.Size;

        public double ScaleFromBase => m_paramInfo.ScaleFromBase;

        public ParameterKeys ParameterKey => m_paramInfo.Key;

        public ParamGroups ParamGroup => m_paramInfo.ParamGroup;

        public ParamTypes ParamType => m_paramInfo.ParamType;

        public virtual void Refresh()
        {
            // Reads the node's current value; the Value setter raises ValueChanged only if it
            // differs from the cache.
            Value = m_cliValue.Value();
        }

        public bool WriteNonVolatile
        {
            get => m_cliValue.WriteNonVolatile;
            set => m_cliValue.WriteNonVolatile = value;
        }

        public bool HasValueWatchers => ValueChanged.HasHandlers;

        public virtual void ValueSetRequest(T value)
        {
            // Without write access the request is dropped silently and no refresh happens.
            if (!WriteAccess)
            {
                return;
            }
            lock (m_valueLock)
            {
                // Example: with bounds 0 to 100, a request of 150 is written as 100 and a request
                // of -5 as 0.
                if (this.UseMinMax)
                {
                    if (value.CompareTo(this.MinValue) < 0)
                    {
                        value = this.MinValue;
                    }
                    else if (value.CompareTo(this.MaxValue) > 0)
                    {
                        value = this.MaxValue;
                    }
                }
                m_cliValue.Value(value);
            }
            // Reading back after the write makes the cache and ValueChanged reflect what the node
            // now holds rather than the requested value.
            this.Refresh();
        }

        /// <summary>
        /// Returns the value a ValueSetRequest would write, clamped the same way, without touching
        /// the node. Without write access it returns the node's current value instead of the input.
        /// </summary>
        public virtual T ValueValidate(T value)
        {
            if(!WriteAccess)
            {
                return m_cliValue.Value();
            }
            lock (m_valueLock)
            {
                if(UseMinMax)
                {
                    if(value.CompareTo(MinValue) < 0)
                    {
                        value = MinValue;
                    }
                    else if(value.CompareTo(MaxValue) > 0)
                    {
                        value = MaxValue;
                    }
                }
                return value;
            }
        }
        protected virtual void OnValueChanged(T newValue)
        {
            // The second argument is passed as default, so listeners do not receive the previous
            // value.
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<T>(newValue, default));
        }

        protected virtual void OnMinValueChanged(T newMinValue)
        {
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMinValue, default));
        }

        protected virtual void OnMaxValueChanged(T newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<T>(newMaxValue, default));
        }

        protected virtual void OnWriteAccessChanged()
        {
            m_writeAccessChanged.Invoke(this, EventArgs.Empty);
        }

        protected void AccessProviderWriteAccessChanged(object sender, EventArgs e)
        {
            OnWriteAccessChanged();
        }

        public ushort DriveParamIndex()
        {
            return m_driveParamNumber;
        }

        public void ReloadDefault()
        {
            // Refresh pulls the reloaded value into the cache and raises ValueChanged if it moved.
            m_cliValue.ReloadDefault();
            this.Refresh();
        }

        public void RestoreNvmValue()
        {
            // Parameters the node keeps in non-volatile memory are restored by the node. Others
            // replay m_fakeNvmValue through ValueSetRequest, so write access and min/max clamping
            // still apply, and a null remembered value does nothing.
            if (this.NonVolatile)
            {
                m_cliValue.RestoreNvmValue();
            }
            else if (m_fakeNvmValue != null)
            {
                //  Fake it
                this.ValueSetRequest(m_fakeNvmValue);
            }
        }
    }
}
