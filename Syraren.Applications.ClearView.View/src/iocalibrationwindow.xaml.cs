/*
 * Code-behind for a PersistedLocationWindow subclass; its constructor does nothing but load the
 * XAML-defined content.
 */
namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IoCalibrationWindow.xaml
    /// </summary>
    public partial class IoCalibrationWindow : PersistedLocationWindow
    {
        public IoCalibrationWindow()
        {
            InitializeComponent();
        }
    }
}
