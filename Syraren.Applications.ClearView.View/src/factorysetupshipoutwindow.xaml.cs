/*
 * Code-behind with no logic of its own beyond loading XAML, built on the PersistedLocationWindow
 * base class.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FactorySetupShipOutWindow.xaml
    /// </summary>
    public partial class FactorySetupShipOutWindow : PersistedLocationWindow
    {
        public FactorySetupShipOutWindow()
        {
            InitializeComponent();
        }
    }
}
