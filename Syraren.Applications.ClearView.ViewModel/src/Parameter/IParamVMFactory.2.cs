/*
 * Factory contract for parameter view models. Each is built for a node, from either a parameter
 * key or a parameter object, in plain or shadow form. The key-based overloads choose the label
 * through a name format or a name override, while the object-based overloads take an explicit name
 * instead. The Try overloads return a success flag and the model as a tuple, while Create and
 * CreateShadow return the model alone. The four generic methods at the end are the typed builders,
 * split by whether a node and units are involved and whether the result is a shadow that can
 * commit its value.
 */
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {
    /// <summary>
    /// Every optional string argument defaults to null with the null-forgiving operator, so leaving
    /// one out passes null and means that option is not given. Only the plain, non-shadow overloads
    /// take the pair of unit override labels, one for counts and one for RPM; this is the same pair
    /// that IUnitDisplayFactory accepts. The shadow overloads take neither. Example:
    /// TryCreate(node, key, ParamNameFormatEnum.Short) asks for the short name, with no format
    /// string and no unit overrides. The caller must read the successful flag before using
    /// viewModel.
    /// </summary>
    public interface IParamVMFactory {
        /// <summary>Create an IParameterViewModel from a parameter key.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="key">The ParameterKey for the ParameterBase that this method uses to create the parameter</param>
        /// <param name="nameFormat">Specify long or short(abbreviated) parameter name format (long is default).  Config names are formatted with the ConfigReport setting.</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <param name="nameOverride">Specify an optional different parameter name</param>
        /// <param name="unitOverrideCnts">Specify optional different unit name when converted to Encoder Counts</param>
        /// <param name="unitOverrideRPM">Specify optional different unit name when converted to RPM</param>
        /// <returns>True if parameter lookup/creation succeeded, false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unexpected errors are passed back with the return value")]
        (bool successful, IParameterVM viewModel) TryCreate(
            INode node,
            ParameterKeys key,
            ParamNameFormatEnum nameFormat = ParamNameFormatEnum.Long,
            string formatString = null!,
            string nameOverride = null!,
            string unitOverrideCnts = null!,
            string unitOverrideRPM = null!);

        /// <summary>Create an IParameterViewModel from a IParameterBase object.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="parameterBase">The ParameterBase object that this method uses to create the parameter</param>
        /// <param name="parameterName">Optional explicit name for the parameter</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <param name="unitOverrideCnts">Optional different unit name when converted to Encoder Counts</param>
        /// <param name="unitOverrideRPM">Optional different unit name when converted to RPM</param>
        /// <returns>True if parameter lookup/creation succeeded, false otherwise</returns>
        (bool successful, IParameterVM viewModel) TryCreate(
            INode node,
            IParameterBase parameterBase,
            string parameterName = null!,
            string formatString = null!,
            string unitOverrideCnts = null!,
            string unitOverrideRPM = null!);

        /// <summary>Create an IParameterViewModel from a IParameterBase object.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="parameterBase">The ParameterBase object that this method uses to create the parameter</param>
        /// <param name="parameterName">Optional explicit name for the parameter</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <param name="unitOverrideCnts">Optional different unit name when converted to Encoder Counts</param>
        /// <param name="unitOverrideRPM">Optional different unit name when converted to RPM</param>
        /// <returns>New parameter view model</returns>
        IParameterVM Create(INode node, IParameterBase parameterBase,
            string parameterName = null!, string formatString = null!, string unitOverrideCnts = null!, string unitOverrideRPM = null!);

        /// <summary>Create shadow IParameterViewModel from parameter key.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="key">The ParameterKey for the ParameterBase that this method uses to create the parameter</param>
        /// <param name="nameFormat">Specify long or short(abbreviated) parameter name format (long is default).  Config names are formatted with the ConfigReport setting.</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <param name="nameOverride">Specify an optional different parameter name</param>
        /// <returns>True if parameter lookup/creation succeeded, false otherwise</returns>
        (bool successful, IParamShadowVM viewModel) TryCreateShadow(INode node, ParameterKeys key,
            ParamNameFormatEnum nameFormat = ParamNameFormatEnum.Long, string formatString = null!, string nameOverride = null!);

        /// <summary>Create an IParameterViewModel from a IParameterBase object.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="parameterBase">The ParameterBase object that this method uses to create the parameter</param>
        /// <param name="parameterName">Optional explicit name for the parameter</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <returns>True if parameter lookup/creation succeeded, false otherwise</returns>
        (bool successful, IParamShadowVM viewModel) TryCreateShadow(INode node, IParameterBase parameterBase,
            string parameterName = null!, string formatString = null!);

        /// <summary>Create an IParameterViewModel from a IParameterBase object.</summary>
        /// <param name="node">The node that the parameterKey is obtained from</param>
        /// <param name="parameterBase">The ParameterBase object that this method uses to create the parameter</param>
        /// <param name="parameterName">Optional explicit name for the parameter</param>
        /// <param name="formatString">The format to use when representing the parameter as a string</param>
        /// <returns>New parameter view model</returns>
        IParamShadowVM CreateShadow(INode node, IParameterBase parameterBase,
            string parameterName = null!, string formatString = null!);

#nullable disable
        // Parameter creation
        IParameterVM CreateWithUnits<T>(
            IParameter<T> parameter,
            INode node, string parameterName, string formatString, string unitOverrideCnts, string unitOverrideRPM) where T : System.IConvertible, System.IComparable;
        /// <summary>
        /// This method and the three around it sit under nullable disable, so their string
        /// arguments are not checked for null at compile time and null can be passed for the name
        /// or format. CreateUnitless needs only the typed parameter, a name and a format string,
        /// with no node and no unit overrides. The constraint admits any T that is both
        /// IConvertible and IComparable, such as int or double.
        /// </summary>
        IParameterVM CreateUnitless<T>(IParameter<T> parameter, string parameterName, string formatString) where T : System.IConvertible, System.IComparable;
        /// <summary>
        /// Shadow form of CreateWithUnits. It takes the node but no unit override labels, and it
        /// returns an IParamShadowVM, which adds CommitValue to the plain parameter view model. It
        /// keeps the same T constraint, so a parameter whose type is not comparable cannot be
        /// passed.
        /// </summary>
        IParamShadowVM CreateWithUnitsShadow<T>(IParameter<T> parameter,
            INode node, string parameterName, string formatString) where T : System.IConvertible, System.IComparable;
        /// <summary>
        /// Shadow form of CreateUnitless. It takes the same parameter, name and format string, but
        /// returns an IParamShadowVM instead of an IParameterVM.
        /// </summary>
        IParamShadowVM CreateUnitlessShadow<T>(IParameter<T> parameter, string parameterName, string formatString) where T : System.IConvertible, System.IComparable;
    }
}
