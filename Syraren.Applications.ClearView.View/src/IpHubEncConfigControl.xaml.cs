/*
 * Code-behind only initializes the XAML-defined control and adds no logic of its own.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubEncConfigControl.xaml
    /// </summary>
    public partial class IpHubEncConfigControl : UserControl
    {
        public IpHubEncConfigControl()
        {
            InitializeComponent();
        }
    }
}
