/*
 * Shows a powered-on time parameter in the Drive view as a formatted timestamp with no units.
 * Every other view leaves value and unit display to ParameterVM<double>.
 */
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation file for class of parameters on powered on time.
    /// </summary>
    internal class PoweredOnTimeVM : ParameterVM<double>
    {
        public PoweredOnTimeVM(IParameter<double> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
        }

        protected override void DisplayValueUpdate()
        {
            string value;
            lock (m_valueLock)
            {
                var paravalue = (m_parameter.Value);
                if (Equals(ParamViewMode, ParamViewModeEnum.Drive))
                {
                    value = HelperFunctions.FormatTimeStamp(paravalue, true);
                }
                else
                {
                    // Returns right away, so the base update is not followed by this method's
                    // SetProperty and event.
                    base.DisplayValueUpdate();
                    return;
                }
                SetProperty(ref m_value, value);
            }
            // Raised after leaving m_valueLock, so handlers run without the lock held.
            m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
        }

        protected override void UnitsUpdate()
        {
            if (Equals(ParamViewMode, ParamViewModeEnum.Drive))
            {
                // The Drive view shows no unit, to match the timestamp string built above.
                Units = string.Empty;
            }
            else
            {
                base.UnitsUpdate();
            }
        }
    }
}
