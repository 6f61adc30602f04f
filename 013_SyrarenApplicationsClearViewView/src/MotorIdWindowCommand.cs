/*
 * Open, modal-open and close commands for the MotorIdWindow, kept in one static
 * WindowManager<MotorIdWindow> so that a single instance of the window is managed.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class MotorIdWindowCommand
    {
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;

        private static readonly WindowManager<MotorIdWindow> WindowManager = new WindowManager<MotorIdWindow>();
    }
}
