/*
 * Code-behind for a user control whose markup stacks a named ProgressBar, TextBox and Label. It
 * exposes the shared WindowManager.Instance through a read-only instance property, giving the
 * control's element tree a binding path to it.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for StatusControl.xaml
    /// </summary>
    public partial class StatusControl : UserControl
    {
        #region Parameterless Constructor

        /// <summary>
        /// Constructor for the StatusControl
        /// </summary>
        public StatusControl()
        {
            // Assigns pbStatus, VBusText and LedLabel, which are null before this runs.
            InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Property to get the window manager and open the new window with the correct DataContext
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;
    }
}
