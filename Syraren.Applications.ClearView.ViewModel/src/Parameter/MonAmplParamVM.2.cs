/*
 * Parameter view model for a double-valued application parameter whose units and unit converter
 * are rebuilt whenever the parameter's units or the display's units change. Units_Changed builds a
 * unit display from the parameter's unit types, takes application or drive units according to
 * ParamViewMode, and then creates a converter. The extra int parameter is passed to the converter
 * only when RequiredParamKeyProvider reports that the unit type needs one. Edits are parsed to
 * double and sent to the parameter, and validation formats the result in application units when in
 * Application mode.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Numerics;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class MonAmplParamVM : ParameterVM<double>
    {
        private readonly ParamApplication<double> m_appParam;
        private readonly IParameter<int> m_requiredParam;

        /// <inheritdoc/>
        public MonAmplParamVM(ParamApplication<double> parameter, string parameterName,
            IParameter<int> requiredParam, IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter,
            string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            // The factories and style have to be set before the Units_Changed call below, which
            // uses them to build the display and converter.
            this.m_displayFactory = new UnitDisplayFactoryDefault();
            this.m_displayStyle = UnitDisplayStyleDefault.Instance;
            this.m_converterFactory = new UnitConverterFactoryDefault();
            this.m_appParam = parameter;
            this.m_requiredParam = requiredParam;

            // Attach callback methods.
            this.m_appParam.UnitsChanged.AddHandler(this.Units_Changed);
            this.UnitDisplay.UnitsChanged.AddHandler(this.Units_Changed);
            // Called once directly, so Units and UnitConverter are set before any units event
            // arrives.
            this.Units_Changed(this, EventArgs.Empty);
        }

        private readonly IUnitDisplayFactory m_displayFactory;
        private readonly IUnitDisplayStyle m_displayStyle;
        private readonly IUnitConverterFactory m_converterFactory;

        private void Units_Changed(object sender, EventArgs args)
        {
            // Forwards to the string overload; the text produced from args is not read there.
            Units_Changed(this, args.ToString());
        }

        private void Units_Changed(object sender, string args)
        {
            // Update the units first by calling the base class:
            IUnitDisplay factoryDisplay =
                this.m_displayFactory.CreateUnitDisplay(this.m_parameter.CliUnitTypes, this.m_displayStyle);

            if (this.ParamViewMode == ParamViewModeEnum.Application)
            {
                this.Units = factoryDisplay.Units;
            }
            else
            {
                this.Units = factoryDisplay.DriveUnits;
            }

            // requiredParam stays null unless the lookup succeeds; only the result flag is used,
            // not the key it returns.
            IParameter<int> requiredParam = null;
            if (RequiredParamKeyProvider.LookupRequiredParam(this.m_parameter.CliUnitTypes,
                out sFndCLIWrapper.ParameterKeys requiredParamKey)) requiredParam = this.m_requiredParam;

            // Update the unit converter for this VM based off the new units:
            this.UnitConverter =
                this.m_converterFactory.CreateUnitConverter<double>(this.m_parameter.CliUnitTypes, requiredParam, this.m_displayStyle);
        }

        /// <inheritdoc/>
        protected override void UnitsUpdate()
        {
            // The base class's unit refresh reruns the same rebuild as the units events.
            this.Units_Changed(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void ValueSetRequest(string value)
        {
            // Convert the inputted value to its parameter type.
            if (this.GetAsT(value, out double vValue))
            {
                // The value is only sent when GetAsT could parse the text; otherwise the branch
                // below redraws the current value.
                this.m_parameter.ValueSetRequest(vValue);
            }
            else
            {
                // The value passed as a string was not valid; revert to the existing, valid value; 
                // needed to trigger the event so that the ValueBox respects the actual value.
                this.DisplayValueUpdate();
            }
        }

        /// <inheritdoc/>
        public override string ValueValidate(string value)
        {
            // Text that parses is validated by the parameter in its own units, converted with
            // ToAppUnits in Application mode, then formatted. Text that does not parse returns the
            // current Value unchanged.
            if (this.GetAsT(value, out double vInValue))
            {
                double vValValue = this.m_parameter.ValueValidate(vInValue);

                if (this.ParamViewMode.Equals(ParamViewModeEnum.Application))
                    vValValue = this.UnitConverter.ToAppUnits(vValValue);
                value = this.m_appValueFormatter(vValValue);
                return value;
            }
            return this.Value;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns on a repeated call, so the handlers are removed only once.
            if (base.IsDisposed) return;
            base.Dispose(disposing);
            if (disposing)
            {
                // Clean up events.
                this.m_appParam.UnitsChanged.RemoveHandler(this.Units_Changed);
                this.UnitDisplay.UnitsChanged.RemoveHandler(this.Units_Changed);
            }
        }
    }
}
