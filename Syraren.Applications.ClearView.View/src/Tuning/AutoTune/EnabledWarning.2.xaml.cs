/*
 * Presents a wizard warning page whose only actions are advancing the AutoTuneVM with Next or
 * closing the host window with Cancel.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class EnabledWarning : Page
    {
        public EnabledWarning(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();
            DataContext = autoTuneVM;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window ends the whole wizard, not just this step.
            Window.GetWindow(this).Close();
        }
    }
}
