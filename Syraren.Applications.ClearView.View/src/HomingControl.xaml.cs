/*
 * Builds the control's layout and handles a click that hands a string held in the project
 * resources to the operating system shell to open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.View.Properties;

namespace Syraren.Applications.ClearView.View
{
    public partial class HomingControl : UserControl
    {
        public HomingControl()
        {
            InitializeComponent();
        }
        private void PrecisionVideo_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true here because .NET Core defaults it to false, and
            // without the shell a link string cannot be opened.
            var link = new ProcessStartInfo()
            {
                FileName = Properties.Resources.PrecisionHoming,
                UseShellExecute = true,
            };
            Process.Start(link);
        }
    }
}
