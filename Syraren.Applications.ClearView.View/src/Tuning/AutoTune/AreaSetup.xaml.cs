/*
 * Wizard page that takes the shared AutoTuneVM as its DataContext and forwards Back and Next
 * clicks to it. Cancel closes whichever window hosts the page.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class AreaSetup : Page
    {
        public AreaSetup(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();
            DataContext = autoTuneVM;
        }

        /// <summary>
        /// The cast assumes DataContext is still the AutoTuneVM set in the constructor.
        /// </summary>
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
            Window.GetWindow(this).Close();
        }
    }
}
