/*
 * Keeps running statistics for one drive parameter and exposes them as formatted strings for
 * binding. The constructor gets a parameter view model from the factory and subscribes to its
 * value changes. Each change then updates either a time-weighted average (average mode) or a
 * running sum (accumulate mode), along with min and max, and raises property-changed only for the
 * figures that moved. Reset clears the history, and Dispose unsubscribes and disposes the
 * parameter view model this object created. When the factory reports the parameter as not valid,
 * every figure shown is just the parameter's own value string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Diagnostics;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Events;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    public class ParamStatsVM : ObservableObject, IDisposable
    {
        /// <summary>
        /// In average mode, the elapsed milliseconds between value changes become the weight of the
        /// value that was held during that interval.
        /// </summary>
        private readonly Stopwatch m_timer = new Stopwatch();
      
        private bool m_disposed;
        private readonly IParameterVM m_param;
        private readonly string m_format;

        // The number of samples this object has received or estimated, reduced slightly once past uint.MaxValue.
        private ulong m_samples;

        // the most recent value this object has accessed.
        private double m_value;

        // the max value of this object since being reset.
        private double m_max;

        // the min value of this object since being reset.
        private double m_min;

        // the total sum of values since last being reset.
        private double m_accum;

        // the average of values since being reset.
        private double m_avg;

        // if this parameter is valid (i.e. non-numerical values will set this false and cause Stats operations to be passthrough).
        private readonly bool m_valid;

        public ParamStatsVM(INode node, sFndCLIWrapper.ParameterKeys key, string label = "", string format = "0",
            bool accumulateMode = false)
        {
            (m_valid, m_param) =
                ParamVMFactory.Instance.TryCreate(node, key, ParamNameFormat.DisplayShort);
            m_param.ValueChanged.AddHandler(Param_ValueChanged);

            // AccumulateMode must be assigned before Reset, because Reset reads it.
            AccumulateMode = accumulateMode;
            Reset();
            m_format = format;

            if (label == "")
            {
                Label = m_param.Label;
            }
            else
            {
                Label = label;
            }
        }

        /// <summary>
        /// In average mode the average is updated with the previously stored value before the new
        /// one is read, so each value is weighted by how long it stayed current.
        /// </summary>
        private void Param_ValueChanged(object sender, EventArgs args)
        {
            if (!AccumulateMode)
            {

                // Prevent the counter from overflowing. Reduces count by 0.0001% each iteration once close to overflowing.
                if (m_samples > uint.MaxValue)
                {
                    // Scaling down by one millionth keeps the count bounded while only slightly
                    // lightening the weight of past samples.
                    m_samples = (ulong)(0.999999 * m_samples);
                }

                // The stopwatch does not run until its first Restart, so the first change after
                // construction reads 0 here.
                var dT = (ulong)m_timer.ElapsedMilliseconds;

                // estimate the number of samples between poll intervals. minimum I in m_samples/dt is 1.
                m_samples += Math.Max(dT, 1);

                // Example: after Reset the count is 1, and the first change reads dT 0, so the
                // count becomes 2 and the average stays 0. If the next change comes 100 ms later
                // with a stored value of 5, the count becomes 102 and the average becomes 0 *
                // 2/102 + 5 * 100/102, about 4.90. The count is always raised by at least dT
                // first, so the subtraction cannot go below zero.
                m_avg = (m_avg * ((m_samples - dT) / (double)m_samples)) + (m_value * dT / m_samples);
                OnPropertyChanged(nameof(AverageValue));
                m_timer.Restart();
                
            }

            m_value =
                Convert.ToDouble(m_param.Value, CultureInfo.InvariantCulture);
            OnPropertyChanged(nameof(CurrentValue));

            if (AccumulateMode)
            {
                m_accum += m_value;
                OnPropertyChanged(nameof(AccumulatedValue));
            }

            if (m_value > m_max)
            {
                m_max = m_value;
                OnPropertyChanged(nameof(MaxValue));
            }
            if (m_value < m_min)
            {
                m_min = m_value;
                OnPropertyChanged(nameof(MinValue));
            }
        }
        #region Properties

        public string Label { get; }

        public bool AccumulateMode { get; }

        public bool AverageMode => !AccumulateMode;

        public string CurrentValue
        {
            get
            {
                if (!m_valid)
                {
                    return m_param.Value;
                }

                return m_value.ToString(m_format, CultureInfo.InvariantCulture);
            }
        }
        public string MaxValue
        {
            get
            {
                if (!m_valid)
                {
                    return m_param.Value;
                }

                return m_max.ToString(m_format, CultureInfo.InvariantCulture);
            }
        }

        public string MinValue
        {
            get
            {
                if (!m_valid)
                {
                    return m_param.Value;
                }

                // Min starts at positive infinity after Reset, so a dash is shown until the first
                // value arrives.
                if (m_min == double.PositiveInfinity)
                {
                    return "-";
                }
                return m_min.ToString(m_format, CultureInfo.InvariantCulture);
            }
        }


        public string AccumulatedValue
        {
            get
            {
                if (!m_valid)
                {
                    return m_param.Value;
                }

                return m_accum.ToString(m_format, CultureInfo.InvariantCulture);
            }
        }

        public string AverageValue
        {
            get
            {
                if (!m_valid)
                {
                    return m_param.Value;
                }

                return m_avg.ToString(m_format, CultureInfo.InvariantCulture);
            }
        }


        #endregion Properties


        /// <summary>
        /// Clears the internal max/min/accum history of values.
        /// </summary>
        public void Reset()
        {
            if (AccumulateMode)
            {
                m_timer.Restart();
            }

            m_samples = 1;
            m_min = double.PositiveInfinity;
            m_value = m_max = m_avg = m_accum = 0.0d;
        }


        #region IDisposable


        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // The handler is removed before m_param is disposed; m_param was created in
                    // the constructor, so this object owns it.
                    m_param.ValueChanged.RemoveHandler(Param_ValueChanged);
                    m_param.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// The dispose function for ParamStatsVM
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
