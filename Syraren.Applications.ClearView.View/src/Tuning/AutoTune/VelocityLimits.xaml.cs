/*
 * Auto-Tune velocity-limit page, bound to the shared wizard view model. Back and Next delegate
 * navigation to that view model, and Cancel closes the hosting window, ending the wizard.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class VelocityLimits : Page
    {
        public VelocityLimits(ViewModel.AutoTuneVM autoTuneVM) : base()
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.AutoTuneVM)DataContext).Back();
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
