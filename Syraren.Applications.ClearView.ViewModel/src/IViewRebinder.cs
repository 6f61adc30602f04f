/*
 * Contract for registering views with their view model type and factory, then rebinding them all
 * against a given node.
 */
using System.Windows;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel;

internal interface IViewRebinder
{
    void AddView(FrameworkElement view, System.Type viewModelType, IDataContextFactory dataContextFactory);
    void RebindViews(IDataContextFactory dataContextFactory, bool onChanged, INode node);
}
