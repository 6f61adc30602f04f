/*
 * Static command surface for ROSetupWindow. The gesture, gesture text and open, modal-open and
 * close commands all forward to one static WindowManager shared by every caller.
 */
using Syraren.Utilities.MvvmToolKit;
using System.Windows;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    public static class ROSetupWindowCommand
    {
        private static readonly WindowManager<ROSetupWindow> WindowManager = new WindowManager<ROSetupWindow>();

        public static InputGesture Gesture => WindowManager.Gesture;

        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;

        public static ICommand OpenModal => WindowManager.OpenModal;

        public static ICommand Close => WindowManager.Close;
    }
}
