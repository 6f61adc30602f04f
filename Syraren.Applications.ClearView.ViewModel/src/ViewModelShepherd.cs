/*
 * Static hub that views reach through the AutoHookedUpViewModel attached property. Setting the
 * property creates the view model through a shared factory, assigns it as the DataContext and
 * hands the view to the rebinder. The static constructor subscribes to the active-node change
 * event and rebinds on each change, except while Flashing is true. Turning Flashing on hides
 * tracked windows; turning it off rebinds them to the last node seen and shows them again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel
{
    public static class ViewModelShepherd
    {
        private static readonly IDataContextFactory ViewModelDataContextFactory;
        private static readonly System.Collections.Generic.IEnumerable<IViewRebinder> ViewRebinders;
        private static bool s_flashing;
        /// <summary>
        /// Last active node received while not flashing; node changes during a flash are dropped,
        /// so the end of a flash rebinds to the node from before it.
        /// </summary>
        private static INode s_node;
        private static readonly IViewRebinder ActiveNodeRebinder;

        public static bool Flashing
        {
            get { return s_flashing; }
            set
            {
                // Setting the same value again does nothing, so repeated sets never hide or rebind
                // twice.
                if (s_flashing == value) { return; }
                s_flashing = value;
                if (!(ActiveNodeRebinder is NodeViewRebinder)) { return; }
                if (s_flashing)
                {
                    NodeViewRebinder.HideAllViews();
                }
                else
                {
                    // Rebinds before showing, so windows come back with view models for s_node.
                    ActiveNodeRebinder.RebindViews(ViewModelDataContextFactory, true, s_node);
                    NodeViewRebinder.ShowAllViews();
                }
            }
        }

        /// <summary> Backing store for CloseWhenNodeChanges</summary>
        public static readonly DependencyProperty CloseWhenNodeChangesProperty =
            DependencyProperty.RegisterAttached("CloseWhenNodeChanges", typeof(CloseOptions), typeof(ViewModelShepherd),
                new PropertyMetadata(CloseOptions.Close));
        /// <summary>
        /// Getter for CloseWhenNodeChanges
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static CloseOptions GetCloseWhenNodeChanges(DependencyObject obj)
        {
            // Read by the rebinder for each window; with the registered default of Close, a window
            // closes on every node change unless its XAML sets another option.
            return (CloseOptions)obj.GetValue(CloseWhenNodeChangesProperty);
        }
        /// <summary>
        /// Setter for CloseWhenNodeChanges
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetCloseWhenNodeChanges(DependencyObject obj, CloseOptions value)
        {
            obj.SetValue(CloseWhenNodeChangesProperty, value);
        }

        static ViewModelShepherd()
        {
            ViewModelDataContextFactory = new ViewModelDataContextFactory();
            ActiveNodeRebinder = new NodeViewRebinder();
            s_flashing = false;
            s_node = null;

            AutoHookedUpViewModelProperty = DependencyProperty.RegisterAttached("AutoHookedUpViewModel", typeof(Type), typeof(ViewModelShepherd), new PropertyMetadata(typeof(Type), AutoHookedUpViewModelChanged));

            // Built after ActiveNodeRebinder is assigned, so the array holds the same rebinder
            // that Flashing and the node-change handler use.
            ViewRebinders = new IViewRebinder[] { ActiveNodeRebinder };

            // In the designer the class stops here and never touches the ClearView model.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            ClearView.Instance.NetworkTree.ActiveNodeChanged.AddHandler(
                (sender, args) =>
                {
                    if (Flashing)
                    {
                        return; // Don't do any rebinding while the nodes are flashing
                    }
                    s_node = args.NewValue;
                    ActiveNodeRebinder.RebindViews(ViewModelDataContextFactory, true, s_node);
                });
        }

        delegate object DataContextProviderDelegate(FrameworkElement view);

        /// <summary> Backing store for AutoHookedUpViewModel.  Used in hooking up declarative VMs</summary>
        public static readonly DependencyProperty AutoHookedUpViewModelProperty;
        /// <summary>
        /// Getter for AutoHookedUpViewModel
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Type GetAutoHookedUpViewModel(DependencyObject obj)
        {
            // Used by the rebinder as the view-model type when a view has no DataContext yet.
            return (Type)obj.GetValue(AutoHookedUpViewModelProperty);
        }
        /// <summary>
        /// Setter for AutoHookedUpViewModel
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetAutoHookedUpViewModel(DependencyObject obj, Type value)
        {
            obj.SetValue(AutoHookedUpViewModelProperty, value);
        }
        /// <summary>
        /// DependencyProperty for AutoHookedUpViewModel
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void AutoHookedUpViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property must only be attached to FrameworkElements; any other target makes this
            // cast throw.
            var view = (FrameworkElement)d;
            // Avoid see crash
            if (DesignerProperties.GetIsInDesignMode(view))
            {
                return;
            }

            var viewModelType = (Type)d.GetValue(e.Property);
            // The factory returns null on failure, so the view then gets a null DataContext but is
            // still registered below.
            var viewModel = ViewModelDataContextFactory.CreateViewModel(view.GetType(), viewModelType);

            view.DataContext = viewModel;

            foreach (var viewRebinder in ViewRebinders)
            {
                viewRebinder.AddView(view, viewModelType, ViewModelDataContextFactory);
            }
        }
    }
}
