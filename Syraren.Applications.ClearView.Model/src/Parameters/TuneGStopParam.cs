/*
 * Holds the G-stop tuning command as a double that the double request path snaps to one of the
 * steps in GStopConstants.GStopValues. The constructor takes the table's first and last entries as
 * the limits and loads the largest entry as the default, so the table must be ascending and
 * non-empty. Each change is stored under m_valueLock and then announced through ValueChanged as
 * the double's eight bytes. No drive input or output happens here: Refresh and RestoreNvmValue are
 * empty, and write access is always on.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    class TuneGStopParam : INodeParameter<double>
    {
        private double m_value;
        private double m_minValue;
        private double m_maxValue;
        private readonly object m_valueLock = new object();
        private readonly WeakEvent<ValueChangedEventArgs<byte[]>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<byte[]>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public TuneGStopParam()
        {
            m_minValue = GStopConstants.GStopValues[0];
            m_maxValue = GStopConstants.GStopValues[GStopConstants.GStopValues.Length - 1];
            UseMinMax = true;
            ReloadDefault();
        }

        ~TuneGStopParam()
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

        public void ValueSetRequest(byte[] value)
        {
            ValueSetRequest(BitConverter.ToDouble(value, 0));
        }

        /// <summary>
        /// Pads with zero bytes or truncates to Size without checking the bytes against the steps.
        /// A null array becomes a new zero-filled array of that length.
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
            get { return "CmdTuneGstop"; }
        }

        public ParameterKeys ParamKey
        {
            get { return ParameterKeys.CmdTuneGstop; }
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
            // A four-byte uint plus a four-byte float gives 8, the same length BitConverter
            // produces for a double in ValueRaw and ValueChanged.
            get { return sizeof(uint) + sizeof(float); }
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
            Value = GStopConstants.GStopValues[GStopConstants.GStopValues.Length - 1]; // Default to largest number
        }

        public void RestoreNvmValue()
        {
            return;
        }
        #endregion

        #region IParameter Implementation
        public double Value
        {
            get { lock (m_valueLock) return m_value; }
            // Exact double equality decides whether anything changed, so a value that differs only
            // in its last bit still raises ValueChanged. The event is raised after the lock is
            // released.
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
        public IWeakEvent<ValueChangedEventArgs<double>> MinValueChanged
        {
            get { return m_minValueChanged; }
        }

        protected virtual void OnMinValueChanged(double newMinValue)
        {
            // Invoke the weak event.
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMinValue, 0));
        }

        public double MinValue
        {
            get { lock (m_valueLock) return m_minValue; }
            // The compare and the store share one lock section, and OnMinValueChanged runs outside
            // it, so no handler runs while the lock is held.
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

        public IWeakEvent<ValueChangedEventArgs<double>> MaxValueChanged
        {
            get { return m_maxValueChanged; }
        }

        protected virtual void OnMaxValueChanged(double newMaxValue)
        {
            // Invoke the weak event.
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMaxValue, 0));
        }

        public double MaxValue
        {
            get { lock (m_valueLock) return m_maxValue; }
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

        public double ScaleFromBase { get { return 1.0; } }

        /// <summary>
        /// Clamps to the limits, then picks the nearest step using exact double midpoints. An input
        /// exactly on a midpoint goes to the lower step. Example with steps 0.5, 1 and 2: 0.75
        /// gives 0.5. 0.8 gives 1 (0.8 &gt; 0.75 and 0.8 &lt;= 1.5). 1.6 passes no test and takes
        /// the last entry, 2.
        /// </summary>
        public void ValueSetRequest(double newValue)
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

            // Starting lesserVal at 0.0 makes the first step's lower bound half its value. For
            // positive steps, every input that survived the MinValue clamp clears that bound.
            double lesserVal = 0.0;
            double greaterVal = 0.0;

            for (int i = 0; i < GStopConstants.GStopValues.Length - 1; ++i)
            {
                double val = GStopConstants.GStopValues[i];
                greaterVal = GStopConstants.GStopValues[i + 1];

                // See if the new value is between the two, it gets closest value
                if (newValue > (lesserVal + val) / 2 && newValue <= (val + greaterVal) / 2)
                {
                    Value = val;
                    return;
                }

                lesserVal = val;
            }

            // Reached only above the last midpoint, when greaterVal holds the final entry.
            Value = greaterVal;
        }

        /// <summary>
        /// Returns what ValueSetRequest(double) would store, using the same clamp and midpoint
        /// rules, without changing Value or raising events.
        /// </summary>
        public double ValueValidate(double newValue)
        {
            if (newValue < MinValue)
            {
                return MinValue;
            }
            if (newValue > MaxValue)
            {
                return MaxValue;
            }

            double lesserVal = 0.0;
            double greaterVal = 0.0;

            for (int i = 0; i < GStopConstants.GStopValues.Length - 1; ++i)
            {
                double val = GStopConstants.GStopValues[i];
                greaterVal = GStopConstants.GStopValues[i + 1];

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
