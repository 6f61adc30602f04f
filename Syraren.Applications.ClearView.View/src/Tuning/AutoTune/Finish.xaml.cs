/*
 * Last wizard page: Finish calls AutoTuneVM.Next, can open the motor ID window as a modal over the
 * wizard, then closes the window hosting this page.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for Finish.xaml
    /// </summary>
    public partial class Finish : Page
    {
        public Finish(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Next();

            Window window = Window.GetWindow(this);
            // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked.
            if (OpenMotorIdWindow.IsChecked == true)
            {
                Window autotuneWindow = WindowManager.Instance.GetWindow("AutoTuneWizard");
                if (autotuneWindow != null)
                {
                    // OpenModal takes the wizard window and the registered name of the target
                    // window as a two-element array. If the wizard window is not found, nothing
                    // opens, but the host window still closes.
                    WindowManager.Instance.OpenModal.Execute(new object[2] { autotuneWindow, "MotorIdWindow" });
                }
            }
            window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }
    }
}
