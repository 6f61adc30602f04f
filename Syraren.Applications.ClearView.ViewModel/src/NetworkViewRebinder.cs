/*
 * Tracks views whose view models implement the type argument and, on request, replaces each one's
 * view model with a fresh instance. Views enter a static list when AddView sees a matching
 * view-model type and leave it on their first Unloaded, when the old view model is disposed and
 * the DataContext cleared. RebindViews queues one operation per view on that view's dispatcher, so
 * each swap happens on the owning UI thread after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Syraren.Utilities.MvvmToolKit;
using TM = Syraren.Utilities.MvvmToolKit.ThreadingManager;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Lock and Rebindables are static, so every instance with the same type argument shares them.
    /// </summary>
    internal class NetworkViewRebinder<IRebindToActiveNetwork> : IViewRebinder where IRebindToActiveNetwork : IDisposable
    {
        private static readonly object Lock = new object();
        private static readonly List<FrameworkElement> Rebindables = new List<FrameworkElement>();
        public void AddView(FrameworkElement view, Type viewModelType, IDataContextFactory dataContextFactory)
        {
            // GetInterfaces lists only interfaces, so a view registers only when the type argument
            // is an interface the view-model type implements.
            if (viewModelType != null && viewModelType.GetInterfaces().Contains(typeof(IRebindToActiveNetwork)))
            {
                AddToRebindables(view);
                view.Unloaded += View_Unloaded;
            }
        }
        public void RebindViews(IDataContextFactory dataContextFactory, bool onChanged)
        {
            lock (Lock)
            {
                foreach (var view in Rebindables)
                {
                    // The cast accepts null and expects any other DataContext to implement the
                    // type argument. The old view model is disposed first; the factory then uses
                    // its cached type for this view type or, failing that, the old view model's
                    // type. A null factory leaves the view with a null DataContext.
                    view.Dispatcher.BeginInvoke(() =>
                    {
                        var currentVM = (IRebindToActiveNetwork)view.DataContext;
                        Type viewModelType = currentVM?.GetType();
                        var window = Window.GetWindow(view);
                        currentVM?.Dispose();
                        view.DataContext = dataContextFactory?.CreateViewModel(view.GetType(), viewModelType);
                    });
                }
            }
        }

        private void AddToRebindables(FrameworkElement frameworkElement)
        {
            lock (Lock)
            {
                Rebindables.Add(frameworkElement);
            }
        }
        private static void RemoveFromRebindables(FrameworkElement frameworkElement)
        {
            lock (Lock)
            {
                Rebindables.Remove(frameworkElement);
            }

        }
        /// <summary>
        /// Runs once per registration because it unsubscribes itself; a later reload does not
        /// register the view again.
        /// </summary>
        private void View_Unloaded(object sender, EventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                RemoveFromRebindables(element);
                element.Unloaded -= View_Unloaded;
                var dataContext = (IRebindToActiveNetwork)element.DataContext;
                dataContext?.Dispose();
                element.DataContext = null;
            }
            else
            {
                throw new InvalidCastException("View must be a FrameworkElement");
            }
        }

    }
}
