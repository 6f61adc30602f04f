/*
 * Code-behind for a user control whose constructor only builds the element tree defined in its
 * XAML markup.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ScIpTorqueLimitControl.xaml
    /// </summary>
    public partial class ScIpTorqueLimitControl : UserControl
    {
        public ScIpTorqueLimitControl()
        {
            InitializeComponent();
        }
    }
}
