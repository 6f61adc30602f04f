using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// IProvides methods and properties to open this window
    /// </summary>
    public static class EcHomingWindowCommand
    {
        /// <summary>
        /// The window manager instance that handles the open and closing of the window.
        /// </summary>
        private static readonly WindowManager<EcHomingWindow> WindowManager = new WindowManager<EcHomingWindow>();

        /// <summary>
        /// Property to gain access to the method call the <see cref="WindowManager"/> that opens this window
        /// </summary>
        public static InputGesture Gesture => WindowManager.Gesture;

        /// <summary>
        /// Property to gain access to the method call the <see cref="WindowManager"/> that opens this window
        /// </summary>
        public static string GestureText => WindowManager.GestureText;

        /// <summary>
        /// Property to gain access to the method call the <see cref="WindowManager"/> that opens this window
        /// </summary>
        public static System.Windows.Input.ICommand Open => WindowManager.Open;

        /// <summary>
        /// Property to gain access to the method call the <see cref="WindowManager"/> that modal opens this window
        /// </summary>
        public static System.Windows.Input.ICommand OpenModal => WindowManager.OpenModal;

        /// <summary>
        /// Property to gain access to the method call the <see cref="WindowManager"/> that Closes this window
        /// </summary>
        public static System.Windows.Input.ICommand Close => WindowManager.Close;
    }
}
