/*
 * Exposes the scope window's gesture, gesture text and open, modal-open and close commands as
 * static members, all forwarded to one WindowManager created once per process. It also reports
 * whether that manager currently holds a window.
 */
using System.Windows;
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class ScopeWindowCommand
    {
        private static readonly WindowManager<ScopeWindow> WindowManager = new WindowManager<ScopeWindow>();

        public static InputGesture Gesture => WindowManager.Gesture;

        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;

        public static ICommand OpenModal => WindowManager.OpenModal;

        public static ICommand Close => WindowManager.Close;

        /// <summary>
        /// True exactly when the manager's Window is non-null.
        /// </summary>
        public static bool WindowOpen =>
            !(WindowManager.Window is null);

        internal static ScopeWindow Window => WindowManager.Window;
    }
}
