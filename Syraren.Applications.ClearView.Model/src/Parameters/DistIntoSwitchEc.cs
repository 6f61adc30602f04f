/*
 * Computes the same homing distance as the key-based variant, but takes acceleration and fast
 * homing velocity from EtherCAT objects matched by index and subindex. The delay time still comes
 * from a key-based parameter. Every source lookup may come back null, and both the subscription
 * code and Refresh tolerate that. Event wiring follows the handler count reported by the weak
 * event wrapper. Source changes trigger Refresh only while something listens to this parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;


namespace Syraren.Applications.ClearView.Model.Parameters
{
	internal class DistIntoSwitchEc : ParamApplication<double>
	{
		private readonly IEcParameter<double> m_homingAccel;

		private readonly IEcParameter<double> m_homingVelFast;

		private readonly IParameter<double> m_rasDelayTime;

		private readonly WeakEventWrapper<ValueChangedEventArgs<double>> m_valueChanged;

		public DistIntoSwitchEc(IEnumerable<IParameterBase> parameters, IEnumerable<IEcParameterBase> ecParams) : base((sFndCLIWrapper.ParameterKeys)347u, 8u, (sFndCLIWrapper.cliUnitTypes)2, (sFndCLIWrapper.ParamGroups)7, "Homing DistIntoSwitch", false)
		{
			// FirstOrDefault yields null when no object has this index and subindex, and the cast
			// keeps that null.
			m_homingAccel = (IEcParameter<double>)ecParams.FirstOrDefault((IEcParameterBase param) => param.Index == 24730 && param.SubIndex == 0);
			m_homingVelFast = (IEcParameter<double>)ecParams.FirstOrDefault((IEcParameterBase param) => param.Index == 24729 && param.SubIndex == 1);
			m_rasDelayTime = (IParameter<double>)parameters.FirstOrDefault((IParameterBase param) => param.ParameterKey == (sFndCLIWrapper.ParameterKeys)212);
			m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<double>>(ValueChangedHandlers_Changed);
			Refresh();
		}

		/// <summary>
		/// The null-conditional calls skip any source that was not found, so only the sources that
		/// exist are subscribed or unsubscribed.
		/// </summary>
		private void ValueChangedHandlers_Changed(bool hasHandlers)
		{
			if (hasHandlers)
			{
				m_homingAccel?.ValueChanged.AddHandler(RefreshHandler);
				m_homingVelFast?.ValueChanged.AddHandler(RefreshHandler);
				m_rasDelayTime?.ValueChanged.AddHandler(RefreshHandler);
			}
			else
			{
				m_homingAccel?.ValueChanged.RemoveHandler(RefreshHandler);
				m_homingVelFast?.ValueChanged.RemoveHandler(RefreshHandler);
				m_rasDelayTime?.ValueChanged.RemoveHandler(RefreshHandler);
			}
		}

		private void RefreshHandler(object sender, EventArgs args)
		{
			Refresh();
		}

		public override IWeakEvent<ValueChangedEventArgs<double>> ValueChanged => m_valueChanged;

		protected override void OnValueChanged(double newValue)
		{
			m_valueChanged.Invoke(this, new ValueChangedEventArgs<double>(newValue, 0.0));
		}

		public override void Refresh()
		{
			double num;
			// If any source is missing, the result is 0. This differs from the MaxValue that a
			// non-positive acceleration gives.
			if (m_homingAccel == null || m_homingVelFast == null || m_rasDelayTime == null)
			{
				num = 0.0;
			}
			else if (m_homingAccel.Value <= 0.0)
			{
				num = MaxValue;
			}
			else
			{
				// Same formula as the key-based variant. For example, fast velocity 200, delay 4
				// and acceleration 100 give 200*2/1000 = 0.4 plus 40000/200 = 200, so 200.4.
				num = m_homingVelFast.Value * (m_rasDelayTime.Value / 2.0) / 1000.0;
				num += m_homingVelFast.Value * m_homingVelFast.Value / (2.0 * m_homingAccel.Value);
			}
			Value = num;
		}
	}
}
