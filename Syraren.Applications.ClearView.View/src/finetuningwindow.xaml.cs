/*
 * Code-behind whose only work is loading its XAML layout; other behaviour comes from the
 * PersistedLocationWindow base.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FineTuningWindow.xaml
    /// </summary>
    public partial class FineTuningWindow : PersistedLocationWindow
    {
        public FineTuningWindow()
        {
            InitializeComponent();
        }
    }
}
