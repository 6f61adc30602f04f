/*
 * Code-behind that loads its XAML layout; everything else is inherited from
 * PersistedLocationWindow.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for AppConfigWindow.xaml
    /// </summary>
    public partial class AppConfigWindow : PersistedLocationWindow
    {
        public AppConfigWindow()
        {
            InitializeComponent();
        }
    }
}
