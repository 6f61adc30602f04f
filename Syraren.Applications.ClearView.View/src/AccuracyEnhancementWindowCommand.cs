/*
 * Static command surface for AccuracyEnhancementWindow. The gesture, gesture text and open,
 * modal-open and close commands all forward to a single static WindowManager, so every caller goes
 * through the same manager.
 */
using System.Windows;
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public static class AccuracyEnhancementWindowCommand
    {
        private static readonly WindowManager<AccuracyEnhancementWindow> WindowManager = new WindowManager<AccuracyEnhancementWindow>();

        public static InputGesture Gesture => WindowManager.Gesture;

        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;

        public static ICommand OpenModal => WindowManager.OpenModal;

        public static ICommand Close => WindowManager.Close;
    }
}
