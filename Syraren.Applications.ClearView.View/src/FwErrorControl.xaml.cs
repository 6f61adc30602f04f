/*
 * Code-behind for a control with two buttons. Each button hands a different string resource to the
 * operating system shell, which opens it with its associated handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FwErrorControl.xaml
    /// </summary>
    public partial class FwErrorControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the FwErrorControl
        /// </summary>
        public FwErrorControl()
        {
            InitializeComponent();
        }

        private void FwTooNew_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true because .NET Core defaults it to false, and without the
            // shell a non-executable target cannot be opened.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.FWTooNew,
                UseShellExecute = true
            };

            Process.Start(psi);
        }

        /// <summary>
        /// Same steps as FwTooNew_Click, but for the FWTooOld resource, and wired to the second
        /// button.
        /// </summary>
        private void FwTooOld_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.FWTooOld,
                UseShellExecute = true
            };

            Process.Start(psi);
        }

        #endregion
    }
}
