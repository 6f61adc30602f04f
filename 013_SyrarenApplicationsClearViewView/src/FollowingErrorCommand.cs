/*
 * Open, modal-open and close commands for the FollowingError, kept in one static
 * WindowManager<FollowingError> so that a single instance of the window is managed.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class FollowingErrorCommand
    {
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;

        private static readonly WindowManager<FollowingError> WindowManager = new WindowManager<FollowingError>();
    }
}
