/*
 * Tracks every view whose view model implements IRebindToActiveNode. When the active node changes,
 * it gives each view a freshly created view model on the view's own dispatcher, or hides or closes
 * its window when the node is absent or not allowed. The tracked list is static and guarded by
 * Lock. Adds and removes requested on the UI thread while a rebind is being scheduled are queued
 * and replayed afterwards. Loaded and Closed events keep a window-to-views map, so closing a
 * window untracks its views and disposes their view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal class NodeViewRebinder : IViewRebinder
    {
        public WindowManager WindowManager { get; } = WindowManager.Instance;
        /// <summary>
        /// Refreshed only when the main window's view model is rebound; while true, other windows
        /// are hidden instead of closed.
        /// </summary>
        private bool m_allNodesOffline;
        /// <summary>
        /// Filled as views load and emptied when their window closes; one Closed handler is
        /// attached per window.
        /// </summary>
        private readonly Dictionary<Window, IList<FrameworkElement>> m_windowToViews = new Dictionary<Window, IList<FrameworkElement>>();

        private static readonly object Lock = new object();
        private static readonly object ActionRequestLock = new object();
        /// <summary>
        /// Static, so every rebinder instance shares one list; change it only under Lock or through
        /// AddToRebindables and RemoveFromRebindables.
        /// </summary>
        private static readonly List<FrameworkElement> Rebindables = new List<FrameworkElement>();
        private static readonly List<Action> UiActionRequests = new List<Action>();
        /// <summary>
        /// True only while RebindViews is queuing per-view work under Lock; the queued work itself
        /// may still be pending after this drops back to false.
        /// </summary>
        private static bool s_rebinding = false;

        /// <summary>
        /// Views whose view-model type lacks IRebindToActiveNode, or that have no type, are ignored
        /// and never rebound.
        /// </summary>
        public void AddView(FrameworkElement view, Type viewModelType, IDataContextFactory dataContextFactory)
        {
            // Automatically add to the views if the viewmodel type is derived from the IRebindToActiveNode
            if (viewModelType != null && viewModelType.GetInterfaces().Contains(typeof(IRebindToActiveNode)))
            {
                AddToRebindables(view);
                view.Loaded += View_Loaded;
            }
        }

        public void RebindViews(IDataContextFactory dataContextFactory, bool onChanged, INode node)
        {
            var modalOpen = false;
            // Invoke blocks this thread until the UI dispatcher has evaluated the check,
            // so modalOpen is set before it is read; no lock is held while it waits.
            Application.Current.Dispatcher.Invoke(() => modalOpen = WindowHelper.IsModalWindowOpen());

            lock (Lock)
            {
                s_rebinding = true;
                // Doing this asynchronously because you might be in the process of creating
                // a dialog and then you cannot close it because it hasn't been created yet.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => DialogCloser.Execute()));
                var rebindThreads = new List<DispatcherOperation>();
                foreach (var view in Rebindables)
                {
                    rebindThreads.Add(view.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var existingDataContext = (IRebindToActiveNode)view.DataContext;

                        // If node is null, all nodes must be offline; however, ConfigReportViewModel still supports initialization without a node
                        if (node == null && existingDataContext?.GetType() != typeof(ConfigReportVM))
                        {
                            existingDataContext?.Dispose();
                            RebindViewsChanged(view, null);
                            return;
                        }

                        Type viewModelType = existingDataContext?.GetType() ?? ViewModelShepherd.GetAutoHookedUpViewModel(view);


                        IRebindToActiveNode newDataContext;
                        if (existingDataContext == null)
                        {
                            // A view model is created here only to read AllowedNodes; if creation
                            // throws or returns null, the view is skipped and keeps its current
                            // state.
                            try
                            {
                                newDataContext = (IRebindToActiveNode)dataContextFactory?.CreateViewModel(view.GetType(), viewModelType);
                                if (newDataContext == null)
                                {
                                    return;
                                }
                            }
                            catch
                            {
                                return;
                            }
                        }
                        else
                        {
                            newDataContext = existingDataContext;
                        }

                        // Example: a view whose AllowedNodes is AllMotors fails this check when
                        // the new node's ID is IO_HUB_IN, so its view model is disposed.
                        if (node != null && newDataContext != null && !newDataContext.AllowedNodes.Contains(node.NodeID))
                        {
                            // This node is now offline.
                            // Need to close anything that needs to be closed and dispose of the data context.
                            newDataContext.Dispose();
                            RebindViewsChanged(view, null);
                            return;
                        }

                        var window = Window.GetWindow(view);

                        object dataContext = null;
                        // The existing or just-created view model is always disposed and replaced,
                        // so every rebind gives the view a new instance; if the factory then
                        // fails, dataContext stays null and a changed rebind closes or hides the
                        // window.
                        newDataContext?.Dispose();

                        dataContext = dataContextFactory?.CreateViewModel(view.GetType(), viewModelType);

                        // Here the view will be bound to a new dataContext because we've swept through all the known classes/windows until we've found a match
                        // If the VM exists, but didn't get created new then the assignment happens in the CreateViewModel
                        //  because it already exists within the dictionary.
                        if (onChanged)
                        {
                            // The changed path may hide or close the window; the changing path
                            // below only disables or re-enables it.
                            RebindViewsChanged(view, dataContext);
                        }
                        else
                        {
                            RebindViewsChanging(view, dataContext);
                        }
                    })));
                }

                if (modalOpen)
                {
                    // Runs off the UI thread so that waiting on the queued operations cannot block
                    // the dispatcher that must execute them.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        foreach (var operation in rebindThreads)
                        {
                            operation.Wait();
                        }

                        if (!m_allNodesOffline)
                        {
                            // Skipped when the last main-window rebind found no active node.
                            Application.Current.Dispatcher.BeginInvoke(() => WindowHelper.TryReactivateModalWindow());
                        }
                    });
                }
            }

            // Cleared outside Lock; requests queued during the rebind are replayed next.
            lock (ActionRequestLock)
            {
                s_rebinding = false;
            }

            // Stops early if another rebind has started, and the remaining requests wait for
            // that rebind's own drain. Each request takes Lock itself when it runs.
            while (true)
            {
                Action actionRequest;
                lock (ActionRequestLock)
                {
                    if (UiActionRequests.Count == 0 || s_rebinding)
                    {
                        break;
                    }
                    actionRequest = UiActionRequests[0];
                    UiActionRequests.RemoveAt(0);
                }
                Application.Current.Dispatcher.Invoke(() => actionRequest());
            }
        }


        /// <summary>
        /// Used when onChanged is false: a window with no new view model is disabled and keeps its
        /// old DataContext, and anything else gets the new one and is re-enabled.
        /// </summary>
        private static void RebindViewsChanging(FrameworkElement view, object dataContext)
        {
            // This is a hacky way to disable buttons while the node is offline/flashing.
            if (dataContext == null && view is Window)
            {
                view.IsEnabled = false;
                return; // Not already in the dictionary, so keep this window waiting to be created later
            }
            view.DataContext = dataContext;
            view.IsEnabled = true;
        }
        /// <summary>
        /// With all nodes offline, every window except the main one is hidden by class name.
        /// Otherwise a null view model, or the default CloseWhenNodeChanges of Close, closes the
        /// window. Only a window set to another option stays open with its new view model.
        /// Non-window views just take the new context, even null.
        /// </summary>
        private void RebindViewsChanged(FrameworkElement view, object dataContext)
        {
            if (view is Window window)
            {
                if (dataContext is MainWindowVM)
                {
                    
                    // m_allNodesOffline reflects whichever main-window rebind ran last, so windows
                    // rebound before it in the same pass use the previous value.
                    m_allNodesOffline = MainWindowVM.NetworkTreeVM.ActiveNode == null;
                }
                if (dataContext != null)
                {
                    view.DataContext = dataContext;

                }
                string stringName = view.GetType().Name;
                if (m_allNodesOffline && !(dataContext is MainWindowVM))
                {

                    WindowManager.Hide.Execute(stringName);
                    
                }
                else if (dataContext == null || ViewModelShepherd.GetCloseWhenNodeChanges(window) == CloseOptions.Close)
                {
                    
                    WindowManager.Close.Execute(stringName);
                }
            }
            else
            {
                view.DataContext = dataContext;
            }
        }

        /// <summary>
        /// On the UI thread during a rebind, the add is queued until RebindViews drains its
        /// requests; from other threads it waits on Lock instead.
        /// </summary>
        private static void AddToRebindables(FrameworkElement frameworkElement)
        {
            if (Dispatcher.CurrentDispatcher == Application.Current.Dispatcher && s_rebinding)
            {
                lock (ActionRequestLock)
                {
                    if (s_rebinding)
                    {
                        UiActionRequests.Add(() =>
                        {
                            lock (Lock)
                            {
                                Rebindables.Add(frameworkElement);
                            }
                        });
                        return;
                    }
                }
            }
            lock (Lock)
            {
                Rebindables.Add(frameworkElement);
            }
        }

        private static void RemoveFromRebindables(FrameworkElement frameworkElement)
        {
            if (Dispatcher.CurrentDispatcher == Application.Current.Dispatcher && s_rebinding)
            {
                lock (ActionRequestLock)
                {
                    if (s_rebinding)
                    {
                        UiActionRequests.Add(() =>
                        {
                            lock (Lock)
                            {
                                Rebindables.Remove(frameworkElement);
                            }
                        });
                        return;
                    }
                }
            }
            lock (Lock)
            {
                Rebindables.Remove(frameworkElement);
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement view)
            {
                // Unhooking keeps a view from being added to the window map twice, since Loaded
                // can be raised again when a view re-enters the visual tree.
                view.Loaded -= View_Loaded; // This event is expected to only fire once.
                var window = Window.GetWindow(view);
                if (m_windowToViews.ContainsKey(window))
                {
                    m_windowToViews[window].Add(view);
                }
                else
                {
                    m_windowToViews[window] = new List<FrameworkElement> { view };
                    // Closed is hooked only for the first view of a window, so each window gets
                    // one handler.
                    Window.GetWindow(view).Closed += View_Closed;
                }
            }
            else
            {
                throw new InvalidCastException("View must be a FrameworkElement");
            }
        }
        private void View_Closed(object sender, EventArgs e)
        {
            if (sender is FrameworkElement view)
            {
                var window = Window.GetWindow(view);
                window.Closed -= View_Closed; // This event is expected to only fire once.
                if (m_windowToViews.ContainsKey(window))
                {
                    foreach (var v in m_windowToViews[window])
                    {
                        // Each view of the closing window is untracked, disposed and cleared, so
                        // no later rebind touches it.
                        RemoveFromRebindables(v);
                        if (v.DataContext is IRebindToActiveNode iDataContext)
                        {
                            iDataContext.Dispose();
                        }
                        v.DataContext = null;
                    }
                    m_windowToViews.Remove(window);
                }
            }
            else
            {
                throw new InvalidCastException("View must be a FrameworkElement");
            }
        }
        /// <summary>
        /// Synchronously hides every tracked window except the main and firmware-update windows;
        /// views that are not windows are left alone.
        /// </summary>
        public static void HideAllViews()
        {
            lock (Lock)
            {
                foreach (var view in Rebindables)
                {
                    view.Dispatcher.Invoke(() =>
                    {
                        if (view is Window window
                            && !(((Window)view).DataContext is MainWindowVM)
                            && !(((Window)view).DataContext is FirmwareUpdateVM))
                        {
                            window.Hide();
                        }
                    });
                }
            }
        }

        public static void ShowAllViews()
        {
            lock (Lock)
            {
                foreach (var view in Rebindables)
                {
                    view.Dispatcher.Invoke(() =>
                    {
                        if (view is Window window
                            && !(((Window)view).DataContext is MainWindowVM)
                            && !(((Window)view).DataContext is FirmwareUpdateVM))
                        {
                            // Shown through WindowManager by class name, matching how
                            // RebindViewsChanged hides windows.
                            WindowManager.Instance.Show.Execute(view.GetType().Name);
                        }
                    });
                }

                var app = Application.Current;
                app.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            WindowHelper.TryReactivateModalWindow();
                        }
                    ));
            }
        }
    }
}
