/*
 * Computes the homing distance into the switch from homing velocity, homing acceleration and the
 * homing output rise delay. One constructor finds its sources by EtherCAT object index and
 * subindex; the other finds them by parameter key, with a separate key set chosen by isIp. Refresh
 * recomputes the value. The sources are subscribed to only while this parameter's own ValueChanged
 * has handlers.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class DistIntoSwitch : ParamApplication<double>
    {
        private readonly IParameter<double>? m_homingAccel;
        private readonly IParameter<double>? m_homingVel;
        private readonly IParameter<double>? m_rasDelayTime;
        private readonly WeakEventWrapper<ValueChangedEventArgs<byte[]>> m_valueChanged;
        public DistIntoSwitch(IEnumerable<INodeParameterBase> parameters, IEnumerable<IEcParameterBase> ecParams)
            : base(ParameterKeys.DistanceIntoSwitch, 8, cliUnitTypes.DX_TICK, ParamGroups.Homing, "Homing DistIntoSwitch", false)
        {
            // FirstOrDefault gives null when nothing matches, and the cast passes null through; a
            // match that does not implement IParameter<double> throws InvalidCastException here.
            m_homingAccel = (IParameter<double>?)ecParams.FirstOrDefault(param => param.Index == 0x603A && param.SubIndex == 0);
            m_homingVel = (IParameter<double>?)ecParams.FirstOrDefault(param => param.Index == 0x6039 && param.SubIndex == 1);
            m_rasDelayTime = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.CmdTuneDelay);

            // The wrapper is handed ValueChangedHandlers_Changed, which subscribes to the sources
            // when passed true and unsubscribes when passed false.
            m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<byte[]>>(ValueChangedHandlers_Changed);
            // The value is computed immediately, so it holds a result before anyone subscribes.
            Refresh();
        }
        public DistIntoSwitch(IEnumerable<INodeParameterBase> parameters, bool isIp)
            : base(ParameterKeys.DistanceIntoSwitch, 8, cliUnitTypes.DX_TICK, ParamGroups.Homing, "Homing DistIntoSwitch", false)
        {
            if (isIp)
            {
                m_homingAccel = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.HomingAccel);
                m_homingVel = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.AbsolutePositionHomingVelocity);
                // The rise delay uses the same key in both branches; only the acceleration and
                // velocity keys differ.
                m_rasDelayTime = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.CmdTuneDelay);
            }
            else
            {
                m_homingAccel = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.HomingAccel);
                m_homingVel = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.AbsolutePositionHomingVelocity);
                m_rasDelayTime = (IParameter<double>?)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.CmdTuneDelay);
            }

            m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<byte[]>>(ValueChangedHandlers_Changed);
            Refresh();
        }

        private void ValueChangedHandlers_Changed(bool hasHandlers)
        {
            if (hasHandlers)
            {
                m_homingAccel?.ValueChanged.AddHandler(Refresh_ValueChanged);
                m_homingVel?.ValueChanged.AddHandler(Refresh_ValueChanged);
                m_rasDelayTime?.ValueChanged.AddHandler(Refresh_ValueChanged);
                return;
            }
            m_homingAccel?.ValueChanged.RemoveHandler(Refresh_ValueChanged);
            m_homingVel?.ValueChanged.RemoveHandler(Refresh_ValueChanged);
            m_rasDelayTime?.ValueChanged.RemoveHandler(Refresh_ValueChanged);

            // Every Add and Remove builds a new delegate, and removal still matches because
            // delegates compare equal by target and method.
            void Refresh_ValueChanged(object sender, EventArgs args)
            {
                Refresh();
            }
        }

        public override IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged => m_valueChanged;

        protected override void OnValueChanged(byte[] newValue)
        {
            m_valueChanged.Invoke(this, new ValueChangedEventArgs<byte[]>(newValue, null));
        }

        public override void Refresh()
        {
            double newValue = 0;
            // If any source is missing, the value stays 0.
            if (m_homingAccel != null && m_homingVel != null && m_rasDelayTime != null)
            {
                // A zero or negative acceleration would divide by zero or flip the sign below, so
                // MaxValue is used instead.
                if (m_homingAccel.Value <= 0)
                {
                    newValue = MaxValue;
                }
                else
                {
                    // The value is velocity times half the delay, divided by 1000, plus the
                    // stopping distance v²/(2a). For example, velocity 1000, delay 20 and
                    // acceleration 10000 give 1000*10/1000 = 10 plus 1000000/20000 = 50, for 60.
                    newValue = m_homingVel.Value * (m_rasDelayTime.Value / 2) / 1000;
                    newValue += m_homingVel.Value * m_homingVel.Value / (2 * m_homingAccel.Value);
                }
            }
            ValueInitialize(newValue);
        }
    }
}
