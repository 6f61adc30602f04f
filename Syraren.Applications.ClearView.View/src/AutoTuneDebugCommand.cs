/*
 * Static command surface for the AutoTuneDebug window. The gesture, gesture text and open,
 * modal-open and close commands all forward to a single static WindowManager, so every caller goes
 * through the same manager.
 */
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.View.Tuning.AutoTune;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class AutoTuneDebugCommand
    {
        private static readonly WindowManager<AutoTuneDebug> WindowManager = new WindowManager<AutoTuneDebug>();

        public static InputGesture Gesture => WindowManager.Gesture;

        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;

        public static ICommand OpenModal => WindowManager.OpenModal;

        public static ICommand Close => WindowManager.Close;
    }
}
