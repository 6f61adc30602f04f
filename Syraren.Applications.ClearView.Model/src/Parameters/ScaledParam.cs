/*
 * Presents a drive parameter multiplied by a fixed scale factor, and forwards writes to that
 * parameter divided by the same factor. Bounds are scaled once at construction, and write access
 * is taken from the base parameter. A handler-count callback hooked into the inherited
 * ValueChanged wrapper subscribes to the base parameter only while this one has watchers. Every
 * update goes through ValueInitialize.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public class ScaledParam : ParamApplication<double>
    {
        private readonly IParameter<double> m_baseEcParam;
        private readonly double m_scale;

        public ScaledParam(IParameter<double> baseEcParam, double scale, ParameterKeys key, cliUnitTypes units = cliUnitTypes.NO_UNIT)
            : base(key, 8, units)
        {
            m_baseEcParam = baseEcParam;
            m_scale = scale;

            // Example: scale 0.001 and a base maximum of 5000 give a maximum of 5; these bounds
            // are not recomputed if the base bounds change later.
            MaxValue = m_baseEcParam.MaxValue * m_scale;
            MinValue = m_baseEcParam.MinValue * m_scale;

            // Only has an effect when the inherited event is a WeakEventWrapper, which
            // ParamApplication always creates.
            if (ValueChanged is WeakEventWrapper<ValueChangedEventArgs<byte[]>> wew) { wew.Callback = ValueChangedHandlers_Changed; }

            UpdateValue();
        }

        private void ValueChangedHandlers_Changed(bool hasHandlers)
        {
            if (hasHandlers)
            {
                m_baseEcParam.ValueChanged.AddHandler(BaseEcParam_ValueChanged);
            }
            else
            {
                m_baseEcParam.ValueChanged.RemoveHandler(BaseEcParam_ValueChanged);
            }
        }

        public override IWeakEvent<EventArgs> WriteAccessChanged => m_baseEcParam.WriteAccessChanged;

        public override bool WriteAccess => m_baseEcParam.WriteAccess;

        public override void ValueSetRequest(double value)
        {
            // Example: scale 0.001 and a request of 2.5 write 2500 to the base parameter; no
            // clamping happens here, and this object's value changes only when the base parameter
            // reports a change or Refresh runs.
            m_baseEcParam.ValueSetRequest(value / m_scale);
        }

        public override void Refresh()
        {
            // The base parameter is refreshed first so that the scaled value is computed from its
            // updated value.
            m_baseEcParam.Refresh();
            UpdateValue();
        }

        private void BaseEcParam_ValueChanged(object sender, EventArgs args)
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            // ValueInitialize is used so the update does not depend on this object's write access
            // and skips clamping.
            ValueInitialize(m_baseEcParam.Value * m_scale);
        }
    }
}
