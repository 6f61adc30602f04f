using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <inheritdoc/>
    /// <summary>   Provides static commands related to window.  </summary>
    public static class MessagesWindowCommand
    {
        /// <summary>   Gets the gesture associated with the Open command.  </summary>
        ///
        /// <value> The gesture. </value>
        public static InputGesture Gesture => WindowManager.Gesture;

        /// <inheritdoc cref="IWindowManager{TWindow}.GestureText"/>
        public static string GestureText => WindowManager.GestureText;

        /// <summary>   Gets the open command.  </summary>
        ///
        /// <value> The open command. </value>
        public static ICommand Open => WindowManager.Open;

        /// <inheritdoc cref="IWindowManager{TWindow}.OpenModal"/>
        public static ICommand OpenModal => WindowManager.OpenModal;

        /// <summary>   Gets the close command.  </summary>
        ///
        /// <value> The close command. </value>
        public static ICommand Close => WindowManager.Close;

        static readonly WindowManager<MessagesWindow> WindowManager =
            new WindowManager<MessagesWindow> (new KeyGesture (Key.M, ModifierKeys.Control));
    }
}
