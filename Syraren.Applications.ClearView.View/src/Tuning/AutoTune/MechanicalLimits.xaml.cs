/*
 * Mechanical limits page of the wizard. Its Back and Next buttons step the shared AutoTuneVM, and
 * Cancel shuts the wizard window named AutoTuneWizard through WindowManager.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for MechanicalLimits.xaml
    /// </summary>
    public partial class MechanicalLimits : Page
    {
        public MechanicalLimits(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            var autoTuneVM = (AutoTuneVM)DataContext;
            autoTuneVM.Back();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var autoTuneVM = (AutoTuneVM)DataContext;
            autoTuneVM.Next();
        }

        /// <summary>
        /// Cancel closes the wizard window itself instead of stepping back, so no later page is
        /// shown.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
