/*
 * A parameter view model that adds CommitValue to IParameterVM.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter;

public interface IParamShadowVM : IParameterVM
{
    void CommitValue();
}
