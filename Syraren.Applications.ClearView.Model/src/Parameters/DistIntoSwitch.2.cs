/*
 * Computes a derived homing distance from three other parameters, which are looked up by key in
 * the given collection: homing acceleration, homing velocity and a delay time. Refresh recomputes
 * the figure and assigns Value, and the constructor runs it once. The wrapper reports whether this
 * parameter's ValueChanged has any handlers. While it does, changes to any source parameter call
 * Refresh; when the last handler goes, those subscriptions are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;


namespace Syraren.Applications.ClearView.Model.Parameters
{
	internal class DistIntoSwitch : ParamApplication<double>
	{
		private readonly IParameter<double> m_homingAccel;

		private readonly IParameter<double> m_homingVel;

		private readonly IParameter<double> m_rasDelayTime;

		private readonly WeakEventWrapper<ValueChangedEventArgs<double>> m_valueChanged;

		public DistIntoSwitch(IReadOnlyCollection<IParameterBase> parameters) : base((sFndCLIWrapper.ParameterKeys)347u, 8u, (sFndCLIWrapper.cliUnitTypes)2, (sFndCLIWrapper.ParamGroups)7, "Homing DistIntoSwitch", false)
		{
			// All three keys must be present in the collection, because the handler code and
			// Refresh use these fields without a null check.
			m_homingAccel = (IParameter<double>)parameters.FirstOrDefault((IParameterBase param) => param.ParameterKey == (sFndCLIWrapper.ParameterKeys)344);
			m_homingVel = (IParameter<double>)parameters.FirstOrDefault((IParameterBase param) => param.ParameterKey == (sFndCLIWrapper.ParameterKeys)246);
			m_rasDelayTime = (IParameter<double>)parameters.FirstOrDefault((IParameterBase param) => param.ParameterKey == (sFndCLIWrapper.ParameterKeys)212);
			m_valueChanged = new WeakEventWrapper<ValueChangedEventArgs<double>>(ValueChangedHandlers_Changed);
			Refresh();
		}

		/// <summary>
		/// Called by the weak event wrapper when its handler list turns non-empty (true) or empty
		/// (false).
		/// </summary>
		private void ValueChangedHandlers_Changed(bool hasHandlers)
		{
			if (hasHandlers)
			{
				m_homingAccel.ValueChanged.AddHandler(RefreshHandler);
				m_homingVel.ValueChanged.AddHandler(RefreshHandler);
				m_rasDelayTime.ValueChanged.AddHandler(RefreshHandler);
			}
			else
			{
				m_homingAccel.ValueChanged.RemoveHandler(RefreshHandler);
				m_homingVel.ValueChanged.RemoveHandler(RefreshHandler);
				m_rasDelayTime.ValueChanged.RemoveHandler(RefreshHandler);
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
			// A non-positive acceleration would give a zero or negative divisor below, so it falls
			// back to MaxValue.
			if (m_homingAccel.Value <= 0.0)
			{
				num = MaxValue;
			}
			else
			{
				// The first term is velocity times half the delay, scaled down by 1000, and the
				// second is v²/(2a), the distance needed to decelerate from v to zero. For
				// example, v=100, delay=10 and a=50 give 100*5/1000 = 0.5 plus 10000/100 = 100, so
				// 100.5.
				num = m_homingVel.Value * (m_rasDelayTime.Value / 2.0) / 1000.0;
				num += m_homingVel.Value * m_homingVel.Value / (2.0 * m_homingAccel.Value);
			}
			Value = num;
		}
	}
}
