/*
 * Registers views with their view model types, then rebinds all registered views through a data
 * context factory.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.ViewModel {
	internal interface IViewRebinder {
		void AddView(FrameworkElement view, System.Type viewModelType, IDataContextFactory dataContextFactory);
		void RebindViews(IDataContextFactory dataContextFactory, bool onChanged);
	}
}
