/*
 * Looks up a parameter's display name from its key, in the chosen name format.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {

    internal interface IParamNameSource {
        string GetName(ParameterKeys parameterKey, ParamNameFormatEnum paramNameFormat);
    }
}
