/*
 * Builds the network polling control by loading its markup through InitializeComponent, with no
 * further code-behind logic.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NetworkPollingControl.xaml
    /// </summary>
    public partial class NetworkPollingControl : UserControl
    {
        public NetworkPollingControl()
        {
            InitializeComponent();
        }
    }
}
