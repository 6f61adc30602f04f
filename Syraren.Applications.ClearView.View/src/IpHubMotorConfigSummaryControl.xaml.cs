/*
 * Summary panel whose configure button opens the motor configuration window. The button also
 * points that window's view model at the motor selected here. The window is fetched by name after
 * opening. The motor is set only when both the window's and this control's data contexts have the
 * expected view model types.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubMotorConfigSummaryControl.xaml
    /// </summary>
    public partial class IpHubMotorConfigSummaryControl : UserControl
    {
        public WindowManager WindowManager { get; } = WindowManager.Instance;

        public IpHubMotorConfigSummaryControl()
        {
            InitializeComponent();
        }

        private void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is looked up only after Open runs, so the lookup can find it.
            WindowManager.Open.Execute("IoHubMotorConfigWindow");
            Window window = WindowManager.GetWindow("IoHubMotorConfigWindow");
            // A missing window or an unexpected DataContext leaves the window open without
            // changing its selected motor.
            if (window != null)
            {
                IoHubMotorConfigWindowVM vm = window.DataContext as IoHubMotorConfigWindowVM;
                if (vm != null)
                {
                    IpHubMotorConfigSummaryControlVM ctrlVm = this.DataContext as IpHubMotorConfigSummaryControlVM;
                    if (ctrlVm != null)
                    {
                        // The motor's index is cast to MotorNum. When no motor is selected, index
                        // 0 is used.
                        vm.SelectedMotor = (ViewModel.Node.Io.MotorNum)(ctrlVm.SelectedMotor?.MotorIndex ?? 0);
                    }
                }
                
            }
        }
    }
}
