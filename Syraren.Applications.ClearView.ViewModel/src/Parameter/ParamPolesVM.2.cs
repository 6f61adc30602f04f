/*
 * Presents the pole-count parameter as a pole count, or as a step angle in degrees for motor type
 * 1 outside the Drive view. A MotorType field created from the node drives the choice. Its change
 * handler relabels the parameter and swaps the format string. DisplayValueUpdate converts poles to
 * an angle for display, while ValueSetRequest and ValueValidate convert an entered angle back to
 * poles. This object creates the field and disposes it.
 */
using System;
using System.ComponentModel;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation file for special parameter params.poles
    /// </summary>
    internal class ParamPolesVM<T> : ParameterVM<int> where T : IConvertible, IComparable
    {
        #region Fields

        /// <summary>
        /// Field view model for ParameterKeys.HMI_MOTORTYPE; a ValueUInt of 1 switches display and
        /// entry to step angles.
        /// </summary>
        private readonly IFieldVM m_motorType;
        #endregion

        #region Constructors and Finalizers

        internal ParamPolesVM(INode node, IParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string formatString = null)
            : this(node: node,
                   parameter: parameter,
                   parameterName: parameterName,
                   unitDisplay: unitDisplay,
                   unitConverter: unitConverter,
                   factory: Field.FieldVMFactory.Instance,
                   formatString: formatString)
        {
        }

        /// <summary>
        /// The explicit casts need the passed parameter and converter to really be int-typed;
        /// otherwise they throw InvalidCastException.
        /// </summary>
        internal ParamPolesVM(INode node, IParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, IFieldVMFactory factory, string formatString = null )
            : base((IParameter<int>)parameter, parameterName, unitDisplay, (IUnitConverter<int>)unitConverter, formatString)
        {
            m_motorType = factory.Create(node, ParameterKeys.HMI_MOTORTYPE, "MotorType");
            m_motorType.ValueChanged.AddHandler(MotorType_ValueChanged);

            // Need to do initial update since update notification occurs before we subscribe
            DisplayValueUpdate();

            // Since we initialized the MotorType field, it has already updated.
            // We need to manually call the callback here
            MotorType_ValueChanged(this, System.EventArgs.Empty);
        }

        #endregion Constructors and Finalizers

        #region Event Handling

        void MotorType_ValueChanged(object sender, System.EventArgs e)
        {
            // Refreshes only the label and format string; this handler does not call
            // DisplayValueUpdate.
            LabelUpdate();
        }
        #endregion Event Handling

        #region Methods

        /// <summary>
        /// Parses the input as a double, and unparseable text sends nothing. For a step motor
        /// outside the Drive view the input is an angle: 9 sends (int)(360 / 36) * 2 = 20 poles,
        /// and 0 sends 100. In every other case the number is truncated and sent as a pole count,
        /// so 24.7 sends 24.
        /// </summary>
        protected override void ValueSetRequest(string value)
        {
            bool valueHandled = false;

            TypeConverter doubleTypeConverter = (TypeConverter)TypeDescriptor.GetConverter(typeof(double));
            if (doubleTypeConverter != null && doubleTypeConverter.IsValid(value))
            {
                double valueAsDouble = (double)doubleTypeConverter.ConvertFromString(value);

                if (ParamViewMode != ParamViewModeEnum.Drive && m_motorType.ValueUInt == 1)
                {
                    if (valueAsDouble == 0)
                    {
                        //This is a special case, return DEF_POLES_STEP if set to 0
                        m_parameter.ValueSetRequest(100);
                    }
                    else
                    {
                        //Angle = (360 / (poles/2)) / 4;
                        //poles = (360 / Angle) * 2 / 4;
                        m_parameter.ValueSetRequest((int)(360 / (valueAsDouble * 4)) * 2);
                    }
                }
                else
                {
                    m_parameter.ValueSetRequest((int)valueAsDouble);
                }

                valueHandled = true;
            }
        }

        /// <summary>
        /// Builds the display string under m_valueLock and raises the value-changed event only
        /// after releasing the lock.
        /// </summary>
        protected override void DisplayValueUpdate()
        {
            // m_motorType is null until the constructor assigns it, so earlier calls do nothing.
            // The constructor then calls this method itself.
            if (m_motorType == null)
            {
                return;
            }
            // Lock setting of value until update is complete
            string value;
            lock (m_valueLock)
            {
                double tempValue = m_parameter.Value;

                // The Drive view shows the raw pole count with that key's drive format, whatever
                // the motor type.
                if (ParamViewMode.Equals(ParamViewModeEnum.Drive))
                {
                    value = String.Format(ParamFormatStringProvider.GetDriveFormatString(ParameterKey), tempValue);
                }
                else
                {
                    // Angle = 360 / (poles * 2), so 20 poles shows 9 and 200 shows 0.9. A zero
                    // count stays 0 and is not divided.
                    if (tempValue != 0 && m_motorType.ValueUInt == 1)
                    {
                        tempValue = 360 / (tempValue * 2.0);
                    }

                    value = String.Format(m_formatString ?? "{0}", tempValue);
                }
                SetProperty(ref m_value, value);
            }
            m_valueChangedEvent.Invoke(this, new Model.Events.ValueChangedEventArgs<string>(value));
        }

        /// <summary>
        /// Picks the label and format together. The Drive view always reads Motor Pole Count with
        /// up to four decimals. Motor type 1 reads Step Angle with two decimals, and other types
        /// read Motor Pole Count with no decimals.
        /// </summary>
        protected override void LabelUpdate()
        {
            // Same guard as in DisplayValueUpdate, for calls made before the field exists.
            if(m_motorType == null)
            {
                return;
            }

            lock (m_labelLock)
            {
                string labelAndMotorType;
                if (ParamViewMode == ParamViewModeEnum.Drive)
                {
                    labelAndMotorType = "Motor Pole Count";
                    FormatString = "{0:#,##0.####}";
                }
                else if (m_motorType.ValueUInt == 1)
                {
                    labelAndMotorType = "Step Angle";
                    FormatString = "{0:N2}";
                }
                else
                {
                    labelAndMotorType = "Motor Pole Count";
                    FormatString = "{0:N0}";
                }

                SetProperty(ref m_label, labelAndMotorType);
            }
        }

        /// <summary>
        /// No unit text is shown, whether the value is a pole count or a step angle.
        /// </summary>
        public override string Units => string.Empty;

        /// <summary>
        /// Returns the string that would be stored, in pole-count terms. For a step motor outside
        /// the Drive view, an angle of 9 yields "20" and 0 yields "100". Otherwise the input text
        /// comes back unchanged, and text that does not parse as a double yields "N/A".
        /// </summary>
        public override string ValueValidate(string value)
        {
            bool valueHandled = false;
            string val = "N/A";

            TypeConverter doubleTypeConverter = (TypeConverter)TypeDescriptor.GetConverter(typeof(double));
            if (doubleTypeConverter != null && doubleTypeConverter.IsValid(value))
            {
                double valueAsDouble = (double)doubleTypeConverter.ConvertFromString(value);

                if (ParamViewMode != ParamViewModeEnum.Drive && m_motorType.ValueUInt == 1)
                {
                    if (valueAsDouble == 0)
                    {
                        //This is a special case, return DEF_POLES_STEP if set to 0
                        val = "100";
                    }
                    else
                    {
                        //Angle = (360 / (poles/2)) / 4;
                        //poles = (360 / Angle) * 2 / 4;
                        val = ((int)(360 / (valueAsDouble * 4) * 2)).ToString();
                    }
                }
                else
                {
                    val = value;
                }

                valueHandled = true;
            }

            if(!valueHandled)
            {
                return "N/A";
            }

            return val;
        }

        /// <summary>
        /// Dispose true
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guard makes repeated Dispose calls do nothing.
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if(disposing)
                {
                    // Detached first so the field being disposed no longer calls back into this
                    // object.
                    m_motorType.ValueChanged.RemoveHandler(MotorType_ValueChanged);

                    // We created the MotorType field, we are responsible for
                    // Disposing it
                    m_motorType.Dispose();
                }
            }
        }
        #endregion Methods
    }
}
