/*
 * Code-behind for a window opened modally by name from InputActionsWindow; it only loads its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for LimitSwitchWindow.xaml
    /// </summary>
    public partial class LimitSwitchWindow : Window
    {
        public LimitSwitchWindow()
        {
            InitializeComponent();
        }
    }
}
