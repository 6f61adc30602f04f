/*
 * Shows a sample period stored in microseconds as a frequency with unit "Hz" in the Drive view.
 * Other views use the ParameterVM<double> display and units unchanged.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Retrieves the sample rate in microseconds, but display it in hertz.
    /// </summary>
    internal class SampleRateVM : ParameterVM<double>
    {
        public SampleRateVM(IParameter<double> parameter, string parameterName, IUnitDisplay unitDisplay, 
                            IUnitConverter<double> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
        }

        protected override void DisplayValueUpdate()
        {
            string value;
            lock (m_valueLock)
            {
                if (Equals(ParamViewMode, ParamViewModeEnum.Drive))
                {
                    // Hz = 1 / microseconds * 1,000,000, so 50 gives 20000 and 125 gives 8000. A
                    // stored 0 gives positive infinity, not an exception, because this is
                    // floating-point division.
                    double hz = ((1f / (m_parameter.Value)) * 1000000); // Converts from Microseconds to Hz. 
                    // Uses FormatString when one is set, and otherwise the default double
                    // ToString.
                    if (FormatString != null)
                    {
                        value = string.Format(FormatString, hz);
                    }
                    else
                    {
                        value = hz.ToString();
                    }
                }
                else
                {
                    // Returns at once, so the base update is not followed by this method's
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
                Units = "Hz";
            }
            else
            {
                base.UnitsUpdate();
            }
        }
    }
}
