/*
 * Provides a local tuning parameter that the node does not store: its value is kept in memory and
 * is snapped to an entry of the GStopValues table. MinValue and MaxValue start at the table's
 * first and last entries, and the value starts at the last entry. ValueSetRequest and
 * ValueValidate apply the same clamp and snap; the first stores the result and raises
 * ValueChanged, and the second only returns it. Each bound and the value raise their own event
 * outside the lock, and only on a change.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Utilities.WeakEvents;
using static Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS.GStopConstants;
using static sFndCLIWrapper.cliIParamInfo;
using static sFndCLIWrapper.cliNodeAccessLevel;
using static sFndCLIWrapper.cliUnitTypes;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class TuneGStopParam : IParameter<double>
    {
        private readonly object m_valueLock = new object();

        private readonly WeakEvent<ValueChangedEventArgs<double>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_minValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();
        private readonly WeakEvent<ValueChangedEventArgs<double>> m_maxValueChanged = new WeakEvent<ValueChangedEventArgs<double>>();

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        private double m_value;
        private double m_minValue;
        private double m_maxValue;

        public IWeakEvent<ValueChangedEventArgs<double>> ValueChanged => m_valueChanged;
        public IWeakEvent<ValueChangedEventArgs<double>> MinValueChanged => m_minValueChanged;
        public IWeakEvent<ValueChangedEventArgs<double>> MaxValueChanged => m_maxValueChanged;

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        /// <summary>
        /// UseMinMax and the bounds are set before ReloadDefault so that the first ValueChanged
        /// already sees them.
        /// </summary>
        public TuneGStopParam()
        {
            m_minValue = GStopValues[0];
            m_maxValue = GStopValues[GStopValues.Length - 1];
            UseMinMax = true;
            ReloadDefault();
        }

        public double Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_value;
                }
            }

            // Writable only from this class, so outside changes go through ValueSetRequest and are
            // snapped to the table.
            protected set
            {
                if (m_value == value)
                {
                    // Value unchanged
                    return;
                }

                lock (m_valueLock)
                {
                    m_value = value;
                }

                OnValueChanged(value);
            }
        }

        public double MinValue
        {
            get
            {
                lock (m_valueLock)
                {
                    return m_minValue;
                }
            }

            // Changing a bound raises MinValueChanged but does not re-clamp the current Value; the
            // same holds for MaxValue.
            set
            {
                lock (m_valueLock)
                {
                    if (m_minValue == value)
                    {
                        // MinValue unchanged
                        return;
                    }

                    m_minValue = value;
                }

                OnMinValueChanged(value);
            }
        }

        public double MaxValue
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
                    if (m_maxValue == value)
                    {
                        // MaxValue unchanged
                        return;
                    }

                    m_maxValue = value;
                }

                OnMaxValueChanged(value);
            }
        }

        public bool UseMinMax { get; set; }
        public string Key => "CmdTuneGstop";

        public sFndCLIWrapper.ParameterKeys ParameterKey => sFndCLIWrapper.ParameterKeys.CmdTuneGstop;
        public sFndCLIWrapper.ParamGroups ParamGroup => sFndCLIWrapper.ParamGroups.Rasx;
        public sFndCLIWrapper.ParamTypes ParamType => sFndCLIWrapper.ParamTypes.Other8;
        public uint Size => Eight;
        public bool WriteAccess => true;
        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => Internal;

        public bool NonVolatile => false;
        public bool WriteNonVolatile { get; set; }

        public sFndCLIWrapper.cliUnitTypes CliUnitTypes => Native;
        public double ScaleFromBase => 1;
        public bool HasValueWatchers => ValueChanged.HasHandlers;

        /// <summary>
        /// ushort.MaxValue serves as this parameter's index in place of a node parameter number.
        /// </summary>
        public ushort DriveParamIndex() => ushort.MaxValue;

        public void Refresh()
        {
            // No-op for this case
        }

        public void ReloadDefault()
        {
            Value = GStopValues[GStopValues.Length - 1];
        }

        protected virtual void OnValueChanged(double newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<double>(newValue));
        }

        protected virtual void OnMinValueChanged(double newMinValue)
        {
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMinValue));
        }

        protected virtual void OnMaxValueChanged(double newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<double>(newMaxValue));
        }

        /// <summary>
        /// Out-of-range input becomes the current bound, which may not be a table entry once the
        /// bounds have been set. Inside the range, the loop picks the entry whose window runs from
        /// the midpoint with the previous entry to the midpoint with the next one. For a table {1,
        /// 2, 4}, an input of 2.9 misses (0.5, 1.5] and lands in (1.5, 3], giving 2.
        /// </summary>
        public void ValueSetRequest(double newValue)
        {
            // Check MIN/MAX
            if (newValue < MinValue)
            {
                Value = MinValue;
                return;
            }

            if (newValue > MaxValue)
            {
                this.Value = MaxValue;
                return;
            }

            var last = 0d;
            var previous = 0d;
            for (var i = 0; i < GStopValues.Length - 1; i++)
            {
                var val = GStopValues[i];
                last = GStopValues[i + 1];
                if (newValue > (previous + val) / 2 && newValue <= (val + last) / 2)
                {
                    Value = val;
                    return;
                }

                previous = val;
            }

            // Reached when the input is above the midpoint of the last two entries: with {1, 2,
            // 4}, 3.5 gives 4.
            Value = last;
        }
                
        /// <summary>
        /// Computes the same result as ValueSetRequest but changes no state and raises no event.
        /// </summary>
        public double ValueValidate(double newValue)
        {
            // Check MIN/MAX
            if (newValue < MinValue)
            {
                return MinValue;
            }

            if (newValue > MaxValue)
            {
               return MaxValue;
            }

            var last = 0d;
            var previous = 0d;
            for (var i = 0; i < GStopValues.Length - 1; i++)
            {
                var val = GStopValues[i];
                last = GStopValues[i + 1];
                if (newValue > (previous + val) / 2 && newValue <= (val + last) / 2)
                {
                    return val;
                }

                previous = val;
            }

            return last;
        }

        public void RestoreNvmValue() {
            // No-op for this case
        }
    }
}
