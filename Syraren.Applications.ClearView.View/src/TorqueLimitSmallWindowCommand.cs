/*
 * Gives one static entry point to the gesture, gesture text and Open, OpenModal and Close commands
 * of TorqueLimitSmallWindow, each forwarded to WindowManager.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class TorqueLimitSmallWindowCommand
    {
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;

        /// <summary>
        /// InputActionsWindow opens its modal through this same shared manager.
        /// </summary>
        private static readonly WindowManager<TorqueLimitSmallWindow> WindowManager = new WindowManager<TorqueLimitSmallWindow>();
    }
}
