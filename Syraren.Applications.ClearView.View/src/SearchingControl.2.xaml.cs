/*
 * Code-behind for SearchingControl, which loads its XAML and opens the SearchingHelp resource
 * through the shell when its help control is clicked.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for SearchingControl.xaml
    /// </summary>
    public partial class SearchingControl : UserControl
    {
        public SearchingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UseShellExecute = true lets the shell choose the program that opens the resource string.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = Properties.Resources.SearchingHelp, UseShellExecute = true });
        }
    }
}
