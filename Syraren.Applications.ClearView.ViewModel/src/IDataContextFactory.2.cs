/*
 * Creates a view model object for a given view type and view model type.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel {

	internal interface IDataContextFactory {
		object CreateViewModel(Type viewType, Type viewModelType);
	}
}
