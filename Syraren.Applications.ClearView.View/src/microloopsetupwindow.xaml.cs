/*
 * Code-behind that only loads its XAML layout; window behaviour otherwise comes from the
 * PersistedLocationWindow base.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MicroLoopSetupWindow.xaml
    /// </summary>
    public partial class MicroLoopSetupWindow : PersistedLocationWindow
    {
        public MicroLoopSetupWindow()
        {
            InitializeComponent();
        }
    }
}
