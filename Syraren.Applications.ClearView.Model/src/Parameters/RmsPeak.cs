/*
 * Holds the highest RMS current level seen so far, taken as the larger of the RMS current and RMS
 * slow-level parameters. It replaces the base ValueChanged event with its own weak-event wrapper.
 * That wrapper reports when watchers come and go, so the source parameters are subscribed to only
 * while something watches this peak. Refresh only ever raises the stored value; ReloadDefault is
 * the one path that lowers it. Direct writes are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class RmsPeak : ParamApplication<double>
    {
        private readonly IParameter<double> m_rmsLevel;
        private readonly IParameter<double> m_rmsSlowLevel;
        /// <summary>
        /// This wrapper hides the base class's event; OnValueChanged is overridden to raise it so
        /// that notifications reach the watchers registered here.
        /// </summary>
        private readonly WeakEventWrapper<ValueChangedEventArgs<byte[]>> m_valueChanged;

        public RmsPeak(IEnumerable<INodeParameterBase> parameters)
            : base(ParameterKeys.RmsPeak, 8, cliUnitTypes.CURRENT, ParamGroups.MonitorInfo, "RmsPeak")
        {
            m_rmsLevel = (IParameter<double>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.RmsLevel);
            m_rmsSlowLevel = (IParameter<double>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.RmsSlowLvl);

            m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<byte[]>>(ValueChangedHandlers_Changed);

            // The stored value starts at 0, so this first Refresh takes whatever the sources
            // currently hold.
            Refresh();
        }

        /// <summary>
        /// Called with true when this parameter gains watchers and false when it loses them; with
        /// no watchers the peak is not updated until Refresh is called directly.
        /// </summary>
        private void ValueChangedHandlers_Changed(bool hasHandlers)
        {
            if (hasHandlers)
            {
                m_rmsLevel?.ValueChanged.AddHandler(Refresh_ValueChanged);
                m_rmsSlowLevel?.ValueChanged.AddHandler(Refresh_ValueChanged);
            }
            else
            {
                m_rmsLevel?.ValueChanged.RemoveHandler(Refresh_ValueChanged);
                m_rmsSlowLevel?.ValueChanged.RemoveHandler(Refresh_ValueChanged);
            }
        }

        private void Refresh_ValueChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        public override IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged; // Watch for new watchers

        protected override void OnValueChanged(byte[] newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue));
        }

        public override bool UseMinMax { get => false; set { } }

        public override cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.READ_ONLY;

        public override ushort DriveParamIndex()
        {
            return 0xFFFF;
        }

        public override void Refresh()
        {
            // A missing source counts as 0. Example: with a stored peak of 2.0, levels 1.5 and 2.5
            // give 2.5; later levels 1.0 and 1.2 leave it at 2.5.
            double newValue = Math.Max(m_rmsLevel?.Value ?? 0, m_rmsSlowLevel?.Value ?? 0);

            if (newValue > Value)
            {
                ValueInitialize(newValue);
            }
        }

        /// <summary>
        /// Forces a normal load of the default value, cannot be read from drive, just reset the max back to the slow limit
        /// </summary>
        public override void ReloadDefault()
        {
            // Unlike Refresh, this may lower the value, resetting the peak to the current larger
            // level.
            double rms = Math.Max(m_rmsLevel?.Value ?? 0, m_rmsSlowLevel?.Value ?? 0);
            ValueInitialize(rms);
        }

        public override void ValueSetRequest(double value)
        {
            // Reaching this through the base byte[] ValueSetRequest, the exception is caught there
            // and only logged.
            throw new InvalidOperationException("ValueSetRequest is not supported for RmsPeak.");
        }

        /// <summary>
        /// Any candidate value is replaced by the current value.
        /// </summary>
        public override double ValueValidate(double value) { return Value; }
    }
}
