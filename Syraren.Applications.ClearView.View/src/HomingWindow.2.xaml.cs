/*
 * Code-behind for a window derived from PersistedLocationWindow; one handler closes it on a close
 * command, another opens a resource string through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syraren.Applications.ClearView.View.Properties;

namespace Syraren.Applications.ClearView.View
{
    /// homingwindow.xaml에 대한 상호 작용 논리
    public partial class HomingWindow : PersistedLocationWindow
    {
        public HomingWindow()
        {
            InitializeComponent();
        }

        private void CloseCommandHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) => Close();

        private void PrecisionVideo_Click(object sender, RoutedEventArgs e)
        {
            // With UseShellExecute set, the operating system shell opens the resource string using
            // its associated handler instead of running it as an executable path.
            Process.Start(new ProcessStartInfo(Properties.Resources.PrecisionHoming)
            {
                UseShellExecute = true
            });
        }
    }
}
