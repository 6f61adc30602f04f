/*
 * Looks up a parameter's name for a key in a chosen ParamNameFormat.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Parameter;

internal interface IParamNameSource
{
    string GetName(ParameterKeys parameterKey, ParamNameFormat paramNameFormat);
}
