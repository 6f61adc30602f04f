/*
 * Wraps the poles view model so edits to Value are held locally instead of going to the base.
 * Value reads and writes the shadow string, and each write is recorded as the pending actual
 * value. CommitValue hands that pending value to the base Value setter. Every display refresh
 * copies the base string into both fields, so an uncommitted edit is lost whenever the base
 * refreshes.
 */
using System;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation file for shadow value for param poles parameters
    /// </summary>
    internal class ParamPolesShadowVM<T> : ParamPolesVM<T>, IParamShadowVM where T : IConvertible, IComparable
    {
        private string m_shadowValue;
        private string m_actualValue;

        internal ParamPolesShadowVM(INode node, IParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string formatString = null)
            : base(node: node,
                   parameter: parameter,
                   parameterName: parameterName,
                   unitDisplay: unitDisplay,
                   unitConverter: unitConverter,
                   factory: Field.FieldVMFactory.Instance,
                   formatString: formatString)
        {
            // The base constructor already runs this class's DisplayValueUpdate override. This
            // line resets both copies to the base display string so a new instance starts with no
            // pending edit.
            m_shadowValue = m_actualValue = base.Value;
        }

        /// <summary>
        /// The value of the parameter.
        /// </summary>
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
                lock (m_valueLock)
                {
                    m_actualValue = value;

                    SetProperty(ref m_shadowValue, value);
                }
                // Raised after the lock is released, so subscribers run without m_valueLock held.
                m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
            }
        }

        /// <summary>
        /// The implementation of the display update logic.
        /// </summary>
        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            // The base method raises its own value-changed event unless it exits early, so a full
            // refresh raises the event twice.
            Value = base.Value;
        }

        /// <summary>
        /// Sets the value of the parameter without shadowing.
        /// </summary>
        public void CommitValue()
        {
            // Only this call moves the held edit past the shadow.
            base.Value = m_actualValue;
        }
    }
}
