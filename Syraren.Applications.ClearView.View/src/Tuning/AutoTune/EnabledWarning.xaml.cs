/*
 * Warning page in the auto-tune wizard that shows the shared AutoTuneVM. It either moves the
 * wizard on through AutoTuneVM.Next or closes the whole wizard window by its registered name
 * through WindowManager.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for EnabledWarning.xaml
    /// </summary>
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
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
