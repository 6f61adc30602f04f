/*
 * Final Auto-Tune page. Restart calls the wizard's Next, leaving the view model to decide what
 * follows. Cancel closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class Shutdown : Page
    {
        public Shutdown(ViewModel.AutoTuneVM autoTuneVM) : base()
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel.AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
