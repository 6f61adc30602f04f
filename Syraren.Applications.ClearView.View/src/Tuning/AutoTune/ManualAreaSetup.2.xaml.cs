/*
 * Handles the step for setting the travel area by hand: Back and Next move the AutoTuneVM one step
 * either way, and Cancel closes the host window, ending the wizard.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class ManualAreaSetup : Page
    {
        public ManualAreaSetup(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();
            DataContext = autoTuneVM;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Back();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel calls nothing on the view model; it only closes the window.
            Window.GetWindow(this).Close();
        }
    }
}
