/*
 * Tracks the highest RMS torque seen across a present level and an optional slow level, exposing
 * it as a read-only parameter. It replaces the base ValueChanged with its own WeakEventWrapper.
 * That wrapper's callback subscribes to the source levels while this parameter has handlers and
 * unsubscribes when it has none. Refresh only ever raises the stored peak, ReloadDefault resets it
 * to the current levels, and outside writes are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class RmsPeak : ParamApplication<double>
    {
        public RmsPeak(IReadOnlyCollection<IParameterBase> parameters)
            : base(ParameterKeys.kRootMeanSquareTorquePeak, 8, cliUnitTypes.UnitTorque,
                ParamGroups.TorqueMetering, "RmsPeak")
        {
            // The present level is later dereferenced without a check, so it must be in the
            // collection. The slow level may be absent and then counts as 0.
            m_rmsLevel = (IParameter<double>) parameters.FirstOrDefault(param =>
                param.ParameterKey == ParameterKeys.kRootMeanSquareTorquePresent);
            m_rmsSlowLevel = (IParameter<double>) parameters.FirstOrDefault(param =>
                param.ParameterKey == ParameterKeys.kRootMeanSquareTorqueSlowPresent);

            // Override default value changed event wrapper to hook into ref count change
            m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<double>>(ValueChangedHandlers_Changed);
            
            // Seeds the peak from the current levels before anything can subscribe; since Value
            // starts at 0, only a positive level changes it.
            Refresh();
        }

        /// <summary>
        /// Receives from the wrapper whether handlers are now present. On true it subscribes
        /// Refresh to both levels; on false it removes those subscriptions.
        /// </summary>
        private void ValueChangedHandlers_Changed(bool hasHandlers)
        {
            void RefreshHandler(object sender, EventArgs args)
            {
                Refresh();
            };

            if (hasHandlers)
            {
                m_rmsLevel.ValueChanged.AddHandler(RefreshHandler);
                if(m_rmsSlowLevel is not null)
                    m_rmsSlowLevel.ValueChanged.AddHandler(RefreshHandler);
            }
            else
            {
                m_rmsLevel.ValueChanged.RemoveHandler(RefreshHandler);
                if(m_rmsSlowLevel is not null)
                    m_rmsSlowLevel.ValueChanged.RemoveHandler(RefreshHandler);
            }
        }

        private readonly IParameter<double> m_rmsLevel;
        private readonly IParameter<double> m_rmsSlowLevel;

        /// <summary>
        /// Distinct from the base class's private field of the same name. ValueChanged and
        /// OnValueChanged are both overridden so that every read and every raise uses this wrapper.
        /// </summary>
        private readonly WeakEventWrapper<ValueChangedEventArgs<double>> m_valueChanged;

        public override IWeakEvent<ValueChangedEventArgs<double>> ValueChanged => m_valueChanged;

        protected override void OnValueChanged(double newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<double>(newValue, 0d));
        }

        /// <summary>
        /// Always false, and the setter discards assignments, so the bounds set up by the base
        /// constructor never clamp.
        /// </summary>
        public override bool UseMinMax
        {
            get => false;
            set { }
        }

        public override cliNodeAccessLevel AccessLevel => cliNodeAccessLevel.Tuning;

        public override ushort DriveParamIndex()
        {
            return 0xFFFF;
        }

        public override void Refresh()
        {
            // With a present level of 1.2, a slow level of 0.8 and a stored peak of 1.5, the
            // candidate 1.2 leaves Value unchanged. A present level of 1.7 would raise it to 1.7.
            var maxCandidate = Math.Max(m_rmsLevel.Value, m_rmsSlowLevel?.Value ?? 0);
            
            if (maxCandidate > Value)
            {
                Value = maxCandidate;
            }
        }

        public override void ReloadDefault()
        {
            Value = Math.Max(m_rmsLevel.Value, m_rmsSlowLevel?.Value ?? 0);
        }

        /// <summary>
        /// Any external write throws. ValueValidate likewise ignores its argument and returns the
        /// current peak.
        /// </summary>
        public override void ValueSetRequest(double a)
        {
            throw new InvalidOperationException();
        }

        public override double ValueValidate(double a)
        {
            return Value;
        }
    }
}
