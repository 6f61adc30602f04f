using System;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation file for shadow value for parameters on powered on time.
    /// </summary>
    internal class PoweredOnTimeShadowVM<T> : PoweredOnTimeVM, IParamShadowVM where T : IConvertible, IComparable
    {
        private string m_shadowValue;
        private string m_actualValue;

        public PoweredOnTimeShadowVM(IParameter<double> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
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
                m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
            }
        }

        /// <summary>
        /// The implementation of the display update logic.
        /// </summary>
        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            Value = base.Value;
        }

        /// <summary>
        /// Sets the value of the parameter without shadowing.
        /// </summary>
        public void CommitValue()
        {
            base.Value = m_actualValue;
        }
    }
}
