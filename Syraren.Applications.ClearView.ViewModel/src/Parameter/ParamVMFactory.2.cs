/*
 * Builds the view model that presents one node parameter, choosing its class from the parameter's
 * runtime interface and, for some keys, from the key itself. The key-based TryCreate and
 * TryCreateShadow overloads first look the parameter up on the node, then pass it to Create or
 * CreateShadow. Those two fill in a default format string and long name, then dispatch on the
 * value type. For double, int and uint, the unit path looks up a linked parameter through
 * RequiredParamKeyProvider, then asks the injected factories for a unit converter and a unit
 * display. ushort and string values get no units. A Try call reports success when the result is
 * anything other than a ParamEmptyVM.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Units;
using CLIWrapper = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// All fields are readonly and set at construction, so the factory keeps nothing between calls
    /// and the shared Instance can serve repeated Create calls.
    /// </summary>
    public class ParamVMFactory : IParamVMFactory
    {
        #region From Interface

        /// <summary>
        /// The name is resolved here from nameOverride or from the name source in the requested
        /// nameFormat before delegating. Without this, Create would fall back to the Long format
        /// and a Short request would be lost.
        /// </summary>
        public (bool Success, IParameterVM Parameter) TryCreate(
            INode node,
            CLIWrapper.ParameterKeys key,
            ParamNameFormatEnum nameFormat = ParamNameFormatEnum.Long,
            string formatString = null,
            string nameOverride = null,
            string unitOverrideCnts = null,
            string unitOverrideRPM = null)
        {
            // A null node and a key the node does not have both give (false, empty model). The
            // empty model still carries the resolved name.
            if (node == null || !node.TryGetParamBase(key, out var parameterBase))
                return (false, new ParamEmptyVM((nameOverride ?? m_nameSource.GetName(key, nameFormat))));

            return TryCreate(node, parameterBase, nameOverride ?? m_nameSource.GetName(key, nameFormat), formatString, unitOverrideCnts, unitOverrideRPM);
        }

        /// <summary>
        /// Create is not wrapped in a try block. A RequiredParamNotAvailableException from the unit
        /// path, or an invalid cast for a special key, propagates out of this method rather than
        /// turning into a false result.
        /// </summary>
        public (bool Success, IParameterVM Parameter) TryCreate(
            INode node,
            IParameterBase parameterBase,
            string parameterName = null,
            string formatString = null,
            string unitOverrideCnts = null,
            string unitOverrideRPM = null)
        {
            var parameter = Create(node, parameterBase, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);

            // Success is decided only by the type of the result. It is false only when Create
            // reached its default branch.
            return (!(parameter is ParamEmptyVM), parameter);
        }

        /// <summary>
        /// Arguments left null are filled in before dispatch. A format string of "" is kept as it
        /// is, because the check tests for null only.
        /// </summary>
        public IParameterVM Create(
            INode node,
            IParameterBase parameterBase,
            string parameterName = null,
            string formatString = null,
            string unitOverrideCnts = null,
            string unitOverrideRPM = null)
        {
            if (formatString == null)
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);

            if (parameterName == null)
                parameterName = m_nameSource.GetName(parameterBase.ParameterKey, ParamNameFormatEnum.Long);

            IParameterVM result;

            // The case order matters. IBitFieldParam is tested first, so an object that also
            // implements one of the IParameter<T> interfaces still gets a BitFieldParamVM.
            switch (parameterBase)
            {
                // Bit fields ignore the node, the format string and both unit overrides.
                case IBitFieldParam bitField:
                    result = new BitFieldParamVM(bitField, parameterName);
                    break;
                // Only the double, int and uint branches pass the node and the unit overrides on.
                // These are the only types that can need a linked parameter or unit conversion.
                case IParameter<double> doubleParam:
                    result = CreateWithUnits(doubleParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
                    break;
                case IParameter<int> intParam:
                    result = CreateWithUnits(intParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
                    break;
                case IParameter<uint> uintParam:
                    result = CreateWithUnits(uintParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
                    break;
                // For ushort and string values the unit override arguments are dropped.
                case IParameter<ushort> ushortParam:
                    result = CreateUnitless(ushortParam, parameterName, formatString);
                    break;
                case IParameter<string> stringParam:
                    result = CreateUnitless(stringParam, parameterName, formatString);
                    break;
                // Any other value type ends here. This branch is the only source of a ParamEmptyVM
                // from Create, and it is what makes TryCreate report false.
                default:
                    result = new ParamEmptyVM(parameterName);
                    m_logger.LogWarning($"Could not find parameter '{parameterBase.ParameterKey}'. Returning empty parameter.");
                    break;
            }

            return result;
        }

        /// <summary>
        /// This mirrors the key-based TryCreate but takes no unit overrides. ParamEmptyVM is
        /// returned here as an IParamShadowVM, so it serves as the empty result for both families.
        /// </summary>
        public (bool Success, IParamShadowVM Parameter) TryCreateShadow(
            INode node,
            CLIWrapper.ParameterKeys key,
            ParamNameFormatEnum nameFormat = ParamNameFormatEnum.Long,
            string formatString = null,
            string nameOverride = null)
        {
            if (node == null || !node.TryGetParamBase(key, out IParameterBase parameterBase))
                return (false, new ParamEmptyVM((nameOverride ?? m_nameSource.GetName(key, nameFormat))));

            return TryCreateShadow(node, parameterBase, nameOverride ?? m_nameSource.GetName(key, nameFormat), formatString);
        }

        public (bool Success, IParamShadowVM Parameter) TryCreateShadow(
            INode node,
            IParameterBase parameterBase,
            string parameterName = null,
            string formatString = null)
        {
            var parameter = CreateShadow(node, parameterBase, parameterName, formatString);

            return (!(parameter is ParamEmptyVM), parameter);
        }

        /// <summary>
        /// This mirrors Create with one difference: a bit field throws instead of producing a
        /// model. As a result, TryCreateShadow on a bit field throws rather than returning false.
        /// </summary>
        public IParamShadowVM CreateShadow(
            INode node,
            IParameterBase parameterBase,
            string parameterName = null,
            string formatString = null)
        {
            if (formatString == null)
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);

            if (parameterName == null)
                parameterName = m_nameSource.GetName(parameterBase.ParameterKey, ParamNameFormatEnum.Long);

            IParamShadowVM result;

            switch (parameterBase)
            {
                case IBitFieldParam _:
                    throw new NotSupportedException("Bit field parameters have no shadow view model.");
                case IParameter<double> doubleParam:
                    result = CreateWithUnitsShadow(doubleParam, node, parameterName, formatString);
                    break;
                case IParameter<int> intParam:
                    result = CreateWithUnitsShadow(intParam, node, parameterName, formatString);
                    break;
                case IParameter<uint> uintParam:
                    result = CreateWithUnitsShadow(uintParam, node, parameterName, formatString);
                    break;
                case IParameter<ushort> ushortParam:
                    result = CreateUnitlessShadow(ushortParam, parameterName, formatString);
                    break;
                case IParameter<string> stringParam:
                    result = CreateUnitlessShadow(stringParam, parameterName, formatString);
                    break;
                default:
                    result = new ParamEmptyVM(parameterName);
                    m_logger.LogWarning($"Could not find parameter '{parameterBase.ParameterKey}'. Returning empty parameter.");
                    break;
            }

            return result;
        }
        #endregion

        #region Create Unitless Parameters

        /// <summary>
        /// The parameter is shown with no unit label and a pass-through converter.
        /// </summary>
        public IParameterVM CreateUnitless<T>(IParameter<T> parameter, string parameterName, string formatString)
            where T : IConvertible, IComparable
        {
            IUnitDisplay unitDisplay = UnitDisplayNone.Instance;
            IUnitConverter<T> unitConverter = UnitConverterNoOp<T>.Instance;
            // The monitor-variable keys assume the object behind the parameter is a
            // ParamApplication<ushort>; any other type throws InvalidCastException. The casts go
            // through object because a generic T cannot be cast directly to a closed type.
            switch (parameter.ParameterKey)
            {
                case CLIWrapper.ParameterKeys.cliMonitorVariable1:
                case CLIWrapper.ParameterKeys.cliMonitorVariable2:
                    var convertedParam = (ParamApplication<ushort>)(object)parameter;
                    var convertedConverter = (IUnitConverter<ushort>)(object)unitConverter;
                    return new MonVarParamVM(convertedParam, parameterName, unitDisplay, convertedConverter, formatString);
                default:
                    return new ParameterVM<T>(parameter, parameterName, unitDisplay, unitConverter, formatString);
            }
        }
        #endregion

        #region Create Unit Parameters

        /// <summary>
        /// The linked-parameter lookup tries the parameter's own key first and the unit type
        /// second; the || skips the second lookup when the first one matches. For example,
        /// cliTrackingErrLimit matches cliPositionScaler by key, while a parameter with unit
        /// UNIT_POS_RPM and no key entry gets cliEncoderDensity. A node is needed whenever a link
        /// exists or the key is cliNumMotorPoles or cliTrackingErrLimit.
        /// </summary>
        public IParameterVM CreateWithUnits<T>(
            IParameter<T> parameter,
            INode node,
            string parameterName,
            string formatString,
            string unitOverrideCnts,
            string unitOverrideRPM)
            where T : IConvertible, IComparable
        {
            CLIWrapper.cliUnitTypes unitType = parameter.CliUnitTypes;
            IParameterBase linkedParam = null;

            // Check for Required Parameter (Inner Types)
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.ParameterKey, out var requiredParamKey) ||
                RequiredParamKeyProvider.LookupRequiredParam(unitType, out requiredParamKey))
            {
                // If the node lacks the linked parameter, creation stops with an exception. When
                // neither table matches, linkedParam stays null and is passed on as null.
                if (!node.TryGetParamBase(requiredParamKey, out linkedParam))
                    throw new RequiredParamNotAvailableException($"Parameter '{requiredParamKey}' required by parameter '{parameter.ParameterKey}' is not available");
            }

            // The converter receives the linked parameter, so conversions that depend on a scaler
            // or density read it from there.
            IUnitConverter<T> unitConverter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.CliUnitTypes, linkedParam, m_unitDisplayStyle);

            // The choice between a fixed and a style-driven display compares against the no-op
            // singleton by reference. A different converter object that happens to do no
            // conversion still takes the style-driven path.
            IUnitDisplay unitDisplay;
            // if no conversion, fix the conversion strings to the unit passed in
            if (unitConverter == UnitConverterNoOp<T>.Instance)
                unitDisplay = m_unitDisplayFactory.CreateUnitDisplayFixed(parameter.CliUnitTypes, unitOverrideCnts, unitOverrideRPM);
            else
                unitDisplay = m_unitDisplayFactory.CreateUnitDisplay(parameter.CliUnitTypes, m_unitDisplayStyle, unitOverrideCnts, unitOverrideRPM);

            // Each special key hard-codes the value type it expects, for example int for the
            // tracking error limit and double for the sample rate. If the parameter's T differs,
            // the cast throws. Every key not listed falls through to the generic ParameterVM<T>.
            switch (parameter.ParameterKey)
            {
                case CLIWrapper.ParameterKeys.cliNumMotorPoles:
                    return new ParamPolesVM<T>(node, parameter, parameterName, unitDisplay, unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliMoveIndexPositionCounter:
                    return new IndexCountVM((IParameter<int>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<int>)(object)unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliTrackingErrLimit:
                    // The linked parameter is passed with "as", so it arrives as null if it is not
                    // an IParameter<int>. This view model also receives the node's hardware
                    // platform.
                    return new TrkErrLimParamVM((IParameter<int>)(object)parameter, parameterName, linkedParam as IParameter<int>, unitDisplay, (IUnitConverter<int>)(object)unitConverter, node.HardwarePlatform, formatString);
                case CLIWrapper.ParameterKeys.cliPoweredOnTime:
                    return new PoweredOnTimeVM((IParameter<double>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<double>)(object)unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliMonitorAmplitude:
                case CLIWrapper.ParameterKeys.cliSineCommandAmplitude:
                    // Both amplitude keys share one view model. They need a
                    // ParamApplication<double> and get the position scaler from the key table as
                    // their linked parameter.
                    return new MonAmplParamVM((ParamApplication<double>)(object)parameter, parameterName, linkedParam as IParameter<int>, unitDisplay, (IUnitConverter<double>)(object)unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliSampleRate:
                    return new SampleRateVM((IParameter<double>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<double>)(object)unitConverter, formatString);
                default:
                    return new ParameterVM<T>(parameter, parameterName, unitDisplay, unitConverter, formatString);
            }
        }
        #endregion

        #region Create Shadow Parameters

        /// <summary>
        /// This is the shadow counterpart of CreateUnitless. It has the same monitor-variable
        /// special case and the same cast requirement on ParamApplication&lt;ushort&gt;.
        /// </summary>
        public IParamShadowVM CreateUnitlessShadow<T>(IParameter<T> parameter, string parameterName, string formatString)
            where T : IConvertible, IComparable
        {
            IUnitDisplay unitDisplay = UnitDisplayNone.Instance;
            IUnitConverter<T> unitConverter = UnitConverterNoOp<T>.Instance;
            switch (parameter.ParameterKey)
            {
                case CLIWrapper.ParameterKeys.cliMonitorVariable1:
                case CLIWrapper.ParameterKeys.cliMonitorVariable2:
                    var convertedParam = (ParamApplication<ushort>)(object)parameter;
                    var convertedConverter = (IUnitConverter<ushort>)(object)unitConverter;
                    return new MonVarParamShadowVM(convertedParam, parameterName, unitDisplay, convertedConverter, formatString);

                default:
                    return new ParamShadowVM<T>(parameter, parameterName, unitDisplay, unitConverter, formatString);
            }
        }

        /// <summary>
        /// The lookup and throw rules match CreateWithUnits. There are no unit overrides, so both
        /// override strings are passed to the display factory as null.
        /// </summary>
        public IParamShadowVM CreateWithUnitsShadow<T>(IParameter<T> parameter, INode node, string parameterName, string formatString)
            where T : IConvertible, IComparable
        {
            CLIWrapper.cliUnitTypes unitType = parameter.CliUnitTypes;
            IParameterBase linkedParam = null;

            // Check for Required Parameter (Inner Types)
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.ParameterKey, out var requiredParamKey) ||
                RequiredParamKeyProvider.LookupRequiredParam(unitType, out requiredParamKey))
            {
                if (!node.TryGetParamBase(requiredParamKey, out linkedParam))
                    throw new RequiredParamNotAvailableException($"Parameter '{requiredParamKey}' required by parameter '{parameter.ParameterKey}' is not available");
            }

            IUnitConverter<T> unitConverter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.CliUnitTypes, linkedParam, m_unitDisplayStyle);

            IUnitDisplay unitDisplay;
            // if no conversion, fix the conversion strings to the unit passed in
            if (unitConverter == UnitConverterNoOp<T>.Instance)
                unitDisplay = m_unitDisplayFactory.CreateUnitDisplayFixed(parameter.CliUnitTypes, null, null);
            else
                unitDisplay = m_unitDisplayFactory.CreateUnitDisplay(parameter.CliUnitTypes, m_unitDisplayStyle, null, null);

            // cliSampleRate has no shadow case here, so in this path it gets the generic
            // ParamShadowVM<T>.
            switch (parameter.ParameterKey)
            {
                case CLIWrapper.ParameterKeys.cliNumMotorPoles:
                    return new ParamPolesShadowVM<T>(node, parameter, parameterName, unitDisplay, unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliMoveIndexPositionCounter:
                    return new IndexCountShadowVM((IParameter<int>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<int>)(object)unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliTrackingErrLimit:
                    return new TrkErrLimParamShadowVM((IParameter<int>)(object)parameter, parameterName, linkedParam as IParameter<int>, unitDisplay, (IUnitConverter<int>)(object)unitConverter, node.HardwarePlatform, formatString);
                case CLIWrapper.ParameterKeys.cliPoweredOnTime:
                    return new PoweredOnTimeShadowVM<T>((IParameter<double>)(object)parameter, parameterName, unitDisplay, (IUnitConverter<double>)(object)unitConverter, formatString);
                case CLIWrapper.ParameterKeys.cliMonitorAmplitude:
                case CLIWrapper.ParameterKeys.cliSineCommandAmplitude:
                    return new MonAmplParamShadowVM((ParamApplication<double>)(object)parameter, parameterName, linkedParam as IParameter<int>, unitDisplay, (IUnitConverter<double>)(object)unitConverter, formatString);
                default:
                    return new ParamShadowVM<T>(parameter, parameterName, unitDisplay, unitConverter, formatString);
            }
        }
        #endregion

        #region Singleton / Constructors / Privates

        /// <summary>
        /// This constructor supplies the default name source, display style and factories. It is
        /// reached only through Instance.
        /// </summary>
        private ParamVMFactory() : this(
            new DefaultParamNames(),
            ViewModel.Units.UnitDisplayStyleDefault.Instance,
            new UnitConverterFactoryDefault(),
            new UnitDisplayFactoryDefault())
        { }

        /// <summary>
        /// The instance is created once, when the class is initialized, and shared by all callers.
        /// </summary>
        public static ParamVMFactory Instance { get; } = new ParamVMFactory();
        #endregion

        /// <summary>
        /// Collaborators are stored without null checks. A null one fails only when a creation path
        /// first uses it.
        /// </summary>
        internal ParamVMFactory(
            IParamNameSource paramNameSource,
            IUnitDisplayStyle unitDisplayStyle,
            IUnitConverterFactory unitConverterFactory,
            IUnitDisplayFactory unitDisplayFactory)
        {
            m_unitDisplayStyle = unitDisplayStyle;
            m_unitConverterFactory = unitConverterFactory;
            m_unitDisplayFactory = unitDisplayFactory;
            m_nameSource = paramNameSource;
        }

        /// <summary>
        /// The logger is always taken from the shared logger factory, even when the internal
        /// constructor injects the other collaborators.
        /// </summary>
        private readonly ILogger<ParamVMFactory> m_logger = LoggerFactorySingleton.Instance.CreateLogger<ParamVMFactory>();
        private readonly IParamNameSource m_nameSource;
        private readonly IUnitDisplayStyle m_unitDisplayStyle;
        private readonly IUnitDisplayFactory m_unitDisplayFactory;
        private readonly IUnitConverterFactory m_unitConverterFactory;
    }
}
