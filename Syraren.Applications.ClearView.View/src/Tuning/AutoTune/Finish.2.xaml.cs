/*
 * Ends the wizard: Finish advances the view model, optionally opens the motor identification
 * window, and then closes the wizard window.
 */
using System.Windows;
using System.Windows.Controls;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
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

            // The window is fetched before the modal command runs so it can be passed as the
            // command parameter.
            Window window = Window.GetWindow(this);
            // IsChecked is a nullable bool; comparing with true treats an indeterminate (null) box
            // as unchecked.
            if (OpenMotorIdWindow.IsChecked == true)
            {
                MotorIdWindowCommand.OpenModal.Execute(window);
            }
            window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
