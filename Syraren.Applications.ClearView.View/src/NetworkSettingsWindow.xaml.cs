/*
 * Code-behind for a plain Window whose markup stacks two radio buttons. They share one parent and
 * set no GroupName, so they form a single group and checking one clears the other.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NetworkSettingsWindow.xaml
    /// </summary>
    public partial class NetworkSettingsWindow : Window
    {
        #region Parameterless Constructor

        /// <summary>
        /// Constructor for the NetworkSettingsWindow
        /// </summary>
        public NetworkSettingsWindow()
        {
            // Property initializers, including WindowManager below, run before this call.
            InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Property to get the window manager and open the new window with the correct DataContext
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;
    }
}
