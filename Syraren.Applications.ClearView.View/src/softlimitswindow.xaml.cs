/*
 * Code-behind for a plain window; its constructor only loads the layout declared in XAML.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for SoftLimitsWindow.xaml
    /// </summary>
    public partial class SoftLimitsWindow : Window
    {
        public SoftLimitsWindow()
        {
            InitializeComponent();
        }
    }
}
