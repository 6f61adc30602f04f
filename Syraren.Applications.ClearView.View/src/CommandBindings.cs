using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class ConfigWindowCommand
    {
        private static readonly WindowManager<ConfigReportWindow> WindowManager =
            new WindowManager<ConfigReportWindow>(new KeyGesture(Key.G, ModifierKeys.Control));

        public static InputGesture Gesture { get { return WindowManager.Gesture; } }

        public static string GestureText { get { return WindowManager.GestureText; } }
        /// <summary>Creates a DelegateCommand that opens a popup window of the given WindowType.</summary>
        public static ICommand Open { get { return WindowManager.Open; } }

        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }

        public static ICommand Close { get { return WindowManager.Close; } }
    }

    /// <summary>
    /// Commands for working with EECLA EEPROM
    /// </summary>
    public static class EcEepromWindowCommand
    {
        private static readonly WindowManager<EcEepromWindow> WindowManager =
            new WindowManager<EcEepromWindow>();

        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        /// <summary>Creates a DelegateCommand that opens a popup window of the given WindowType.</summary>
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }
    }
}
