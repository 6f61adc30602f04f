/*
 * Limit switch window for EtherCAT drives, opened through
 * EcLimitSwitchWindowCommand or by name. Its view model (LimitSwitchVM) is attached by the markup
 * through ViewModelShepherd; the code-behind only loads the markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class EcLimitSwitchWindow : Window
    {
        public EcLimitSwitchWindow()
        {
            InitializeComponent();
        }
    }
}
