/*
 * Open, modal-open and close commands for the MoveFoldbackWindow, kept in one static
 * WindowManager<MoveFoldbackWindow> so that a single instance of the window is managed.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class MoveFoldbackWindowCommand
    {
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;

        private static readonly WindowManager<MoveFoldbackWindow> WindowManager = new WindowManager<MoveFoldbackWindow>();
    }
}
