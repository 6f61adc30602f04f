/*
 * Builds view models for EtherCAT parameters and picks a value converter from the parameter's
 * generic value type. Create and CreateShadow first fill in a default format string, then switch
 * on that type. Double, int and uint parameters get a unit converter, which may need another
 * parameter read from the node. Ushort and string parameters share the no-op converter. Any other
 * type gets an empty placeholder. Create returns plain view models, and CreateShadow returns ones
 * that hold edits until they are committed. The shared Instance uses the default display style and
 * converter factory, and the internal constructor lets callers inject others.
 */
using System;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class EcParamVmFactory
    {
        /// <summary>
        /// Shared instance built through the private constructor with the default display style and
        /// a new default converter factory.
        /// </summary>
        internal static EcParamVmFactory Instance { get; } = new EcParamVmFactory();

        private readonly ILogger<EcParamVmFactory> m_logger
            = LoggerFactorySingleton.Instance.CreateLogger<EcParamVmFactory>();

        private readonly IUnitDisplayStyle m_unitDisplayStyle;
        private readonly IUnitConverterFactory m_unitConverterFactory;

        private EcParamVmFactory()
            : this(UnitDisplayStyleDefault.Instance,
                  new UnitConverterFactoryDefault())
        { }

        /// <summary>
        /// Stores the injected style and converter factory for every converter this factory builds;
        /// neither is checked for null.
        /// </summary>
        internal EcParamVmFactory(IUnitDisplayStyle unitDisplayStyle, IUnitConverterFactory unitConverterFactory)
        {
            m_unitDisplayStyle = unitDisplayStyle;
            m_unitConverterFactory = unitConverterFactory;
        }

        public IEcParameterVM Create(INode node,
            IEcParameterBase parameterBase,
            string? nameOverride = null, string? formatString = null, string? unitOverride = null)
        {
            // A format string from the caller is kept; only a null one is replaced by the default
            // for this parameter.
            formatString ??= ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            // Try to find method to create parameter based on the type
            switch (parameterBase)
            {
                // Cases are tried top to bottom, so the first listed generic interface the
                // parameter implements decides the path.
                case IEcParameter<double> doubleParam:
                    return CreateWithUnits(doubleParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<int> intParam:
                    return CreateWithUnits(intParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<uint> uintParam:
                    return CreateWithUnits(uintParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<ushort> ushortParam:
                    return CreateUnitless(ushortParam, nameOverride, formatString, unitOverride);
                case IEcParameter<string> stringParam:
                    return CreateUnitless(stringParam, nameOverride, formatString, unitOverride);
                // Unsupported value types do not throw. The caller gets a placeholder labelled
                // with the name override, or N/A, and a warning naming the index and subindex is
                // logged.
                default:
                    var param = new EcParamEmptyVM(nameOverride);
                    m_logger.LogWarning($"Could not find parameter '{parameterBase.Index} {parameterBase.SubIndex}'. Returning empty parameter.");
                    return param;
            }
        }

        public IEcParameterVM CreateWithUnits<T>(IEcParameter<T> parameter, INode node,
            string? nameOverride = null, string? formatString = null, string? unitOverride = null)
            where T : IConvertible, IComparable
        {
            // LookupRequiredParam reports whether this unit type needs another node parameter to
            // convert. If it does and the node cannot supply it, the method throws, and Create
            // does not catch this, so Create's caller sees it. When nothing is required, paramBase
            // stays null and is passed to the converter factory as null.
            sFndCLIWrapper.ParameterKeys desiredParamkey;
            IParameterBase paramBase = null;
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.UnitType, out desiredParamkey)
                && !node.TryGetParamBase(desiredParamkey, out paramBase))
            {
                throw new RequiredParamNotAvailableException(
                    $"Parameter '{desiredParamkey}' required by parameter '{parameter.Index} {parameter.SubIndex}' is not available");
            }
            // The converter receives this factory's display style, so an injected style reaches
            // every unit-aware view model built here.
            var converter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.UnitType, paramBase, m_unitDisplayStyle);
            return new EcParameterVM<T>(parameter, converter, nameOverride, formatString, unitOverride);
        }

        public IEcParameterVM CreateUnitless<T>(IEcParameter<T> parameter,
            string? nameOverride = null, string? formatString = null, string? unitOverride = null)
            where T : IConvertible, IComparable
        {
            // All unitless view models share one no-op instance, and EcParameterVM checks for that
            // exact instance to choose a fixed unit display.
            var converter = UnitConverterNoOp<T>.Instance;
            return new EcParameterVM<T>(parameter, converter, nameOverride, formatString, unitOverride);
        }

        /// <summary>
        /// Follows Create step for step but builds view models that keep a local copy of the value
        /// until committed. The placeholder for unsupported types also satisfies the shadow
        /// interface.
        /// </summary>
        public IEcParamShadowVM CreateShadow(INode node, IEcParameterBase parameterBase,
            string? nameOverride = null, string? formatString = null, string? unitOverride = null)
        {
            formatString ??= ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            // Try to find method to create parameter based on the type
            switch (parameterBase)
            {
                case IEcParameter<double> doubleParam:
                    return CreateWithUnitsShadow(doubleParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<int> intParam:
                    return CreateWithUnitsShadow(intParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<uint> uintParam:
                    return CreateWithUnitsShadow(uintParam, node, nameOverride, formatString, unitOverride);
                case IEcParameter<ushort> ushortParam:
                    return CreateUnitlessShadow(ushortParam, nameOverride, formatString, unitOverride);
                case IEcParameter<string> stringParam:
                    return CreateUnitlessShadow(stringParam, nameOverride, formatString, unitOverride);
                default:
                    var param = new EcParamEmptyVM(nameOverride);
                    m_logger.LogWarning($"Could not find parameter '{parameterBase.Index} {parameterBase.SubIndex}'. Returning empty parameter.");
                    return param;
            }
        }

        /// <summary>
        /// Same required-parameter check and converter choice as CreateWithUnits, so the same
        /// exception can escape here.
        /// </summary>
        public IEcParamShadowVM CreateWithUnitsShadow<T>(IEcParameter<T> parameter, INode node,
    string? nameOverride = null, string? formatString = null, string? unitOverride = null)
    where T : IConvertible, IComparable
        {
            sFndCLIWrapper.ParameterKeys desiredParamkey;
            IParameterBase? paramBase = null;
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.UnitType, out desiredParamkey)
                && !node.TryGetParamBase(desiredParamkey, out paramBase))
            {
                throw new RequiredParamNotAvailableException(
                    $"Parameter '{desiredParamkey}' required by parameter '{parameter.Index} {parameter.SubIndex}' is not available");
            }
            var converter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.UnitType, paramBase, m_unitDisplayStyle);
            return new EcParamShadowVM<T>(parameter, converter, nameOverride, formatString, unitOverride);
        }

        public IEcParamShadowVM CreateUnitlessShadow<T>(IEcParameter<T> parameter,
            string? nameOverride = null, string? formatString = null, string? unitOverride = null)
            where T : IConvertible, IComparable
        {
            var converter = UnitConverterNoOp<T>.Instance;
            return new EcParamShadowVM<T>(parameter, converter, nameOverride, formatString, unitOverride);
        }
    }
}
