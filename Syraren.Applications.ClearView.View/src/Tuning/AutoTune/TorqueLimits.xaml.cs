/*
 * Auto-Tune torque-limit page, bound to the shared wizard view model. Back and Next move through
 * the wizard's page order held by that view model, and Cancel closes the hosting window instead of
 * stepping back.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class TorqueLimits : Page
    {
        public TorqueLimits(AutoTuneVM autoTuneVM) : base()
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
