using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for DriveControl.xaml
    /// </summary>
    public partial class DriveControl : UserControl
    {
        public DriveControl()
        {
            InitializeComponent();
        }
    }
}
