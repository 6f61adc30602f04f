/*
 * Torque limit window for EtherCAT drives, opened through
 * EcTorqueLimitWindowCommand or by name. Its view model (CombinedTorqueLimitWindowVM) is attached by the
 * markup through ViewModelShepherd; the code-behind only loads the markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class EcTorqueLimitWindow : Window
    {
        public EcTorqueLimitWindow()
        {
            InitializeComponent();
        }
    }
}
