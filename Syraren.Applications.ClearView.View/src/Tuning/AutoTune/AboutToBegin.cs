/*
 * Wizard page for the AboutToBegin state. It shares the wizard's AutoTuneVM and hands Back and
 * Next to it, and the wizard swaps pages when CurrentState changes. Cancel closes the wizard by
 * name through WindowManager.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AboutToBegin.xaml
    /// </summary>
    public partial class AboutToBegin : Page
    {
        public AboutToBegin(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();
            // The click handlers cast DataContext back, so it must stay an AutoTuneVM.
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
            // Closing goes through the wizard's Closing handler, which keeps the window open if
            // the view model's Cancel returns false.
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
