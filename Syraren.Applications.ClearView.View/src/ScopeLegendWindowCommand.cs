/*
 * Exposes, through static members, the gesture, open, modal-open and close commands of one shared
 * window manager for the scope legend window. IsOpen reports whether that manager currently holds
 * a window.
 */
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.View;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class ScopeLegendWindowCommand
    {
        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }
        public static bool IsOpen { get { return WindowManager.Window != null; } }

        /// <summary>
        /// Being static, this one manager is shared by every caller.
        /// </summary>
        private static readonly WindowManager<ScopeLegendWindow> WindowManager = new WindowManager<ScopeLegendWindow>();
    }
}
