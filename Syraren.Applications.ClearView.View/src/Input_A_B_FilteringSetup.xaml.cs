/*
 * Builds a WPF window from its XAML markup; construction does nothing except load the content
 * declared there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for Input_A_B_FilteringSetup.xaml
    /// </summary>
    public partial class Input_A_B_FilteringSetup : Window
    {
        public Input_A_B_FilteringSetup()
        {
            InitializeComponent();
        }
    }
}
