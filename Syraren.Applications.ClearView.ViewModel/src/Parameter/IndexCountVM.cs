/*
 * Formats the index count for display. In drive units it applies the parameter's drive format
 * string. In application units it maps the raw count to the text shown to the user. The text is
 * stored under m_valueLock, and the value-changed event is raised after the lock is released.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter {
  using sFndCLIWrapper;
  using System;
  using System.Globalization;

  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  /// <summary>
  /// This class was developed to handle the index count
  /// </summary>
  internal class IndexCountVM : NodeParameterVM<int>
  {
    #region | Constructors |

    internal IndexCountVM(INodeParameter<int> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<int> unitConverter, string formatString = null)
      : base(parameter, parameterName, unitDisplay, unitConverter, formatString, false) {
    }

    #endregion

    #region | Outside Interface |

    protected override void DisplayValueUpdate() {
      string tempVal;

      // The read, the formatting and the store happen under one lock, so readers of the stored
      // text never see a half-updated value.
      lock (m_valueLock) {
        // get the value
        double val = m_parameter.Value;
        // if desired display is in drive-units
        if (ParamViewMode.Equals(ParamViewMode.Drive)) {
          // get the appropriate format string for this parameter
          tempVal = string.Format(
            CultureInfo.CurrentCulture,
            ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey),
            val
            );
        }
        else {
          // If the value is negative then display N/A
          if (val < 0) {
            // Any negative raw count, for example -1, shows as N/A instead of a number.
            tempVal = "N/A";
          }
          // The index starts at 0 and goes to 3
          else if (val == 4)
          {
            // Only a raw count of exactly 4 is remapped, so raw 0, 1, 2, 3 and 4 display as 0, 1,
            // 2, 3 and 3.
            tempVal = "3";
          }
          // display app-units converted using the app formatting
          else {
            // This uses the current culture to display the index count
            tempVal = val.ToString(CultureInfo.CurrentCulture);
          }
        }
        // set it to our local storage
        SetProperty(ref m_value, tempVal);
      }
      // Fires with the new text even when SetProperty saw no change.
      m_valueChangedEvent.Invoke(this, new Model.Events.ValueChangedEventArgs<string>(tempVal));
    }
    #endregion
  }
}
