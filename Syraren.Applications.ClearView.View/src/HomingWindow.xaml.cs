/*
 * Window that builds its layout from markup and shuts itself when its close command runs.
 */
using System.Windows.Input;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for HomingWindow.xaml
    /// </summary>
    public partial class HomingWindow : PersistedLocationWindow
    {
        /// <summary>
        /// Every window reads the same shared Instance, so this property gives access to that one
        /// object rather than a new one.
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;
        public HomingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the close command fires, so a close comes through the command instead of a
        /// separate handler.
        /// </summary>
        private void WindowClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
