/*
 * Manual area setup page of the wizard. Back and Next move the shared AutoTuneVM through its
 * steps, and Cancel closes the whole wizard by its registered name through WindowManager.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for ManualAreaSetup.xaml
    /// </summary>
    public partial class ManualAreaSetup : Page
    {
        public ManualAreaSetup(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        /// <summary>
        /// The page keeps no step state of its own because the order of steps lives in AutoTuneVM,
        /// so Back and Next only delegate to it.
        /// </summary>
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

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
