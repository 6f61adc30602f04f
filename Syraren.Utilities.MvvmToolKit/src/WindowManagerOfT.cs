/*
 * Opens, activates and closes the window of one class T, for the static XxxCommand classes of the
 * view that expose one such manager per window class. Open shows the open instance or a new one,
 * OpenModal shows a new instance as a modal dialog of the window passed as the parameter, Close
 * closes the open instance. It also carries the keyboard gesture that opens the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// Manages the window of class T.
    /// </summary>
    /// <typeparam name="T">The window class</typeparam>
    public class WindowManager<T> where T : System.Windows.Window, new()
    {
        #region Constructors and Destructors

        /// <summary>
        /// Creates the manager of the window class T.
        /// </summary>
        /// <param name="gesture">The keyboard gesture that opens the window, if any</param>
        public WindowManager(KeyGesture gesture = null)
        {
            Gesture = gesture;
            Open = new RelayCommand<object>(_ => WindowManager.OnUiThread(OpenWindow));
            OpenModal = new RelayCommand<object>(owner => WindowManager.OnUiThread(() => WindowManager.ShowModal(new T(), owner as System.Windows.Window)));
            Close = new RelayCommand<object>(_ => WindowManager.OnUiThread(() => Window?.Close()));
        }

        #endregion

        #region Property Methods

        /// <summary>
        /// The keyboard gesture that opens the window, or null
        /// </summary>
        public InputGesture Gesture { get; }

        /// <summary>
        /// The gesture as shown in a menu, empty when there is none
        /// </summary>
        public string GestureText =>
            Gesture is KeyGesture keyGesture ? new KeyGestureConverter().ConvertToString(keyGesture) : string.Empty;

        /// <summary>
        /// Opens the window, or brings the open one to the front.
        /// </summary>
        public ICommand Open { get; }

        /// <summary>
        /// Shows a new window as a modal dialog of the window passed as the parameter, returning
        /// when it closes.
        /// </summary>
        public ICommand OpenModal { get; }

        /// <summary>
        /// Closes the open window.
        /// </summary>
        public ICommand Close { get; }

        /// <summary>
        /// The open window of class T, or null when none is open
        /// </summary>
        public T Window
        {
            get
            {
                T window = null;
                WindowManager.OnUiThread(() => window = Application.Current.Windows.OfType<T>().FirstOrDefault());
                return window;
            }
        }

        #endregion

        #region Private Methods

        private void OpenWindow()
        {
            var window = Window ?? new T();
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        #endregion
    }
}
