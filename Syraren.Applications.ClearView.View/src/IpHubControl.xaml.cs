/*
 * Code-behind only loads the control's XAML layout and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubControl.xaml
    /// </summary>
    public partial class IpHubControl : UserControl
    {
        public IpHubControl()
        {
            InitializeComponent();
        }
    }
}
