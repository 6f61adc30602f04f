/*
 * Code-behind for a PersistedLocationWindow subclass whose constructor only loads the XAML layout,
 * so any data binding is declared in the markup.
 */
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IPHubMonitorWindow.xaml
    /// </summary>
    public partial class IPHubMonitorWindow : PersistedLocationWindow
    {
        public IPHubMonitorWindow()
        {
            InitializeComponent();
        }
    }
}
