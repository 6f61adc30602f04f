/*
 * Stages edits instead of sending them at once. The Value setter only validates the typed text
 * through ValueValidate and shows the result, keeping the raw text in m_actualValue. CommitValue
 * passes that text to the base Value setter, which parses it and sends it to the node. Whenever
 * the base refreshes the display from the node, the shadow is reset to the node's value, so a
 * node-side update replaces a pending edit.
 */
using System;

using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.WeakEvents;

#nullable enable
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
	/// <summary>
	/// Special parameter used to create a shadow representation for a node.
	/// The displayed value is only validated; it is sent to the node when <see cref="CommitValue"/> is called.
	/// </summary>
	/// <typeparam name="T">type of value held in parameter</typeparam>
	internal class NodeParamShadowVM<T> : NodeParameterVM<T>, IParamShadowVM where T : IConvertible, IComparable
	{
		private string m_shadowValue;
		
		public NodeParamShadowVM(INodeParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string? formatString = null) : base(parameter, parameterName, unitDisplay, unitConverter, formatString) {
			// The base constructor has already called the DisplayValueUpdate override, which ran
			// this class's Value setter. Both strings are set here to the node's formatted value
			// again.
			m_shadowValue = m_actualValue = base.Value;
		}

		/// <inheritdoc/>
		public override string Value
		{
			get
			{
				lock (m_valueLock)
				{
					return m_shadowValue;
				}
			}
			set
			{
				// Locking for thread safeness
				lock (m_valueLock)
				{
					m_actualValue = value;

					// Ui or shadow-reset wants to set shadow value
					value = ValueValidate(value);
					m_shadowValue = value;
				}

				OnPropertyChanged(nameof(Value));
				m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value, null));
			}
		}


		/// <summary>
		/// Updates the displayed value and then resets the shadow value to it
		/// </summary>
		protected override void DisplayValueUpdate()
		{
			base.DisplayValueUpdate();

			Value = base.Value; // not api requested but by node
		}

		string m_actualValue;
		public void CommitValue()
		{
			// Activates model value changer with whatever shadow value was finally chosen
			base.Value = m_actualValue;
		}
	}
}
