/*
 * An EC parameter view model that can also commit its value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {
	public interface IEcParamShadowVM : IEcParameterVM {
		void CommitValue();
	}
}
