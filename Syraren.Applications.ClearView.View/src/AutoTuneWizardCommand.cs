/*
 * Static command surface for AutoTuneWizard. Its Open command is also what
 * ClearPathTuningAlertWindow executes for the guided tuning choice, and every member forwards to
 * one static WindowManager.
 */
using Syraren.Applications.ClearView.View.Tuning.AutoTune;
using Syraren.Utilities.MvvmToolKit;
using System.Windows;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    public static class AutoTuneWizardCommand
    {
        private static readonly WindowManager<AutoTuneWizard> WindowManager = new WindowManager<AutoTuneWizard>();

        public static InputGesture Gesture => WindowManager.Gesture;

        public static string GestureText => WindowManager.GestureText;

        public static ICommand Open => WindowManager.Open;

        public static ICommand OpenModal => WindowManager.OpenModal;

        public static ICommand Close => WindowManager.Close;
    }
}
