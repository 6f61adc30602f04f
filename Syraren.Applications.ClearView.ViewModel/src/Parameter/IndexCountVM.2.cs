using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// This the ViewModel backing ClearView's Parameter class.
    /// </summary>
    /// <remarks>
    /// Parameters must belong to a single node, but may be shared by many UI controls.
    /// </remarks>
    internal class IndexCountVM : ParameterVM<int>
    {
        internal IndexCountVM(IParameter<int> parameter, string parameterName, IUnitDisplay unitDisplay,
            IUnitConverter<int> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            // Nothing to do here.
        }

        /// <inheritdoc />
        protected override void DisplayValueUpdate()
        {
            string valueStr;
            lock (this.m_valueLock)
            {
                double paramValue = this.m_parameter.Value;

                if (this.ParamViewMode.Equals(ParamViewModeEnum.Drive))
                {
                    // Drive format; add brackets to indicate as drive units.
                    valueStr = string.Format(ParamFormatStringProvider.GetDriveFormatString(this.ParameterKey), paramValue);
                }
                else if (paramValue < 0)
                {
                    // Indicate that the data is not available for this value. 
                    valueStr = "N/A";
                }
                else if (paramValue == 4)
                {
                    // Index count of 4 (indexing happened during divot) gives us the 
                    // false impression that we've indexed 4 times, so just display 3 
                    // (divot which caused indexing) instead.
                    valueStr = (3.0).ToString();
                }
                else
                {
                    valueStr = paramValue.ToString();
                }
                this.SetProperty(ref this.m_value, valueStr);
            }
            this.m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(valueStr));
        }
    }
}
