/*
 * Connects views to view models through two attached properties and keeps them current as the
 * network tree changes. Setting AutoHookedUpViewModel on a view creates its view model, assigns it
 * as DataContext and offers the view to both rebinders, each of which keeps it only if the
 * view-model type implements its interface. The static constructor subscribes the rebinders to the
 * tree's node and tree change events, which also brings the ClearView singleton into existence; in
 * design mode it stops after building the rebinder list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Syraren.Utilities.MvvmToolKit;
using TM = Syraren.Utilities.MvvmToolKit.ThreadingManager;

namespace Syraren.Applications.ClearView.ViewModel
{
    public static class ViewModelShepherd
    {
        private delegate object DataContextProviderDelegate(FrameworkElement view);
        private static readonly IDataContextFactory ViewModelDataContextFactory = new ViewModelDataContextFactory();
        private static readonly IEnumerable<IViewRebinder> ViewRebinders;
        private static readonly IViewRebinder ActiveNodeRebinder = new NodeViewRebinder<IRebindToActiveNode>();
        private static readonly IViewRebinder NetworkTreeRebinder = new NetworkViewRebinder<IRebindToNetworkTree>();

        /// <summary>
        /// Read by the node rebinder when the active node changes: the default, Close, closes the
        /// window, while any other value keeps it open with the new view model.
        /// </summary>
        public static readonly DependencyProperty CloseWhenNodeChangesProperty =
            DependencyProperty.RegisterAttached("CloseWhenNodeChanges", typeof(CloseOptions), typeof(ViewModelShepherd),
            new PropertyMetadata(CloseOptions.Close));

        public static readonly DependencyProperty AutoHookedUpViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoHookedUpViewModel", typeof(Type), typeof(ViewModelShepherd),
            new PropertyMetadata(typeof(Type), AutoHookedUpViewModelChanged));

        static ViewModelShepherd()
        {

            // Assigned here, after the static field initializers have run, so both rebinders
            // already exist.
            ViewRebinders = new[] { ActiveNodeRebinder, NetworkTreeRebinder };

            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            ClearView.Instance.NetworkTree.ActiveNodeChanged.AddHandler((s, args) => ActiveNodeRebinder.RebindViews(ViewModelDataContextFactory, true));
            // Tree changing uses the changing phase, though the network rebinder does not branch
            // on onChanged.
            ClearView.Instance.NetworkTree.NetworkTreeChanging.AddHandler((s, args) => NetworkTreeRebinder.RebindViews(ViewModelDataContextFactory, false));
            ClearView.Instance.NetworkTree.NetworkTreeChanged.AddHandler((s, args) =>
            {
                // Passes a null factory when the tree is null, which leaves rebound views with a
                // null DataContext.
                var dataContext = ClearView.Instance.NetworkTree != null ? ViewModelDataContextFactory : null;
                NetworkTreeRebinder.RebindViews(dataContext, true);
            });
        }

        public static CloseOptions GetCloseWhenNodeChanges(DependencyObject obj)
        {
            return (CloseOptions)obj.GetValue(CloseWhenNodeChangesProperty);
        }
        public static void SetCloseWhenNodeChanges(DependencyObject obj, CloseOptions value)
        {
            obj.SetValue(CloseWhenNodeChangesProperty, value);
        }

        public static Type GetAutoHookedUpViewModel(DependencyObject obj)
        {
            return (Type)obj.GetValue(AutoHookedUpViewModelProperty);
        }

        public static void SetAutoHookedUpViewModel(DependencyObject obj, Type value)
        {
            obj.SetValue(AutoHookedUpViewModelProperty, value);
        }
        private static void AutoHookedUpViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (FrameworkElement)d;

            if (DesignerProperties.GetIsInDesignMode(view))
                return;

            // GetValue returns the type just set; a null type with no cached mapping for this view
            // type yields a null DataContext.
            Type viewModelType = (Type)d.GetValue(e.Property);
            var dataContext = ViewModelDataContextFactory.CreateViewModel(view.GetType(), viewModelType);
            view.DataContext = dataContext;

            foreach (var viewRebinder in ViewRebinders)
            {
                viewRebinder.AddView(view, viewModelType, ViewModelDataContextFactory);
            }
        }
    }
}
