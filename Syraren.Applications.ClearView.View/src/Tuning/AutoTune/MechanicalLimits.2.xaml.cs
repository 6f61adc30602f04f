/*
 * Handles the mechanical limits step, with no logic of its own: Back and Next call the AutoTuneVM
 * to change step, and Cancel closes the host window.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class MechanicalLimits : Page
    {
        public MechanicalLimits(AutoTuneVM autoTuneVM)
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
