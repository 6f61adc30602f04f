/*
 * Wizard page for the AreaSetup state, offering manual and powered setup choices. It shares the
 * wizard's AutoTuneVM, and Back and Next let the view model choose the following state.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for AreaSetup.xaml
    /// </summary>
    public partial class AreaSetup : Page
    {
        public AreaSetup(AutoTuneVM autoTuneVM)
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
            // Goes through the wizard's Closing check, which keeps the window open if the view
            // model's Cancel returns false.
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
