/*
 * Implements IParameter<int> directly, not through ParamApplication, for a tuning attack setting
 * restricted to the entries of GStopConstants.AttackValues. The first and last entries become
 * MinValue and MaxValue, and the default is the second-to-last entry. Requests snap to the nearest
 * entry by comparing them against integer midpoints between neighbours, which treats the array as
 * ascending. Value, MinValue and MaxValue share one lock, and change events are raised after it is
 * released.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class TuneAttackParam : IParameter<int>
    {
        /// <summary>
        /// The bounds are written straight to fields, so no min or max event fires. ReloadDefault
        /// then sets Value and raises ValueChanged unless that entry is 0, before anyone can have
        /// subscribed.
        /// </summary>
        public TuneAttackParam()
        {
            m_minValue = GStopConstants.AttackValues[0];
            m_maxValue = GStopConstants.AttackValues[GStopConstants.AttackValues.Length - 1];
            UseMinMax = true;
            ReloadDefault();
        }

        private int m_value;
        private int m_minValue;
        private int m_maxValue;

        private readonly object m_valueLock = new object();

        private readonly WeakEvent<ValueChangedEventArgs<int>> m_valueChanged =
            new WeakEvent<ValueChangedEventArgs<int>>();

        public IWeakEvent<ValueChangedEventArgs<int>> ValueChanged => m_valueChanged;

        private readonly WeakEvent<ValueChangedEventArgs<int>> m_minValueChanged =
            new WeakEvent<ValueChangedEventArgs<int>>();

        public IWeakEvent<ValueChangedEventArgs<int>> MinValueChanged => m_minValueChanged;

        private readonly WeakEvent<ValueChangedEventArgs<int>> m_maxValueChanged =
            new WeakEvent<ValueChangedEventArgs<int>>();

        public IWeakEvent<ValueChangedEventArgs<int>> MaxValueChanged => m_maxValueChanged;

        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        public IWeakEvent<EventArgs> WriteAccessChanged => m_writeAccessChanged;

        public int Value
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
                // The comparison and the store happen under the same lock; an equal value returns
                // without notifying.
                lock (m_valueLock)
                {
                    if (m_value == value)
                    {
                        return;
                    }

                    m_value = value;
                }

                OnValueChanged(value);
            }
        }

        public int MinValue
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
                    if (m_minValue == value)
                    {
                        return;
                    }

                    m_minValue = value;
                }

                OnMinValueChanged(value);

            }
        }

        public int MaxValue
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
                        return;
                    }

                    m_maxValue = value;
                }

                OnMaxValueChanged(value);
            }
        }

        public bool UseMinMax { get; set; }

        public string Key => "CmdTuneAttack";
        public ParameterKeys ParameterKey => ParameterKeys.kRASMoveInCoruVelocityAttack;
        public ParamGroups ParamGroup => ParamGroups.Tuning;

        public ParamTypes ParamType => 0;

        public double ScaleFromBase => 1;

        public uint Size => 4;

        public bool WriteAccess => true;

        public cliNodeAccessLevel AccessLevel => unchecked((cliNodeAccessLevel) (-1));

        public bool NonVolatile => false;

        public bool WriteNonVolatile { get; set; }

        public cliUnitTypes CliUnitTypes => 0;

        public bool HasValueWatchers => ValueChanged.HasHandlers;

        public ushort DriveParamIndex()
        {
            return 0xFFFF;
        }

        public void Refresh() { }

        public void ReloadDefault()
        {
            Value = GStopConstants.AttackValues[GStopConstants.AttackValues.Length - 2];
        }

        protected virtual void OnValueChanged(int newValue)
        {
            // As with the bound events, the second argument is always 0.
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<int>(newValue, 0));
        }

        protected virtual void OnMinValueChanged(int newMinValue)
        {
            m_minValueChanged.Invoke(this, new ValueChangedEventArgs<int>(newMinValue, 0));
        }

        protected virtual void OnMaxValueChanged(int newMaxValue)
        {
            m_maxValueChanged.Invoke(this, new ValueChangedEventArgs<int>(newMaxValue, 0));
        }

        /// <summary>
        /// Out-of-range requests go to the nearest bound; this ignores UseMinMax and does not
        /// consult WriteAccess. In range, entry i is chosen when the request lies above the
        /// midpoint with its predecessor and at or below the midpoint with its successor. Because
        /// prev starts at 0, the first lower limit is half the first entry. For entries 10, 20, 40:
        /// 14 gives 10, 15 also gives 10 since ties go down, 16 gives 20, and 35 passes every check
        /// and falls through.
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

            int prev = 0;
            int next = 0;

            for (int i = 0; i < GStopConstants.AttackValues.Length - 1; ++i)
            {
                int item = GStopConstants.AttackValues[i];
                next = GStopConstants.AttackValues[i + 1];
                if (newValue > ((prev + item) / 2) && newValue <= ((item + next) / 2))
                {
                    Value = item;
                    return;
                }

                prev = item;
            }

            // Reached when the request lies above the last midpoint, so next holds the last entry.
            Value = next;
        }

        /// <summary>
        /// Applies the same snapping as ValueSetRequest but only returns the result, without
        /// storing it or raising events.
        /// </summary>
        public int ValueValidate(int newValue)
        {
            if (newValue < MinValue)
            {
                return MinValue;
            }
            else if (newValue > MaxValue)
            {
                return MaxValue;
            }

            int prev = 0;
            int next = 0;

            for (int i = 0; i < GStopConstants.AttackValues.Length - 1; ++i)
            {
                int item = GStopConstants.AttackValues[i];
                next = GStopConstants.AttackValues[i + 1];
                // The midpoints use integer division, so for neighbours 25 and 30 the cut is 27,
                // and 28 snaps to 30.
                if (newValue > ((prev + item) / 2) && newValue <= ((item + next) / 2))
                {
                    return item;
                }

                prev = item;
            }

            return next;
        }

        public void RestoreNvmValue() { }
    }
}
