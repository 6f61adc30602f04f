/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no logic.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NetworkTreeControl.xaml
    /// </summary>
    public partial class NetworkTreeControl : UserControl
    {
        public NetworkTreeControl()
        {
            InitializeComponent();
        }
    }
}
