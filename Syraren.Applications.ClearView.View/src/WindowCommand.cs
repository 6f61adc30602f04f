using System.Media;
using System.Windows.Input;
using Syraren.Applications.ClearView.View;
using Syraren.Utilities.MvvmToolKit;
using Window = System.Windows.Window;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class FactorySetupShipOutWindowCommand
    {
        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }

        private static readonly WindowManager<FactorySetupShipOutWindow> WindowManager = new WindowManager<FactorySetupShipOutWindow>();
    }

    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class MultiCommandToolWindowCommand
    {
        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }

        private static readonly WindowManager<MultiCommandToolWindow> WindowManager = new WindowManager<MultiCommandToolWindow>();
    }

    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class TouchProbeCommand
    {
        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }

        private static readonly WindowManager<TouchProbe> WindowManager = new WindowManager<TouchProbe>();
    }

    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class DetailedExceptionsWindowCommand
    {
        public static InputGesture Gesture { get { return WindowManager.Gesture; } }
        public static string GestureText { get { return WindowManager.GestureText; } }
        public static ICommand Open { get { return WindowManager.Open; } }
        public static ICommand OpenModal { get { return WindowManager.OpenModal; } }
        public static ICommand Close { get { return WindowManager.Close; } }

        private static readonly WindowManager<DetailedExceptionsWindow> WindowManager = new WindowManager<DetailedExceptionsWindow>();
    }
}
