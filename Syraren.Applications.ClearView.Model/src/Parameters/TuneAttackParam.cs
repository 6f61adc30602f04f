/*
 * Holds the attack tuning command as an integer that the int request path only ever sets to one of
 * the steps in GStopConstants.AttackValues. The constructor takes the table's first and last
 * entries as the limits and loads the second-largest entry as the default, so the table must be
 * sorted ascending and hold at least two entries. Every accepted change is stored under
 * m_valueLock and then announced through ValueChanged as the integer's four bytes. The min and max
 * limits announce their own changes. Nothing is read from or written to a drive: Refresh and
 * RestoreNvmValue do nothing, and write access is always granted.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    class TuneAttackParam : INodeParameter<int>
    {
        private int m_value;
        private int m_minValue;
        private int m_maxValue;
        private readonly object m_valueLock = new object();
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        private readonly WeakEvent<ValueChangedEventArgs<int>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<int>>();
        private readonly WeakEvent<ValueChangedEventArgs<int>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<int>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public TuneAttackParam()
        {
            // The limits come straight from the ends of the table, which assumes ascending order.
            // Callers can later narrow MinValue and MaxValue, and the clamp in ValueSetRequest
            // then uses those values instead.
            m_minValue = GStopConstants.AttackValues[0];
            m_maxValue = GStopConstants.AttackValues[GStopConstants.AttackValues.Length - 1];
            UseMinMax = true;
            // ReloadDefault runs after the limits are set. Because m_value starts at zero, any
            // nonzero default raises ValueChanged here, before outside code can have subscribed.
            ReloadDefault();
        }

        ~TuneAttackParam()
        {
            m_valueChanged.Dispose();
            m_minValueChanged.Dispose();
            m_maxValueChanged.Dispose();
            m_writeAccessChanged.Dispose();
        }

        #region INodeParameterBase Implementation
        public IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged
        {
            get { return m_valueChanged; }
        }

        protected virtual void OnValueChanged(byte[] newValue)
        {
            // Invoke the weak event.
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }

        public byte[] ValueRaw
        {
            get { return BitConverter.GetBytes(m_value); }
        }

        /// <summary>
        /// Reads the first four bytes as an Int32 and assigns Value directly, without the clamping
        /// and step snapping of the int overload. The Value setter takes the lock itself, so
        /// ValueChanged is raised outside it.
        /// </summary>
        public void ValueSetRequest(byte[] value)
        {
            Value = BitConverter.ToInt32(value);
        }

        /// <summary>
        /// Pads with zero bytes or truncates to Size (four bytes), and a null array becomes four
        /// zero bytes. The bytes themselves are not checked against the steps.
        /// </summary>
        public byte[] ValueValidate(byte[] value)
        {
            Array.Resize(ref value, (int)Size);
            return value;
        }

        public IWeakEvent<EventArgs> WriteAccessChanged
        {
            get { return m_writeAccessChanged; }
        }

        public bool WriteAccess
        {
            get { return true; }
        }

        public bool HasValueWatchers
        {
            get { return ValueChanged.HasHandlers; }
        }

        public void Refresh()
        {
            return;
        }
        #endregion

        #region INodeParameter Implementation
        public string Description
        {
            get { return "CmdTuneAttack"; }
        }

        public ParameterKeys ParamKey
        {
            get { return ParameterKeys.CmdTuneAttack; }
        }

        public ParamGroups ParamGroup
        {
            get { return ParamGroups.TuningInfo; }
        }

        public ParamTypes ParamType
        {
            get { return ParamTypes.None; }
        }

        public uint Size
        {
            get { return sizeof(uint); }
        }

        public cliNodeAccessLevel AccessLevel
        {
            get { return cliNodeAccessLevel.FULL; }
        }

        public bool NonVolatile
        {
            get { return false; }
        }

        public bool WriteNonVolatile { get; set; }

        public cliUnitTypes CliUnitTypes
        {
            get { return cliUnitTypes.NO_UNIT; }
        }

        public ushort DriveParamIndex()
        {
            return 0xFFFF; // We don't care about this for this node
        }

        public void ReloadDefault()
        {
            Value = GStopConstants.AttackValues[GStopConstants.AttackValues.Length - 2]; // Default to the second-largest value
        }

        public void RestoreNvmValue()
        {
            return;
        }
        #endregion

        #region IParameter Implementation
        public int Value
        {
            get
            {
                lock (m_valueLock)
                    return m_value;
            }

            // A change is recorded only when the new value differs, so assigning the same value
            // twice raises nothing. ValueChanged is raised after the lock is released, so no
            // handler runs while m_valueLock is held.
            protected set
            {
                lock (m_valueLock)
                {
                    if (m_value == value)
                        return;
                    m_value = value;
                }

                OnValueChanged(BitConverter.GetBytes(value));

            }
        }

        #region INodeParameterWithLimits Implementation
        public IWeakEvent<ValueChangedEventArgs<int>> MinValueChanged
        {
            get { return m_minValueChanged; }
        }

        protected virtual void OnMinValueChanged(int newMinValue)
        {
            // Invoke the weak event.
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<int>(newMinValue, 0));
        }

        public int MinValue
        {
            get
            {
                lock (m_valueLock)
                    return m_minValue;
            }

            // The compare and the store happen together under the lock, and OnMinValueChanged runs
            // only after the lock is released.
            set
            {
                lock (m_valueLock)
                {
                    if (m_minValue == value)
                        return;
                    m_minValue = value;
                }
                OnMinValueChanged(value);
            }
        }

        public IWeakEvent<ValueChangedEventArgs<int>> MaxValueChanged
        {
            get { return m_maxValueChanged; }
        }
        protected virtual void OnMaxValueChanged(int newMaxValue)
        {
            // Invoke the weak event.
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<int>(newMaxValue, 0));
        }

        public int MaxValue
        {
            get
            {
                lock (m_valueLock)
                    return m_maxValue;
            }

            set
            {
                lock (m_valueLock)
                {
                    if (m_maxValue == value)
                        return;
                    m_maxValue = value;
                }
                OnMaxValueChanged(value);
            }
        }
        public bool UseMinMax { get; set; }

        public double ScaleFromBase
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Clamps to MinValue and MaxValue first, then snaps to the nearest table step. Each step
        /// owns the inputs above its midpoint with the previous step, up to and including its
        /// midpoint with the next step. The midpoints use integer division, so ties round down.
        /// Example with steps 10, 20, 40: 15 gives 10 (15 &lt;= (10+20)/2). 16 gives 20 (16 &gt; 15
        /// and 16 &lt;= 30). 31 fails every test and falls through to the last entry, 40.
        /// </summary>
        public void ValueSetRequest(int newValue)
        {
            if (newValue < MinValue)
            {
                Value = MinValue;
                return;
            }
            if (newValue > MaxValue)
            {
                Value = MaxValue;
                return;
            }

            // lesserVal starts at zero, so the first step's lower bound is half its own value. For
            // positive steps, any input that passed the MinValue clamp is already above that
            // bound.
            int lesserVal = 0;
            int greaterVal = 0;

            for (int i = 0; i < GStopConstants.AttackValues.Length - 1; ++i)
            {
                int val = GStopConstants.AttackValues[i];
                greaterVal = GStopConstants.AttackValues[i + 1];

                // See if the new value is between the two, it gets closest value
                if (newValue > (lesserVal + val) / 2 && newValue <= (val + greaterVal) / 2)
                {
                    Value = val;
                    return;
                }

                lesserVal = val;
            }

            // Reached only for inputs above the last midpoint, when greaterVal holds the final
            // table entry.
            Value = greaterVal;
        }

        /// <summary>
        /// Applies the same clamp-then-snap rules as ValueSetRequest(int) but returns the step
        /// instead of storing it. A caller can therefore preview what a request would become
        /// without changing Value or raising ValueChanged.
        /// </summary>
        public int ValueValidate(int newValue)
        {
            if (newValue < MinValue)
            {
                return MinValue;
            }
            if (newValue > MaxValue)
            {
                return MaxValue;
            }

            int lesserVal = 0;
            int greaterVal = 0;

            for (int i = 0; i < GStopConstants.AttackValues.Length - 1; ++i)
            {
                int val = GStopConstants.AttackValues[i];
                greaterVal = GStopConstants.AttackValues[i + 1];

                // See if the new value is between the two, it gets closest value
                if (newValue > (lesserVal + val) / 2 && newValue <= (val + greaterVal) / 2)
                {
                    return val;
                }

                lesserVal = val;
            }

            return greaterVal;
        }
        #endregion
        #endregion
    }
}
