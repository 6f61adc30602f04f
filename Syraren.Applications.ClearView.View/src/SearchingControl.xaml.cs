/*
 * Code-behind for a control with an Image and a help button. Clicking the button asks the
 * operating system shell to open the SearchingHelp string resource.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for SearchingControl.xaml
    /// </summary>
    public partial class SearchingControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the SearchingControl
        /// </summary>
        public SearchingControl()
        {
            InitializeComponent();
        }

        #endregion
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is true because .NET Core defaults it to false, and only the shell
            // can open a non-executable target.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.SearchingHelp,
                UseShellExecute = true,
            };

            Process.Start(psi);
        }
    }
}
