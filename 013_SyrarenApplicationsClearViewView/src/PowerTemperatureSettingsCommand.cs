/*
 * Open, modal-open and close commands for the PowerTemperatureSettings, kept in one static
 * WindowManager<PowerTemperatureSettings> so that a single instance of the window is managed.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class PowerTemperatureSettingsCommand
    {
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;

        private static readonly WindowManager<PowerTemperatureSettings> WindowManager = new WindowManager<PowerTemperatureSettings>();
    }
}
