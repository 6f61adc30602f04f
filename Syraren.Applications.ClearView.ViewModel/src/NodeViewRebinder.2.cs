/*
 * Keeps node-bound views in step with the active node: views whose view models implement the type
 * argument sit in a static list and get new view models when RebindViews runs. A view's first
 * Loaded hooks its window's Closed event, which removes the view and disposes its view model. A
 * rebind queues closing of modal dialogs, then one operation per view; onChanged chooses
 * RebindViewsChanged, which may hide, close or show windows, or RebindViewsChanging, which only
 * swaps or disables. If a modal window was open, a background task waits for all operations and
 * reactivates it unless all nodes are offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal class NodeViewRebinder<IRebindToActiveNode> : IViewRebinder where IRebindToActiveNode : IDisposable
    {
        private static readonly object Lock = new object();
        private static readonly List<FrameworkElement> Rebindables = new List<FrameworkElement>();
        /// <summary>
        /// Set only by RebindViewsChanged when it handles a MainWindowVM; windows handled before
        /// the main window in a pass see the value from the previous pass.
        /// </summary>
        private bool m_allNodesOffline;

        public void AddView(FrameworkElement view, Type viewModelType, IDataContextFactory dataContextFactory)
        {
            if (viewModelType != null && viewModelType.GetInterfaces().Contains(typeof(IRebindToActiveNode)))
            {
                AddToRebindables(view);
                view.Loaded += View_Loaded;
            }
        }

        public void RebindViews(IDataContextFactory dataContextFactory, bool onChanged)
        {
            // Collects each queued dispatcher operation so the modal-window task below can wait
            // for all of them.
            var rebindThreads = new List<System.Windows.Threading.DispatcherOperation>();
            lock (Lock)
            {
                // Queued before the per-view operations, so on the application dispatcher open
                // dialogs are closed before views sharing that dispatcher are rebound.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    //Shut down all modal windows.
                    DialogCloser.Execute();
                });

                foreach (var view in Rebindables)
                {
                    rebindThreads.Add(view.Dispatcher.BeginInvoke(() =>
                    {
                        // The cast accepts null and expects any other DataContext to implement the
                        // type argument. The old view model is disposed before the new one is
                        // created; the new type comes from the factory's cache for the view type
                        // or, failing that, from the old view model's type.
                        var currentVM = (IRebindToActiveNode)view.DataContext;
                        Type viewModelType = currentVM?.GetType();
                        var window = Window.GetWindow(view);

                        object vmInstance = null;
                        currentVM?.Dispose();
                        vmInstance = dataContextFactory?.CreateViewModel(view.GetType(), viewModelType);

                        if (onChanged)
                        {
                            RebindViewsChanged(view, vmInstance);
                        }
                        else
                        {
                            RebindViewsChanging(view, vmInstance);
                        }

                    }));
                }

            }

            bool modalOpen = false;

            // Invoke blocks until the application dispatcher has checked for a modal window;
            // called on that dispatcher's own thread, it runs inline.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                modalOpen = Win32Helper.IsModalWindowOpen();
            }));

            if (modalOpen)
            {
                // The waits happen on a thread-pool thread, so RebindViews returns without waiting
                // for the queued rebinds.
                var task = Task.Run(() =>
                {
                    foreach (var rebindDispatcher in rebindThreads)
                    {
                        rebindDispatcher.Wait();
                    }
                    if (!m_allNodesOffline)
                    {
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            Win32Helper.TryReactivateModalWindow();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Changing phase: a window whose new view model is null keeps its old DataContext but is
        /// disabled; any other view gets the new DataContext and is enabled again.
        /// </summary>
        private void RebindViewsChanging(FrameworkElement view, object dataContext)
        {
            if (dataContext is null && view is Window)
            {
                view.IsEnabled = false;
            }
            else
            {
                view.DataContext = dataContext;
                view.IsEnabled = true;
            }
        }

        /// <summary>
        /// Example: when the main window's new view model reports no active node, the flag becomes
        /// true and another window handled afterwards is hidden, not closed. With the flag false, a
        /// window closes if its new view model is null or its CloseWhenNodeChanges value is Close,
        /// the attached property's default; otherwise it gets the view model, is enabled and shown
        /// in the taskbar.
        /// </summary>
        private void RebindViewsChanged(FrameworkElement view, object dataContext)
        {
            //checks if the dataContext is null - if it is null, it closes the window.
            if (view is Window theView)
            {
                if (dataContext is MainWindowVM vm)
                {
                    m_allNodesOffline = vm.NetworkTreeVM.ActiveNode == null;
                }
                if (m_allNodesOffline && !(dataContext is MainWindowVM)) // if node is offline and the view is not the MainWindow then hide it.
                {
                    theView.Hide();
                }
                else
                {
                    if (dataContext == null || ViewModelShepherd.GetCloseWhenNodeChanges(theView) == CloseOptions.Close)
                    // if node is going to change to another node that is online - close.
                    {
                        theView.Close();
                    }
                    else if (dataContext != null)
                    {
                        //window will stay open and set the DataContext to view with dataContext.
                        view.DataContext = dataContext;
                        view.IsEnabled = true;
                        if (!m_allNodesOffline)
                        {
                            theView.ShowInTaskbar = true;
                            theView.Show();
                        }
                    }
                }
            }
            else
            {
                view.DataContext = dataContext;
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
        /// Hooks each view once: Loaded is detached here, and the Closed handler detaches itself
        /// before calling View_Closed, so a reloaded view is not hooked twice.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                var window = Window.GetWindow(element);
                EventHandler onClosed = null;
                onClosed = (s, args) =>
                {
                    window.Closed -= onClosed;
                    View_Closed(element, args);
                };
                window.Closed += onClosed;
                element.Loaded -= View_Loaded;
            }
            else
            {
                throw new InvalidCastException("View must be a FrameworkElement");
            }
        }

        /// <summary>
        /// Removes the view from the rebind list, disposes its view model and clears DataContext,
        /// so later rebinds no longer reach a closed window.
        /// </summary>
        private void View_Closed(object sender, EventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                RemoveFromRebindables(element);
                Window.GetWindow(element).Closed -= View_Closed;
                var dataContext = (IRebindToActiveNode)element.DataContext;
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
