/*
 * Opens, shows, hides, activates and closes the application's windows by class name. The view
 * registers every window class under its name in WindowTypes; Open and OpenModal create an
 * instance of the registered class (or bring forward the one already open), Close, Hide and Show
 * act on the open instance found among the application's windows, so a window opened by any
 * means is seen. All window work runs on the application's UI thread, waiting for it when called
 * from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// The single manager of the application's windows, addressed by class name.
    /// </summary>
    public class WindowManager : IDisposable
    {
        #region Private Members

        private static readonly Lazy<WindowManager> s_instance = new Lazy<WindowManager>(() => new WindowManager());

        #endregion

        #region Constructors and Destructors

        private WindowManager()
        {
            Open = new RelayCommand<string>(name => OnUiThread(() => OpenWindow(name)));
            OpenModal = new RelayCommand<object[]>(args =>
                OnUiThread(() => OpenModalWindow(args[0] as Window, (string)args[1], null, null)));
            Close = new RelayCommand<string>(name => OnUiThread(() => CloseWindow(name)));
            Hide = new RelayCommand<string>(name => OnUiThread(() => FindWindow(name)?.Hide()));
            Show = new RelayCommand<string>(name => OnUiThread(() => FindWindow(name)?.Show()));
        }

        #endregion

        #region Property Methods

        /// <summary>
        /// The one WindowManager of the process
        /// </summary>
        public static WindowManager Instance => s_instance.Value;

        /// <summary>
        /// The window classes that can be opened, keyed by class name
        /// </summary>
        public IDictionary<string, Type> WindowTypes { get; } = new Dictionary<string, Type>();

        /// <summary>
        /// Opens the window whose class name is the parameter, or brings the open one to the
        /// front.
        /// </summary>
        public ICommand Open { get; }

        /// <summary>
        /// Takes object[] { owner window, class name } and shows a new window of that class as a
        /// modal dialog of the owner, returning when it closes.
        /// </summary>
        public ICommand OpenModal { get; }

        /// <summary>
        /// Closes the open window whose class name is the parameter.
        /// </summary>
        public ICommand Close { get; }

        /// <summary>
        /// Hides the open window whose class name is the parameter, keeping it open.
        /// </summary>
        public ICommand Hide { get; }

        /// <summary>
        /// Shows again the open window whose class name is the parameter.
        /// </summary>
        public ICommand Show { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells whether a window of the named class is open.
        /// </summary>
        /// <param name="name">The window's class name</param>
        public bool IsOpen(string name) => GetWindow(name) != null;

        /// <summary>
        /// Returns the open window of the named class, or null when none is open.
        /// </summary>
        /// <param name="name">The window's class name</param>
        public Window GetWindow(string name)
        {
            Window window = null;
            OnUiThread(() => window = FindWindow(name));
            return window;
        }

        /// <summary>
        /// Shows a new window of the named class as a modal dialog of owner, with dataContext as
        /// its DataContext and closing subscribed to its Closing event, and returns when it has
        /// closed.
        /// </summary>
        /// <param name="owner">The window the dialog belongs to</param>
        /// <param name="name">The registered class name of the dialog</param>
        /// <param name="dataContext">The dialog's view model</param>
        /// <param name="closing">Runs when the dialog is closing</param>
        public void OpenModalWithDataContext(Window owner, string name, object dataContext, CancelEventHandler closing)
        {
            OnUiThread(() => OpenModalWindow(owner, name, dataContext, closing));
        }

        /// <summary>
        /// Closes every open window of a registered class other than the application's main
        /// window.
        /// </summary>
        public void Dispose()
        {
            OnUiThread(() =>
            {
                var mainWindow = Application.Current.MainWindow;
                var openWindows = Application.Current.Windows.OfType<Window>()
                    .Where(w => !ReferenceEquals(w, mainWindow) && WindowTypes.Values.Contains(w.GetType()))
                    .ToList();
                foreach (var window in openWindows)
                {
                    window.Close();
                }
            });
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Runs action on the application's UI thread, waiting for it to finish.
        /// </summary>
        internal static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Shows window as a modal dialog of owner and returns when it has closed.
        /// </summary>
        internal static void ShowModal(Window window, Window owner)
        {
            if (owner != null && !ReferenceEquals(owner, window))
            {
                window.Owner = owner;
            }
            WindowHelper.AddModalWindow(window);
            window.ShowDialog();
        }

        #endregion

        #region Private Methods

        private static Window FindWindow(string name) =>
            Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType().Name == name);

        private void OpenWindow(string name)
        {
            var window = FindWindow(name) ?? (Window)Activator.CreateInstance(WindowTypes[name]);
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        private void OpenModalWindow(Window owner, string name, object dataContext, CancelEventHandler closing)
        {
            var window = (Window)Activator.CreateInstance(WindowTypes[name]);
            if (dataContext != null)
            {
                window.DataContext = dataContext;
            }
            if (closing != null)
            {
                window.Closing += closing;
            }
            ShowModal(window, owner);
        }

        private static void CloseWindow(string name)
        {
            foreach (var window in Application.Current.Windows.OfType<Window>().Where(w => w.GetType().Name == name).ToList())
            {
                window.Close();
            }
        }

        #endregion
    }
}
