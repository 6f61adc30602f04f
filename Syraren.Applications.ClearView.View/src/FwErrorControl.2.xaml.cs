/*
 * Code-behind for FwErrorControl, which loads its XAML and has two click handlers that each pass a
 * string from the project resources to the operating system shell to open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FwErrorControl.xaml
    /// </summary>
    public partial class FwErrorControl : UserControl
    {
        public FwErrorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UseShellExecute = true makes the shell open FileName with its associated handler instead
        /// of starting it as an executable.
        /// </summary>
        private void FwTooNew_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.FWTooNew, UseShellExecute = true });
        }

        /// <summary>
        /// Works like FwTooNew_Click but opens the FWTooOld resource.
        /// </summary>
        private void FwTooOld_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.FWTooOld, UseShellExecute = true });
        }
    }
}
