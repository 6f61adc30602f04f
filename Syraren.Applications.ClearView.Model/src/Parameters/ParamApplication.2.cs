/*
 * Implements IParameter<T> by keeping the value, its bounds, the unit type and the write-access
 * flag in instance fields. Value, MinValue and MaxValue share one lock, and each real change is
 * announced through a weak event. The constructors chain from a key and size, through a
 * ParameterKeys overload that adds default bounds and a group, to a copying overload that mirrors
 * another parameter's limits and follows their change events. Outside writes go through
 * ValueSetRequest, which checks write access and clamps with ValueValidate, while derived classes
 * push computed values with ValueInitialize. Events are raised only after the lock is released.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public class ParamApplication<T> : IParameter<T>
        where T : IConvertible, IComparable
    {
        internal ParamApplication(string key, uint size, cliUnitTypes unitType, bool writeAccess = true)
        {
            Key = key;
            Size = size;
            m_unitType = unitType;
            WriteAccess = writeAccess;
        }

        /// <summary>
        /// When key is null, the enum name of paramKey becomes Key. UseMinMax comes from
        /// ParamDefaultBounds.SetupParamBounds, which receives this instance before ParamGroup is
        /// assigned and, in the copying constructor, before the source parameter is stored.
        /// </summary>
        internal ParamApplication(ParameterKeys paramKey, uint size,
            cliUnitTypes unitType, ParamGroups group = ParamGroups.NoGroup, string key = null,
            bool writeAccess = true) : this(key ?? paramKey.ToString(), size, unitType, writeAccess)
        {
            ParameterKey = paramKey;
            UseMinMax = ParamDefaultBounds.SetupParamBounds(this);
            ParamGroup = group;
        }

        /// <summary>
        /// The group is always NoGroup here. MinValue and MaxValue are copied once, and the two
        /// subscriptions below then keep them in step with the source parameter.
        /// </summary>
        internal ParamApplication(IParameter<T> param, string key = null)
            : this(param.ParameterKey, param.Size, param.CliUnitTypes, group: ParamGroups.NoGroup, key)
        {
            m_param = param;
            MinValue = m_param.MinValue;
            MaxValue = m_param.MaxValue;
            m_param.MinValueChanged.AddHandler(MinValue_Changed);
            m_param.MaxValueChanged.AddHandler(MaxValue_Changed);
        }

        private cliUnitTypes m_unitType;
        private bool m_writeAccess = true;

        private readonly IParameter<T> m_param;
        private readonly object m_valueLock = new object();

        [AllowNull] private T m_value;
        private T m_minValue;
        private T m_maxValue;

        /// <summary>
        /// Created with a null callback; ScaledEcParam assigns Callback on this wrapper so it can
        /// react when handlers are added or removed.
        /// </summary>
        private readonly WeakEventWrapper<ValueChangedEventArgs<T>> m_valueChanged =
            new WeakEventWrapper<ValueChangedEventArgs<T>>(null);

        public virtual IWeakEvent<ValueChangedEventArgs<T>> ValueChanged => m_valueChanged;

        private readonly WeakEvent<ValueChangedEventArgs<T>> m_minValueChanged =
            new WeakEvent<ValueChangedEventArgs<T>>();

        public IWeakEvent<ValueChangedEventArgs<T>> MinValueChanged => m_minValueChanged;

        private readonly WeakEvent<ValueChangedEventArgs<T>> m_maxValueChanged =
            new WeakEvent<ValueChangedEventArgs<T>>();

        public IWeakEvent<ValueChangedEventArgs<T>> MaxValueChanged => m_maxValueChanged;

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public virtual IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        private readonly WeakEvent<EventArgs> m_unitsChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> UnitsChanged => m_unitsChanged;

        public string Key { get; }

        public virtual ParameterKeys ParameterKey { get; }
        public virtual ParamGroups ParamGroup { get; }

        public virtual ParamTypes ParamType => 0;

        public uint Size { get; }

        public double ScaleFromBase => 1;

        public virtual bool WriteAccess
        {
            get => m_writeAccess;
            // WriteAccessChanged is raised only when the flag actually flips, so assigning the
            // same value twice notifies once.
            internal set
            {
                if (m_writeAccess != value)
                {
                    m_writeAccess = value;
                    m_writeAccessChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public virtual cliNodeAccessLevel AccessLevel => unchecked((cliNodeAccessLevel) (-1));

        public bool NonVolatile => false;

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

        public T Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_value;
                }
            }
            // The equality test runs outside the lock, while the store runs inside it. If both
            // values are null or Equals matches, the setter returns without raising ValueChanged.
            // OnValueChanged is called after the lock is released.
            protected set
            {
                if ((value is null && m_value is null) || (m_value is not null && m_value.Equals(value)))
                {
                    return;
                }

                lock (m_valueLock)
                {
                    m_value = value;
                }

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
                // Unlike Value, the comparison and the store happen together under the lock.
                // object.Equals makes two null bounds compare equal.
                lock (m_valueLock)
                {
                    if (object.Equals(m_minValue, value))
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
                    if (object.Equals(m_maxValue, value))
                    {
                        return;
                    }

                    m_maxValue = value;
                }

                OnMaxValueChanged(value);
            }
        }

        public virtual bool UseMinMax { get; set; }

        /// <summary>
        /// Ignores the event arguments and re-reads the source's bound. The MinValue setter's
        /// equality check means a repeated notification raises nothing.
        /// </summary>
        private void MinValue_Changed(object sender, ValueChangedEventArgs<T> args)
        {
            if (m_param != null)
            {
                MinValue = m_param.MinValue;
            }
        }

        private void MaxValue_Changed(object sender, ValueChangedEventArgs<T> args)
        {
            if (m_param != null)
            {
                MaxValue = m_param.MaxValue;
            }
        }

        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Reads the m_writeAccess field rather than the virtual WriteAccess property, and drops
        /// the request without notice when it is false.
        /// </summary>
        public virtual void ValueSetRequest(T value)
        {
            if (m_writeAccess)
            {
                Value = ValueValidate(value);
            }
        }

        /// <summary>
        /// Clamps only when UseMinMax is set. With MinValue 0 and MaxValue 10, 12 returns 10 and -3
        /// returns 0. Each bound is read under its own lock acquisition.
        /// </summary>
        public virtual T ValueValidate(T value)
        {
            if (UseMinMax)
            {
                if (value.CompareTo(MinValue) < 0)
                    value = MinValue;
                else if (value.CompareTo(MaxValue) > 0)
                    value = MaxValue;
            }

            return value;
        }

        /// <summary>
        /// Sets Value without the write-access check or clamping. Initializing stays true for the
        /// whole assignment, including the OnValueChanged call, and the finally block resets it
        /// even if a handler throws.
        /// </summary>
        internal void ValueInitialize(T value)
        {
            try
            {
                Initializing = true;
                Value = value;
            }
            finally
            {
                Initializing = false;
            }
        }

        internal bool Initializing { get; private set; }

        /// <summary>
        /// The second ValueChangedEventArgs argument is always default here, as it is for the min
        /// and max events, so only the new value is reported.
        /// </summary>
        protected virtual void OnValueChanged(T newValue)
        {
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

        public virtual ushort DriveParamIndex()
        {
            return 0xFFFF;
        }

        public virtual void ReloadDefault()
        {
            throw new NotSupportedException();
        }

        public bool WriteNonVolatile
        {
            get;
            set;
        }

        /// <summary>
        /// Goes through the virtual ValueChanged, so a subclass that overrides it is asked about
        /// its own event.
        /// </summary>
        public bool HasValueWatchers => ValueChanged.HasHandlers;

        public void RestoreNvmValue() { }
    }
}
