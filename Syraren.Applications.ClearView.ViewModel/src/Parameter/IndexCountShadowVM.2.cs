/*
 * Holds a pending edit for an index-count parameter. Value reads and writes a local shadow string,
 * and the parameter is only written when CommitValue passes the last assigned text to the base
 * Value setter. Whenever the base refreshes its display from the parameter, the shadow is
 * overwritten with that fresh value, so an uncommitted edit is replaced by the next update.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class IndexCountShadowVM : IndexCountVM, IParamShadowVM
    {
        private string m_shadowValue;
        private string m_actualValue;

        /// <inheritdoc/>
        public IndexCountShadowVM(IParameter<int> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<int> unitConverter,
            string formatString = null) : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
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
                    this.m_actualValue = value;
                    this.SetProperty(ref this.m_shadowValue, value);
                }

                // Raised even when SetProperty saw no change, so listeners always receive the text
                // that was assigned.
                this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
            }
        }

        /// <inheritdoc/>
        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            // Routes the refreshed base value through this class's setter, so the shadow and the
            // pending value both follow the parameter.
            this.Value = base.Value;
        }

        public void CommitValue()
        {
            // Uses the base setter rather than this override, so only here does the edited text
            // reach the parameter.
            base.Value = this.m_actualValue;
        }
    }
}
