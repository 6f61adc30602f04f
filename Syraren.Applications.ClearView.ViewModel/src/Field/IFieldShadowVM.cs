/*
 * A field view model that adds CommitValue on top of IFieldVM.
 */
namespace Syraren.Applications.ClearView.ViewModel.Field;

public interface IFieldShadowVM : IFieldVM
{
    void CommitValue();
}
