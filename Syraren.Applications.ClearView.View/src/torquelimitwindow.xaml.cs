/*
 * Code-behind for a plain window whose constructor does nothing but load its XAML layout.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TorqueLimitWindow.xaml
    /// </summary>
    public partial class TorqueLimitWindow : Window
    {
        public TorqueLimitWindow()
        {
            InitializeComponent();
        }
    }
}
