/*
 * Code-behind for a plain WPF window; the constructor only builds the elements declared in its
 * XAML.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for OperatingModeWindow.xaml
    /// </summary>
    public partial class OperatingModeWindow : Window
    {
        public OperatingModeWindow()
        {
            InitializeComponent();
        }
    }
}
