/*
 * Presents an EtherCAT parameter's value multiplied by a fixed scale and sends writes back divided
 * by the same scale. Write access and its change event come straight from the base parameter. The
 * constructor hooks the inherited ValueChanged wrapper, so the base parameter is watched only
 * while something watches this one.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public class ScaledEcParam : ParamApplication<double>
    {
        private readonly IEcParameter<double> m_baseEcParam;
        private readonly double m_scale;

        public ScaledEcParam(IEcParameter<double> baseEcParam, double scale, ParameterKeys key,
            cliUnitTypes units = cliUnitTypes.UnitNone)
            : base(key, 8, units)
        {
            m_baseEcParam = baseEcParam;
            m_scale = scale;
            // The bounds are scaled once here; later changes to the base parameter's limits are
            // not followed.
            MaxValue = m_baseEcParam.MaxValue * m_scale;
            MinValue = m_baseEcParam.MinValue * m_scale;

            // Override default value changed event wrapper to hook into ref count change
            if (ValueChanged is WeakEventWrapper<ValueChangedEventArgs<double>> valueChanged)
                valueChanged.Callback = ValueChangedHandlers_Changed;

            UpdateValue();
        }

        private void ValueChangedHandlers_Changed(bool hasHandlers)
        {
            if (hasHandlers)
            {
                m_baseEcParam.ValueChanged.AddHandler(ValueChangedHandler);
            }
            else
            {
                m_baseEcParam.ValueChanged.RemoveHandler(ValueChangedHandler);
            }
        }

        public override Utilities.WeakEvents.IWeakEvent<EventArgs> WriteAccessChanged => m_baseEcParam.WriteAccessChanged;
        public override bool WriteAccess => m_baseEcParam.WriteAccess;

        /// <summary>
        /// With a scale of 0.001, a request of 2.5 sends 2500 to the base parameter, bypassing the
        /// inherited write-access check and clamping. The displayed value changes only when
        /// UpdateValue runs.
        /// </summary>
        public override void ValueSetRequest(double value)
        {
            m_baseEcParam.ValueSetRequest(value / m_scale);
        }

        public override void Refresh()
        {
            UpdateValue();
        }
        
        private void ValueChangedHandler(object sender, EventArgs args)
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            // Stores the scaled copy through ValueInitialize, so neither the write-access check
            // nor clamping applies.
            ValueInitialize(m_baseEcParam.Value * m_scale);
        }
    }
}
