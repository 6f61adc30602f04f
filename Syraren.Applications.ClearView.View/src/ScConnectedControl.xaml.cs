/*
 * Code-behind for a control showing an Image and one button. The button's click hands a string
 * resource to the operating system shell to open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ScConnectedControl.xaml
    /// </summary>
    public partial class ScConnectedControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the ScConnectedControl
        /// </summary>
        public ScConnectedControl()
        {
            InitializeComponent();
        }

        #endregion
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same FWTooNew resource as FwErrorControl.FwTooNew_Click, so changing that
            // resource changes both targets. UseShellExecute is needed for the shell to open it.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.FWTooNew,
                UseShellExecute = true
            };

            Process.Start(psi);
        }
    }
}
