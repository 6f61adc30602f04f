/*
 * A field view model that is also a parameter view model and can commit its value.
 */
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field {

	public interface IFieldShadowVM : IFieldVM, IParameterVM {
		void CommitValue();
	}
}
