/*
 * Code-behind for a window that InputActionsWindow opens modally by name; it only loads its XAML.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TorqueLimitSmallWindow.xaml
    /// </summary>
    public partial class TorqueLimitSmallWindow : Window
    {
        public TorqueLimitSmallWindow()
        {
            InitializeComponent();
        }
    }
}
