/*
 * Constructor only loads the XAML layout; any further behaviour is defined in markup or the
 * PersistedLocationWindow base.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FactorySetupUcaWindow.xaml
    /// </summary>
    public partial class FactorySetupUcaWindow : PersistedLocationWindow
    {
        public FactorySetupUcaWindow()
        {
            InitializeComponent();
        }
    }
}
