/*
 * Shadowed form of the tracking error limit, built on ParamShadowVM<int>. Outside the Drive view
 * it enforces a floor of a quarter of the command resolution. Entered text goes through GetAsT
 * into parameter units, then through MinDistanceCheck, before being validated or sent. With no
 * command resolution parameter, or in the Drive view, the base class handles everything. On the
 * XCLMint platform, OFF is read as -1 and -1 is shown as OFF, through the formatter installed by
 * the FormatString setter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation file for shadow value for parameter track error limit
    /// </summary>
    internal class TrkErrLimParamShadowVM : ParamShadowVM<int>
    {
        private readonly IParameter<int> m_cmdRes;
        private readonly cliMNOptionReg._hwPlatforms m_hwPlatform;

        internal TrkErrLimParamShadowVM(IParameter<int> parameter, string parameterName,
            IParameter<int> cmdResolution, IUnitDisplay unitDisplay,
            IUnitConverter<int> unitConverter, cliMNOptionReg._hwPlatforms hwPlatform, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            m_cmdRes = cmdResolution;
            m_hwPlatform = hwPlatform;
            // Reassigns the format through the overridden setter now that m_hwPlatform is set, so
            // on XCLMint the OFF formatter is in place from the start.
            this.FormatString = m_formatString;
        }

        public override string ValueValidate(string value)
        {
            if (m_cmdRes == null || Equals(ParamViewMode, ParamViewModeEnum.Drive))
            {
                return base.ValueValidate(value);
            }

            int valueAsT;
            // GetAsT yields parameter units. The value is then checked by the parameter, raised by
            // MinDistanceCheck and converted back to application units for formatting.
            if (GetAsT(value, out valueAsT))
            {
                int paramValue = m_parameter.ValueValidate(valueAsT);
                paramValue = MinDistanceCheck(paramValue);

                int appValue = m_unitConverter.ToAppUnits(paramValue);

                // The stored value is just the new value
                return m_appValueFormatter(appValue);
            }

            // Unparseable input returns Value unchanged.
            return Value;
        }

        protected override void ValueSetRequest(string value)
        {
            if (m_cmdRes == null || Equals(ParamViewMode, ParamViewModeEnum.Drive))
            {
                base.ValueSetRequest(value);
                return;
            }

            int valueAsT;
            if (GetAsT(value, out valueAsT))
            {
                valueAsT = MinDistanceCheck(valueAsT);
                m_parameter.ValueSetRequest(valueAsT);
            }
            else
            {
                // Unparseable input sends nothing and redraws the current value instead.
                DisplayValueUpdate();
            }
        }

        /// <summary>
        /// Raises a positive value below m_cmdRes.Value / 4 (integer division) up to that floor.
        /// With a resolution of 800, 50 becomes 200 and 300 stays. Zero and negatives, including -1
        /// for OFF, pass unchanged.
        /// </summary>
        private int MinDistanceCheck(int inputValue)
        {
            if (m_cmdRes != null && inputValue > 0 && inputValue < (m_cmdRes.Value / 4))
            {
                inputValue = m_cmdRes.Value / 4;
            }
            return inputValue;
        }

        public override string FormatString
        {
            get { return m_formatString; }
            set
            {
                if (m_hwPlatform == cliMNOptionReg._hwPlatforms.XCLMint)
                {
                    m_formatString = value;
                    // The lambda reads m_formatString on every call, so later format changes apply
                    // without rebuilding it; -1 is shown as OFF.
                    m_appValueFormatter = new OffDisplayParams.OffValueFormatter<int>(v =>
                    {
                        if (v.CompareTo(Convert.ChangeType(-1, typeof(int))) == 0)
                        {
                            return "OFF";
                        }
                        else
                        {
                            return String.Format(m_formatString ?? "{0}", v);
                        }
                    });
                    // Redraws so the new formatter takes effect at once.
                    DisplayValueUpdate();
                }
                else
                {
                    base.FormatString = value;
                }
            }
        }

        /// <summary>
        /// On XCLMint, OFF in any letter case becomes -1. The text must then parse as an int, or
        /// the method returns false with valueT 0. In the Application view the number is converted
        /// to parameter units. Other platforms use the base parsing.
        /// </summary>
        protected override bool GetAsT(string value, [NotNullWhen(true)] out int valueT)
        {
            if (m_hwPlatform == cliMNOptionReg._hwPlatforms.XCLMint)
            {
                valueT = 0;

                // if the input string is OFF, sub in the apropriate default value
                if (value.Equals("OFF", StringComparison.InvariantCultureIgnoreCase))
                {
                    string offValue = (m_hwPlatform == cliMNOptionReg._hwPlatforms.XCLMint) ?
                        "-1" : OffDisplayParams.GetDefaultOffValue(((IParameterBase)m_parameter).ParameterKey);
                    if (offValue == null)
                    {
                        return false;
                    }
                    else
                    {
                        value = offValue;
                    }
                }

                TypeConverter C = TypeDescriptor.GetConverter(typeof(int));
                if (C?.IsValid(value) != true)
                {
                    return false;
                }

                int Tvalue = (int)C.ConvertFromString(value);

                if (ParamViewMode.Equals(ParamViewModeEnum.Application))
                {
                    Tvalue = m_unitConverter.ToParamUnits(Tvalue);
                }

                valueT = Tvalue;
                return true;
            }

            return base.GetAsT(value, out valueT);
        }
    }
}
