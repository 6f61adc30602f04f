/*
 * Builds the compact network polling control by loading its markup through InitializeComponent;
 * the class holds no other code-behind logic.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NetworkPollingControlSmall.xaml
    /// </summary>
    public partial class NetworkPollingControlSmall : UserControl
    {
        public NetworkPollingControlSmall()
        {
            InitializeComponent();
        }
    }
}
