/*
 * Contract for building a view model object from a view type and a view model type.
 */
using System;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal interface IDataContextFactory
    {
        object CreateViewModel(Type viewType, Type viewModelType);
    }
}
