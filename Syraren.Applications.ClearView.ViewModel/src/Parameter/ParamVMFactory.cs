/*
 * Turns a controller's parameter objects into view models for the settings screens. It handles two
 * families: regular node parameters keyed by sFndCLIWrapper.ParameterKeys, and fieldbus parameters
 * addressed by index and subindex, each with a live and a shadow form. The key-based TryCreate
 * methods look the parameter up on the node. The Create methods then fill in a default format
 * string and name, and branch on the parameter's value type to a unitless or a unit-aware builder.
 * Unit-aware builders fetch any companion parameter the converter needs, build a converter and a
 * display from the injected factories, and pick a specialized view model by key. Anything
 * unmatched becomes a ParamEmptyVM with a logged warning.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Parameter.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// After construction the factory holds only readonly collaborators, so every call works from
    /// the same state and the shared Instance can be reused across calls.
    /// </summary>
    public class ParamVMFactory : IParamVMFactory
    {
        /// <summary>
        /// Supplies display names whenever a caller gives none; both the key-based methods and
        /// Create consult it.
        /// </summary>
        private readonly IParamNameSource m_nameSource;

        /// <summary>
        /// The same style object is passed to the converter factory and to the display factory, so
        /// converted values and their unit labels follow one setting.
        /// </summary>
        private readonly IUnitDisplayStyle m_unitDisplayStyle;
        private readonly IUnitDisplayFactory m_unitDisplayFactory;
        private readonly IUnitConverterFactory m_unitConverterFactory;

        /// <summary>
        /// Used only by the static Instance below. It wires in the default name source, display
        /// style, converter factory and display factory.
        /// </summary>
        private ParamVMFactory()
            : this(new DefaultParamNames(), UnitDisplayStyleDefault.Instance, new UnitConverterFactoryDefault(), new UnitDisplayFactoryDefault())
        { }

        /// <summary>
        /// Lets code in the same assembly supply its own collaborators; the arguments are stored as
        /// given, with no null checks.
        /// </summary>
        internal ParamVMFactory(
            IParamNameSource paramNameSource, 
            IUnitDisplayStyle unitDisplayStyle, 
            IUnitConverterFactory unitConverterFactory,
            IUnitDisplayFactory unitDisplayFactory)
        {
            m_unitDisplayStyle      = unitDisplayStyle;
            m_unitConverterFactory  = unitConverterFactory;
            m_unitDisplayFactory    = unitDisplayFactory;

            m_nameSource            = paramNameSource;
        }
        /// <summary>
        /// Resolves key to a parameter on node, and always hands back a view model the caller can
        /// show. Example: a missing key with nameOverride null yields (false, a ParamEmptyVM named
        /// by m_nameSource in nameFormat).
        /// </summary>
        public (bool success, IParameterVM vm) TryCreate(
            INode node, 
            sFndCLIWrapper.ParameterKeys key,
            ParamNameFormat nameFormat = ParamNameFormat.DisplayLong,
            string formatString = null,
            string nameOverride = null,
            string unitOverrideCnts = null, 
            string unitOverrideRPM = null) 
        {
            INodeParameterBase parameterBase = null;
            // The null-conditional call followed by ?? false treats a null node exactly like a
            // node that lacks the parameter.
            bool hasParam = node?.TryGetParamBase(key, out parameterBase) ?? false;

            if (!hasParam)
            {
                string name = nameOverride ?? m_nameSource.GetName(key, nameFormat);
                return (false, new ParamEmptyVM(name));
            }

            // The name is resolved here with nameFormat, so Create receives a non-null name and
            // never falls back to its own DisplayLong default.
            return TryCreate(node, parameterBase, nameOverride ?? m_nameSource.GetName(key, nameFormat), formatString, unitOverrideCnts, unitOverrideRPM);
        }

        /// <summary>
        /// Success means only that Create did not fall back to ParamEmptyVM. Exceptions from
        /// Create, such as a missing required parameter, propagate to the caller.
        /// </summary>
        public (bool success, IParameterVM vm) TryCreate(
            INode node, 
            INodeParameterBase parameterBase,
            string parameterName = null,
            string formatString = null,
            string unitOverrideCnts = null, 
            string unitOverrideRPM = null) 
        {
            var vm = Create(node, parameterBase, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
            return (!(vm is ParamEmptyVM), vm);
        }

        /// <summary>
        /// parameterBase must not be null: a null fails every type test, reaches the fallback and
        /// reads its ParamKey. Bit-field parameters are tested before the value types. double, int
        /// and uint go through unit conversion, while ushort and string are shown without units.
        /// </summary>
        public IParameterVM Create(
            INode node, 
            INodeParameterBase parameterBase,
            string parameterName = null,
            string formatString = null,
            string unitOverrideCnts = null, 
            string unitOverrideRPM = null,
            ParamNameFormat nameFormat = ParamNameFormat.DisplayLong)
        {
            if (formatString == null)
            {
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            }

            if (parameterName == null)
            {
                parameterName = m_nameSource.GetName(parameterBase.ParamKey, nameFormat);
            }

            IParameterVM vm;

            if (parameterBase is INodeBitFieldParam bitFieldParam)
            {
                // The network MAC address gets its own editor; every other bit field uses the
                // generic bit-field view model.
                if(bitFieldParam.ParamKey == sFndCLIWrapper.ParameterKeys.MAC_ADDRESS_STR)
                {
                    vm = new MacAddressVM(bitFieldParam, parameterName);
                }
                else
                {
                    vm = new NodeBitFieldParamVM(bitFieldParam, parameterName);
                }
            }
            else if (parameterBase is INodeParameter<double> doubleParam)
            {
                // double, int and uint values carry controller units, so they go through
                // CreateWithUnits, which may also need the node to fetch a companion parameter.
                vm = CreateWithUnits(doubleParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
            }
            else if (parameterBase is INodeParameter<int> intParam)
            {
                vm = CreateWithUnits(intParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
            }
            else if (parameterBase is INodeParameter<uint> uintParam)
            {
                vm = CreateWithUnits(uintParam, node, parameterName, formatString, unitOverrideCnts, unitOverrideRPM);
            }
            else if (parameterBase is INodeParameter<ushort> ushortParam)
            {
                // ushort and string values never get unit conversion, and the unit overrides are
                // not passed on.
                vm = CreateUnitless(ushortParam, parameterName, formatString);
            }
            else if (parameterBase is INodeParameter<string> stringParam)
            {
                vm = CreateUnitless(stringParam, parameterName, formatString);
            }
            else
            {
                //Create an empty vm.
                vm = new ParamEmptyVM(parameterName);
                // Reached when the value type matches none of the branches above. The warning is
                // logged and the empty view model is still returned, so TryCreate reports false.
                TekLogger.LogWarn($"Could not find parameter '{parameterBase.ParamKey}'. Returning empty parameter.");
            }

            return vm;
        }

        /// <summary>
        /// Shadow counterpart of the key-based TryCreate, with the same lookup and naming rules. It
        /// takes no unit overrides, and canModifyAlways is handed on to CreateShadow.
        /// </summary>
        public (bool success, IParamShadowVM vm) TryCreateShadow(
            INode node,
            sFndCLIWrapper.ParameterKeys key,
            ParamNameFormat nameFormat = ParamNameFormat.DisplayLong,
            string formatString = null,
            string nameOverride = null,
            bool canModifyAlways = false)
        {
            INodeParameterBase parameterBase = null;
            bool hasParam = node?.TryGetParamBase(key, out parameterBase) ?? false;

            if (!hasParam)
            {
                string name = nameOverride ?? m_nameSource.GetName(key, nameFormat);
                return (false, new ParamEmptyVM(name));
            }

            return TryCreateShadow(node, parameterBase, nameOverride ?? m_nameSource.GetName(key, nameFormat), formatString, canModifyAlways);
        }

        public (bool success, IParamShadowVM vm) TryCreateShadow(
            INode node, 
            INodeParameterBase parameterBase, 
            string parameterName = null, 
            string formatString = null,
            bool canModifyAlways = false)
        {
            // As with TryCreate, exceptions are not caught here, including the
            // NotSupportedException that CreateShadow throws for bit fields.
            var vm = CreateShadow(node, parameterBase, parameterName, formatString, canModifyAlways);
            return (!(vm is ParamEmptyVM), vm);
        }

        /// <summary>
        /// Mirrors Create for shadow view models. It always names with DisplayLong, takes no unit
        /// overrides and rejects bit fields.
        /// </summary>
        public IParamShadowVM CreateShadow(
            INode node, 
            INodeParameterBase parameterBase, 
            string parameterName = null, 
            string formatString = null,
            bool canModifyAlways = false)
        {
            if (formatString == null)
            {
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            }

            if (parameterName == null)
            {
                parameterName = m_nameSource.GetName(parameterBase.ParamKey, ParamNameFormat.DisplayLong);
            }

            // Bit-field parameters, including the MAC address, have no shadow form here. They
            // throw instead of falling back to an empty view model.
            if (parameterBase is INodeBitFieldParam)
            {
                throw new NotSupportedException();
            }

            IParamShadowVM vm;

            if (parameterBase is INodeParameter<double> doubleParam)
            {
                vm = CreateWithUnitsShadow(doubleParam, node, parameterName, formatString, canModifyAlways);
            }
            else if (parameterBase is INodeParameter<int> intParam)
            {
                vm = CreateWithUnitsShadow(intParam, node, parameterName, formatString, canModifyAlways);
            }
            else if (parameterBase is INodeParameter<uint> uintParam)
            {
                vm = CreateWithUnitsShadow(uintParam, node, parameterName, formatString, canModifyAlways);
            }
            else if (parameterBase is INodeParameter<ushort> ushortParam)
            {
                vm = CreateUnitlessShadow(ushortParam, parameterName, formatString, canModifyAlways);
            }
            else if (parameterBase is INodeParameter<string> stringParam)
            {
                vm = CreateUnitlessShadow(stringParam, parameterName, formatString, canModifyAlways);
            }
            else
            {
                //Create an empty vm.
                vm = new ParamEmptyVM(parameterName);
                TekLogger.LogWarn($"Could not find parameter '{parameterBase.ParamKey}'. Returning empty parameter.");
            }

            return vm;
        }

        /// <summary>
        /// Builds a view model that shows the raw value: a display with no unit and the shared
        /// no-op converter.
        /// </summary>
        public IParameterVM CreateUnitless<T>(INodeParameter<T> parameter, string parameterName, string formatString)
            where T : IConvertible, IComparable
        {
            IUnitDisplay display = UnitDisplayNone.Instance;
            IUnitConverter<T> converter = UnitConverterNoOp<T>.Instance;

            if (parameter.ParamKey == sFndCLIWrapper.ParameterKeys.MonitorVariable || parameter.ParamKey == sFndCLIWrapper.ParameterKeys.MonitorVariable1)
            {
                // Monitor-variable keys get their own editor. The casts require a
                // ParamApplication<ushort> with T equal to ushort; any other type throws
                // InvalidCastException.
                return new MonVarParamVM((ParamApplication<ushort>)parameter, parameterName, display, (IUnitConverter<ushort>)converter, formatString);
            }
            else
            {
                return new NodeParameterVM<T>(parameter, parameterName, display, converter, formatString);
            }
        }

        /// <summary>
        /// The order of steps matters. The companion parameter is found first because the converter
        /// factory needs it. The converter is built next because its identity decides which display
        /// factory call is made. Only then is the key-specific view model picked.
        /// </summary>
        public IParameterVM CreateWithUnits<T>(INodeParameter<T> parameter, INode node, string parameterName, string formatString, string unitOverrideCnts, string unitOverrideRPM)
            where T : IConvertible, IComparable
        {
            sFndCLIWrapper.cliUnitTypes cliUnitId = parameter.CliUnitTypes;

            //see if we need to add a required param.
            INodeParameterBase required = null;
            // Keys on the skip list never get a companion parameter, even if their unit type would
            // call for one. Otherwise a match by key wins; the unit type is tried only when the
            // key has none, and that second lookup overwrites reqKey.
            if (!RequiredParamKeyProvider.SkipRequiredParam(parameter.ParamKey))
            {
                if (RequiredParamKeyProvider.LookupRequiredParam(parameter.ParamKey, out var reqKey) || RequiredParamKeyProvider.LookupRequiredParam(cliUnitId, out reqKey))
                {
                    // A needed companion that the node lacks is an error rather than a fallback:
                    // the exception escapes both Create and TryCreate.
                    if (!node.TryGetParamBase(reqKey, out required))
                    {
                        throw new RequiredParamNotAvailableException($"Parameter '{reqKey}' required by parameter '{parameter.ParamKey}' is not available");
                    }
                }
            }

            // required is still null here whenever no companion was looked up.
            IUnitConverter<T> converter = m_unitConverterFactory.CreateUnitConverter<T>(cliUnitId, required, m_unitDisplayStyle);

            IUnitDisplay display;
            // This compares references with the shared no-op instance. A match selects a
            // fixed-label display for values shown as stored; any other converter gets a
            // style-driven display.
            if (converter == UnitConverterNoOp<T>.Instance)
            {
                // OP_ERROR_LIMIT gets a fixed descriptive label, but only when the caller supplied
                // neither override.
                if(parameter.ParamKey == sFndCLIWrapper.ParameterKeys.OP_ERROR_LIMIT && unitOverrideCnts == null && unitOverrideRPM == null)
                {
                    unitOverrideCnts = "1000 = 100% of Peak Rated Torque/sec";
                    unitOverrideRPM = "1000 = 100% of Peak Rated Torque/sec";
                }
                // The fixed display takes one label and prefers the counts override. Example:
                // unitOverrideCnts null and unitOverrideRPM "rev" give the label "rev"; both null
                // for an ordinary key give null.
                display = m_unitDisplayFactory.CreateUnitDisplayFixed(cliUnitId, unitOverrideCnts ?? unitOverrideRPM);
            }
            else
            {
                // On the converted path, both overrides and the display style go to the display
                // factory.
                display = m_unitDisplayFactory.CreateUnitDisplay(cliUnitId, m_unitDisplayStyle, unitOverrideCnts, unitOverrideRPM);
            }

            //Make a special type of parameter for some keys.
            switch (parameter.ParamKey)
            {
                // The pole-count editor receives the node itself. The other special cases receive
                // only values taken from it, such as its type or NodeID.
                case sFndCLIWrapper.ParameterKeys.Poles:
                    return new ParamPolesVM<T>(node, parameter, parameterName, display, converter, formatString);
                case sFndCLIWrapper.ParameterKeys.IndexCount:
                    // Each special case casts parameter and converter to the value type its key is
                    // expected to have. A key arriving with a different T throws
                    // InvalidCastException.
                    return new IndexCountVM((INodeParameter<int>)parameter, parameterName, display, (IUnitConverter<int>)converter, formatString);
                case sFndCLIWrapper.ParameterKeys.IP_ADDRESS_DFU:
                case sFndCLIWrapper.ParameterKeys.NETWORK_MASK_DFU:
                case sFndCLIWrapper.ParameterKeys.GATEWAY_ADDRESS_DFU:
                case sFndCLIWrapper.ParameterKeys.IP_SETTINGS:
                case sFndCLIWrapper.ParameterKeys.IP_DELAY:
                    // All IP-related keys share one editor, which is told whether the node is an
                    // IIpHubNode.
                    return new IpAddressVM((INodeParameter<uint>)parameter, node is IIpHubNode, parameterName, display, (IUnitConverter<uint>)converter, formatString);
                case sFndCLIWrapper.ParameterKeys.TrackingErrorLimit:
                    // required may be null here: the as cast yields null when no companion was
                    // found or when it is not an int parameter.
                    return new TrkErrLimParamVM((INodeParameter<int>)parameter, parameterName, required as INodeParameter<int>, display, (IUnitConverter<int>)converter, node.NodeID, formatString);
                case sFndCLIWrapper.ParameterKeys.OnTime:
                    // The last argument is true only for nodes whose NodeID is NODEID_IP_HUB.
                    return new PoweredOnTimeVM((INodeParameter<double>)parameter, parameterName, display, (IUnitConverter<double>)converter, formatString, node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB);
                case sFndCLIWrapper.ParameterKeys.MonitorAmplitude:
                case sFndCLIWrapper.ParameterKeys.MonitorAmplitude1:
                    // required follows the same null-or-int rule as in the tracking-error case,
                    // and the parameter must be a ParamApplication<double>.
                    return new MonAmplParamVM((ParamApplication<double>)parameter, parameterName, required as INodeParameter<int>, display, (IUnitConverter<double>)converter, formatString);
                case sFndCLIWrapper.ParameterKeys.SampleRate:
                    return new SampleRateVM((INodeParameter<double>)parameter, parameterName, display, (IUnitConverter<double>)converter, formatString);
                default:
                    // Every other key gets the generic typed view model with the display and
                    // converter chosen above.
                    return new NodeParameterVM<T>(parameter, parameterName, display, converter, formatString);
            }
        }

        /// <summary>
        /// Shadow counterpart of CreateUnitless, with the same monitor-variable special case and
        /// the same cast requirements.
        /// </summary>
        public IParamShadowVM CreateUnitlessShadow<T>(
            INodeParameter<T> parameter, 
            string parameterName, 
            string formatString,
            bool canModifyAlways = false)
            where T : IConvertible, IComparable
        {
            IUnitDisplay display = UnitDisplayNone.Instance;
            IUnitConverter<T> converter = UnitConverterNoOp<T>.Instance;

            if (parameter.ParamKey == sFndCLIWrapper.ParameterKeys.MonitorVariable || parameter.ParamKey == sFndCLIWrapper.ParameterKeys.MonitorVariable1)
            {
                return new MonVarParamShadowVM((ParamApplication<ushort>)parameter, parameterName, display, (IUnitConverter<ushort>)converter, formatString);
            }
            else
            {
                return new NodeParamShadowVM<T>(parameter, parameterName, display, converter, formatString);
            }
        }

        /// <summary>
        /// Follows the same companion lookup and converter choice as CreateWithUnits, but it takes
        /// no unit overrides from the caller.
        /// </summary>
        public IParamShadowVM CreateWithUnitsShadow<T>(
            INodeParameter<T> parameter, 
            INode node, 
            string parameterName, 
            string formatString,
            bool canModifyAlways = false)
            where T : IConvertible, IComparable
        {
            sFndCLIWrapper.cliUnitTypes cliUnitId = parameter.CliUnitTypes;

            //see if we need to add a required param.
            INodeParameterBase required = null;
            if (!RequiredParamKeyProvider.SkipRequiredParam(parameter.ParamKey))
            {
                if (RequiredParamKeyProvider.LookupRequiredParam(parameter.ParamKey, out var reqKey) || RequiredParamKeyProvider.LookupRequiredParam(cliUnitId, out reqKey))
                {
                    if (!node.TryGetParamBase(reqKey, out required))
                    {
                        throw new RequiredParamNotAvailableException($"Parameter '{reqKey}' required by parameter '{parameter.ParamKey}' is not available");
                    }
                }
            }

            IUnitConverter<T> converter = m_unitConverterFactory.CreateUnitConverter<T>(cliUnitId, required, m_unitDisplayStyle);

            IUnitDisplay display;
            if (converter == UnitConverterNoOp<T>.Instance)
            {
                string cntsUnits = null;
                // Unlike the live path, OP_ERROR_LIMIT always gets the fixed label here, because
                // there are no caller overrides to defer to. Every other key gets a null label.
                if (parameter.ParamKey == sFndCLIWrapper.ParameterKeys.OP_ERROR_LIMIT) 
                { 
                    cntsUnits = "1000 = 100% of Peak Rated Torque/sec";
                }
                display = m_unitDisplayFactory.CreateUnitDisplayFixed(cliUnitId, cntsUnits);
            }
            else
            {
                // Called without override labels, so only the unit type and style reach the
                // display factory.
                display = m_unitDisplayFactory.CreateUnitDisplay(cliUnitId, m_unitDisplayStyle);
            }

            //Make a special type of parameter for some keys.
            switch (parameter.ParamKey)
            {
                case sFndCLIWrapper.ParameterKeys.Poles:
                    return new ParamPolesShadowVM<T>(node, parameter, parameterName, display, converter, formatString);
                case sFndCLIWrapper.ParameterKeys.IndexCount:
                    return new IndexCountShadowVM((INodeParameter<int>)parameter, parameterName, display, (IUnitConverter<int>)converter, formatString);
                case sFndCLIWrapper.ParameterKeys.TrackingErrorLimit:
                    return new TrkErrLimParamShadowVM((INodeParameter<int>)parameter, parameterName, required as INodeParameter<int>, display, (IUnitConverter<int>)converter, node.NodeID, formatString);
                case sFndCLIWrapper.ParameterKeys.OnTime:
                    return new PoweredOnTimeShadowVM<T>((INodeParameter<double>)parameter, parameterName, display, (IUnitConverter<double>)converter, formatString, node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB);
                case sFndCLIWrapper.ParameterKeys.MonitorAmplitude:
                case sFndCLIWrapper.ParameterKeys.MonitorAmplitude1:

                    return new MonAmplParamShadowVM((ParamApplication<double>)parameter, parameterName, required as INodeParameter<int>, display, (IUnitConverter<double>)converter, formatString);
                case sFndCLIWrapper.ParameterKeys.IP_ADDRESS_DFU:
                case sFndCLIWrapper.ParameterKeys.NETWORK_MASK_DFU:
                case sFndCLIWrapper.ParameterKeys.GATEWAY_ADDRESS_DFU:
                case sFndCLIWrapper.ParameterKeys.IP_SETTINGS:
                case sFndCLIWrapper.ParameterKeys.IP_DELAY:
                    // Only the IP shadow editor receives canModifyAlways.
                    return new IpAddressShadowVM((INodeParameter<uint>)parameter, node is IIpHubNode, parameterName, display, (IUnitConverter<uint>)converter, formatString, canModifyAlways);
                default:
                    return new NodeParamShadowVM<T>(parameter, parameterName, display, converter, formatString);
            }
        }

         /// <summary>
         /// Fieldbus counterpart of Create. Parameters are addressed by index and subindex, no name
         /// is looked up, and nameOverride goes straight to the view model even when it is null.
         /// </summary>
         public IParameterVM Create(
            INode node, 
            IEcParameterBase parameterBase, 
            string nameOverride = null, 
            string formatString = null, 
            string unitOverride = null)
        {
            if (formatString == null)
            {
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            }

            // Parameters at index 0x6040 are flagged for writing in expert mode only; every other
            // index gets false.
            bool writeInExpertOnly = parameterBase.Index == 0x6040;

            IParameterVM vm;
            if (parameterBase is IEcParameter<double> doubleParam)
            {
                vm = CreateWithUnits(doubleParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<int> intParam)
            {
                vm = CreateWithUnits(intParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<uint> uintParam)
            {
                vm = CreateWithUnits(uintParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<ushort> ushortParam)
            {
                vm = CreateUnitless(ushortParam, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<string> stringParam)
            {
                vm = CreateUnitless(stringParam, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcBitFieldParam bitFieldParam)
            {
                // Unlike the node path, bit fields are tested last here. The view model gets the
                // expert flag and name but no format string or converter.
                vm = new EcBitFieldParamVM(bitFieldParam, writeInExpertOnly, nameOverride);
            }
            else
            {
                //Create an empty vm.
                vm = new ParamEmptyVM(nameOverride ?? $"{parameterBase.Index} {parameterBase.SubIndex}");
                // The empty view model is named by nameOverride, or else by the index and subindex
                // joined by a space.
                TekLogger.LogWarn($"Could not find parameter '{parameterBase.Index} {parameterBase.SubIndex}'. Returning empty parameter.");
            }

            return vm;
        }

        /// <summary>
        /// Looks up a companion parameter by unit type only, with no key lookup and no skip list.
        /// It then wraps the parameter with the converter. No display object is built here; the
        /// unit override goes to EcParameterVM.
        /// </summary>
        public IParameterVM CreateWithUnits<T>(
            IEcParameter<T> parameter, 
            INode node, 
            bool writeInExpertOnly,
            string nameOverride = null, 
            string formatString = null, 
            string unitOverride = null)
            where T : IConvertible, IComparable
        {
            INodeParameterBase unitLookupParam = null;
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.UnitType, out sFndCLIWrapper.ParameterKeys requiredKey))
            {
                // The companion is read from the node's regular parameters, keyed by
                // sFndCLIWrapper.ParameterKeys, even when the parameter being built is a fieldbus
                // one.
                if (!node.TryGetParamBase(requiredKey, out unitLookupParam))
                {
                    throw new RequiredParamNotAvailableException($"Parameter '{requiredKey}' required by parameter '{parameter.Index} {parameter.SubIndex}' is not available");
                }
            }

            IUnitConverter<T> converter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.UnitType, unitLookupParam, m_unitDisplayStyle);

            return new EcParameterVM<T>(parameter, converter, writeInExpertOnly, nameOverride, formatString, unitOverride);
        }

        /// <summary>
        /// Unitless fieldbus values use the shared no-op converter, but unitOverride is still
        /// passed on to the view model.
        /// </summary>
        public IParameterVM CreateUnitless<T>(
            IEcParameter<T> parameter, 
            bool writeInExpertOnly, 
            string nameOverride = null, 
            string formatString = null, 
            string unitOverride = null)
            where T : IConvertible, IComparable
        {
            IUnitConverter<T> converter = UnitConverterNoOp<T>.Instance;

            return new EcParameterVM<T>(parameter, converter, writeInExpertOnly, nameOverride, formatString, unitOverride);
        }

        /// <summary>
        /// Here writeInExpertOnly comes from the caller instead of being taken from the index, as
        /// the fieldbus Create does.
        /// </summary>
        public IParamShadowVM CreateShadow(
            INode node, 
            IEcParameterBase parameterBase, 
            bool writeInExpertOnly, 
            string nameOverride = null, 
            string formatString = null, 
            string unitOverride = null)
        {
            if (formatString == null)
            {
                formatString = ParamFormatStringProvider.GetDefaultFormatString(parameterBase);
            }

            IParamShadowVM vm;
            if (parameterBase is IEcParameter<double> doubleParam)
            {
                vm = CreateWithUnitsShadow(doubleParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<int> intParam)
            {
                vm = CreateWithUnitsShadow(intParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<uint> uintParam)
            {
                vm = CreateWithUnitsShadow(uintParam, node, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<ushort> ushortParam)
            {
                vm = CreateUnitlessShadow(ushortParam, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcParameter<string> stringParam)
            {
                vm = CreateUnitlessShadow(stringParam, writeInExpertOnly, nameOverride, formatString, unitOverride);
            }
            else if (parameterBase is IEcBitFieldParam)
            {
                // Fieldbus bit fields have no shadow view model and throw here.
                throw new NotSupportedException();
            }
            else
            {
                //Create an empty vm.
                vm = new ParamEmptyVM(nameOverride ?? $"{parameterBase.Index} {parameterBase.SubIndex}");
                TekLogger.LogWarn($"Could not find parameter '{parameterBase.Index} {parameterBase.SubIndex}'. Returning empty parameter.");
            }

            return vm;
        }

        /// <summary>
        /// Uses the same unit-type companion lookup as the fieldbus CreateWithUnits, and produces
        /// an EcParamShadowVM.
        /// </summary>
        public IParamShadowVM CreateWithUnitsShadow<T>(IEcParameter<T> parameter, INode node, bool writeInExpertOnly, string nameOverride = null, string formatString = null, string unitOverride = null)
            where T : IConvertible, IComparable
        {
            INodeParameterBase required = null;
            if (RequiredParamKeyProvider.LookupRequiredParam(parameter.UnitType, out var reqKey))
            {
                if (!node.TryGetParamBase(reqKey, out required))
                {
                    throw new RequiredParamNotAvailableException($"Parameter '{reqKey}' required by parameter '{parameter.Index} {parameter.SubIndex}' is not available");
                }
            }

            IUnitConverter<T> converter = m_unitConverterFactory.CreateUnitConverter<T>(parameter.UnitType, required, m_unitDisplayStyle);

            return new EcParamShadowVM<T>(parameter, converter, writeInExpertOnly, nameOverride, formatString, unitOverride);
        }

        /// <summary>
        /// Shadow counterpart of the unitless fieldbus builder, also using the shared no-op
        /// converter.
        /// </summary>
        public IParamShadowVM CreateUnitlessShadow<T>(IEcParameter<T> parameter, bool writeInExpertOnly, string nameOverride = null, string formatString = null, string unitOverride = null) 
            where T : IConvertible, IComparable
        {
            IUnitConverter<T> converter = UnitConverterNoOp<T>.Instance;

            return new EcParamShadowVM<T>(parameter, converter, writeInExpertOnly, nameOverride, formatString, unitOverride);
        }

        /// <summary>
        /// Returns the one factory to rule them all
        /// </summary>
        public static ParamVMFactory Instance { get; } = new ParamVMFactory();
    }
}
