#nullable enable

using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;


namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// A view model that represents a parameter of a valid type that uses a value staging spot
    /// so that the edit control can keep the edit text and a format coaxing like appending
    /// "rev/s" and add it to the Label instead.
    /// 
    /// The appearance in single edit controls doesn't change except that the edit control can be "ESCAPED-Out" of
    /// and still have a chance to have a good value during validation. "ESC" just reverts to the last actual shadow value
    /// also called the staging value, but that will have  OR reversion will be to the last good value the Param knows.
    /// 
    /// This is used on the ParameterListView where multiple parameters can be adjusted quickly without having to commit their edit
    /// with the "Enter" key before changing focus.
    /// This allows someone to edit  a list of motion profile values sans any units attached to the individiual numbers like
    /// "2000 rev/s" or "30 rev/s/s" and then commit with the "Enter" key to change one focus to the next in list.
    /// 
    /// The value in the edit stage, the staging value, does not only filter valids, but can coax a little plus attach a Label
    /// on units that it can change in realtime by changing what it shows.
    /// </summary>
    /// <typeparam name="T">Must be of <see cref="IConvertible"/> type.</typeparam>
    internal class ParamShadowVM<T> : ParameterVM<T>, IParamShadowVM where T : IConvertible, System.IComparable
    {
        private string m_shadowValue;
        private string m_actualValue;


        public ParamShadowVM(IParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string? formatString = null) :
                      base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            this.m_shadowValue = m_actualValue = base.Value;
        }

        public override string Value
        {
            get
            {
                lock (m_valueLock)
                {
                    return this.m_shadowValue;
                }
            }

            set
            {
                lock(m_valueLock)
                {
                    m_actualValue = value;
                    value = ValueValidate(value);
                    m_shadowValue = value;
                }
                OnPropertyChanged(nameof(this.Value));
                m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
            }

        }


        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            Value = base.Value;
        }

        public void CommitValue()
        {
            base.Value = this.m_actualValue;
        }        
    }
}
