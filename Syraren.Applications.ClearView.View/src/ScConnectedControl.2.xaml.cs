/*
 * Code-behind for ScConnectedControl, which loads its XAML and handles one button click by opening
 * a resource string through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ScConnectedControl.xaml
    /// </summary>
    public partial class ScConnectedControl : UserControl
    {
        public ScConnectedControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the FWTooNew resource, the same string that FwErrorControl opens from its FwTooNew
        /// handler.
        /// </summary>
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.FWTooNew, UseShellExecute = true });
        }
    }
}
