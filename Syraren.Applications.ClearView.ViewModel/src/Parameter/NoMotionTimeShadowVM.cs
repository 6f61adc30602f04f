/*
 * Provides parameter view models that replace the generic display and entry rules for particular
 * drive parameters. The powered-on-time pair shows the raw value as a timestamp in Drive view. Its
 * shadow variant keeps an edited copy that reaches the parameter only when CommitValue is called.
 * The sample-rate view model shows the drive's period in microseconds as a frequency in Hz. The
 * two tracking-error-limit view models parse an OFF entry for one node type, convert between
 * application and drive units, and raise small positive entries to a quarter of the command
 * resolution unless expert mode is on.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Applications.ClearView.Model.Events;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class PoweredOnTimeShadowVM<T>
        : PoweredOnTimeVM, IParamShadowVM
        where T : IConvertible, IComparable
    {
        /// <summary>
        /// The shadow value is what bindings read; the actual value is what CommitValue writes
        /// through. The Value setter sets both together.
        /// </summary>
        private string m_shadowValue;
        private string m_actualValue;

        public PoweredOnTimeShadowVM(
            INodeParameter<double> parameter,
            string parameterName,
            IUnitDisplay unitDisplay,
            IUnitConverter<double> unitConverter,
            string formatString = null,
            bool isIpHub = false)
            : base(
                  parameter,
                  parameterName,
                  unitDisplay,
                  unitConverter,
                  formatString,
                  isIpHub)
        {
            // Both copies start from the base view model's current display string, so a commit
            // before any edit writes back the unchanged value.
            m_shadowValue = m_actualValue = base.Value;
        }

        public override string Value
        {
            get
            {
                // Using a lowest common denominator lock here to force
                // thread safety on read operations.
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
                    // The property change is raised inside the lock, while the custom
                    // value-changed event below is raised after the lock is released.
                    SetProperty(ref m_shadowValue, value);
                }

                m_valueChangedEvent.Invoke(
                    this,
                    new ValueChangedEventArgs<string>(value));
            }
        }

        protected override void DisplayValueUpdate()
        {
            base.DisplayValueUpdate();
            // After the base class reformats its value, the result is copied in through the Value
            // setter. This replaces any uncommitted edit and raises the value-changed event again;
            // in Drive view the base override has already raised it once.
            Value = base.Value;
        }

        public void CommitValue()
        {
            // Writing through base.Value hands the last entered string to the parameter view
            // model's own setter; until then, edits live only in this object.
            base.Value = m_actualValue;
        }
    }

    internal class PoweredOnTimeVM : NodeParameterVM<double>
    {
        public PoweredOnTimeVM(INodeParameter<double> parameter,
            string parameterName, IUnitDisplay unitDisplay,
            IUnitConverter<double> unitConverter, string formatString = null, bool isIoHub = false)
            : base(
                  parameter,
                  parameterName,
                  unitDisplay,
                  unitConverter,
                  formatString,
                  isIoHub)
        {
        }

        /// <summary>
        /// In Drive view the raw value is formatted as a timestamp, with a separate format when the
        /// hub flag is set. Any other view runs the base formatting, which does its own notifying,
        /// so the method returns early.
        /// </summary>
        protected override void DisplayValueUpdate()
        {
            String value;
            lock (m_valueLock)
            {
                if (ParamViewMode == ParamViewMode.Drive)
                {
                    if (m_isIoHub)
                    {
                        value = Model.Helpers.HelperFunctions.FormatHubTimeStamp(m_parameter.Value);
                    }
                    else
                    {
                        value = Model.Helpers.HelperFunctions.FormatTimeStamp(m_parameter.Value, true);
                    }
                }
                else
                {
                    base.DisplayValueUpdate();
                    return;
                }

                SetProperty(ref m_value, value);
            }

            // Raised after the lock is released, so handlers run without m_valueLock held.
            m_valueChangedEvent?.Invoke(
                this,
                new ValueChangedEventArgs<string>(value));
        }

        protected override void UnitsUpdate()
        {
            if (ParamViewMode == ParamViewMode.Drive)
            {
                // The timestamp text is shown with no unit suffix in Drive view.
                Units = string.Empty;
            }
            else
            {
                base.UnitsUpdate();
            }
        }
    }

    internal class SampleRateVM : NodeParameterVM<double>
    {
        public SampleRateVM(INodeParameter<double> parameter, string parameterName,
            IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
        }

        protected override void DisplayValueUpdate()
        {
            String value;
            lock (m_valueLock)
            {
                // Example: a drive value of 50 microseconds gives 1 / 50 * 1,000,000 = 20,000 Hz.
                // A drive value of 0 gives positive infinity under double division, and that is
                // what gets formatted.
                if (ParamViewMode == ParamViewMode.Drive)
                {
                    // Drive units are in micro-seconds, but UI displays Hz.
                    double invert = 1.0 / m_parameter.Value * 1000000.0;

                    if (FormatString != null)
                    {
                        // FormatString is a composite format with the frequency as argument 0;
                        // without one, the current culture's default number formatting is used.
                        value = string.Format(CultureInfo.CurrentCulture,
                            FormatString, invert);
                    }
                    else
                    {
                        value = invert.ToString(CultureInfo.CurrentCulture);
                    }
                }
                else
                {
                    base.DisplayValueUpdate();
                    return;
                }

                SetProperty(ref m_value, value);
            }

            m_valueChangedEvent?.Invoke(
                this,
                new ValueChangedEventArgs<string>(value));
        }

        protected override void UnitsUpdate()
        {
            if (ParamViewMode == ParamViewMode.Drive)
            {
                Units = "Hz"; // Drive units are in micro-seconds, but UI displays Hz.
            }
            else
            {
                base.UnitsUpdate();
            }
        }
    }

    /// <summary>
    /// This class manages keeping TrkErrLimit between a minimum distance
    /// while in app mode.
    /// </summary>
    internal class TrkErrLimParamShadowVM : NodeParamShadowVM<Int32>
    {
        /// <summary>
        /// The command resolution drives the minimum-distance rule; when it is null, every override
        /// below defers to the base class.
        /// </summary>
        private readonly IParameter<int> m_cmdRes = null;
        private readonly sFndCLIWrapper.cliNodeIds m_nodeID;

        internal TrkErrLimParamShadowVM(
            INodeParameter<int> parameter,
            string parameterName,
            IParameter<int> cmdResolution,
            IUnitDisplay unitDisplay,
            IUnitConverter<int> unitConverter,
            sFndCLIWrapper.cliNodeIds nodeID,
            string formatString = null
            )
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            m_cmdRes = cmdResolution;
            m_nodeID = nodeID;
            // Reapplies the format string the base constructor stored, so that the OFF-aware
            // formatter is installed for the EtherCAT node. m_nodeID must already be
            // assigned, because the setter branches on it.
            FormatString = m_formatString;
        }

        /// <summary>
        /// Turns typed text into the text that would be shown after the parameter applies its own
        /// limits, without writing anything. GetAsT parses the input into drive units, the
        /// parameter's ValueValidate limits it, and the result is converted back to application
        /// units and formatted. The minimum-distance rule is applied only in ValueSetRequest, not
        /// here.
        /// </summary>
        public override string ValueValidate(string value)
        {
            if (m_cmdRes == null)
            {
                return base.ValueValidate(value);
            }

            // value is in AppUnits and needs to be validated.
            if (GetAsT(value, out int parsedValue))
            {
                int drvNum = m_parameter.ValueValidate(parsedValue); // drvNum should be in drive units, which is what is expected in ValueValididate()
                drvNum = m_unitConverter.ToAppUnits(drvNum); // return as AppUnits
                
                return m_appValueFormatter(drvNum);
            }

            return Value; // Returns the current shadow value as is, as ValueValidate should NEVER change the actual value.
        }

        protected override void ValueSetRequest(string value)
        {
            if (m_cmdRes == null)
            {
                base.ValueSetRequest(value);
                return;
            }

            if (GetAsT(value, out int parsedValue))
            {
                //* apply minimum check when setting.
                parsedValue = MinDistanceCheck(parsedValue);
                m_parameter.ValueSetRequest(parsedValue);
            }
            else
            {
                // Text that does not parse is not sent; redisplaying the current value replaces
                // the rejected entry.
                DisplayValueUpdate();
            }
        }


        public int MinDistanceCheck(int inputValue)
        {
            if (m_cmdRes == null)
            {
                return inputValue;
            }

            // Integer division: a command resolution of 800 gives 200. Outside expert mode an
            // entry of 50 is raised to 200. Zero, negative entries and entries of 200 or more pass
            // unchanged.
            var minRequirement = m_cmdRes.Value / 4;
            if ((!RuntimeAppSettings.Instance.ExpertMode) &&
                (inputValue > 0) && (inputValue < minRequirement))
            {
                inputValue = minRequirement;
            }

            return inputValue;
        }

        public override string FormatString
        {
            get => m_formatString;

            set
            {
                if (m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
                {
                    m_formatString = value;
                    // For the EtherCAT node, -1 is shown as OFF and any other value goes
                    // through the composite format, or {0} when none is set. DisplayValueUpdate
                    // then redraws the current value with the new formatter.
                    m_appValueFormatter = v =>
                    {

                        if (v.CompareTo(Convert.ChangeType(-1, typeof(int), CultureInfo.CurrentCulture)) == 0)
                        {
                            return "OFF";
                        }
                        return string.Format(CultureInfo.CurrentCulture, m_formatString ?? "{0}", v);
                    };
                    DisplayValueUpdate();
                }
                else
                {
                    base.FormatString = value;
                }
            }
        }

        protected override bool GetAsT(string value, out Int32 valueT)
        {
            if (m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
            {
                valueT = 0;
                // OFF in any letter case becomes -1 before parsing, the reverse of the formatter's
                // mapping.
                if (value.Equals("OFF", StringComparison.OrdinalIgnoreCase) == true)
                {
                    string newValue = m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC ? "-1" : OffDisplayParams.GetDefaultOffValue(this.m_parameter.ParamKey);
                    if (newValue == null)
                    {
                        return false;
                    }
                    value = newValue;
                }

                var conv = TypeDescriptor.GetConverter(typeof(Int32));
                // IsValid is checked first, so ConvertFromString only sees text the Int32
                // converter accepts; on failure valueT stays 0 and false is returned.
                if (conv?.IsValid(value) != true)
                {
                    return false;
                }

                var temp = (Int32)conv.ConvertFromString(value);
                if (this.ParamViewMode.Equals(ParamViewMode.Application))
                {
                    // In Application view the parsed number is in application units and is
                    // converted here, so valueT always ends up in parameter units.
                    temp = m_unitConverter.ToParamUnits(temp);
                }

                valueT = temp;
                return true;
            }
            return base.GetAsT(value, out valueT);
        }
    }

    /// <summary>
    /// Follows the same rules as the shadow variant but works on the parameter directly. In
    /// addition, Drive view skips the command-resolution logic in validation and on set, so the
    /// minimum-distance rule is applied on set only in Application view.
    /// </summary>
    internal class TrkErrLimParamVM : NodeParameterVM<Int32>
    {
        private readonly IParameter<int> m_cmdRes = null;
        private readonly sFndCLIWrapper.cliNodeIds m_nodeID;

        internal TrkErrLimParamVM(
            INodeParameter<int> parameter,
            string parameterName,
            IParameter<int> cmdResolution,
            IUnitDisplay unitDisplay,
            IUnitConverter<int> unitConverter,
            sFndCLIWrapper.cliNodeIds nodeID,
            string formatString = null
            )
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            m_cmdRes = cmdResolution;
            m_nodeID = nodeID;
            FormatString = m_formatString;
        }

        public override string ValueValidate(string value)
        {
            if (m_cmdRes == null || ParamViewMode.Equals(ParamViewMode.Drive))
            {
                return base.ValueValidate(value);
            }
            // value is in AppUnits and needs to be validated.
            if (GetAsT(value, out int parsedValue))
            {
                int drvNum = m_parameter.ValueValidate(parsedValue); // drvNum should be in drive units, which is what is expected in ValueValididate()
                drvNum = m_unitConverter.ToAppUnits(drvNum); // return as AppUnits

                return m_appValueFormatter(drvNum);
            }

            return Value; // Returns the current value as is, as ValueValidate should NEVER change the actual value.
        }

        protected override void ValueSetRequest(string value)
        {
            if (m_cmdRes == null || ParamViewMode.Equals(ParamViewMode.Drive))
            {
                base.ValueSetRequest(value);
                return;
            }

            if (GetAsT(value, out int parsedValue))
            {
                //* apply minimum check when setting.
                parsedValue = MinDistanceCheck(parsedValue);
                m_parameter.ValueSetRequest(parsedValue);
            }
            else
            {
                DisplayValueUpdate();
            }
        }


        public int MinDistanceCheck(int inputValue)
        {
            if (m_cmdRes == null)
            {
                return inputValue;
            }

            var minRequirement = m_cmdRes.Value / 4;
            if ((!ViewModel.Settings.RuntimeAppSettings.Instance.ExpertMode) &&
                (inputValue > 0) && (inputValue < minRequirement))
            {
                inputValue = minRequirement;
            }

            return inputValue;
        }

        public override string FormatString
        {
            get => m_formatString;

            set
            {
                if (m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
                {
                    m_formatString = value;
                    m_appValueFormatter = v =>
                    {
                        
                        if (v.CompareTo(Convert.ChangeType(-1, typeof(int), CultureInfo.CurrentCulture)) == 0)
                        {
                            return "OFF";
                        }
                        return string.Format(CultureInfo.CurrentCulture, m_formatString ?? "{0}", v);
                    };
                    DisplayValueUpdate();
                }
                else
                {
                    base.FormatString = value;
                }
            }
        }

        protected override bool GetAsT(string value, out Int32 valueT)
        {
            if (m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
            {
                valueT = 0;
                if (value.Equals("OFF", StringComparison.OrdinalIgnoreCase) == true)
                {
                    string newValue = m_nodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC ? "-1" : OffDisplayParams.GetDefaultOffValue(this.m_parameter.ParamKey);
                    if (newValue == null)
                    {
                        return false;
                    }
                    value = newValue;
                }

                var conv = TypeDescriptor.GetConverter(typeof(Int32));
                if (conv?.IsValid(value) != true)
                {
                    return false;
                }

                var temp = (Int32)conv.ConvertFromString(value);
                if (this.ParamViewMode.Equals(ParamViewMode.Application))
                {
                    temp = m_unitConverter.ToParamUnits(temp);
                }

                valueT = temp;
                return true;
            }
            return base.GetAsT(value, out valueT);
        }
    }

}
