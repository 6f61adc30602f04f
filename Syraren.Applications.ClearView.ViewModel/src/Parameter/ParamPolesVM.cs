/*
 * Shows the motor pole parameter either as a pole count or, when the motor type field reads 1
 * (step angle), as a step angle in degrees, converting in both directions. The motor type is
 * tracked by a field view model that this class creates, listens to and disposes. Changes to that
 * field refresh the label and format string. Display converts poles to an angle as 360 / (poles ×
 * 2). Writes and validation convert an angle to poles from 360 / (angle × 4) × 2, so 100 poles and
 * 1.8 degrees correspond.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using System;
  using System.ComponentModel;
  using System.Globalization;

  using sFndCLIWrapper;

  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Nodes;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Field;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;
  using Syraren.Utilities.Logging;

  /// <summary>
  /// This class is developed to assist in handling motor poles
  /// </summary>
  internal class ParamPolesVM<T> : NodeParameterVM<int> where T : IConvertible, IComparable
    {
        #region | Data Members |

        /// <summary>
        /// Created and owned here; it is disposed together with this view model.
        /// </summary>
        private readonly IFieldVM m_motorType;
        private bool m_disposed;

        #endregion

        #region | Constructors |

        internal ParamPolesVM(INode node, INodeParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string formatString = null)
          : this(node, parameter, parameterName, unitDisplay, unitConverter, FieldVMFactory.Instance, formatString) { }

        internal ParamPolesVM(INode node, INodeParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, IFieldVMFactory factory, string formatString = null)
          : base((INodeParameter<int>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<int>)(object)unitConverter, formatString, false)
        {
          // Until this assignment m_motorType is null, so DisplayValueUpdate or LabelUpdate called
          // earlier return at once. Both are run below once the field exists.
          m_motorType = factory.Create(
            node: node,
            key: ParameterKeys.ConfigHardware,
            fieldKey: "MotorType"
          );

          // A motor-type change only relabels; it does not recompute the shown value here.
          m_motorType.ValueChanged.AddHandler(MotorType_ValueChanged);

          DisplayValueUpdate();
          MotorType_ValueChanged(this, EventArgs.Empty);
        }

        private void MotorType_ValueChanged(object sender, EventArgs e) {
          LabelUpdate();
        }

        #endregion

        #region | Overidden Members |

        protected override void ValueSetRequest(string value)
        {
          bool parseSucceeded = false;

          // Parsed in the current culture, the one the value is shown in.
          if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double setRequestDouble))
          {
            // convert the step angle to poles
            if (ParamViewMode != ParamViewMode.Drive && m_motorType.ValueUInt == 1) // StepAngle = 1
            {
              // A zero angle is sent as 100 poles instead of dividing by zero.
              if (setRequestDouble == 0.0)
              {
                m_parameter.ValueSetRequest(100);
              }
              else
              {
                // Truncates before doubling, so the count sent is always even. For example, 1.8
                // gives 50 and then 100, and 7 gives 12.857, then 12, then 24.
                m_parameter.ValueSetRequest((int)(360.0 / (setRequestDouble * 4.0)) * 2);
              }
            }
            else
            {
              // In pole mode the number is truncated, so 8.7 is sent as 8.
              m_parameter.ValueSetRequest((int)setRequestDouble);
            }
            parseSucceeded = true;
          }

          if (!parseSucceeded)
          {
            // Text that fails to parse only logs a warning; nothing is sent and the display is not
            // reverted.
            TekLogger.LogWarn("There was an issue trying to write the value of the Poles parameter. ValueSetRequest failed");
          }
        }

        protected override void DisplayValueUpdate()
        {
          // ensure the field has been constructed
          if (m_motorType == null)
          {
            // if not return as we are not ready to provide an accurate step angle
            return;
          }

          string tempVal;

          lock (m_valueLock)
          {
            // get the value
            double val = m_parameter.Value;
            // if desired display is in drive-units
            if (ParamViewMode.Equals(ParamViewMode.Drive))
            {
              // get the appropriate format string for this parameter
              tempVal = string.Format(
                CultureInfo.CurrentCulture,
                ParamFormatStringProvider.GetDriveFormatString(m_parameter.ParamKey),
                val
                );
            }
            // display app-units converted to the step angle using the app formatting
            else
            {
              // in case this happens while the hub is off, don't divide by zero
              if ((val != 0) && (m_motorType.ValueUInt == 1)) // Step angle select
              {
                // Determine the units to display
                val = 360.0 / (val * 2.0);
              }
              // With the step-angle motor type, 100 poles shows as 360 / 200 = 1.8 and 200 poles
              // as 0.9, while a zero count stays 0. LabelUpdate sets the format: N2 gives 1.80 and
              // N0 gives whole counts. With no format set, plain {0} is used.
              tempVal = string.Format(CultureInfo.CurrentCulture, m_formatString ?? "{0}", val);
            }
            // set it to our local storage
            SetProperty(ref m_value, tempVal);
          }
          // Fired after the lock is released, with the formatted text.
          m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(tempVal));
        }

        protected override void LabelUpdate() {
          if (m_motorType == null) {
            return;
          }
          lock (m_labelLock) {
            string tempLabel;
            // Drive mode always labels the raw pole count, regardless of motor type.
            if (ParamViewMode == ParamViewMode.Drive) {
              // Motor poles is the drive label
              tempLabel = "Motor Pole Count";
              FormatString = "{0:#,##0.####}";
            }
            else {
              // The label and the format string switch together, so the value text matches its
              // label.
              if (m_motorType.ValueUInt == 1)// StepAngle = 1 
              {
                // show step angle label
                tempLabel = "Step Angle";
                FormatString = "{0:N2}";
              }
              else {
                // this is the default label
                tempLabel = "Motor Pole Count";
                FormatString = "{0:N0}";
              }
            }
            SetProperty(ref m_label, tempLabel);
          }
        }

        public override string Units {
          get {
            // No units are shown in either mode.
            return String.Empty;
          }
        }

        /// <summary>
        /// Returns the resulting pole count as text, or N/A when the input does not parse.
        /// </summary>
        public override string ValueValidate(string value)
        {
          bool parseSucceeded = false;
          string validVal = "N/A";
          // Parsed in the current culture, the one the value is shown in.
          if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double valueDouble))
          {
            if (ParamViewMode != ParamViewMode.Drive && m_motorType.ValueUInt == 1)  // StepAngle = 1
            {
              if (valueDouble == 0)
              {
                validVal = "100";
              }
              else
              {
                // Truncates before doubling, as the write does, so 1.8 gives 100 and 7 gives 24.
                validVal = ((int)(360.0 / (valueDouble * 4.0)) * 2).ToString(CultureInfo.CurrentCulture);
              }
            }
            else
            {
              // In pole mode the typed text is returned unchanged, not truncated, so 8.7 stays
              // 8.7.
              validVal = value;
            }
            parseSucceeded = true;
          }

          if (!parseSucceeded)
          {
            TekLogger.LogWarn("There was an issue trying to write the value of the Poles parameter. ValueValidate failed");
            return "N/A";
          }
          return validVal;
        }

        protected override void Dispose(bool disposing) {
          if (!m_disposed) {
            base.Dispose(disposing);

            if (disposing) {
              // The field view model was created in the constructor, so it is unsubscribed and
              // disposed here as well.
              m_motorType.ValueChanged.RemoveHandler(MotorType_ValueChanged);
              m_motorType.Dispose();
            }

            m_disposed = true;
          }
        }

        #endregion
    }
}
