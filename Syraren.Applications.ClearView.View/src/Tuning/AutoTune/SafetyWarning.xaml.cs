/*
 * First Auto-Tune wizard page, bound to the shared wizard view model. Next advances the wizard,
 * and Cancel closes the hosting window, abandoning the whole wizard.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class SafetyWarning : Page
    {
        public SafetyWarning(ViewModel.AutoTuneVM autoTuneVM) : base()
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
