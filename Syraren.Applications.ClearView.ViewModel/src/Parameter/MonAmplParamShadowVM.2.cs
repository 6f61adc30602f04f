/*
 * Keeps an uncommitted edit for a MonAmplParamVM. The getter returns a shadow string, while the
 * setter stores the raw text for CommitValue and a validated, formatted copy for display.
 * CommitValue passes the raw text to the base Value setter. Each display refresh from the
 * parameter replaces both strings with the current value.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class MonAmplParamShadowVM : MonAmplParamVM, IParamShadowVM
    {
        private string m_shadowValue;
        private string m_actualValue;

        /// <inheritdoc/>
        public MonAmplParamShadowVM(ParamApplication<double> parameter, string parameterName,
            IParameter<int> requiredParam, IUnitDisplay unitDisplay,
            IUnitConverter<double> unitConverter, string formatString = null)
            : base(parameter, parameterName, requiredParam, unitDisplay, unitConverter, formatString)
        {
            this.m_shadowValue = this.m_actualValue = base.Value;
        }

        /// <inheritdoc/>
        public override string Value
        {
            get
            {
                lock (this.m_valueLock)
                {
                    return this.m_shadowValue;
                }
            }
            set
            {
                lock (this.m_valueLock)
                {
                    // The raw text is saved before validation, so CommitValue sends what was
                    // entered, not the validated display text.
                    this.m_actualValue = value;

                    // We want to validate without saving the value. Validation will keep this in range, 
                    // and all we have to do is set again to correctly generate a value changed event.
                    value = this.ValueValidate(value);
                    this.SetProperty(ref this.m_shadowValue, value);
                }

                // Raised even when the shadow did not change, so a value box still showing
                // rejected text is redrawn with the validated value.
                this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
            }
        }

        /// <inheritdoc/>
        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            // Routes the freshly refreshed base value through the setter above, so the shadow and
            // the pending value track the parameter.
            this.Value = base.Value;
        }

        public void CommitValue()
        {
            // Uses the base setter, which passes the text on to the parameter; until then edits
            // stay local.
            base.Value = this.m_actualValue;
        }
    }
}
